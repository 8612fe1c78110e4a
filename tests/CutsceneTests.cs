/*
 * Plays the two act intros and the ending scene frame by frame. Each test loads a scene, sends it
 * messages and lets time pass. It then checks camera offsets, animator flags, positions, stored
 * preferences and the UI that follows. The helpers it calls come from the SceneTest base class.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class CutsceneTests : SceneTest
{
	[Fact]
	public void J08_Act1()
	{
		Load("Level1");
		var camera = Get<CameraMoveScript>("Main Camera");
		// The first act opens with the camera 1.4 units off. Three seconds after the scroll ends,
		// the offset has settled to within 0.01 of zero, and the bow shows only after the separate
		// presentBow message.
		Assert.Equal(-1.4f, camera.xOffset);
		Assert.True(Get<Animator>("Scroll").GetBool("startScrolling"));
		Call("Act", "messageScrollEnd");
		Assert.False(Find("Bow").activeSelf);
		Seconds(3);
		Assert.InRange(camera.xOffset, -0.01f, 0);
		Call("Act", "presentBow");
		Assert.True(Find("Bow").activeSelf);
	}

	[Fact]
	public void J09_Act2()
	{
		Load("Level2");
		var scroll = Get<Animator>("Scroll");
		Assert.True(scroll.GetBool("startScrolling"));
		Call("Act", "messageScrollEnd");
		Assert.False(scroll.enabled);
		Seconds(8.1f);
		Assert.Equal(20, Find("Scientist").transform.position.x, 3);
		Assert.Equal(19, Find("Robot").transform.position.x, 3);
		Assert.True(Get<Animator>("Robot/legs").GetBool("walk"));
	}

	[Fact]
	public void J10_TheEnd()
	{
		Load("TheEnd");
		Assert.Equal(1, PlayerPrefs.GetInt("didShowGameEnd"));
		Seconds(1.1f);
		Assert.True(Get<Animator>("Robot/legs").GetBool("walk"));
		Seconds(1);
		Assert.Equal(-0.24f, Find("Robot").transform.position.x, 3);
		Assert.False(Get<Animator>("Robot/legs").GetBool("walk"));
		Assert.True(Get<Animator>("Scroll").GetBool("startScrolling"));

		Call("End", "messageScrollEnd");
		Assert.True(Get<ScrollRect>("Canvas/Messages").vertical);
		Assert.True(Find("Canvas/MainMenuButton").activeSelf);
		Seconds(1);
		Assert.True(Find("Scientist").transform.position.x > -2);
		Assert.True(Find("Robot").transform.position.x > -0.24f);

		Press("Canvas/MainMenuButton");
		Assert.Equal("Loading...", Get<Text>("Canvas/MainMenuButton/Text").text);
		Step();
		Assert.Equal("MainScene", Application.loadedLevelName);
	}
}
