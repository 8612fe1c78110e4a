// Engine stand-in (not the engine): camera, renderers, audio and animators. Nothing is drawn or
// played: each keeps its state.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public float orthographicSize = 5;

		public static Camera main => Engine.objects
			.Where(o => o.tag == "MainCamera" && o.activeInHierarchy && !o.destroyed)
			.Select(o => o.GetComponent<Camera>()).FirstOrDefault(c => c != null);

		public float aspect => (float)Screen.width / Screen.height;

		public Vector3 WorldToScreenPoint(Vector3 point)
		{
			Vector3 offset = point - transform.position;
			return new Vector3(
				Screen.width * (0.5f + offset.x / (2 * orthographicSize * aspect)),
				Screen.height * (0.5f + offset.y / (2 * orthographicSize)),
				-offset.z);
		}
	}

	public class Texture : Object
	{
	}

	/// <summary>Blank placeholder art.</summary>
	public class Texture2D : Texture
	{
	}

	public class Sprite : Object
	{
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude) => new Sprite();
	}

	public class Material : Object
	{
		public Texture mainTexture = new Texture2D();
		public readonly Dictionary<string, float> floats = new Dictionary<string, float>();
		public void SetFloat(string propertyName, float value) => floats[propertyName] = value;
	}

	public class Renderer : Component
	{
		public bool enabled = true;
		public Material material = new Material();
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite;
		public Color color = new Color(1, 1, 1, 1);

		public bool isVisible
		{
			get
			{
				Camera camera = Camera.main;
				if (!enabled || !gameObject.activeInHierarchy || camera == null)
				{
					return false;
				}
				Vector3 offset = transform.position - camera.transform.position;
				return Mathf.Abs(offset.x) <= camera.orthographicSize * camera.aspect && Mathf.Abs(offset.y) <= camera.orthographicSize;
			}
		}
	}

	public class LineRenderer : Renderer
	{
		public Vector3[] positions = new Vector3[0];

		public void SetVertexCount(int count) => System.Array.Resize(ref positions, count);

		public void SetPosition(int index, Vector3 position)
		{
			if (index >= positions.Length)
			{
				throw new System.IndexOutOfRangeException("LineRenderer.SetPosition: index " + index + " past the vertex count " + positions.Length);
			}
			positions[index] = position;
		}
	}

	public class AudioSource : Behaviour
	{
		public float volume = 1;
		public float pitch = 1;

		public void Play()
		{
		}
	}

	public class Animator : Behaviour
	{
		private readonly Dictionary<string, bool> _bools = new Dictionary<string, bool>();
		public void SetBool(string parameterName, bool value) => _bools[parameterName] = value;
		public bool GetBool(string parameterName) => _bools.TryGetValue(parameterName, out bool value) && value;
	}
}
