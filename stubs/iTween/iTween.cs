// A small working replacement of the iTween tween library (no registry serves it), written from
// its callers in src/: linear tweens on scaled time, one component per call, with loopType
// none, loop (each run starts over) or pingPong, and onComplete sent by name when a run that does
// not loop ends.
using System;
using System.Collections;
using System.Linq;
using UnityEngine;

public class iTween : MonoBehaviour
{
	private enum Kind
	{
		MoveTo,
		MoveBy,
		RotateTo,
		RotateBy,
		FadeTo
	}

	private Kind _kind;
	private Hashtable _args;
	private Vector3 _from, _to;
	// The part of a MoveBy's offset moved so far, along the object's own axes.
	private Vector3 _moved;
	private float _time, _elapsed;
	private string _loopType = "none";
	private bool _done;

	public static Hashtable Hash(params object[] args)
	{
		var table = new Hashtable();
		for (int i = 0; i + 1 < args.Length; i += 2)
		{
			table[args[i]] = args[i + 1];
		}
		return table;
	}

	public static void MoveTo(GameObject target, Hashtable args) => start(target, args, Kind.MoveTo);
	public static void MoveBy(GameObject target, Hashtable args) => start(target, args, Kind.MoveBy);
	public static void RotateTo(GameObject target, Hashtable args) => start(target, args, Kind.RotateTo);
	public static void RotateBy(GameObject target, Hashtable args) => start(target, args, Kind.RotateBy);
	public static void FadeTo(GameObject target, Hashtable args) => start(target, args, Kind.FadeTo);

	private static void start(GameObject target, Hashtable args, Kind kind)
	{
		iTween tween = target.AddComponent<iTween>();
		tween._kind = kind;
		tween._args = args;
		tween._time = number(args, "time", 1);
		tween._loopType = args["loopType"] as string ?? "none";
		tween.begin();
	}

	private static float number(Hashtable args, string key, float fallback) =>
		args.ContainsKey(key) ? Convert.ToSingle(args[key]) : fallback;

	// Where this run starts and ends: a world position, the moved part of an offset, local Euler
	// angles or an alpha in x.
	private void begin()
	{
		Transform t = transform;
		switch (_kind)
		{
			case Kind.MoveTo:
				_from = t.position;
				_to = new Vector3(number(_args, "x", _from.x), number(_args, "y", _from.y), number(_args, "z", _from.z));
				break;
			case Kind.MoveBy:
				_from = Vector3.zero;
				_to = new Vector3(number(_args, "x", 0), number(_args, "y", 0), number(_args, "z", 0));
				break;
			case Kind.RotateTo:
				_from = t.eulerAngles;
				_to = new Vector3(closest(_from.x, number(_args, "x", _from.x)), closest(_from.y, number(_args, "y", _from.y)), closest(_from.z, number(_args, "z", _from.z)));
				break;
			case Kind.RotateBy:
				_from = t.localEulerAngles;
				_to = _from + new Vector3(number(_args, "x", 0), number(_args, "y", 0), number(_args, "z", 0)) * 360;
				break;
			case Kind.FadeTo:
				SpriteRenderer first = renderers().FirstOrDefault();
				_from = new Vector3(first != null ? first.color.a : 1, 0, 0);
				_to = new Vector3(number(_args, "alpha", 0), 0, 0);
				break;
		}
	}

	private static float closest(float from, float to) => from + ((to - from) % 360 + 540) % 360 - 180;

	private SpriteRenderer[] renderers() =>
		new[] { gameObject }.Concat(allChildren(transform)).SelectMany(o => o.GetComponents<SpriteRenderer>()).ToArray();

	private static System.Collections.Generic.IEnumerable<GameObject> allChildren(Transform t)
	{
		for (int i = 0; i < t.childCount; i++)
		{
			yield return t.GetChild(i).gameObject;
			foreach (var child in allChildren(t.GetChild(i)))
			{
				yield return child;
			}
		}
	}

	private void Update()
	{
		if (_done)
		{
			return;
		}
		_elapsed += Time.deltaTime;
		float part = _time > 0 ? Mathf.Min(_elapsed / _time, 1) : 1;
		apply(_from + (_to - _from) * part);
		if (part < 1)
		{
			return;
		}
		if (_loopType == "loop")
		{
			_elapsed = 0;
			apply(_from);
			return;
		}
		if (_loopType == "pingPong")
		{
			_elapsed = 0;
			(_from, _to) = (_to, _from);
			return;
		}
		_done = true;
		GameObject target = _args["onCompleteTarget"] as GameObject ?? gameObject;
		if (_args["onComplete"] is string onComplete)
		{
			target.SendMessage(onComplete);
		}
		Destroy(this);
	}

	private void apply(Vector3 value)
	{
		switch (_kind)
		{
			case Kind.MoveTo:
				transform.position = value;
				break;
			case Kind.MoveBy:
				// Each frame moves by its share of the offset, along the object's own axes as they
				// are now, so the object moves with a parent that moves or turns.
				transform.position += Matrix.apply(transform.worldRotation(), value - _moved);
				_moved = value;
				break;
			case Kind.RotateTo:
				transform.eulerAngles = value;
				break;
			case Kind.RotateBy:
				transform.localEulerAngles = value;
				break;
			case Kind.FadeTo:
				foreach (var r in renderers())
				{
					Color c = r.color;
					c.a = value.x;
					r.color = c;
				}
				break;
		}
	}
}
