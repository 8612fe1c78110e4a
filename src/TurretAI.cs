/*
 * Drives a turret that patrols its waypoints with forces on its Rigidbody2D, pausing at each,
 * until its TurretRadar reports the player. While the player is in sight it stops patrolling, aims
 * the radar at the bowman and pushes the bowman every 0.1 seconds through a self-repeating Invoke.
 * The powered property switches gravity, engine volume and the animator, and an unpowered turret
 * does not move itself. The engine sound is disabled while time is nearly stopped.
 */
using UnityEngine;

public class TurretAI : MonoBehaviour 
{
	public Transform turretRadar;
	public float pauseBetweenPoints;
	public float maxSpeed = 10f;
	public Vector2[] wayPoints;
	public float forceMultiplier;
	public bool hostile;
	public bool initialyPowered = true;
	
	Animator _animator;
	TurretRadar _radar;
	Rigidbody2D _rigidBody2D;
	
	/// <summary>
	/// Radar state of the last frame; a change switches the fire animation and starts or stops the
	/// pushing.
	/// </summary>
	bool _enemyWasInSight;
	int _currentPointIndex;
	/// <summary>
	/// Last patrol radar angle, 0 when heading left and 120 when heading right; compared so the
	/// angle is written only on a change.
	/// </summary>
	float _previousRotation;
	Vector3 _currentPosition;
	Vector3 _bowmanPosition;
	AudioSource _engineSound;
	
	bool _powered=true;
	/// <summary>
	/// False during the pause at a waypoint, until incrementIndex runs.
	/// </summary>
	bool _allowIndexIncrement=true;
	bool _soundEnabled = true;

	
	public bool powered
	{
		get
		{
			return this._powered;
		}
		
		set
		{
			this._powered = value;
			// The setter uses _animator and _engineSound, so it works only after Start has fetched
			// them; Start sets it after doing so.
			this._animator.SetBool("poweredOff", !value);
			if(this._powered)
			{
				// Powered turrets float; unpowered ones fall under gravity.
				this.GetComponent<Rigidbody2D>().gravityScale = 0;
				this._engineSound.volume = 0.324f;
			}
			else
			{
				this.GetComponent<Rigidbody2D>().gravityScale = 1;
				this._engineSound.volume = 0f;
				// The push stops with the power; powered again, updatePosition starts it anew while
				// the bowman is in sight.
				this.CancelInvoke("hitBowman");
				// Clearing the sight flag makes updatePosition start the fire and push again once
				// powered with the bowman in sight.
				this._enemyWasInSight = false;
				this._animator.SetBool("fire", false);
			}
		}
	}
	
	void Start()
	{
		this._animator = this.gameObject.GetComponent<Animator>();
		this._radar = this.turretRadar.GetComponent<TurretRadar>();
		this._rigidBody2D = this.GetComponent<Rigidbody2D>();
		this._radar.hostile = this.hostile;
		this._engineSound = this.gameObject.GetComponent<AudioSource>();
		if(!this.hostile)
		{
			this.turretRadar.gameObject.SetActive(false);
		}
		this.powered = this.initialyPowered;
	}
	
	void Update()
	{
		if(this.powered)
		{
			this.updatePosition();
		}
		
		// The sound is toggled only on a change, not every frame.
		if(Time.timeScale < 0.5f && this._soundEnabled)
		{
			this._soundEnabled=false;
			this._engineSound.enabled = false;
		}
		else if(Time.timeScale >= 0.5f && !this._soundEnabled)
		{
			this._soundEnabled=true;
			this._engineSound.enabled = true;
		}
	}
	
	private void setZRotationTo(float angle)
	{
		Vector3 euler = this.turretRadar.eulerAngles;
		euler.z = angle;
		this.turretRadar.eulerAngles = euler;
	}
	
	private float getAngleToBowman()
	{
		BowmanScript bowman = GameState.sharedInstance().bowman;
		this._bowmanPosition = bowman.transform.position;
		Vector2 direction = this._bowmanPosition - this._currentPosition;
		// Vector2.Angle is unsigned, 0 to 180 degrees from the left direction; the sign comes from
		// direction.y, so a bowman straight above gives 90, returned as -90.
		float angle = Vector2.Angle(direction,Vector2.right*-1);
		if(direction.y > 0)
		{
			return -angle;	
		}
		return angle;
	}
	
	private void updatePosition()
	{
		if(this.wayPoints.Length == 0)
		{
			return;
		}
		
		Vector3 localScale = this.transform.localScale;
		this._currentPosition = this.transform.position;
		Vector2 p = this.wayPoints[this._currentPointIndex];
		Vector2 distance = new Vector2(p.x - this._currentPosition.x, p.y - this._currentPosition.y);
		
		if(!this._radar.enemyInSight)
		{
			// Within 1 unit of the waypoint (squared distance below 1) one pause of
			// pauseBetweenPoints is scheduled, with the engine pitch lowered.
			if(distance.sqrMagnitude < 1f && this._allowIndexIncrement)
			{
				this._allowIndexIncrement = false;
				this._engineSound.pitch = 1f;
				this.Invoke("incrementIndex", this.pauseBetweenPoints);
			}
			
			if(distance.x > 0f && this._previousRotation == 0f)
			{
				this._previousRotation = 120f;
				this.setZRotationTo(this._previousRotation);
			}
			else if(distance.x < 0f && this._previousRotation == 120f)
			{
				this._previousRotation = 0f;
				this.setZRotationTo(this._previousRotation);
			}
			
			distance.Normalize();
			// While pausing only the vertical part of the force applies, keeping height without
			// moving on.
			if(this._allowIndexIncrement)
			{
				this._rigidBody2D.AddForce(distance*this.forceMultiplier);
			}
			else
			{
				this._rigidBody2D.AddForce(new Vector2(0f, distance.y)*this.forceMultiplier);
			}
			
			Vector2 velocity = this._rigidBody2D.velocity;
			// Only horizontal speed is clamped, to plus or minus maxSpeed.
			velocity.x = Mathf.Clamp(velocity.x,-1*this.maxSpeed,this.maxSpeed);
			this._rigidBody2D.velocity = velocity;
			// Scale x is -1 toward a waypoint on the right and 1 otherwise.
			localScale.x = (distance.x > 0)?-1:+1;
		}
		else
		{
			// In sight the radar aims at the bowman, 30 degrees less than the bowman's angle.
			float z = this.getAngleToBowman()-30;
			setZRotationTo(z);
			Vector3 d = this._bowmanPosition - this._currentPosition;
			localScale.x = (d.x > 0)?-1:1;
		}
		this.transform.localScale = localScale;
		
		if(this._enemyWasInSight != this._radar.enemyInSight)
		{
			this._enemyWasInSight = this._radar.enemyInSight;
			this._animator.SetBool("fire",this._enemyWasInSight);
			if(!this._enemyWasInSight)
			{
				// Losing sight restores the patrol radar angle; CancelInvoke with no name stops
				// every pending invoke, both the push loop and a waiting incrementIndex, so the
				// waypoint pause is re-armed.
				float z = (distance.x > 0)? 120:0;
				setZRotationTo(z);
				this.CancelInvoke();
				this._allowIndexIncrement = true;
			}
			else
			{
				// Gaining sight starts the repeating push.
				this.hitBowman();
			}
		}
	}
	
	public void powerOn()
	{
		// With one waypoint its x is moved to the turret's current x, so the turret heads straight
		// up or down toward it.
		if(this.wayPoints.Length == 1)
		{
			this.wayPoints[0].x = this.transform.position.x;
		}
		this.powered = true;
	}
	
	private void hitBowman()
	{
		// Applies a unit force toward the bowman position last read by getAngleToBowman, then
		// reschedules itself every 0.1 seconds until cancelled.
		Vector2 distance = this._bowmanPosition - this._currentPosition;
		distance.Normalize();
		GameState.sharedInstance().bowman.GetComponent<Rigidbody2D>().AddForce(distance);
		this.Invoke("hitBowman",0.1f);
	}

	private void incrementIndex()
	{
		this._engineSound.pitch = 1.3f;
		this._allowIndexIncrement = true;
		// Wraps to the first waypoint after the last.
		this._currentPointIndex = (this._currentPointIndex + 1)%this.wayPoints.Length;
	}
	
}
