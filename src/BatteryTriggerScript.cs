/*
 * Docks a battery wall that enters this trigger. Its arrows are destroyed and its body is made
 * kinematic so physics stops moving it. iTween then moves it to this object's position plus
 * batteryPositionOffset in 0.3 s and rotates it to (0, 0, batteryZRotation) in another 0.3 s. When
 * the rotation ends, iTween calls functionName on delegateObject. _theBattery carries the entering
 * object between these chained steps.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;

public class BatteryTriggerScript : MonoBehaviour 
{ 
	public Vector3 batteryPositionOffset;
	public float batteryZRotation;

	public GameObject delegateObject;
	public String functionName;

	private GameObject _theBattery;

	private void OnTriggerEnter2D(Collider2D other) 
	{
		WallScript theWall = other.GetComponent<WallScript>();
		// Any collider that is not a battery-type WallScript is ignored.
		if (theWall == null || theWall.type != WallScript.WallType.WallTypeBattery)
		{
			return;
		}

		theWall.destroyAllArrows();
		other.GetComponent<Rigidbody2D>().isKinematic = true;
		_theBattery = other.gameObject;
		moveInPlace();
	}

	private void moveInPlace()
	{
		// get in position
		Vector3 targetPosition = transform.position;
		targetPosition += batteryPositionOffset;
		// Once the move finishes, iTween calls rotateInPlace on this object by name.
		Hashtable moveAction = iTween.Hash("easeType", "linear", 
		                                   "time", 0.3d,
		                                   "x", targetPosition.x,
		                                   "y", targetPosition.y,
		                                   "z", targetPosition.z,
		                                   "onComplete", "rotateInPlace",
		                                   "onCompleteTarget", gameObject);
		iTween.MoveTo(_theBattery, moveAction);
	}

	private void rotateInPlace()
	{
		Hashtable rotateAction = iTween.Hash("easeType", "linear",
		                                     "time", 0.3d,
		                                     "x", 0,
		                                     "y", 0,
		                                     "z", batteryZRotation,
		                                     "onComplete", functionName,
		                                     "onCompleteTarget", delegateObject);
		iTween.RotateTo(_theBattery, rotateAction);
	}
}
