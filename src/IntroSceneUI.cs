/*
 * Each call shows the renderer at the current index, hides the others and advances the index. The
 * first level loads once every image has been shown, or at once when skip is pressed.
 */
using UnityEngine;
using UnityEngine.UI;

public class IntroSceneUI : MonoBehaviour {

	public Text skipBtnText;
	public Text nextBtnText;
	public SpriteRenderer[] _renderers;
	private int _currentImageIndex;

	// Use this for initialization
	void Start () {
		showImageAtIndex();
	}

	public void showImageAtIndex()
	{
		// With three renderers, the fourth call finds index 3 and loads the level instead of
		// showing an image.
		if (_currentImageIndex == _renderers.Length)
		{
			nextBtnText.text = "Loading...";
			nextBtnText.fontSize = 40;
			Application.LoadLevel("Level1");
			_currentImageIndex++;
			return;
		}
		for (var i=0;i<_renderers.Length;i++)
		{
			SpriteRenderer r = _renderers[i];
			if (i == _currentImageIndex)
			{
				r.enabled = true;
			}
			else
			{
				r.enabled = false;
			}
		}
		_currentImageIndex++;
	}

	public void skipButtonPressed()
	{
		skipBtnText.text = "Loading...";
		skipBtnText.fontSize = 40;
		Application.LoadLevel("Level1");
	}
}
