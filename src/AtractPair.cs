/*
 * Pairs two objects with an attraction force of 200 for 6 seconds; a one-shot System.Timers timer
 * sets effectEnded when that time is up.
 */
using UnityEngine;
using System.Timers;

public class AtractPair
{
	public GameObject object1;
	public GameObject object2;

	public float atractForce = 200;
	public bool effectEnded;

	private Timer _timer;

	public AtractPair(GameObject obj1, GameObject obj2)
	{
		object1 = obj1;
		object2 = obj2;

		effectEnded = false;

		_timer = new Timer(6.0 * 1000);
		_timer.AutoReset = false;
		// Elapsed is raised on a thread-pool thread rather than Unity's main thread; the handler
		// only sets the flag.
		_timer.Elapsed += endEffect;
		_timer.Start();
	}

	private void endEffect(object source, ElapsedEventArgs e)
	{
		effectEnded = true;
	}

	~AtractPair()
	{
		_timer.Dispose();
	}
}
