using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test starts from a fresh game: no saved values, time running, a new GameState.</summary>
public abstract class SceneTest
{
	protected SceneTest()
	{
		PlayerPrefs.DeleteAll();
		Time.timeScale = 1;
		typeof(GameState).GetField("_sharedInstance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		Engine.Clear();
	}

	protected static void Load(string scene)
	{
		Assert.True(Scenes.Build(scene));
		Step();
	}

	/// <summary>Frames as the example runs them: a level that a script asks for is built after its frame.</summary>
	protected static void Step(int frames = 1)
	{
		for (int i = 0; i < frames; i++)
		{
			Program.Frame();
		}
	}

	protected static void Seconds(float seconds) => Step((int)Math.Ceiling(seconds * 60));

	protected static GameObject Find(string path) => Engine.Find(path);

	protected static T Get<T>(string path) where T : class => Find(path).GetComponent<T>();

	protected static void Call(string path, string method) => Find(path).SendMessage(method);

	protected static void Press(string path) => Get<UnityEngine.UI.Button>(path).onClick.Invoke();

	protected static BowmanScript Archer => GameState.sharedInstance().bowman;

	/// <summary>A finger put down, dragged through the points a frame each, then lifted.</summary>
	protected static void Drag(params float[] points)
	{
		for (int i = 0; i < points.Length; i += 2)
		{
			Input.SetTouch(0, points[i], points[i + 1]);
			Step();
		}
		Input.LiftTouch(0);
		Step();
	}

	/// <summary>The arrows in flight or stuck: every arrow but the one in the bow.</summary>
	protected static ArrowScript[] FreeArrows() =>
		GameObject.FindGameObjectsWithTag("Untagged").Select(o => o.GetComponent<ArrowScript>()).Where(a => a != null && a.fired).ToArray();

	/// <summary>Shoots an arrow from the archer over the battery at the wall; it sticks low on the
	/// wall, or higher for a smaller aimY.</summary>
	protected static ArrowScript ShootAtWall(BowmanScript.ArrowType type = BowmanScript.ArrowType.ArrowTypeNormal, float aimY = 345)
	{
		Archer.setArrowType(type);
		Drag(640, 360, 600, 360, 560, 360, 480, aimY);
		ArrowScript arrow = FreeArrows().Last();
		Seconds(1);
		return arrow;
	}
}
