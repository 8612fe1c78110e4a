using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
public class WallScript : MonoBehaviour
{
	public enum WallType
	{
		WallTypeNomal=0,
		WallTypeBattery=1,
		WallTypeRotor=2,
		WallTypePlatform=3,
		WallTypeGearedPlatform=4
	}

	public WallScript.WallType type;
	public bool startAnimationOnPlay;
	public float rotationSpeed = 1f; /// animation speed ( in seconds)
	public float arrowForceMultiplier; /// when the arrow hits the wall, for moving walls, move the wall away
	public bool loop = true;
	public bool pingPongAnimate = true; /// animate from point a to b and backwards or start from the same place AKA animate
	
	private float _gearedSearchRadius;
	private int _wallMask;
	public float gearsForceMultiplier = 1f;
	private Collider2D[] _nearColliders = new Collider2D[4];

	public float rotations; /// for rotor: the additional rotation
	public Vector2 platformVector; /// for platform, the direction of movement
	public float platformMoveTime; /// for platform, the time needed to move on his vector
	public int gearSpeed;
	public float gearHight;
	public bool changeDirection;
	private float _180RotationTime;
	
	private List<GameObject> _arrows = new List<GameObject>();
	
	private Vector3 _previousPosition;
	private float _previousZAngle;
	private bool _isKinematic;
	private Rigidbody2D _rigidBody2D;
	
	// Use this for initialization
	void Start () 
	{
		_rigidBody2D = GetComponent<Rigidbody2D>();
		// With no body or a kinematic body the wall is moved only by iTween, so Update skips the
		// frame snapshot and the velocity logic.
		if (_rigidBody2D == null || _rigidBody2D.isKinematic)
		{
			_isKinematic = true;
		}
		
		_wallMask = 1 << LayerMask.NameToLayer("Wall");
		
		//get the trigger radius for geared platforms
		CircleCollider2D[] colliders = gameObject.GetComponents<CircleCollider2D>();
		// The first enabled trigger circle only supplies the gear search radius and is then
		// disabled so it raises no trigger events. If there is none the radius stays 0 and the
		// search is off.
		for (int i=0;i<colliders.Length;i++)
		{
			CircleCollider2D c = colliders[i];
			if (c.isTrigger && c.enabled)
			{
				_gearedSearchRadius = c.radius;
				c.enabled = false;
				break;
			}
		}
		
		//if start on start
		if (startAnimationOnPlay == true && type != WallScript.WallType.WallTypeGearedPlatform)
		{
			startAnimation();
		}
	}
	
	// Update is called once per frame
	void Update () 
	{
		if (_isKinematic)
		{
			// only animate for riks body
			return;
		}
		// Position and angle at the start of the frame are kept so OnCollisionEnter2D can roll the
		// wall back to where the arrow met it.
		_previousPosition = transform.position;
		_previousZAngle = transform.eulerAngles.z;

		//look for neare geared platforms
		if (_gearedSearchRadius > 0)
		{
			//add all colliders whitch are related to the projector
			int nearCollidersSize = Physics2D.OverlapCircleNonAlloc(_previousPosition, _gearedSearchRadius, _nearColliders, _wallMask);
			for (var i=0;i<nearCollidersSize;i++)
			{
				Collider2D c = _nearColliders[i];
				if (c.gameObject == gameObject)
				{
					continue;
				}
				
				WallScript script =  c.gameObject.GetComponent<WallScript>();
				// Only a geared platform that is running drives this body. The first one found
				// sets horizontal velocity, e.g. gearSpeed 2 and multiplier 1.5 give x = -3.
				// Vertical velocity is left as it was.
				if (script != null && script.type == WallScript.WallType.WallTypeGearedPlatform && script.startAnimationOnPlay)
				{
					Vector2 v = _rigidBody2D.velocity;
					v.x = -script.gearSpeed * gearsForceMultiplier;
					_rigidBody2D.velocity = v;
					break;
				}
			}
		}
	}
	
	public void startAnimation()
	{
		// Set here too so neighbours' Update sees a geared platform as running.
		startAnimationOnPlay = true;
		if (type == WallScript.WallType.WallTypeRotor)
		{
			string loopType = loop ? "loop" : "none";
			// rotations goes to RotateBy as z, which iTween reads in full turns, not degrees.
			Hashtable args = iTween.Hash("easeType", "linear", "time", rotationSpeed, "loopType", loopType, "x", 0, "y", 0, "z", rotations);
			iTween.RotateBy(gameObject, args);
		}
		else if(type == WallScript.WallType.WallTypePlatform)
		{
			string loopType = pingPongAnimate ? "pingPong" : "none";
			Hashtable args = iTween.Hash("easeType", "linear", "time", platformMoveTime, "loopType", loopType, "x", platformVector.x, "y", platformVector.y);
			iTween.MoveBy(gameObject, args);
		}
		else if (type == WallScript.WallType.WallTypeGearedPlatform)
		{
			// Time for a half turn is 5/gearSpeed, e.g. gearSpeed 2 gives 2.5 s. gearSpeed must be
			// nonzero.
			_180RotationTime = (360f * 5) / (360f * gearSpeed);
			gearToNextStep();
		}
	}
	
	void OnDestroy()
	{
		// Removing the tween also stops onComplete callbacks from reaching this object. A geared
		// platform's tweens run on its parent.
		_arrows.Clear();
		//stop all motion
		GameObject tweened = type == WallScript.WallType.WallTypeGearedPlatform ? transform.parent.gameObject : gameObject;
		iTween iT = tweened.GetComponent<iTween>();
		if (iT != null)
		{
			Destroy(iT);
		}
	}
	
	public void addArrow(GameObject arrow)
	{
		ArrowScript arrowScript = arrow.GetComponent<ArrowScript>();
		// Bomb arrows are armed only once they are stuck.
		if (arrowScript.arrowType == BowmanScript.ArrowType.ArrowTypeBomb)
		{
			arrowScript.armBomb();
		}
		if (arrowScript.arrowType == BowmanScript.ArrowType.ArrowTypeRope)
		{
			GameState.sharedInstance().bowman.ropeHandler.setTargetInWall(arrow.transform, _rigidBody2D);
		}
		_arrows.Add(arrow);
		// Kinematic walls keep up to 10 stuck arrows and moving ones 5. One arrow over the cap
		// removes the oldest.
		int maxArrows = (_rigidBody2D == null || _rigidBody2D.isKinematic) ? 10 : 5;
		if (_arrows.Count > maxArrows)
		{
			GameObject a = _arrows[0];
			// An oldest arrow already destroyed elsewhere leaves a null entry. It is dropped and
			// no other arrow is removed this time.
			if (a == null)
			{
				_arrows.RemoveAt(0);
				return;
			}

			ArrowScript aC = a.GetComponent<ArrowScript>();
			// If the arrow being destroyed holds the rope, the rope is untied first.
			if (aC.arrowType == BowmanScript.ArrowType.ArrowTypeRope)
			{
				GameState.sharedInstance().bowman.untieRope();
			}

			_arrows.RemoveAt(0);
			Destroy(a);
		}
	}
	
	public void removeArrow(GameObject arrowToRemove)
	{
		for (int i=0;i<_arrows.Count;i++)
		{
			GameObject a = _arrows[i];
			if (a == arrowToRemove)
			{
				_arrows.RemoveAt(i);
				i--;
				break;
			}
		}
	}
	
	public void destroyAllArrows()
	{
		// The i-- after each RemoveAt keeps the index on the element that shifted down, so the
		// list ends empty.
		for (int i=0;i<_arrows.Count;i++)
		{
			GameObject a = _arrows[i];
			if (a == null)
			{
				_arrows.RemoveAt(i);
				i--;
				continue;
			}
			ArrowScript aC = a.GetComponent<ArrowScript>();
			if (aC.arrowType == BowmanScript.ArrowType.ArrowTypeRope)
			{
				GameState.sharedInstance().bowman.untieRope();
			}
			_arrows.RemoveAt(i);
			Destroy(a);
			i--;
		}
	}
	
	public bool containsArrowWithRigidBody(Rigidbody2D rb)
	{
		for (int i=0;i<_arrows.Count;i++)
		{
			GameObject go = _arrows[i];
			if (go != null && go.GetComponent<Rigidbody2D>() == rb)
			{
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Checks direct children only, not deeper descendants.
	/// </summary>
	public bool hasChild(Transform lostChild)
	{
		//find arrow
		for (var i = 0; i < transform.childCount; i++) 
		{
			Transform child = transform.GetChild(i);
			if (child == lostChild)
			{
				return true;
			}
		}
		return false;
	}

	//rotate by 180 degree at this hight
	void moveLinkUp()
	{
		//move up
		Hashtable args = iTween.Hash("easeType", "linear", "time", gearSpeed, "x", 0, "y", changeDirection ? gearHight*-2f : gearHight*2f, "onComplete", "rotateTopLink", "onCompleteTarget", gameObject);
		iTween.MoveBy(transform.parent.gameObject, args);
	}
	
	void rotateTopLink()
	{
		// z 0.5 is a half turn in RotateBy units; changeDirection turns the other way.
		Hashtable args = iTween.Hash("easeType", "linear", "time", _180RotationTime, "x", 0, "y", 0, "z", changeDirection ? -0.5f : 0.5f, "onComplete", "moveLinkDown", "onCompleteTarget", gameObject);
		iTween.RotateBy(transform.parent.gameObject, args);
	}
	
	//rotate by 180 degree on this level
	void moveLinkDown()
	{
		//move down
		Hashtable args = iTween.Hash("easeType", "linear", "time", gearSpeed, "x", 0, "y", changeDirection ? gearHight*-2f : gearHight*2f, "onComplete", "rotateBottomLink", "onCompleteTarget", gameObject);
		iTween.MoveBy(transform.parent.gameObject, args);
	}
	
	void rotateBottomLink()
	{
		Hashtable args = iTween.Hash("easeType", "linear", "time", _180RotationTime, "x", 0, "y", 0, "z", changeDirection ? -0.5f : 0.5f, "onComplete", "moveLinkUp", "onCompleteTarget", gameObject);
		iTween.RotateBy(transform.parent.gameObject, args);
	}
	
	/// <summary>
	/// Resumes the cycle from the parent's current pose. At an end with a partial turn it finishes
	/// the turn; otherwise it moves to the next end.
	/// </summary>
	void gearToNextStep()
	{
		//to which step to move?
		Transform parentTransform = transform.parent;
		Vector3 currentEuler = parentTransform.eulerAngles;
		// The 0.01 tolerance absorbs float drift left by tweens.
		bool shouldRotate = Mathf.Abs(parentTransform.localPosition.y) >= gearHight - 0.01f;
		if (shouldRotate && currentEuler.z != 0 && currentEuler.z != 180)
		{
			//calculate rotation endgle
			bool targetsUp = parentTransform.localPosition.y >= gearHight - 0.01f;
			// The angle left to the rest angle is 180 at the top and 360 at the bottom. For
			// example, at the top with z=120, 60 degrees remain, which takes a third of
			// _180RotationTime.
			float angle = targetsUp ? 180 - currentEuler.z : 360 - currentEuler.z;
			float rotationTime = (angle*_180RotationTime)/180f;
			// Exact comparison, so a position off by drift picks moveLinkUp.
			string invokeName = parentTransform.localPosition.y == gearHight ? "moveLinkDown" : "moveLinkUp";
			// Converted to turns for RotateBy. With changeDirection the turn goes the other way,
			// covering the remaining 180 - angle.
			float angle2 = angle/360;
			if (changeDirection)
			{
				angle2 = -0.5f + angle2;
				rotationTime = ((180 - angle) * _180RotationTime)/180f;
			}
			// Nothing is left to rotate, so the next step starts at once.
			if (rotationTime <= 0)
			{
				Invoke(invokeName, 0);
				return;
			}
			Hashtable args = iTween.Hash("easeType", "linear", "time", rotationTime, "x", 0, "y", 0, "z", angle2, "onComplete", invokeName, "onCompleteTarget", gameObject);
			iTween.RotateBy(transform.parent.gameObject, args);


			return;
		}

		//calculate rotate to value
		float target = 0;
		// At z 0 the target is +gearHight, or -gearHight with changeDirection. Otherwise the sign
		// of localPosition is flipped.
		if (currentEuler.z == 0)
		{
			target = gearHight - parentTransform.localPosition.y;
			if (changeDirection)
			{
				target = -gearHight - parentTransform.localPosition.y;
			}
		}
		else
		{
			target = gearHight + parentTransform.localPosition.y;
			if (changeDirection)
			{
				target = -gearHight + parentTransform.localPosition.y;
			}
		}
		// Time is proportional to distance: the full 2*gearHight takes gearSpeed seconds. For
		// example, gearHight 1 and target 0.5 take gearSpeed/4.
		float moveTime = (gearSpeed * Mathf.Abs(target))/(gearHight*2);

		string selectorName = currentEuler.z == 0 ? "rotateTopLink" : "rotateBottomLink";
		if (moveTime <= 0)
		{
			Invoke(selectorName, 0);
			return;
		}
		Hashtable moveArgs = iTween.Hash("easeType", "linear", "time", moveTime, "x", 0, "y", target, "onComplete", selectorName, "onCompleteTarget", gameObject);
		iTween.MoveBy(transform.parent.gameObject, moveArgs);
	}
	
	//does not work for moving targets !
	void OnCollisionEnter2D(Collision2D other)
	{
		// Only colliders on layer 8 hitting a wall on layer 18 are handled.
		if (other.collider.gameObject.layer != 8 || gameObject.layer != 18)
		{
			return;
		}
		GameObject go = other.gameObject;
		ArrowScript arrowScript = go.GetComponent<ArrowScript>();
		if (arrowScript == null)
		{
			return;
		}
		// Each arrow sticks once, and only after it was fired.
		if (arrowScript.didHit || !arrowScript.fired)
		{
			return;
		}
		arrowScript.didHit = true;
		//destroy the rigid body ... we will make it a child
		Rigidbody2D rigidBody = go.GetComponent<Rigidbody2D>();
		// The body is removed so the arrow can ride the wall as a child without physics.
		Destroy(rigidBody);

		//get te hit position
		Vector2 pos = other.contacts[0].point;

		//reset the platform to the position from the start of the frame...
		if (_rigidBody2D != null && !_rigidBody2D.isKinematic)
		{
			// Rolls back this frame's motion so wall and arrow are compared at the same moment.
			transform.position = _previousPosition;
			Vector3 platformEuler = transform.eulerAngles;
			platformEuler.z = _previousZAngle;
			transform.eulerAngles = platformEuler;
		}
		
		//reset the arrow to the position it made the hit
		Vector3 euler = arrowScript.transform.eulerAngles;
		euler.z = arrowScript.previousZAngle;
		go.transform.eulerAngles = euler;

		go.transform.position = arrowScript.previousPosition;
		
		// The point 0.32 along the arrow's local x is taken as its head.
		Vector3 arrowPosition = go.transform.TransformPoint(new Vector3(0.32f, 0f, 0f));

		//get the difference between the arrow2 head and the hitPoint ... 
		Vector3 v = new Vector3 (pos.x - arrowPosition.x, pos.y - arrowPosition.y, 0f);
		int mask = 1 << LayerMask.NameToLayer("Wall");
		// A ray from the head toward the contact finds this wall's surface. If it misses, a moving
		// wall retries from the tail at -0.32.
		RaycastHit2D hit = Physics2D.Raycast(arrowPosition, v, Mathf.Infinity, mask);
		if (hit.collider != null && hit.collider.GetComponent<Rigidbody2D>() == _rigidBody2D)
		{
			v = new Vector3(hit.point.x - arrowPosition.x, hit.point.y - arrowPosition.y, 0f);
		}
		else if (_rigidBody2D != null && !_rigidBody2D.isKinematic)
		{
			Vector3 arrowTailPosition = go.transform.TransformPoint(new Vector3(-0.32f, 0f, 0f));
			
			//get the difference between the arrow tail and the hitPoint ... 
			Vector3 tailToHit = new Vector3 (pos.x - arrowTailPosition.x, pos.y - arrowTailPosition.y, 0f);
			hit = Physics2D.Raycast(arrowTailPosition, tailToHit, Mathf.Infinity, mask);
			if (hit.collider != null && hit.collider.GetComponent<Rigidbody2D>() == _rigidBody2D)
			{
				// The offset is still measured from the head.
				v = new Vector3(hit.point.x - arrowPosition.x, hit.point.y - arrowPosition.y, 0f);
			}
		}

		//for moving platforms, push the platform
		if (arrowForceMultiplier > 0)
		{
			// The push points from the arrow's last position toward the wall's, scaled by the
			// multiplier.
			Vector3 velocity = _previousPosition - arrowScript.previousPosition;
			Vector2 force = velocity.normalized * arrowForceMultiplier;
			_rigidBody2D.AddForce(force);
		}
		
		//replace the arrow so to look like it is in the platform
		Vector3 stuckPosition = arrowScript.previousPosition + v;
		go.transform.position = stuckPosition;
		go.transform.parent = transform;
		
		//reset the scale 
		go.transform.localScale = Vector3.one;

		//fix the rotation so that the arrow head is not visible
		if (transform.localScale.x < 0)
		{
			// A mirrored wall flips x, so the angle is mirrored to match.
			euler.z = 180 - euler.z;
			go.transform.eulerAngles = euler;
		}
		
		//add the arrow
		addArrow(go);
	}
}
