/*
 * Runs one arrow's lifecycle: setting fired starts periodic removal checks and turns on the tail
 * collider, Update destroys a flying arrow left off-screen too long and records its last angle and
 * position, and setting didHit plays the impact sound and animation. armBomb drives a
 * self-rescheduling countdown through Invoke that ends in an explosion pushing nearby bodies.
 * preventBreak pulls the next chain link back within reach. Start fetches the audio sources and
 * the body, so didHit, armBomb and the collision handler rely on it having run; sound slots 0, 1
 * and 2 serve the hit, the bomb tick and the layer 12 contact.
 */
using UnityEngine;

public class ArrowScript : MonoBehaviour 
{
	public Transform explosionPrefab;
	public Animator _hitAnimator;

	[HideInInspector]
	public bool ignoreHitPointDistance = false;

	private bool _didHit = false;
	private bool _fired = false;

	[HideInInspector]
	public BowmanScript.ArrowType arrowType;

	public SpriteRenderer arrowRenderer;
	public SpriteRenderer[] arrowTypeMarks;

	public Collider2D arrowTail;

	[HideInInspector]
	public bool didHit
	{
		get
		{
			return _didHit;
		}

		set
		{

			_didHit = value;

			if (_didHit)
			{
				_sounds[0].Play();
				_hitAnimator.SetBool("hit", true);
			}
		}
	}

	[HideInInspector]
	public bool fired
	{
		get
		{
			return _fired;
		}
		
		set
		{
			if (value)
			{
				// The check runs 8 seconds later and reschedules itself for as long as the arrow
				// is fired and unhit.
				Invoke("checkIfArrowShouldBeRemovedFromGame", _removeAfterStillFor);
				arrowTail.enabled = true;
			}

			_fired = value;
		}
	}

	[HideInInspector]
	public bool bombIsArmed;

	[HideInInspector]
	public Transform nextLink;

	private float _maxSpace;
	private float _maxDistance;

	private float _removeAfterStillFor = 8.0f;
	private float _timeSpentUnrendered;
	private int _bombTicks = 8;

	// for destructible walls
	[HideInInspector]
	public float previousZAngle;

	[HideInInspector]
	public Vector3 previousPosition;

	[HideInInspector]
	public bool sittingOn;

	private AudioSource[] _sounds;
	private Rigidbody2D _rigidBody2D;
	private bool _didHitStone;


	private void Start()
	{
		_fired = false;
		_maxSpace = 0.17000002f;
		_maxDistance = 0.4f;
		_sounds = gameObject.GetComponents<AudioSource>();
		_rigidBody2D = GetComponent<Rigidbody2D>();
	}

	private void Update()
	{
		if (_fired && !didHit)
		{
			// destroy arrow if it's unrendered for 4 seconds
			if (!arrowRenderer.isVisible) 
			{
				_timeSpentUnrendered += Time.deltaTime;
				if (_timeSpentUnrendered >= 4.0f) 
				{
					Destroy(gameObject);
				}
			}
			else 
			{
				_timeSpentUnrendered = 0.0f;
			}

			// for detructible walls
			previousZAngle = transform.eulerAngles.z;

			// for detructible walls
			previousPosition = transform.position;
		}
	}

	private void checkIfArrowShouldBeRemovedFromGame()
	{
		if (_rigidBody2D == null)
		{
			return;
		}

		// An exact zero comparison: only a body fully at rest is removed, and anything still
		// moving waits another 8 seconds.
		if (_rigidBody2D.velocity.Equals(Vector2.zero) && _fired && !didHit)
		{
			Destroy(gameObject);
		}
		else if (_fired && !didHit)
		{
			Invoke("checkIfArrowShouldBeRemovedFromGame", _removeAfterStillFor);
		}
	}

	public void setType(BowmanScript.ArrowType type)
	{
		if (!bombIsArmed)
		{
			arrowTypeMarks[1].enabled = false;
		}

		arrowType = type;
	}

	public void changeTypeTo(BowmanScript.ArrowType type)
	{
		arrowType = type;

		if (!bombIsArmed)
		{
			arrowTypeMarks[1].enabled = false;
		}
	}

	public void armBomb()
	{
		SpriteRenderer bombMarkRenderer = arrowTypeMarks[1];
		bombIsArmed = true;

		// Each call before zero decrements the counter, toggles the bomb mark and re-invokes
		// itself 0.25 s later, so starting from 8 ticks the explosion comes on the ninth call,
		// about 2 seconds after the first.
		if (_bombTicks == 0)
		{
			// explode the bomb
			float explosionRadius = 1.66f;
			
			Collider2D[] colliders = Physics2D.OverlapCircleAll (transform.position, explosionRadius);
			Vector3 explosionLocation = bombMarkRenderer.gameObject.transform.position;
			
			foreach (Collider2D hit in colliders) 
			{
				Rigidbody2D rb = hit.GetComponent<Rigidbody2D>();
				// Objects without a Rigidbody2D, and kinematic bodies, are left alone.
				if (rb == null || rb.isKinematic)
				{
					continue;
				}

				// The push runs from the bomb mark out to each object, not from the arrow's origin
				// where the overlap circle is centred.
				Vector3 direction = hit.gameObject.transform.position - explosionLocation;
				direction.Normalize();
				float relativeSpeed = 1.0f;

				BowmanScript bowmanAtHit = hit.GetComponent<BowmanScript>();
				if (bowmanAtHit != null)
				{
					bowmanAtHit.damperSpeed = 1.0f;

					relativeSpeed = 20.0f;
				}
				else
				{
					ArrowScript arrowAtHit = hit.GetComponent<ArrowScript>();
					if (arrowAtHit != null)
					{
						relativeSpeed = 30.0f;
					}
					else
					{
						relativeSpeed = 30.0f;
					}
				}

				// Velocity is replaced, not added: a bowman leaves at 20 units/s and everything
				// else at 30, whatever it was doing before.
				direction *= relativeSpeed;
				
				rb.velocity = direction;
			}

			Transform explosionTransform = Instantiate(explosionPrefab);
			
			// set the position of the explosion
			explosionTransform.position = arrowTypeMarks[1].transform.position;

			AudioSource explosionSound = explosionTransform.GetComponent<AudioSource>();
			explosionSound.Play();

			Animator explosionAnimator = explosionTransform.GetComponent<Animator>();
			explosionAnimator.enabled = true;
			
			Destroy(gameObject);
		}
		else 
		{
			_bombTicks--;
			bombMarkRenderer.enabled = !bombMarkRenderer.enabled;
			// The tick sound plays only when the mark turns on, so on every other tick.
			if (bombMarkRenderer.enabled)
			{
				_sounds[1].Play();
			}

			Invoke("armBomb", 0.25f);
		}
	}

	public void preventBreak()
	{
		if (nextLink == null)
		{
			return;
		}

		// A point half a unit behind the arrow along its local x axis, where the next link should
		// hang.
		Vector2 position = transform.TransformPoint(new Vector2(-0.5f, 0.0f));
		Vector2 nextLinkPosition = nextLink.TransformPoint(Vector2.zero);
		Vector2 delta = position - nextLinkPosition;

		float distanceToLast = delta.sqrMagnitude;
		// _maxSpace is a squared distance (about 0.41 units); e.g. a link 1 unit away gives 1.0 >
		// 0.17, so it is snapped to 0.4 units from that point along the same line, with z forced
		// to 0.
		if (distanceToLast > _maxSpace)
		{
			Vector2 offset = -delta;
			offset.Normalize();
			offset *= _maxDistance;
			
			nextLink.position = new Vector3(position.x + offset.x, position.y + offset.y, 0); 
		}	
	}

	public void debugAtPoint(Vector3 point)
	{
		arrowTypeMarks[1].enabled = true;
		arrowTypeMarks[1].transform.position = point;
	}

	private void OnCollisionEnter2D(Collision2D other)
	{
		// Only the first contact with a layer 12 object plays the sound; later contacts are
		// ignored.
		if (other.gameObject.layer != 12 ||
		    _didHitStone)
		{
			return;
		}

		_didHitStone = true;
		_sounds[2].Play();
	}
}
