// The start: does the engine's part. It builds a scene in code (Scenes), runs its frames and
// takes one command a line on standard input.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;

public static class Program
{
	/// <summary>
	/// A fixed step of one sixtieth of a second, so "step 60" advances one second of game time
	/// while Time.timeScale is 1.
	/// </summary>
	private const float FrameTime = 1f / 60;

	public static void Main(string[] args)
	{
		// The first argument names the scene, or the main menu if there is none; an unknown name
		// only prints an error, and the commands then act on an empty scene.
		load(args.Length > 0 ? args[0] : "MainScene");
		string line;
		// Input ends at end of stream or at a line that reads quit once trimmed; a blank line
		// reaches run and does nothing.
		while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
		{
			try
			{
				run(line.Split(' ', StringSplitOptions.RemoveEmptyEntries));
			}
			catch (Exception e)
			{
				// The inner exception's message is shown when there is one, so a wrapping
				// exception does not hide the cause.
				Console.Error.WriteLine("bad line: " + line + " (" + (e.InnerException ?? e).Message + ")");
			}
		}
	}

	/// <summary>One frame; a level that a script asked for is built after it.</summary>
	public static void Frame()
	{
		Engine.Step(FrameTime);
		// Application.LoadLevel only records the name, so a level that a script asks for is built
		// here, after the whole frame has run.
		string requested = Application.requestedLevel;
		if (requested != null)
		{
			// Cleared before loading, so an unknown name is reported once and not on every
			// following frame.
			Application.requestedLevel = null;
			load(requested);
		}
	}

	private static void load(string name)
	{
		if (Scenes.Build(name))
		{
			Console.WriteLine("loaded " + name);
		}
		else
		{
			Console.Error.WriteLine("no such scene: " + name);
		}
	}

	private static void run(string[] words)
	{
		if (words.Length == 0)
		{
			return;
		}
		switch (words[0])
		{
			case "step":
				// With no count one frame runs; a count of zero or less runs none.
				int frames = words.Length > 1 ? int.Parse(words[1]) : 1;
				for (int i = 0; i < frames; i++)
				{
					Frame();
				}
				break;
			case "touch":
				// Coordinates use the invariant culture, so "touch 0 640.5 360" takes a dot as the
				// decimal point in any locale.
				Input.SetTouch(int.Parse(words[1]), number(words[2]), number(words[3]));
				break;
			case "lift":
				Input.LiftTouch(int.Parse(words[1]));
				break;
			case "press":
				// The path is the rest of the line, so it may contain spaces.
				var button = find(rest(words)).GetComponent<UnityEngine.UI.Button>() ?? throw new ArgumentException("no Button there");
				button.onClick.Invoke();
				break;
			case "call":
				// Here the path is only the word after "call", and the argument is everything
				// after the method name; with no argument, SendMessage gets no value.
				object arg = words.Length > 3 ? value(string.Join(" ", words.Skip(3))) : null;
				if (arg == null)
				{
					find(words[1]).SendMessage(words[2]);
				}
				else
				{
					find(words[1]).SendMessage(words[2], arg);
				}
				break;
			case "show":
				show(find(rest(words)));
				break;
			default:
				throw new ArgumentException("unknown command");
		}
	}

	private static string rest(string[] words) => string.Join(" ", words.Skip(1));

	private static float number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

	/// <summary>
	/// Types are tried in order: "3" gives int 3, "2.5" gives float 2.5, "true" gives a bool, and
	/// any other text stays a string.
	/// </summary>
	private static object value(string text) =>
		int.TryParse(text, out int i) ? i
		: float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f
		: bool.TryParse(text, out bool b) ? b
		: (object)text;

	private static GameObject find(string path) => Engine.Find(path) ?? throw new ArgumentException("no such object");

	private static void show(GameObject go)
	{
		Transform t = go.transform;
		Console.WriteLine($"{go.name} active={go.activeSelf} position={t.position} rotation={t.eulerAngles} scale={t.localScale}");
		foreach (var component in go.GetComponents<Component>())
		{
			// Fields declared by UnityEngine.Object and properties declared by Component are left
			// out, and so are indexers, which need arguments to read.
			var members = component.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance)
				.Where(f => f.DeclaringType != typeof(UnityEngine.Object))
				.Select(f => f.Name + "=" + text(f.GetValue(component)))
				.Concat(component.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
					.Where(p => p.GetIndexParameters().Length == 0 && p.DeclaringType != typeof(Component))
					.Select(p => p.Name + "=" + text(p.GetValue(component))));
			Console.WriteLine("  " + component.GetType().Name + ": " + string.Join(", ", members));
		}
	}

	/// <summary>
	/// Components and GameObjects print as their names, arrays as bracketed lists converted item by
	/// item, such as "[yellowLed1 yellowLed2 yellowLed3]", and null as "null".
	/// </summary>
	private static string text(object value) =>
		value is Component c ? c.name : value is GameObject g ? g.name : value is Array a ? "[" + string.Join(" ", a.Cast<object>().Select(text)) + "]" : value?.ToString() ?? "null";
}
