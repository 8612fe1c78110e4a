/*
 * Plays the ending. It records that the end was shown and walks the robot into place after a
 * one-second delay. The message scroll starts when the robot arrives. When scrolling ends, manual
 * scrolling is unlocked, the main-menu button appears, and both characters walk off to the right.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class EndScript : MonoBehaviour {

	public ScientistScript creator;
	public BowmanScript robot;
	public ScrollRect messagesScroll;
	public Animator scrollAnimator;
	public Text mainMenuBtnText;

	// Use this for initialization
	void Start () {
		PlayerPrefs.SetInt("didShowGameEnd", 1);
		Invoke("step1", 1);
	}

	void step1()
	{
		robot.legsAnimator.SetBool("walk", true);
		robot.handsAnimator.SetBool("walk", true);
		// onComplete names step1Complete on this object, so the walk animation stops and the
		// scroll starts only after the one-second move ends.
		Hashtable args = iTween.Hash("easeType", "linear", "time", 1f, "x", -0.24d, "onComplete", "step1Complete", "onCompleteTarget", gameObject);
		iTween.MoveTo(robot.gameObject, args);
	}
	
	public void step1Complete()
	{
		robot.legsAnimator.SetBool("walk", false);
		robot.handsAnimator.SetBool("walk", false);
		scrollAnimator.SetBool("startScrolling", true);
	}

	public void messageScrollEnd()
	{
		scrollAnimator.enabled = false;
		messagesScroll.vertical = true;
		// The text's parent object is shown, not the text alone.
		mainMenuBtnText.gameObject.transform.parent.gameObject.SetActive(true);

		float moveTime = 8;
		float targetXLocation = 20;

		// With a gap of 3, the robot ends at x=17, three units short of the scientist's target.
		float distanceFromCreator = Mathf.Abs(creator.transform.position.x - robot.transform.position.x);
		creator.moveToTime(targetXLocation, moveTime);

		robot.legsAnimator.SetBool("walk", true);
		robot.handsAnimator.SetBool("walk", true);
		Hashtable args = iTween.Hash("easeType", "linear", "time", moveTime, "x", (targetXLocation - distanceFromCreator));
		iTween.MoveTo(robot.gameObject, args);
	}
	
	public void mainMenuBtnPressed()
	{
		mainMenuBtnText.text = "Loading...";
		Application.LoadLevel("MainScene");
	}
}
