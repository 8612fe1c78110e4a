// Engine stand-in (not the engine): 2D bodies, colliders, queries and a plain physics step.
// A box is taken as the axis-aligned bounds of its turned corners, a circle as a circle; bodies
// do not spin, and a distance joint is kept as a rope that stops its body going farther.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Rigidbody2D : Component
	{
		public Vector2 velocity;
		public float angularVelocity;
		public bool isKinematic;
		public float gravityScale = 1;
		public float mass = 1;
		internal Vector2 force;

		public void AddForce(Vector2 added) => force += added;
	}

	public class Collider2D : Behaviour
	{
		public bool isTrigger;

		internal Rigidbody2D body
		{
			get
			{
				for (Transform t = transform; !(t is null); t = t.parent)
				{
					var rb = t.GetComponent<Rigidbody2D>();
					if (rb != null)
					{
						return rb;
					}
				}
				return null;
			}
		}

		internal bool live => enabled && !destroyed && gameObject.activeInHierarchy;

		// The axis-aligned bounds: min and max corners.
		internal virtual (Vector2 min, Vector2 max) bounds => (transform.position, transform.position);
	}

	public class BoxCollider2D : Collider2D
	{
		public Vector2 size = Vector2.one;

		// The bounds of the four corners after the transform's position, rotation and scale.
		internal override (Vector2 min, Vector2 max) bounds
		{
			get
			{
				Vector2 center = transform.position, min = center, max = center;
				double[,] linear = transform.worldLinear();
				foreach (var corner in new[] { new Vector2(1, 1), new Vector2(1, -1), new Vector2(-1, 1), new Vector2(-1, -1) })
				{
					Vector2 p = center + (Vector2)Matrix.apply(linear, new Vector2(corner.x * size.x, corner.y * size.y) * 0.5f);
					min = new Vector2(Math.Min(min.x, p.x), Math.Min(min.y, p.y));
					max = new Vector2(Math.Max(max.x, p.x), Math.Max(max.y, p.y));
				}
				return (min, max);
			}
		}
	}

	public class CircleCollider2D : Collider2D
	{
		public float radius = 0.5f;

		internal float worldRadius
		{
			get
			{
				Vector3 scale = transform.lossyScale();
				return radius * Math.Max(Math.Abs(scale.x), Math.Abs(scale.y));
			}
		}

		internal override (Vector2 min, Vector2 max) bounds
		{
			get
			{
				Vector2 center = transform.position, half = Vector2.one * worldRadius;
				return (center - half, center + half);
			}
		}
	}

	public class DistanceJoint2D : Behaviour
	{
		public Rigidbody2D connectedBody;
		public float distance;
		public Vector2 connectedAnchor;
	}

	public struct ContactPoint2D
	{
		public Vector2 point;
	}

	public class Collision2D
	{
		public GameObject gameObject;
		public Collider2D collider;
		public ContactPoint2D[] contacts;
	}

	public struct RaycastHit2D
	{
		public Collider2D collider;
		public Vector2 point;
	}

	public static class Physics
	{
		public static Vector3 gravity = new Vector3(0, -9.81f, 0);
	}

	public static class Physics2D
	{
		internal static readonly HashSet<(Collider2D, Collider2D)> contacts = new HashSet<(Collider2D, Collider2D)>();
		private const float Skin = 0.01f;

		private static IEnumerable<Collider2D> colliders(int layerMask) => Engine.objects
			.Where(o => (layerMask & (1 << o.layer)) != 0)
			.SelectMany(o => o.GetComponents<Collider2D>()).Where(c => c.live);

		public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = -1) =>
			colliders(layerMask).Where(c => distance(c, point) <= radius).ToArray();

		public static int OverlapCircleNonAlloc(Vector2 point, float radius, Collider2D[] results, int layerMask = -1) =>
			fill(OverlapCircleAll(point, radius, layerMask), results);

		public static int OverlapAreaNonAlloc(Vector2 pointA, Vector2 pointB, Collider2D[] results, int layerMask = -1)
		{
			Vector2 min = new Vector2(Math.Min(pointA.x, pointB.x), Math.Min(pointA.y, pointB.y));
			Vector2 max = new Vector2(Math.Max(pointA.x, pointB.x), Math.Max(pointA.y, pointB.y));
			return fill(colliders(layerMask).Where(c => c is CircleCollider2D circle
				? ((Vector2)circle.transform.position - clamp(circle.transform.position, min, max)).magnitude <= circle.worldRadius
				: overlap(c.bounds, (min, max)).x >= 0 && overlap(c.bounds, (min, max)).y >= 0).ToArray(), results);
		}

		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask = -1)
		{
			Vector2 d = direction.normalized;
			RaycastHit2D best = new RaycastHit2D();
			float bestT = distance;
			foreach (var c in colliders(layerMask))
			{
				float t = c is CircleCollider2D circle ? rayCircle(origin, d, circle.transform.position, circle.worldRadius) : rayBox(origin, d, c.bounds);
				if (t >= 0 && t <= bestT)
				{
					bestT = t;
					best = new RaycastHit2D { collider = c, point = origin + d * t };
				}
			}
			return best;
		}

		private static int fill(Collider2D[] found, Collider2D[] results)
		{
			int count = Math.Min(found.Length, results.Length);
			Array.Copy(found, results, count);
			return count;
		}

		private static Vector2 clamp(Vector2 p, Vector2 min, Vector2 max) =>
			new Vector2(Mathf.Clamp(p.x, min.x, max.x), Mathf.Clamp(p.y, min.y, max.y));

		// Distance from a point to a shape, 0 inside.
		private static float distance(Collider2D c, Vector2 point)
		{
			if (c is CircleCollider2D circle)
			{
				return Math.Max(0, (point - (Vector2)circle.transform.position).magnitude - circle.worldRadius);
			}
			var b = c.bounds;
			return (point - clamp(point, b.min, b.max)).magnitude;
		}

		// The overlap of two bounds on each axis; negative where they are apart.
		private static Vector2 overlap((Vector2 min, Vector2 max) a, (Vector2 min, Vector2 max) b) =>
			new Vector2(Math.Min(a.max.x, b.max.x) - Math.Max(a.min.x, b.min.x), Math.Min(a.max.y, b.max.y) - Math.Max(a.min.y, b.min.y));

		// A collider as one physics step sees it.
		private class Shape
		{
			public Collider2D collider;
			public Rigidbody2D body;
			public Vector2 min, max;
			public float radius = -1;
			public Vector2 center => (min + max) * 0.5f;
			public bool dynamic => body != null && !body.isKinematic;
		}

		// How deep two shapes overlap; negative where they are apart.
		private static float depth(Shape a, Shape b)
		{
			if (a.radius >= 0 && b.radius >= 0)
			{
				return a.radius + b.radius - (a.center - b.center).magnitude;
			}
			if (a.radius >= 0 || b.radius >= 0)
			{
				Shape circle = a.radius >= 0 ? a : b, box = a.radius >= 0 ? b : a;
				return circle.radius - (circle.center - clamp(circle.center, box.min, box.max)).magnitude;
			}
			Vector2 o = overlap((a.min, a.max), (b.min, b.max));
			return Math.Min(o.x, o.y);
		}

		private static float rayBox(Vector2 origin, Vector2 d, (Vector2 min, Vector2 max) b)
		{
			float tMin = 0, tMax = float.PositiveInfinity;
			for (int axis = 0; axis < 2; axis++)
			{
				float o = axis == 0 ? origin.x : origin.y, dir = axis == 0 ? d.x : d.y;
				float lo = axis == 0 ? b.min.x : b.min.y, hi = axis == 0 ? b.max.x : b.max.y;
				if (Math.Abs(dir) < 1e-9f)
				{
					if (o < lo || o > hi)
					{
						return -1;
					}
					continue;
				}
				float t1 = (lo - o) / dir, t2 = (hi - o) / dir;
				tMin = Math.Max(tMin, Math.Min(t1, t2));
				tMax = Math.Min(tMax, Math.Max(t1, t2));
			}
			return tMin <= tMax ? tMin : -1;
		}

		private static float rayCircle(Vector2 origin, Vector2 d, Vector2 center, float radius)
		{
			Vector2 m = origin - center;
			float b = m.x * d.x + m.y * d.y, c = m.sqrMagnitude - radius * radius;
			if (c <= 0)
			{
				return 0;
			}
			float disc = b * b - c;
			return b > 0 || disc < 0 ? -1 : -b - (float)Math.Sqrt(disc);
		}

		internal static void step(float dt)
		{
			var active = Engine.objects.Where(o => o.activeInHierarchy).ToList();
			foreach (var body in active.SelectMany(o => o.GetComponents<Rigidbody2D>()).Where(b => !b.isKinematic))
			{
				body.velocity += (body.force / body.mass + (Vector2)Physics.gravity * body.gravityScale) * dt;
				body.transform.position += (Vector3)(body.velocity * dt);
				body.force = Vector2.zero;
			}
			foreach (var joint in active.SelectMany(o => o.GetComponents<DistanceJoint2D>()).Where(j => j.enabled))
			{
				holdOnRope(joint);
			}

			var shapes = active.SelectMany(o => o.GetComponents<Collider2D>()).Where(c => c.live).Select(c =>
			{
				var bounds = c.bounds;
				return new Shape { collider = c, body = c.body, min = bounds.min, max = bounds.max, radius = c is CircleCollider2D circle ? circle.worldRadius : -1 };
			}).ToList();
			var touching = new HashSet<(Collider2D, Collider2D)>();
			var began = new List<(Collider2D, Collider2D, Vector2)>();
			for (int i = 0; i < shapes.Count; i++)
			{
				for (int j = i + 1; j < shapes.Count; j++)
				{
					Shape a = shapes[i], b = shapes[j];
					if (a.body == b.body)
					{
						continue;
					}
					var pair = (a.collider, b.collider);
					if (a.collider.isTrigger || b.collider.isTrigger)
					{
						if (depth(a, b) > 0)
						{
							touching.Add(pair);
						}
						continue;
					}
					if (!a.dynamic && !b.dynamic || ignoresLayer(a.collider, b.collider) || depth(a, b) <= -Skin)
					{
						continue;
					}
					touching.Add(pair);
					var o = overlap((a.min, a.max), (b.min, b.max));
					if (!contacts.Contains(pair))
					{
						Vector2 corner = new Vector2(Math.Max(a.min.x, b.min.x), Math.Max(a.min.y, b.min.y));
						began.Add((a.collider, b.collider, corner + new Vector2(Math.Max(o.x, 0), Math.Max(o.y, 0)) * 0.5f));
					}
					if (depth(a, b) > 0 && o.x > 0 && o.y > 0)
					{
						pushOut(a, b, o, shapes, dt);
					}
				}
			}

			foreach (var (a, b, point) in began)
			{
				send(a, "OnCollisionEnter2D", new Collision2D { gameObject = b.gameObject, collider = b, contacts = new[] { new ContactPoint2D { point = point } } });
				send(b, "OnCollisionEnter2D", new Collision2D { gameObject = a.gameObject, collider = a, contacts = new[] { new ContactPoint2D { point = point } } });
			}
			foreach (var (a, b) in touching.Where(p => (p.Item1.isTrigger || p.Item2.isTrigger) && !contacts.Contains(p)).ToList())
			{
				send(a, "OnTriggerEnter2D", b);
				send(b, "OnTriggerEnter2D", a);
			}
			foreach (var (a, b) in contacts.Where(p => (p.Item1.isTrigger || p.Item2.isTrigger) && !touching.Contains(p)).ToList())
			{
				send(a, "OnTriggerExit2D", b);
				send(b, "OnTriggerExit2D", a);
			}
			contacts.Clear();
			contacts.UnionWith(touching);
		}

		// The project's layer setting: an arrow (layer 8) and the player (layer 9) do not collide;
		// the player stands on an arrow's tail (layer 20).
		private static bool ignoresLayer(Collider2D a, Collider2D b) =>
			(a.gameObject.layer, b.gameObject.layer) is (8, 9) or (9, 8);

		// Keeps a body no farther from the joint's anchor than its distance: past it, the body is
		// put back on the circle and loses its outward velocity.
		private static void holdOnRope(DistanceJoint2D joint)
		{
			Rigidbody2D body = joint.GetComponent<Rigidbody2D>();
			if (body == null || body.isKinematic)
			{
				return;
			}
			Vector2 anchor = joint.connectedBody != null ? joint.connectedBody.transform.TransformPoint(joint.connectedAnchor) : (Vector3)joint.connectedAnchor;
			Vector2 offset = (Vector2)body.transform.position - anchor;
			float length = offset.magnitude;
			if (length <= joint.distance)
			{
				return;
			}
			Vector2 outward = offset / length;
			body.transform.position += (Vector3)(outward * (joint.distance - length));
			float speed = body.velocity.x * outward.x + body.velocity.y * outward.y;
			if (speed > 0)
			{
				body.velocity -= outward * speed;
			}
		}

		// Moves two shapes apart: a dynamic body alone out of a static or kinematic one along the axis
		// on which they were apart before this step's move (its bounds less its velocity times the
		// step), else along the shallower axis; two dynamic bodies along the shallower axis, each by
		// the other's share of their masses. Along that axis they stop going into each other: a
		// dynamic body alone stops, two go on together.
		private static void pushOut(Shape a, Shape b, Vector2 o, List<Shape> shapes, float dt)
		{
			bool alongX = o.x < o.y;
			if (a.dynamic != b.dynamic)
			{
				Shape moving = a.dynamic ? a : b, still = a.dynamic ? b : a;
				Vector2 back = moving.body.velocity * dt;
				Vector2 before = overlap((moving.min - back, moving.max - back), (still.min, still.max));
				if (before.x <= 0 != before.y <= 0)
				{
					alongX = before.x <= 0;
				}
			}
			bool aFirst = alongX ? a.center.x < b.center.x : a.center.y < b.center.y;
			// The way a is pushed, away from b.
			Vector2 away = alongX ? new Vector2(aFirst ? -1 : 1, 0) : new Vector2(0, aFirst ? -1 : 1);
			float share = !a.dynamic ? 0 : !b.dynamic ? 1 : b.body.mass / (a.body.mass + b.body.mass);
			move(a, away * ((alongX ? o.x : o.y) * share), shapes);
			move(b, away * (-(alongX ? o.x : o.y) * (1 - share)), shapes);
			float speedA = a.dynamic ? a.body.velocity.x * away.x + a.body.velocity.y * away.y : 0;
			float speedB = b.dynamic ? b.body.velocity.x * away.x + b.body.velocity.y * away.y : 0;
			if (speedA < speedB)
			{
				float together = speedA * (1 - share) + speedB * share;
				if (a.dynamic)
				{
					a.body.velocity += away * (together - speedA);
				}
				if (b.dynamic)
				{
					b.body.velocity += away * (together - speedB);
				}
			}
		}

		private static void move(Shape shape, Vector2 shift, List<Shape> shapes)
		{
			if (!shape.dynamic)
			{
				return;
			}
			shape.body.transform.position += (Vector3)shift;
			foreach (var moved in shapes.Where(s => s.body == shape.body))
			{
				moved.min += shift;
				moved.max += shift;
			}
		}

		private static void send(Collider2D to, string message, object argument)
		{
			to.gameObject.SendMessage(message, argument);
			Rigidbody2D body = to.body;
			if (body != null && body.gameObject != to.gameObject)
			{
				body.gameObject.SendMessage(message, argument);
			}
		}
	}
}
