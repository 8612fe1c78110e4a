// Engine stand-in (not the engine): the UI types the scripts in src/ use. Nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	public class UnityEvent
	{
		private readonly List<UnityAction> _listeners = new List<UnityAction>();

		public void AddListener(UnityAction call) => _listeners.Add(call);

		public void Invoke()
		{
			foreach (var listener in _listeners.ToArray())
			{
				listener();
			}
		}
	}
}

namespace UnityEngine.UI
{
	public class Text : Behaviour
	{
		public string text = "";
		public int fontSize = 14;
		public RectTransform rectTransform => transform as RectTransform;
	}

	public class Image : Behaviour
	{
		public Color color = new Color(1, 1, 1, 1);
	}

	public class Button : Behaviour
	{
		public class ButtonClickedEvent : Events.UnityEvent
		{
		}

		public ButtonClickedEvent onClick = new ButtonClickedEvent();
	}

	public class ScrollRect : Behaviour
	{
		/// <summary>
		/// vertical starts false in this stub, unlike Unity's ScrollRect, where it defaults to
		/// true.
		/// </summary>
		public bool vertical;
	}
}
