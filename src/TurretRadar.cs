/*
 * Sets enemyInSight while hostile when a player-layer collider enters or leaves this trigger;
 * TurretAI reads the flag every powered frame.
 */
using UnityEngine;

public class TurretRadar : MonoBehaviour 
{
	[HideInInspector]
	public bool enemyInSight;
	[HideInInspector]
	public bool hostile = true;
	
	void OnTriggerEnter2D(Collider2D other)
	{
		if(other.gameObject.layer != 9 || !this.hostile) //LayerPlayer
		{
			return;
		}
		this.enemyInSight = true;
	}
	
	void OnTriggerExit2D (Collider2D other)
	{
		if(other.gameObject.layer != 9 || !this.hostile) //LayerPlayer
		{
			return;
		}
		this.enemyInSight = false;
	}
}
