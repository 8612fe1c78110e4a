/*
 * Turns touches and UI buttons into bowman actions for a level. Update picks one finger as the bow
 * finger, pulls the bow while it moves and releases it when that finger lifts, while a clean
 * two-finger pinch zooms the orthographic camera instead. Button handlers forward moves, jumps and
 * arrow choices to GameState's bowman and to the tutorial tips, and block the pressing touch from
 * becoming the bow finger. The didCompleteLevel and didFailLevel properties swap canvases, stop
 * the bowman and store the best time in PlayerPrefs.
 */
using UnityEngine;

public class TouchesScript : MonoBehaviour 
{
	#region Private wariables
	/// <summary>
	/// fingerId of the finger drawing the bow, or -1 while none is chosen.
	/// </summary>
	private int _bowTouchId = -1;
	private bool _didSaveTime = false;
	/// <summary>
	/// Set by button handlers so the touch that hit a button is not taken as the bow finger;
	/// cleared in the next frame that adds a finger.
	/// </summary>
	private bool _ignoreTouch = false;
	/// <summary>
	/// True for 0.3 seconds after the arrow menu opens or closes, during which no new bow finger is
	/// taken.
	/// </summary>
	private bool _animatingArrowsMenu = false;	
	/// <summary>
	/// Touch count of the last frame; a rise or fall against it shows fingers put down or lifted.
	/// </summary>
	private int _previousNrOfTouches;
	
	public GameObject pauseCanvas;
	public GameObject gameplayCanvas;
	public GameObject completedCanvas;
	public GameObject failedCanvas;
	
	public RectTransform arrowOptionsButton;
	public Animator arrowButtonsAnimator;
	/// <summary>
	/// The tutorial tips of the level, or null where it has none.
	/// </summary>
	public UITipsScript uiTips;
	
	public float orthoZoomSpeed = 0.01f;
	
	/// <summary>
	/// Fingers put down since the last lift while touches were allowed; pinchZoom needs exactly 2,
	/// so a pinch cannot begin with a button touch.
	/// </summary>
	private int _consecutiveCleanTouches=0;
	private bool _arrowsMenuIsVisible=false;
	private CameraMoveScript _cameraMoveScript;
	
	private bool _didCompleteLevel;
	private bool _didFailLevel;
	#endregion

	#region Properties
	[HideInInspector]
	public bool didCompleteLevel 
	{
		set
		{
			this._didCompleteLevel = value;
			
			// _didSaveTime limits the record check to once per level load.
			if(this._didCompleteLevel && !this._didSaveTime)
			{
				this._didSaveTime = true;
				float currentTime = Time.timeSinceLevelLoad;
				int levelIndex = GameState.sharedInstance().levelIndex+1;
				// Keys count from 1: levelIndex 2 gives "Level3".
				string key = "Level" + levelIndex.ToString();
				float bestTime = PlayerPrefs.GetFloat(key);
				
				// GetFloat returns 0 for a missing key, so 0 counts as no record and any time is
				// stored.
				if(bestTime > currentTime || bestTime == 0)
				{
					PlayerPrefs.SetFloat(key, currentTime);
				}
			}
			
			
			// Setting false leaves the canvases as they are.
			if(this._didCompleteLevel)
			{
				this.gameplayCanvas.SetActive(false);
				this.completedCanvas.SetActive(true);
				GameState.sharedInstance().bowman.moveInDirection(0);
			}
		}
		get
		{
			return this._didCompleteLevel;
		}
	}
	
	[HideInInspector]
	public bool didFailLevel 
	{
		set
		{
			this._didFailLevel = value;
			if(this._didFailLevel)
			{
				this.failedCanvas.SetActive(true);
				this.gameplayCanvas.SetActive(false);
				GameState.sharedInstance().bowman.moveInDirection(0);
			}
		}
		get
		{
			return this._didFailLevel;
		}
	}
	#endregion

	#region Standard Methods
	void Start()
	{
		//Check and init game state
		GameState.sharedInstance().resetGameState();
		// A level scene opened directly has no index yet; a name like "Level7" gives index 6, and
		// a non-numeric suffix makes int.Parse throw.
		if(GameState.sharedInstance().levelIndex == -1)
		{
			string curLevelName = Application.loadedLevelName;
			if(curLevelName.StartsWith("Level"))
			{
				string levelNumberStr = curLevelName.Substring(5);
				int levelNumberIndex = int.Parse(levelNumberStr);
				GameState.sharedInstance().levelIndex = levelNumberIndex-1;
			}
		}
		
		this._cameraMoveScript = Camera.main.GetComponent<CameraMoveScript>();
		if(this._cameraMoveScript == null)
		{
			Debug.Log ("no camera");
		}
		this.pauseCanvas.SetActive(false);
		this.failedCanvas.SetActive(false);
		this.completedCanvas.SetActive(false);
	}
	
	void Update()
	{
		// Pausing and both level endings set timeScale to 0, which stops all input handling here.
		if(Time.timeScale < 0.5f)
		{
			return;
		}
		
		//update arrow options button position
		BowmanScript bowman = GameState.sharedInstance().bowman;
		if(bowman != null)
		{
			Vector3 meshWorldPosition = bowman.transform.position;
			Vector3 meshScreenPosition = Camera.main.WorldToScreenPoint(meshWorldPosition);
			// Keeps the arrow options button over the bowman's screen position.
			this.arrowOptionsButton.position = meshScreenPosition;
		}
		
		bool isAllowingTouches = true;
		int nrOfTouches = Input.touches.Length;
		
		//new finger down
		if(this._ignoreTouch || this._animatingArrowsMenu)
		{
			isAllowingTouches = false;
		}
		
		if((nrOfTouches - this._previousNrOfTouches) > 0)
		{
			if(this._bowTouchId == -1 && isAllowingTouches)
			{
				// The newest finger is taken to be last in the touch array.
				Touch lastFinger = Input.GetTouch(nrOfTouches-1); 
				this._bowTouchId = lastFinger.fingerId;
			}
			
			if(isAllowingTouches)
			{
				this._consecutiveCleanTouches += nrOfTouches - this._previousNrOfTouches;
			}
			else
			{
				this._consecutiveCleanTouches = 0;
			}
			
			this._ignoreTouch=false;
		}
		
		//lifted up finger
		if((nrOfTouches - this._previousNrOfTouches) < 0)
		{
			// A lift resets the clean count; if the bow finger is no longer present the bow is
			// released by pulling with Vector2.zero.
			this._consecutiveCleanTouches = 0;
			
			bool foundTouchFinger = false;
			for(int i=0; i<Input.touches.Length; i++)
			{
				Touch touch = Input.touches[i];
				if(touch.fingerId == this._bowTouchId)
				{
					foundTouchFinger = true;
					break;
				}
			}
			
			if(!foundTouchFinger)
			{
				if(this._bowTouchId != -1)
				{
					// A true result from pullBowInDirection is reported to the tips as a bow
					// release.
					if(bowman.pullBowInDirection(Vector2.zero) && this.uiTips != null)
					{
						this.uiTips.didReleaseBow = true;
					}
				}
				this._bowTouchId = -1;
			}
		}
		
		this._previousNrOfTouches = nrOfTouches;
		
		bool didZoomCamera = false;
		// Pinching is only checked while the camera script reports didZoomIn.
		if(this._cameraMoveScript.didZoomIn)
		{
			didZoomCamera = pinchZoom();
		}
		
		// A zoom frame cancels the pull and forgets the bow finger, so a pinch never also shoots;
		// the return skips pulling this frame.
		if(didZoomCamera)
		{
			if(this.uiTips != null)
			{
				this.uiTips.didZoom = true;
			}
			if(this._bowTouchId != -1)
			{
				bowman.pullBowInDirection(Vector2.zero);
			}
			this._bowTouchId = -1;
			return;
		}
		
		
		if(this._bowTouchId != -1)
		{
			for(int i=0; i<Input.touches.Length; i++)
			{
				Touch touch = Input.touches[i];
				if(touch.fingerId == this._bowTouchId)
				{
					// Only moving fingers update the pull, passing the touch's screen position.
					if(touch.phase == TouchPhase.Moved)
					{
						bowman.pullBowInDirection(touch.position);
					}
					
					break;
				}
			}
		}
	}
	
	private bool pinchZoom()
    {
        // Needs two fingers on screen that both went down cleanly.
        if(Input.touchCount != 2 || this._consecutiveCleanTouches != 2)
		{
			return false;
		}
		
	    Touch touchZero = Input.GetTouch(0);
	    Touch touchOne = Input.GetTouch(1);
	
	    Vector2 touchZeroPrevPos = touchZero.position - touchZero.deltaPosition;
	    Vector2 touchOnePrevPos = touchOne.position - touchOne.deltaPosition;
	
	    float prevTouchDeltaMag = (touchZeroPrevPos - touchOnePrevPos).magnitude;
	    float touchDeltaMag = (touchZero.position - touchOne.position).magnitude;
		
	    // Previous finger distance minus current: spreading from 200 to 250 pixels gives -50, and
	    // times 0.01 the size shrinks by 0.5, zooming in.
	    float deltaMagnitudeDiff = prevTouchDeltaMag - touchDeltaMag;
		
		Camera.main.orthographicSize += deltaMagnitudeDiff * orthoZoomSpeed;
		// Clamped to 3.2 up to GameState's maxCameraSize; if that maximum is below 3.2 it wins,
		// since Min is applied last.
		Camera.main.orthographicSize = Mathf.Max(Camera.main.orthographicSize, 3.2F);
		Camera.main.orthographicSize = Mathf.Min(Camera.main.orthographicSize, GameState.sharedInstance().maxCameraSize);

		// Camera bounds depend on the size, so they are recomputed after every change.
		this._cameraMoveScript.setLimits();
		
		return true;
	}
	#endregion

	private void hideArrowsMenu()
	{
		if(this._arrowsMenuIsVisible)
		{
			this._arrowsMenuIsVisible = false;
			this.arrowButtonsAnimator.SetBool("showArrows",false);
		}
	}
	
	private void resetAnimatingArrowsMenu () 
	{
		this._animatingArrowsMenu = false;
	} 
	
	
	#region Interface Methods
	
	public void moveRight()
	{
		// Marks the pressing finger so Update does not take it for the bow.
		this._ignoreTouch = true;
		this.hideArrowsMenu();
		GameState.sharedInstance().bowman.moveInDirection(1);
		if(this.uiTips != null)
		{
			this.uiTips.didMoveRight = true;
		}
	}
	
	public void moveLeft()
	{
		this._ignoreTouch = true;
		this.hideArrowsMenu();
		GameState.sharedInstance().bowman.moveInDirection(-1);
		if(this.uiTips != null)
		{
			this.uiTips.didMoveLeft = true;
		}
	}
	
	public void pauseButtonDown()
	{
		this._ignoreTouch = true;
	}
	
	public void pauseButtonPressed()
	{
		// Stopping time also halts Update's input handling until resumeGame sets it back to 1.
		Time.timeScale = 0;
		GameState.sharedInstance().bowman.moveInDirection(0);
	}
	
	public void previewButtonDown()
	{
		this._ignoreTouch = true;
	}
	
	public void stopMoving()
	{
		GameState.sharedInstance().bowman.moveInDirection(0);
	}
	
	public void jump()
	{
		this._ignoreTouch = true;
		this.hideArrowsMenu();
		GameState.sharedInstance().bowman.jump();
		if(this.uiTips != null)
		{
			this.uiTips.didJump = true;
		}
	}
	
	public void goToLevels()
	{
		Time.timeScale = 1f;
		Application.LoadLevel("MainScene");
	}
	
	public void replayLevel()
	{
		Time.timeScale = 1f;
		string curLevelName = Application.loadedLevelName;
		Application.LoadLevel(curLevelName);
	}
	
	public void resumeGame()
	{
		Time.timeScale = 1f;
	}
	
	public void goToNextLevel()
	{
		Time.timeScale = 1f;
		
		// GetInt returns 0 for a missing key, so the end scene is checked while the flag is unset
		// or 0.
		int didShowGameEnd = PlayerPrefs.GetInt("didShowGameEnd");
		if(didShowGameEnd == 0)
		{
			bool isGameCompleted = GameState.sharedInstance().didCompleteAllLevels();
			if(isGameCompleted)
			{
				Application.LoadLevel("TheEnd");
				return;
			}
		}
		
		int nextLevelIndex = GameState.sharedInstance().levelIndex+1;
		// At the last level, or with no level count, play returns to MainScene; otherwise index 2
		// becomes 3 and "Level4" loads.
		if(nextLevelIndex == GameState.sharedInstance().nrOfLevels || GameState.sharedInstance().nrOfLevels == 0)
		{
			Application.LoadLevel("MainScene");
		}
		else
		{
			GameState.sharedInstance().levelIndex++;
			string curLevelName = "Level" + (GameState.sharedInstance().levelIndex+1);
			Application.LoadLevel(curLevelName);
		}
	}
	
	
	public void showArrowOptions()
	{
		// The first two levels never show the arrow menu unless all levels are unlocked.
		bool isSlowlyUnlockingArrows = GameState.sharedInstance().levelIndex == 0 || GameState.sharedInstance().levelIndex == 1;
		if(isSlowlyUnlockingArrows && !GameState.sharedInstance().shouldUnlockAllLevels)
		{
			return;
		}
		
		this._arrowsMenuIsVisible = true;
		this._animatingArrowsMenu = true;
		// resetAnimatingArrowsMenu lifts the input block after the 0.3-second animation.
		this.Invoke("resetAnimatingArrowsMenu", 0.3f);
		this.arrowButtonsAnimator.SetBool("showArrows",true);
	}
	
	public void didSelectArrowOption(int arrowOption)
	{
		this._arrowsMenuIsVisible = false;
		this._animatingArrowsMenu = true;
		this.Invoke("resetAnimatingArrowsMenu", 0.3f);
		this.arrowButtonsAnimator.SetBool("showArrows",false);
		// The option number is cast straight to ArrowType, so button values must match its
		// members.
		GameState.sharedInstance().bowman.setArrowType((BowmanScript.ArrowType)arrowOption);
	}
	
	public void bowDragStart()
	{
		
	}
	
	public void bowDraging(Vector2 v)
	{
		
	}
	
	public void bowDragEnd()
	{
		
	}
	
	
	#endregion
}
