/*
 * Checks the main menu, the intro slideshow and level unlocking through the scenes themselves.
 * Each test seeds PlayerPrefs or the shared GameState, loads a scene and presses buttons or sends
 * messages. It then asserts on texts, images, camera and scientist positions, and which scene
 * loads next. The level list reads the stored floats under Level1, Level2 and so on, and chip
 * counts such as cLevel0 for Level1.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MenuTests : SceneTest
{
	private const string Buttons = "Canvas/ButtonsPanel/button";

	[Fact]
	public void J01_LevelList()
	{
		PlayerPrefs.SetFloat("Level1", 20);
		PlayerPrefs.SetInt("cLevel0", 3);
		GameState.sharedInstance().levelsScrollOffset = 30;
		Load("MainScene");

		// Only Level1 has a time, so buttons 0 and 1 show level names, while button 2 shows its
		// Image and no text.
		Assert.False(Get<Image>(Buttons + "0/Image").enabled);
		Assert.Equal("Level 1", Get<Text>(Buttons + "0/Text").text);
		// cLevel0 set to 3 gives lock2 a red channel of 1 and lock3 one of 0.4.
		Assert.Equal(1, Get<Image>(Buttons + "0/lock2").color.r);
		Assert.Equal(0.4f, Get<Image>(Buttons + "0/lock3").color.r);
		Assert.Equal("Level 2", Get<Text>(Buttons + "1/Text").text);
		Assert.False(Find(Buttons + "1/lock1").activeSelf);
		Assert.True(Get<Image>(Buttons + "2/Image").enabled);
		Assert.Equal("", Get<Text>(Buttons + "2/Text").text);
		Assert.Equal(30, Find("Canvas/ButtonsPanel").transform.localPosition.y);
		Assert.Equal(0, Camera.main.transform.position.x);

		// A second load of MainScene in the same test starts with the camera at 12 instead of 0.
		Load("MainScene");
		Assert.Equal(12, Camera.main.transform.position.x);
	}

	[Fact]
	public void J02_OpenLevel()
	{
		PlayerPrefs.SetFloat("Level1", 20);
		Load("MainScene");
		// This panel offset is what the press below stores as levelsScrollOffset.
		Find("Canvas/ButtonsPanel").transform.localPosition = new Vector3(0, 42, 0);

		Press(Buttons + "1");
		Assert.Equal("Loading...", Get<Text>(Buttons + "1/Text").text);
		Assert.Equal(1, GameState.sharedInstance().levelIndex);
		Assert.Equal(42, GameState.sharedInstance().levelsScrollOffset);
		Step();
		Assert.Equal("Level2", Application.loadedLevelName);

		Load("MainScene");
		Press(Buttons + "0");
		Step();
		Assert.Equal("IntroScene", Application.loadedLevelName);
	}

	[Fact]
	public void J03_PlayAndBack()
	{
		Load("MainScene");
		Transform scientist = Find("Scientist").transform;
		Call("MainSceneUI", "playPressed");
		Seconds(1);
		Call("MainSceneUI", "backPressed");
		Assert.True(Get<Animator>("Scientist").GetBool("walk"));
		Assert.Equal(180, scientist.eulerAngles.y);
		Seconds(1.1f);
		Assert.Equal(12, Camera.main.transform.position.x);
		Assert.Equal(4.29f, scientist.position.x, 3);
		Assert.False(Get<Animator>("Scientist").GetBool("walk"));

		Call("MainSceneUI", "backPressed");
		Seconds(2.1f);
		Assert.Equal(0, Camera.main.transform.position.x);
		Assert.Equal(0.91574f, scientist.position.x, 3);
		Assert.Equal(0, scientist.eulerAngles.y);
	}

	[Fact]
	public void J04_Links()
	{
		Load("MainScene");
		var output = new StringWriter();
		TextWriter console = Console.Out;
		// Output is captured to read the links that were opened. It is restored in finally, so a
		// throwing Call cannot leave later tests writing into the buffer.
		Console.SetOut(output);
		try
		{
			foreach (string method in new[] { "sendFeedbackBtnPressed", "rateAppBtnPressed", "shareToTwitter", "openFacebookPage" })
			{
				Call("MainSceneUI", method);
			}
		}
		finally
		{
			Console.SetOut(console);
		}
		// The indexes below assume one printed line per call, in call order.
		string[] urls = output.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
		Assert.StartsWith("mailto:", urls[0]);
		Assert.StartsWith("market://details?id=", urls[1]);
		Assert.StartsWith("http://twitter.com/intent/tweet?text=I+just+played+%27", urls[2]);
		Assert.EndsWith("&lang=en", urls[2]);
		Assert.StartsWith("https://www.facebook.com/", urls[3]);
	}

	[Fact]
	public void J05_ComputerLights()
	{
		Load("MainScene");
		var menu = Get<MainSceneUI>("MainSceneUI");
		Assert.DoesNotContain(menu.yellowComputerLeds, l => l.enabled);
		for (int i = 0; i < 3; i++)
		{
			Seconds(0.5f);
			Assert.Single(menu.yellowComputerLeds, l => l.enabled);
			Assert.Single(menu.greenComputerLeds, l => l.enabled);
		}
	}

	[Fact]
	public void J06_ScientistIdle()
	{
		Load("MainScene");
		var eyes = Get<SpriteRenderer>("Scientist/eyes");
		Transform head = Find("Scientist/head").transform;
		Seconds(1.1f);
		Assert.True(eyes.enabled);
		Seconds(0.3f);
		Assert.False(eyes.enabled);
		Seconds(0.2f);
		// Euler angles read back in [0, 360), so a head tilt of ±13 degrees shows as 13 or 347.
		Assert.Contains(head.localEulerAngles.z, new[] { 13f, 347f });

		Call("MainSceneUI", "playPressed");
		// playPressed straightens the head at once. The eyes are still off 1.9 s later and back on
		// by 3.2 s.
		Assert.Equal(0, head.localEulerAngles.z);
		Seconds(1.9f);
		Assert.False(eyes.enabled);
		Assert.Equal(0, head.localEulerAngles.z);
		Seconds(1.3f);
		Assert.True(eyes.enabled);
	}

	[Fact]
	public void J07_Slideshow()
	{
		Load("IntroScene");
		var images = Get<IntroSceneUI>("IntroSceneUI")._renderers;
		Assert.Equal(new[] { true, false, false }, Array.ConvertAll(images, r => r.enabled));
		Press("Canvas/Next");
		Assert.Equal(new[] { false, true, false }, Array.ConvertAll(images, r => r.enabled));
		Press("Canvas/Next");
		// Two more presses pass the last slide, so the button reads Loading... and Level1 loads on
		// the next step.
		Press("Canvas/Next");
		Assert.Equal("Loading...", Get<Text>("Canvas/Next/Text").text);
		Step();
		Assert.Equal("Level1", Application.loadedLevelName);

		Load("IntroScene");
		Press("Canvas/Skip");
		Assert.Equal("Loading...", Get<Text>("Canvas/Skip/Text").text);
		Step();
		Assert.Equal("Level1", Application.loadedLevelName);
	}

	[Fact]
	public void Unlock_CompletingLevelThreeOpensAll_AndALockedButtonDoesNothing()
	{
		PlayerPrefs.SetFloat("Level3", 20);
		Load("MainScene");
		for (int i = 0; i < 4; i++)
		{
			// A time for Level3 alone unlocks all four buttons: none shows its Image.
			Assert.False(Get<Image>(Buttons + i + "/Image").enabled);
		}

		PlayerPrefs.DeleteAll();
		Load("MainScene");
		Press(Buttons + "2");
		Step();
		Assert.Equal("MainScene", Application.loadedLevelName);
		Assert.Equal("", Get<Text>(Buttons + "2/Text").text);
		// The locked button loads no scene, keeps its empty text and leaves levelIndex at -1.
		Assert.Equal(-1, GameState.sharedInstance().levelIndex);
	}
}
