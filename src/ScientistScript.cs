/*
 * Animates a character that blinks and glances aside on randomized timers, and walks it to an x
 * position with iTween. Blinking and glancing each reschedule themselves through Invoke, forming
 * two independent loops. Starting a walk cancels every pending Invoke, and completedWalk restarts
 * both loops when the tween finishes.
 */
using UnityEngine;
using System.Collections;

public class ScientistScript : MonoBehaviour {

	public SpriteRenderer eyesClosed;
	public Transform head;
	public bool turnHead = true;

	private Animator _animator;
	// Use this for initialization
	void Start () {
		_animator = gameObject.GetComponent<Animator>();
		eyesClosed.enabled = false;
		Invoke("closeEyes", 1f);
		if (turnHead)
		{
			Invoke("lookAway", 1.5f);
		}
	}

	void closeEyes()
	{
		eyesClosed.enabled = true;
		// The eyes stay shut for 0.3 s; openEyes then schedules the next blink 1 to 5 s later.
		Invoke("openEyes", 0.3f);
	}

	void openEyes()
	{
		eyesClosed.enabled = false;

		float closeAfterTime = UnityEngine.Random.Range(1f, 5f);
		Invoke("closeEyes", closeAfterTime);
	}
	
	void lookStraight()
	{
		head.transform.localEulerAngles = Vector3.zero;
		float lookAwayAfterTime = UnityEngine.Random.Range(3f, 5f);
		Invoke("lookAway", lookAwayAfterTime);
	}

	void lookAway()
	{
		int rand = UnityEngine.Random.Range(0,6);
		// Draws 0 to 5, with even odds: 3 to 5 tilts the head to −13°, and 0 to 2 tilts it to
		// +13°.
		rand = rand > 2 ? -13 : 13;
		Vector3 euler = new Vector3(0, 0, rand);
		head.transform.localEulerAngles = euler;
		Invoke("lookStraight", 1f);
	}

	public void moveTo(float x)
	{
		moveToTime(x, 2);
	}

	public void moveToTime(float x, float time)
	{
		iTween iT = gameObject.GetComponent<iTween>();
		// A walk already in progress blocks a new one, so this call is dropped rather than queued.
		if ( iT != null)
		{
			return;
		}
		CancelInvoke();
		head.transform.localEulerAngles = Vector3.zero;
		Hashtable args = iTween.Hash("easeType", "linear", "time", time, "x", x, "onComplete", "completedWalk", "onCompleteTarget", gameObject);
		iTween.MoveTo(gameObject, args);
		// Turns the character 180° around y when walking right, and to 0° when walking left or
		// standing still.
		if (x > transform.position.x)
		{
			transform.eulerAngles = new Vector3(0, 180, 0);
		}
		else
		{
			transform.eulerAngles = Vector3.zero;
		}
		_animator.SetBool("walk", true);
	}

	public void completedWalk()
	{
		_animator.SetBool("walk", false);
		eyesClosed.enabled = false;
		Invoke("closeEyes", 1f);
		if (turnHead)
		{
			Invoke("lookAway", 1.5f);
		}
	}

	void OnDestroy()
	{
		CancelInvoke();
	}
}
