/*
 * Moves non-player objects that enter the trigger to teleportPoint, zeroing their spin and z
 * rotation and setting velocity to zero or velocityVector. Only WallScript objects, whose arrows
 * are destroyed first, and non-kinematic layer-12 bodies are handled.
 */
using UnityEngine;

public class TeleportScript : MonoBehaviour 
{
	public Transform teleportPoint;
	public bool applyVelocity=false;
	public Vector2 velocityVector = Vector2.zero;
	
	void OnTriggerEnter2D(Collider2D other)
	{
		if(other.gameObject.layer == 9)  //LayerPlayer
		{
			return;
		}
		
		WallScript wallScript = other.GetComponent<WallScript>();
		Rigidbody2D otherRigidBody = other.GetComponent<Rigidbody2D>();
		
		bool isDynamicWall = other.gameObject.layer == 12  && otherRigidBody != null && !otherRigidBody.isKinematic;
		
		if(wallScript != null)
		{
			wallScript.destroyAllArrows();
		}
		else if(!isDynamicWall)
		{
			return;
		}
		
		// A WallScript object without a Rigidbody2D has its arrows cleared but is not moved.
		if(otherRigidBody != null)
		{
			if(this.applyVelocity)
			{
				otherRigidBody.velocity = this.velocityVector;
			}
			else
			{
				otherRigidBody.velocity = Vector2.zero;
			}
			otherRigidBody.angularVelocity = 0f;
			other.transform.position = this.teleportPoint.position;
			Vector3  euler = other.transform.eulerAngles;
			euler.z = 0f;
			other.transform.eulerAngles = euler;
		}
	}
}
