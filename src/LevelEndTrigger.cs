/*
 * Ends the level the first time a player-layer collider enters: time stops and the
 * GameController's TouchesScript is marked failed or completed, and completion also saves chips.
 */
using UnityEngine;

public class LevelEndTrigger : MonoBehaviour 
{
	public bool triggerLose = false;
	/// <summary>
	/// Set on the first player entry so every later entry returns early.
	/// </summary>
	private bool _didTrigger = false;
	
	void OnTriggerEnter2D(Collider2D other)
	{
		if(this._didTrigger)
		{
			return;
		}
		
		if(other.gameObject.layer == 9) //LayerPlayer
		{
			this._didTrigger = true;
			Time.timeScale = 0;
			
			GameObject controller = GameObject.FindGameObjectWithTag("GameController");
			var scriptController = controller.GetComponent<TouchesScript>();
					
			if(this.triggerLose)
			{
				//lose scenario
				scriptController.didFailLevel = true;
			}
			else
			{	
				//completed scenario
				scriptController.didCompleteLevel = true;
				
				GameState.sharedInstance().saveChips();
			}
		}
	}
}
