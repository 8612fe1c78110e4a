/*
 * Steps a level's tutorial through its tip panels, one shown at a time. Each property setter
 * records an action and advances tipIndex only if the step before it is current, so actions done
 * early are stored but do not skip steps. A ladder hint blinks from the bow release until
 * didLadder hides it.
 */
using UnityEngine;
using System.Collections;

public class UITipsScript : MonoBehaviour 
{
	private GameObject[] _panelTips;
	private bool _didMoveLeft;
	private bool _didMoveRight;
	private bool _didJump;
	private bool _didZoom;
	private bool _didReleaseBow;
	private bool _didLadder;
	[HideInInspector]
	public int tipIndex;
	
	private GameObject _ladderTip;
	
	[HideInInspector]
	public bool didMoveLeft
	{
		set
		{
			this._didMoveLeft = value;
			// Both directions must be done while the first tip shows, in any order, before tip 1
			// appears.
			if(this._didMoveLeft && this._didMoveRight && this.tipIndex == 0)
			{
				this.tipIndex = 1;
				this.showTipAtIndex(1);
			}
		}
		get
		{
			return this._didMoveLeft;
		}
	}
	
	[HideInInspector]
	public bool didMoveRight
	{
		set
		{
			this._didMoveRight = value;
			if(this._didMoveLeft && this._didMoveRight && this.tipIndex == 0)
			{
				this.tipIndex = 1;
				this.showTipAtIndex(1);
			}
		}
		get
		{
			return this._didMoveRight;
		}
	}
	
	[HideInInspector]
	public bool didJump
	{
		set
		{
			this._didJump = value;
			if(this._didJump && this.tipIndex == 1)
			{
				this.tipIndex = 2;
				this.showTipAtIndex(2);
			}
		}
		get
		{
			return this._didJump;
		}
	}
	
	[HideInInspector]
	public bool didZoom
	{
		set
		{
			this._didZoom = value;
			if(this._didZoom && this.tipIndex == 2)
			{
				// From here tipIndex runs one ahead of the shown panel: 4 shows panel 3, 5 shows 4
				// and 6 shows 5.
				this.tipIndex = 4;
				this.showTipAtIndex(3);
			}
		}
		get
		{
			return this._didZoom;
		}
	}
	
	[HideInInspector]
	public bool didReleaseBow
	{
		set
		{
			this._didReleaseBow = value;
			if(this._didReleaseBow && this.tipIndex == 4)
			{
				this.tipIndex = 5;
				this.showTipAtIndex(4);
				
				this._ladderTip.SetActive(true);
				// The ladder hint fades to transparent and back each second until didLadder
				// removes the tween.
				Hashtable animArgs = iTween.Hash("easeType", "linear", "time", 1, "loopType", "pingPong","alpha",0);
				iTween.FadeTo(this._ladderTip, animArgs);
				
			}
		}
		get
		{
			return this._didReleaseBow;
		}
	}
	
	[HideInInspector]
	public bool didLadder
	{
		set
		{
			this._didLadder = value;
			if(this._didLadder && this.tipIndex == 5)
			{
				this.tipIndex = 6;
				this.showTipAtIndex(5);	
				iTween anim = this._ladderTip.GetComponent<iTween>();
				// Destroying the iTween component stops the looping fade before the hint is
				// hidden.
				Object.Destroy(anim);
				this._ladderTip.SetActive(false);
			}
		}
		get
		{
			return this._didLadder;
		}
	}
	
	private void showTipAtIndex(int index)
	{
		for(int i=0; i<this._panelTips.Length; i++)
		{
			GameObject tip = this._panelTips[i];
			
			// Order comes from the digits after the third character of the name, counted from 1,
			// so "Tip3" becomes index 2; an index no panel has hides them all.
			int panelIndex = int.Parse(tip.name.Substring(3));
			panelIndex--;
			
			if(panelIndex == index)
			{
				tip.SetActive(true);
			}
			else
			{
				tip.SetActive(false);
			}
		}
	}
	
	void Start () 
	{
		// FindGameObjectsWithTag returns only active objects, so the panels are collected before
		// all but the first are hidden, and the ladder hint is found before being deactivated.
		this._panelTips = GameObject.FindGameObjectsWithTag("MovingPlatform");
		this.showTipAtIndex(0);
		this._ladderTip = GameObject.FindGameObjectWithTag("Respawn");
		this._ladderTip.SetActive(false);
	}
	
	private void endLevel1Tips()
	{
		this.tipIndex = 7;
		this.showTipAtIndex(7);
	}
}
