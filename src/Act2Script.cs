/*
 * When the scroll ends, stops the scroll animator and walks the scientist and the robot to the
 * right together over eight seconds.
 */
using UnityEngine;
using System.Collections;

public class Act2Script : MonoBehaviour {

	public ScientistScript creator;
	public BowmanScript robot;
	public Animator scrollAnimator;
	
	// Use this for initialization
	void Start () {
		scrollAnimator.SetBool("startScrolling", true);
	}

	public void messageScrollEnd()
	{
		scrollAnimator.enabled = false;
		float moveTime = 8;
		float targetXLocation = 20;
		
		float distanceFromCreator = Mathf.Abs(creator.transform.position.x - robot.transform.position.x);
		creator.moveToTime(targetXLocation, moveTime);
		
		robot.legsAnimator.SetBool("walk", true);
		robot.handsAnimator.SetBool("walk", true);
		// The robot's target is 20 minus its current gap to the scientist: with a gap of 3 it ends
		// at x=17, three units short of the scientist's target.
		Hashtable args = iTween.Hash("easeType", "linear", "time", moveTime, "x", (targetXLocation - distanceFromCreator));
		iTween.MoveTo(robot.gameObject, args);
	}
}
