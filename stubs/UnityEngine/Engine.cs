// Engine stand-in (not the engine): the frame loop, time, input, saved values and level loading.
// Engine is the host side: the example and the tests build a scene, then call Engine.Step.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public static class Engine
	{
		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<(MonoBehaviour target, string method, float time)> invokes = new List<(MonoBehaviour, string, float)>();
		internal static readonly List<Object> pendingDestroy = new List<Object>();

		/// <summary>One frame of the given length, scaled by Time.timeScale.</summary>
		public static void Step(float seconds)
		{
			Time.deltaTime = seconds * Time.timeScale;
			Time.time += Time.deltaTime;
			Time.timeSinceLevelLoad += Time.deltaTime;
			Input.beginFrame();
			foreach (var script in scripts().Where(s => !s.started))
			{
				script.started = true;
				script.call("Start", null);
			}
			if (Time.timeScale > 0)
			{
				foreach (var script in scripts().Where(s => s.started))
				{
					script.call("FixedUpdate", null);
				}
				Physics2D.step(Time.deltaTime);
			}
			foreach (var script in scripts().Where(s => s.started))
			{
				script.call("Update", null);
			}
			if (Time.timeScale > 0)
			{
				var due = invokes.Where(i => i.time <= Time.time).ToList();
				foreach (var invoke in due)
				{
					if (invokes.Remove(invoke) && !invoke.target.destroyed)
					{
						invoke.target.call(invoke.method, null);
					}
				}
			}
			destroyPending();
		}

		/// <summary>Removes every scene object, for a scene load.</summary>
		public static void Clear()
		{
			// Objects are only marked destroyed and no OnDestroy runs, whereas Unity calls
			// OnDestroy on the scripts of a scene being unloaded.
			foreach (var o in objects.ToArray())
			{
				markDestroyed(o);
			}
			objects.Clear();
			invokes.Clear();
			pendingDestroy.Clear();
			Physics2D.contacts.Clear();
			Input.fingers.Clear();
			Time.timeSinceLevelLoad = 0;
		}

		/// <summary>Keeps an object and its children out of the scene, as a prefab.</summary>
		public static T MakePrefab<T>(T prefab) where T : Object
		{
			(prefab is Component c ? c.gameObject : (GameObject)(Object)prefab).setInScene(false);
			return prefab;
		}

		/// <summary>An object by name, or by a path from a root object; inactive ones too.</summary>
		public static GameObject Find(string path) => find(path, true);

		internal static GameObject find(string path, bool inactiveToo = false)
		{
			if (path.Contains('/'))
			{
				var roots = objects.Where(o => o.transform.parent is null && !o.destroyed).Select(o => o.transform);
				Transform found = Transform.findPath(roots, path.TrimStart('/'));
				return found?.gameObject;
			}
			return objects.FirstOrDefault(o => o.name == path && !o.destroyed && (inactiveToo || o.activeInHierarchy));
		}

		private static List<MonoBehaviour> scripts() =>
			objects.Where(o => o.activeInHierarchy && !o.destroyed)
				.SelectMany(o => o.components.OfType<MonoBehaviour>())
				.Where(s => s.enabled && !s.destroyed).ToList();

		private static void destroyPending()
		{
			while (pendingDestroy.Count > 0)
			{
				Object obj = pendingDestroy[0];
				pendingDestroy.RemoveAt(0);
				if (obj.destroyed)
				{
					continue;
				}
				if (obj is GameObject go)
				{
					go.transform.parentTo(null);
					foreach (var script in go.scriptsInTree())
					{
						script.call("OnDestroy", null);
					}
					markDestroyed(go);
				}
				else if (obj is Component component)
				{
					(component as MonoBehaviour)?.call("OnDestroy", null);
					component.destroyed = true;
					component.gameObject.components.Remove(component);
				}
			}
		}

		private static IEnumerable<MonoBehaviour> scriptsInTree(this GameObject go) =>
			go.components.OfType<MonoBehaviour>().Concat(go.transform.children.ToArray().SelectMany(c => c.gameObject.scriptsInTree())).ToArray();

		private static void markDestroyed(GameObject go)
		{
			foreach (var child in go.transform.children.ToArray())
			{
				markDestroyed(child.gameObject);
			}
			go.destroyed = true;
			objects.Remove(go);
			foreach (var component in go.components)
			{
				component.destroyed = true;
			}
			invokes.RemoveAll(i => i.target.gameObject == go);
		}
	}

	public static class Time
	{
		public static float deltaTime { get; internal set; }
		public static float timeScale = 1;
		public static float timeSinceLevelLoad { get; internal set; }
		internal static float time;
	}

	public enum SleepTimeout
	{
		NeverSleep = -1
	}

	public static class Screen
	{
		/// <summary>
		/// Fixed at 1280 by 720 and assignable, whereas Unity's Screen.width and height report the
		/// real screen and are read-only.
		/// </summary>
		public static int width = 1280;
		public static int height = 720;
		public static SleepTimeout sleepTimeout;
	}

	/// <summary>
	/// With no Ended or Canceled phase, a lifted finger just disappears from Input.touches, whereas
	/// Unity reports it once with phase Ended.
	/// </summary>
	public enum TouchPhase
	{
		Began,
		Moved,
		Stationary
	}

	public struct Touch
	{
		public int fingerId;
		public Vector2 position;
		public Vector2 deltaPosition;
		public TouchPhase phase;
	}

	public static class Input
	{
		internal static readonly SortedDictionary<int, Vector2> fingers = new SortedDictionary<int, Vector2>();
		private static Dictionary<int, Vector2> _previous = new Dictionary<int, Vector2>();

		public static Touch[] touches { get; private set; } = new Touch[0];
		public static int touchCount => touches.Length;
		public static Touch GetTouch(int index) => touches[index];

		/// <summary>Host side: finger fingerId is down at a screen point (moves when it is down already).</summary>
		public static void SetTouch(int fingerId, float x, float y) => fingers[fingerId] = new Vector2(x, y);

		/// <summary>Host side: finger fingerId is lifted.</summary>
		public static void LiftTouch(int fingerId) => fingers.Remove(fingerId);

		internal static void beginFrame()
		{
			touches = fingers.Select(f =>
			{
				bool known = _previous.TryGetValue(f.Key, out Vector2 last);
				Vector2 delta = known ? f.Value - last : Vector2.zero;
				TouchPhase phase = !known ? TouchPhase.Began : delta.Equals(Vector2.zero) ? TouchPhase.Stationary : TouchPhase.Moved;
				return new Touch { fingerId = f.Key, position = f.Value, deltaPosition = delta, phase = phase };
			}).ToArray();
			_previous = new Dictionary<int, Vector2>(fingers);
		}
	}

	public static class PlayerPrefs
	{
		/// <summary>
		/// Kept only in memory for the run, whereas Unity's PlayerPrefs are stored and persist
		/// between runs.
		/// </summary>
		private static readonly Dictionary<string, object> _values = new Dictionary<string, object>();
		public static int GetInt(string key) => _values.TryGetValue(key, out object v) && v is int i ? i : 0;
		public static void SetInt(string key, int value) => _values[key] = value;
		public static float GetFloat(string key) => _values.TryGetValue(key, out object v) && v is float f ? f : 0;
		public static void SetFloat(string key, float value) => _values[key] = value;
		public static void DeleteAll() => _values.Clear();
	}

	public static class Application
	{
		/// <summary>Host side: the level that LoadLevel asked for, until the host builds it.</summary>
		public static string requestedLevel;
		public static string loadedLevelName { get; set; } = "";

		/// <summary>
		/// Only records the name for the host, whereas Unity's LoadLevel loads the scene itself.
		/// </summary>
		public static void LoadLevel(string name) => requestedLevel = name;
		/// <summary>
		/// Prints the URL instead of opening it.
		/// </summary>
		public static void OpenURL(string url) => Console.WriteLine(url);
	}

	public class WWW
	{
		public static string EscapeURL(string text) => Uri.EscapeDataString(text).Replace("%20", "+");
	}

	public static class LayerMask
	{
		public static int NameToLayer(string layerName) =>
			layerName == "Ground" ? 10 : layerName == "Wall" ? 18 : layerName == "ArrowTail" ? 20 : -1;
	}
}
