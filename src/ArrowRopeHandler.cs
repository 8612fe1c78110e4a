/*
 * Draws and constrains a rope from this object to an arrow stuck in a wall. setTargetInWall
 * attaches it: it points a DistanceJoint2D at the wall body, sets the joint length from the
 * current gap and turns on the LineRenderer. While the joint is on, Update redraws every frame, as
 * a straight line when taut or a sagging Bezier curve when slack, and publishes ropeIsTight,
 * ropeDirection and ropeVector. breakRope turns both off and releases the arrow. Start must run
 * first, since it fetches both components and seeds the four control points.
 */
using UnityEngine;
using System.Collections.Generic;

public class ArrowRopeHandler : MonoBehaviour 
{
	[HideInInspector]
	public ArrowScript arrowScript;

	[HideInInspector]
	public bool ropeIsTight;

	/// <summary>
	/// The sign is opposite to ropeVector.x: -1 when the arrow lies to the right (+x), 1 when it
	/// lies to the left, 0 when it is straight above or below.
	/// </summary>
	[HideInInspector] 
	public int ropeDirection = -1;

	[HideInInspector]
	public Vector3 ropeVector = Vector3.zero;

	private List<Vector3> _points = new List<Vector3>();
	private LineRenderer _lineRenderer;
	/// <summary>
	/// Square of the joint length at attach time, compared against the live squared gap so no
	/// square root is needed.
	/// </summary>
	private float _initialSqrDistance;
	private DistanceJoint2D _joint;

	private void Start() 
	{
		_lineRenderer = gameObject.GetComponent<LineRenderer>();
		_joint = gameObject.GetComponent<DistanceJoint2D>();

		_points.Add(Vector3.zero);
		_points.Add(Vector3.zero);
		_points.Add(Vector3.zero);
		_points.Add(Vector3.zero);

		_joint.enabled = false;
		_lineRenderer.enabled = false;
	}

	private void Update() 
	{
		if (!_joint.enabled)
		{
			return;
		}

		// set the points positions of the rope
		Vector3 pointA = transform.position;
		pointA.z += 0.1f;

		Vector3 pointD = arrowScript.arrowTypeMarks[2].transform.position;

		ropeVector = pointD - pointA;
		if (ropeVector.x > 0) 
		{
			ropeDirection = -1;
		} 
		else if (ropeVector.x < 0) 
		{
			ropeDirection = 1;
		} 
		else 
		{
			ropeDirection = 0;
		}

		// check the rope chain state
		float currentSqrDistance = ropeVector.sqrMagnitude;
		// Taut when within 0.1 of the attach-time squared length; e.g. a joint length of 3 gives
		// 9, so any squared gap of 8.9 or more counts as tight.
		ropeIsTight = currentSqrDistance >= _initialSqrDistance - 0.1f;

		if (ropeIsTight) 
		{
			// draw  a straight rope
			_lineRenderer.SetVertexCount(2);
			_lineRenderer.SetPosition(0, pointA);
			_lineRenderer.SetPosition(1, pointD);
		} 
		else 
		{
			// draw a curve
			float distanceDelta = (currentSqrDistance - _initialSqrDistance) * 0.16f;

			Vector3 ropeCenter = Vector3.up * distanceDelta;
			ropeCenter += pointA;

			_points[0] = pointA;
			_points[1] = ropeVector * 0.2f + ropeCenter;
			_points[2] = ropeVector * 0.8f + ropeCenter;
			_points[3] = pointD;

			bezier(_points[0], _points[1], _points[2], _points[3], 8);
		}
	}

	/// <summary>
	/// Samples a cubic Bezier by repeated linear interpolation (de Casteljau), writing one vertex
	/// per step of 1/iterations into the LineRenderer.
	/// </summary>
	private void bezier(Vector3 p1, Vector3 p2, Vector3 p3, Vector3 p4, int iterations)
	{
		_lineRenderer.SetVertexCount(iterations + 1);

		float incr = 1.0f / iterations;
		int counter = 0;
		
		for (float t = 0.0f; t <= 1.0f; t += incr) 
		{
			Vector3 lerp12 = Vector3.Lerp(p1, p2, t);
			Vector3 lerp23 = Vector3.Lerp(p2, p3, t);
			Vector3 lerp34 = Vector3.Lerp(p3, p4, t);
			
			Vector3 lerp1 = Vector3.Lerp(lerp12, lerp23, t);
			Vector3 lerp2 = Vector3.Lerp(lerp23, lerp34, t);
			
			Vector3 lerpFinal = Vector3.Lerp(lerp1, lerp2, t);
			
			_lineRenderer.SetPosition(counter, lerpFinal);
			counter++;
		}
	}

	public void setTargetInWall(Transform target, Rigidbody2D wall)
	{
		// The arrow that held the rope before goes back to a normal arrow before the new one is
		// taken.
		if (arrowScript != null)
		{
			arrowScript.arrowType = BowmanScript.ArrowType.ArrowTypeNormal;	
		}

		arrowScript = target.GetComponent<ArrowScript>();

		// get the distance between the target and the archer
		Vector3 pointD = (arrowScript.arrowTypeMarks[2].transform.position);
		Vector3 pointC = transform.position;
		float distance = Vector3.Distance(pointD, pointC);
		// The rope is never shorter than 2 units, so an arrow hit at close range starts out slack.
		distance = Mathf.Max(2.0f, distance);

		_joint.connectedBody = wall;
		_joint.distance = distance;
		_joint.enabled = true;
		
		_lineRenderer.enabled = true;

		// The anchor is stored in wall-local space so it follows the wall as the wall moves or
		// rotates; a wall with no body holds it in world space.
		_joint.connectedAnchor = wall != null ? wall.transform.InverseTransformPoint(pointD) : pointD;
		// The reference length comes from the clamped joint distance, not from the raw gap.
		_initialSqrDistance = _joint.distance;
		_initialSqrDistance *= _initialSqrDistance;
	}

	public void breakRope()
	{
		if (arrowScript == null)
		{
			return;
		}

		arrowScript.arrowType = BowmanScript.ArrowType.ArrowTypeNormal;
		arrowScript = null;

		ropeIsTight = false;
		ropeDirection = 0;
		
		_joint.connectedBody = null;
		_joint.enabled = false;
		
		_lineRenderer.enabled = false;
	}

	/// <summary>
	/// Null when no arrow is attached; otherwise the wall body the joint is connected to.
	/// </summary>
	public Rigidbody2D getTargetRigidBody()
	{
		if (arrowScript == null)
		{
			return null;
		}

		return _joint.connectedBody;
	}
}
