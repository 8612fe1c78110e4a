/*
 * Starts the first act's message scroll with the camera offset shifted left; when the scroll ends,
 * the bow is hidden and the offset is eased back toward zero.
 */
using UnityEngine;

public class Act1Script : MonoBehaviour {

	public ScientistScript creator;
	public BowmanScript robot;
	public Animator scrollAnimator;
	public GameObject bow;
	public CameraMoveScript cms;
	private bool _animationDidFinish;

	// Use this for initialization
	void Start () {
		cms.xOffset = -1.4f;
		scrollAnimator.SetBool("startScrolling", true);
		robot.moveInDirection(-1);
		robot.moveInDirection(0);
	}
	
	public void messageScrollEnd()
	{
		_animationDidFinish = true;
		bow.SetActive(false);
	}
	
	public void presentBow()
	{
		bow.SetActive(true);
	}

	void Update()
	{
		if (_animationDidFinish)
		{
			// Each frame closes 4% of the remaining gap.
			cms.xOffset = Mathf.Lerp(cms.xOffset, 0.0f, 0.04f);
		}
	}
}
