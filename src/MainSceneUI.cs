/*
 * Sets up the main menu. Start builds one button per level from a prefab, placing them in rows of
 * three and setting each button's lock, label and stars from the shared GameState and stored
 * prefs. It also restores the saved scroll and camera position. Update lights one random yellow
 * and one random green LED every half second. Button handlers pan the camera between the menu and
 * the level panel, open levels, and open external links.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class MainSceneUI : MonoBehaviour {

	private const string TWITTER_ADDRESS = "http://twitter.com/intent/tweet";
	private const string TWEET_LANGUAGE = "en";

	public SpriteRenderer[] yellowComputerLeds;
	public SpriteRenderer[] greenComputerLeds;
	private float _switchLightsInterval = 0.5f;//seconds
	private float _currentLightsTime;
	
	public int nrOfLevels;
	public Transform buttonsPanel;
	public Transform levelButtonPrefab;
	public ScientistScript scientist;
	public Transform targetPoint;
	private float _originalX;
	// Use this for initialization
	void Start () {
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		closeComputerLights();

		_originalX = Camera.main.transform.position.x;
		GameState.sharedInstance().nrOfLevels = nrOfLevels;
		// The flag is read here and then set to true, so the next load of this scene opens at the
		// level panel with the scientist turned toward it.
		if(GameState.sharedInstance().startMainSceneNearLevels)
		{
			Camera.main.transform.position = new Vector3(targetPoint.position.x, 0, -10);
			scientist.transform.position = new Vector3(4.29f, -1.5618f, 0);
			scientist.transform.eulerAngles = new Vector3(0, 180, 0);
		}
		GameState.sharedInstance().startMainSceneNearLevels = true;

		// Once level index 3 is completed, every level button is unlocked.
		GameState.sharedInstance().shouldUnlockAllLevels = GameState.sharedInstance().didCompleteLevel(3);
		
		Vector3 scale = new Vector3(1, 1, 1);
		Vector3 startLocation = new Vector3(55, -35, 0);
		Color greyColor = new Color(0.4f, 0.4f, 0.4f, 1f);
		for (int i=0;i<nrOfLevels;i++)
		{
			Transform button = Instantiate(levelButtonPrefab);
			button.SetParent(buttonsPanel);
			button.localScale = scale;
			button.localPosition = startLocation;
			button.name = "button" + i;

			Text txt = button.Find("Text").GetComponent<Text>();
			txt.text = string.Empty;
			Image lockImg = button.Find("Image").GetComponent<Image>();

			
			//set next positions
			if ((i+1)%3==0 && i > 0)
			{
				// Every third button (i = 2, 5, 8…) ends a row, so the next button starts back at
				// x=55, 60 units lower. Otherwise buttons step 100.25 to the right, giving columns
				// at 55, 155.25 and 255.5.
				startLocation.x = 55;
				startLocation.y = startLocation.y - 60;
			}
			else
			{
				startLocation.x += 100.25f;
			}
			
			//set lock state
			if (i == 0 || GameState.sharedInstance().shouldUnlockAllLevels) 
			{
				// Button 0 is always open.
				lockImg.enabled = false;
			}
			else
			{
				// Unless all levels are unlocked, button 2, for example, shows its lock until
				// didCompleteLevel(2) returns true.
				lockImg.enabled = !GameState.sharedInstance().didCompleteLevel(i);
			}


			//set the level text
			if(!lockImg.enabled)
			{
				txt.text = getTextForLevelAtIndex(i);
				lockImg.enabled = false;
			}
			
			
			//set stars
			string key = "cLevel" + i;
			// The stored value minus one is the star count. A missing key reads 0, which hides all
			// star icons. A stored 1 greys all three, and a stored 3 greys only lock3.
			int nrOfStars = PlayerPrefs.GetInt(key);
			nrOfStars -= 1;
			if (nrOfStars >= 0)
			{
				for (var j=nrOfStars+1;j<=3;j++)
				{
					string lockKey = "lock" + j;
					Image l = button.Find(lockKey).GetComponent<Image>();
					l.color = greyColor;
				}
			
			}
			else
			{
				for (var j=1;j<=3;j++)
				{
					string lockKey = "lock" + j;
					Transform t = button.Find(lockKey);
					t.gameObject.SetActive(false);
				}
				//move the text down
				RectTransform rt = txt.rectTransform;
				Vector2 anchorPos = rt.anchoredPosition;
				// Without stars, the label drops to y=-10 into the freed space.
				anchorPos.y = -10;
				rt.anchoredPosition = anchorPos;
			}

			//set button action
			Button btn = button.GetComponent<Button>();
			// A fresh copy of i is made for each iteration, so each listener captures its own
			// index rather than the single loop variable shared by all iterations.
			int index = i;
			btn.onClick.AddListener(() => {
				openLevelAtIndex(index);
			});
		}

		//set save scroll position
		Vector3 lPos = buttonsPanel.localPosition;
		// Restores the scroll position that openLevelAtIndex saved before loading a level.
		lPos.y = GameState.sharedInstance().levelsScrollOffset;
		buttonsPanel.localPosition = lPos;
	}

	// Update is called once per frame
	void Update () {
		// Elapsed time accumulates until it reaches the half-second interval, then resets to zero,
		// so the LEDs change only twice per second.
		_currentLightsTime += Time.deltaTime;
		if (_currentLightsTime < _switchLightsInterval)
		{
			return;
		}
		_currentLightsTime = 0;

		closeComputerLights();
		
		// The integer overload of Range excludes its upper bound, so any valid index can be drawn.
		int randomLightIndex = Random.Range(0, yellowComputerLeds.Length);
		yellowComputerLeds[randomLightIndex].enabled = true;

		randomLightIndex = Random.Range(0, greenComputerLeds.Length);
		greenComputerLeds[randomLightIndex].enabled = true;
	}

	void closeComputerLights()
	{
		for (int i=0;i<yellowComputerLeds.Length;i++)
		{
			SpriteRenderer r = yellowComputerLeds[i];
			r.enabled = false;
		}

		for (int i=0;i<greenComputerLeds.Length;i++)
		{
			SpriteRenderer r = greenComputerLeds[i];
			r.enabled = false;
		}
	}
	
	public void playPressed()
	{
		// The scientist walks to the same x that Start uses when the scene opens near the levels.
		moveTo(targetPoint.position.x);
		scientist.moveTo(4.29f);
	}
	
	public void backPressed()
	{
		// Returns the camera to the x recorded in Start.
		moveTo(_originalX);
		scientist.moveTo(0.91574f);
	}

	public void sendFeedbackBtnPressed()
	{
		Application.OpenURL("mailto:feedback@studio.example?subject=TinboyFeedback");
	}
	
	public void rateAppBtnPressed()
	{
		Application.OpenURL("market://details?id=com.zalrelin.tinboy");
	}
	
	private void moveTo(float x)
	{
		// While the camera already has a tween, the request is ignored, so repeated presses during
		// the two-second pan do nothing.
		iTween iT = Camera.main.gameObject.GetComponent<iTween>();
		if ( iT != null)
		{
			return;
		}
		Hashtable args = iTween.Hash("easeType", "linear", "time", 2, "x", x);
		iTween.MoveTo(Camera.main.gameObject, args);
	}
	
	public void openLevelAtIndex(int levelIndex)
	{
		// Buttons are found by the name given in Start. A locked button returns before any state
		// changes.
		Transform levelButton = buttonsPanel.FindChild("button" + levelIndex);
		Image lockImg = levelButton.Find("Image").GetComponent<Image>();
		if (lockImg.enabled)
		{
			//locked
			return;
		}
		//level is the index of the array
		GameState.sharedInstance().levelIndex = levelIndex;
		
		//show a loading text
		Text t = levelButton.Find("Text").GetComponent<Text>();
		t.text = "Loading...";
		t.fontSize = 36;

		// Saved so that Start can restore the list scroll on the next visit.
		GameState.sharedInstance().levelsScrollOffset = buttonsPanel.localPosition.y;

		// Index 0 opens the intro scene, which itself loads Level1. Any other index n loads
		// Level(n+1), so index 2 loads Level3.
		if (levelIndex == 0)
		{
			Application.LoadLevel("IntroScene");
		}
		else{
			string levelName = "Level" + (levelIndex + 1);
			Application.LoadLevel(levelName);
		}
	}
	
	private string getTextForLevelAtIndex(int index)
	{
		// Labels are one-based, so index 0 is shown as "Level 1".
		index = index + 1;
		string text = "Level " + index;
		return text;
	}
	
	public void shareToTwitter()
	{
		string txt = "I just played 'Bowman' and I think it's nice. You can download it from the iOS App Store and Google Play.";
		// The text and the language are URL-escaped before being appended as query parameters.
		Application.OpenURL(TWITTER_ADDRESS +
		                    "?text=" + WWW.EscapeURL(txt) +
		                    "&lang=" + WWW.EscapeURL(TWEET_LANGUAGE));
	}

	public void openFacebookPage()
	{
		Application.OpenURL("https://www.facebook.com/pages/ExampleStudio/100000000000000");
	}
}
