using UnityEngine;

/// <summary>
/// The game's shared state. A plain object, not a script, so it lives across scene loads.
/// </summary>
public class GameState
{
	private static GameState _sharedInstance;

	public BowmanScript bowman;
	public float maxCameraSize;
	public int collectedChips;
	/// <summary>
	/// -1 until a level is chosen; a level scene started on its own takes it from its name.
	/// </summary>
	public int levelIndex = -1;
	public int nrOfLevels;
	public bool startMainSceneNearLevels;
	public bool shouldUnlockAllLevels;
	public float levelsScrollOffset;

	public static GameState sharedInstance()
	{
		if(_sharedInstance == null)
		{
			_sharedInstance = new GameState();
		}
		return _sharedInstance;
	}

	/// <summary>
	/// The level's own counts start again; bowman and levelIndex are kept.
	/// </summary>
	public void resetGameState()
	{
		this.collectedChips = 0;
	}

	/// <summary>
	/// Saved as chips+1, so 0 means never completed; the best result is kept.
	/// </summary>
	public void saveChips()
	{
		string key = "cLevel" + this.levelIndex;
		int value = this.collectedChips + 1;
		if(value > PlayerPrefs.GetInt(key))
		{
			PlayerPrefs.SetInt(key, value);
		}
	}

	/// <summary>
	/// level is 1-based: true once "Level" + level holds a best time.
	/// </summary>
	public bool didCompleteLevel(int level)
	{
		return PlayerPrefs.GetFloat("Level" + level) > 0;
	}

	/// <summary>
	/// False while no level count is known, as in a level scene started on its own.
	/// </summary>
	public bool didCompleteAllLevels()
	{
		for(int i=1; i<=this.nrOfLevels; i++)
		{
			if(!this.didCompleteLevel(i))
			{
				return false;
			}
		}
		return this.nrOfLevels > 0;
	}
}
