// The scenes, built in code with the engine stand-in, in their plainest working form (blank
// placeholder art). Each object holds what its scripts' fields, Find paths, tags and layers ask for.
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Each builder creates objects by name, parent, local position, layer and tag, and sets script
/// fields directly; none of the new scripts runs until the next Engine.Step calls their Start.
/// </summary>
public static class Scenes
{
	/// <summary>Clears the scene and builds the named one; false for an unknown name.</summary>
	public static bool Build(string name)
	{
		// Level1 to Level4 share one builder that branches on the name; any other name gives null.
		Action build = name switch
		{
			"MainScene" => mainScene,
			"IntroScene" => introScene,
			"Level1" or "Level2" or "Level3" or "Level4" => () => level(name),
			"TheEnd" => theEnd,
			_ => null
		};
		// An unknown name returns before Engine.Clear, so the current scene stays as it was.
		if (build == null)
		{
			return false;
		}
		// Clearing first leaves the new objects as the only scene, loadedLevelName is set before
		// any new script runs, and a pending request is dropped so it cannot reload over this
		// scene.
		Engine.Clear();
		Application.loadedLevelName = name;
		Application.requestedLevel = null;
		build();
		return true;
	}

	/// <summary>
	/// x and y are local to the parent and z is always 0; with no parent they are world
	/// coordinates.
	/// </summary>
	private static GameObject make(string name, Transform parent = null, float x = 0, float y = 0, int layer = 0, string tag = "Untagged")
	{
		var go = new GameObject(name) { layer = layer, tag = tag };
		go.transform.parent = parent;
		go.transform.localPosition = new Vector3(x, y, 0);
		return go;
	}

	private static GameObject ui(string name, Transform parent, string tag = "Untagged")
	{
		GameObject go = make(name, parent, tag: tag);
		// The RectTransform is added as an extra component to an object that is otherwise built
		// like any other.
		go.AddComponent<RectTransform>();
		return go;
	}

	private static SpriteRenderer sprite(string name, Transform parent, float x = 0, float y = 0) => make(name, parent, x, y).AddComponent<SpriteRenderer>();

	/// <summary>A box of width by height, or a circle of radius width.</summary>
	private static T collider<T>(GameObject go, float width, float height, bool trigger = false) where T : Collider2D, new()
	{
		var shape = go.AddComponent<T>();
		shape.isTrigger = trigger;
		// T is expected to be BoxCollider2D or CircleCollider2D; for a circle the height argument
		// is unused.
		if (shape is BoxCollider2D b)
		{
			b.size = new Vector2(width, height);
		}
		else
		{
			(shape as CircleCollider2D).radius = width;
		}
		return shape;
	}

	private static Rigidbody2D body(GameObject go, bool kinematic, float mass = 1)
	{
		var rb = go.AddComponent<Rigidbody2D>();
		rb.isKinematic = kinematic;
		rb.mass = mass;
		return rb;
	}

	private static Text text(string name, Transform parent, string value = "") 
	{
		var t = ui(name, parent).AddComponent<Text>();
		t.text = value;
		return t;
	}

	private static Button button(string name, Transform parent, UnityEngine.Events.UnityAction onClick)
	{
		var b = ui(name, parent).AddComponent<Button>();
		b.onClick.AddListener(onClick);
		return b;
	}

	private static Camera camera(float x = 0, float y = 0)
	{
		GameObject go = make("Main Camera", null, x, y, tag: "MainCamera");
		// make put the camera at z 0; the position is set again with z -10, in front of the plane
		// at z 0 where everything else lies.
		go.transform.position = new Vector3(x, y, -10);
		return go.AddComponent<Camera>();
	}

	private static ScientistScript scientist(float x, float y)
	{
		GameObject go = make("Scientist", null, x, y);
		go.AddComponent<Animator>();
		var script = go.AddComponent<ScientistScript>();
		script.eyesClosed = sprite("eyes", go.transform);
		// The head sits half a unit above the scientist's origin, and the eyes sprite is at the
		// origin.
		script.head = make("head", go.transform, 0, 0.5f).transform;
		return script;
	}

	private static void mainScene()
	{
		camera();
		var menu = make("MainSceneUI").AddComponent<MainSceneUI>();
		// Four, matching Level1 to Level4, the level names Build accepts.
		menu.nrOfLevels = 4;
		menu.yellowComputerLeds = new[] { sprite("yellowLed1", menu.transform), sprite("yellowLed2", menu.transform), sprite("yellowLed3", menu.transform) };
		menu.greenComputerLeds = new[] { sprite("greenLed1", menu.transform), sprite("greenLed2", menu.transform) };
		Transform canvas = ui("Canvas", null).transform;
		menu.buttonsPanel = ui("ButtonsPanel", canvas).transform;
		// Built as a root object; MakePrefab then keeps it and its Text, Image and lock1 to lock3
		// children out of the scene, so it serves only as menu.levelButtonPrefab.
		GameObject levelButton = ui("LevelButton", null);
		levelButton.AddComponent<Button>();
		text("Text", levelButton.transform);
		ui("Image", levelButton.transform).AddComponent<Image>();
		for (int i = 1; i <= 3; i++)
		{
			ui("lock" + i, levelButton.transform).AddComponent<Image>();
		}
		menu.levelButtonPrefab = Engine.MakePrefab(levelButton.transform);
		menu.targetPoint = make("TargetPoint", null, 12).transform;
		menu.scientist = scientist(0.91574f, -1.5618f);
	}

	private static void introScene()
	{
		camera();
		var intro = make("IntroSceneUI").AddComponent<IntroSceneUI>();
		intro._renderers = new[] { sprite("image1", intro.transform), sprite("image2", intro.transform), sprite("image3", intro.transform) };
		Transform canvas = ui("Canvas", null).transform;
		// The Skip and Next buttons call the intro script's methods directly, and each text is a
		// child of its button.
		intro.skipBtnText = text("Text", button("Skip", canvas, intro.skipButtonPressed).transform, "Skip");
		intro.nextBtnText = text("Text", button("Next", canvas, intro.showImageAtIndex).transform, "Next");
	}

	/// <summary>An archer with every part BowmanScript and ArrowRopeHandler use.</summary>
	private static BowmanScript archer(string name, float x, float y)
	{
		GameObject go = make(name, null, x, y, 9);
		// A dynamic body of mass 3 with a 0.6 by 1.2 box centred on the archer's origin.
		body(go, false, 3);
		collider<BoxCollider2D>(go, 0.6f, 1.2f);
		go.AddComponent<AudioSource>();
		go.AddComponent<AudioSource>();
		go.AddComponent<LineRenderer>();
		go.AddComponent<DistanceJoint2D>();
		go.AddComponent<ArrowRopeHandler>();
		var player = go.AddComponent<BowmanScript>();
		player.moveForce = 300;
		player.maxVelocity = 3;
		// The body box reaches 0.6 below the origin; the checker at -0.65, 0.1 high, spans -0.7 to
		// -0.6, just under the feet.
		collider<BoxCollider2D>(make("groundChecker", go.transform, 0, -0.65f), 0.5f, 0.1f);
		Transform upperBody = make("upperBody", go.transform, 0, 0.2f).transform;
		player.upperBody = upperBody;
		player.head = make("head", upperBody, 0, 0.3f).transform;
		GameObject hands = make("hands", upperBody);
		player.hands = hands.transform;
		player.handsAnimator = hands.AddComponent<Animator>();
		player.bow_pull_arm = sprite("bow_pull_arm", upperBody, 0.1f, 0.1f);
		player.bow_hold_arm = sprite("bow_hold_arm", upperBody, 0.1f, 0.1f);
		GameObject legs = make("legs", go.transform, 0, -0.4f);
		player.legs = legs.transform;
		player.legsAnimator = legs.AddComponent<Animator>();
		player.trajectoryContainer = make("trajectory", upperBody, 0.27f, 0.15f);
		player.trajectoryPoints = new Transform[5];
		// Five trajectory points, children of the trajectory container on the upper body.
		for (int i = 0; i < 5; i++)
		{
			player.trajectoryPoints[i] = sprite("point" + i, player.trajectoryContainer.transform).transform;
		}
		player.bowmanSupport = sprite("support", go.transform).gameObject;
		// Each call makes a new arrow prefab with its own explosion prefab, so no two archers
		// share them.
		player.arrowPrefab = arrowPrefab();
		return player;
	}

	private static Transform arrowPrefab()
	{
		GameObject explosion = make("Explosion");
		explosion.AddComponent<AudioSource>();
		explosion.AddComponent<Animator>().enabled = false;
		// The explosion's Animator starts disabled, and its DestroyerScript delay is half a
		// second.
		explosion.AddComponent<DestroyerScript>().destroyDelay = 0.5f;

		// The arrow is on layer 8 and its tail on 20, the layer LayerMask.NameToLayer gives for
		// "ArrowTail"; walls use 18 ("Wall") and ground 10 ("Ground").
		GameObject arrow = make("Arrow", null, 0, 0, 8);
		var script = arrow.AddComponent<ArrowScript>();
		script.explosionPrefab = Engine.MakePrefab(explosion.transform);
		script._hitAnimator = arrow.AddComponent<Animator>();
		script.arrowRenderer = arrow.AddComponent<SpriteRenderer>();
		// The marks are in the same order as the arrow options of the level's buttons: normal,
		// bomb, rope.
		script.arrowTypeMarks = new[] { sprite("normalMark", arrow.transform), sprite("bombMark", arrow.transform, 0.2f), sprite("ropeMark", arrow.transform, -0.3f) };
		GameObject tail = make("tail", arrow.transform, -0.26f, 0, 20);
		script.arrowTail = collider<BoxCollider2D>(tail, 0.12f, 0.08f);
		// The tail collider starts disabled, like the arrow's own collider below.
		script.arrowTail.enabled = false;
		// With this mass one frame of the bow's force gives the speed the trajectory preview uses.
		body(arrow, true, 430 / (0.2f * 60));
		collider<BoxCollider2D>(arrow, 0.64f, 0.08f).enabled = false;
		for (int i = 0; i < 3; i++)
		{
			arrow.AddComponent<AudioSource>();
		}
		return Engine.MakePrefab(arrow.transform);
	}

	private static WallScript wall(string name, float x, float y, float width, float height, WallScript.WallType type, string tag = "Untagged", Transform parent = null)
	{
		// Every wall is on layer 18 with a kinematic body of mass 1 and a box of the given size.
		GameObject go = make(name, parent, x, y, 18, tag);
		body(go, true);
		collider<BoxCollider2D>(go, width, height);
		var script = go.AddComponent<WallScript>();
		script.type = type;
		return script;
	}

	private static void level(string name)
	{
		Camera cam = camera();
		var cms = cam.gameObject.AddComponent<CameraMoveScript>();
		// The camera's margins are x -15 and 15 and y -5 and 10, world positions since they have
		// no parent.
		cms.mapLeftMargin = make("LeftMargin", null, -15).transform;
		cms.mapRightMargin = make("RightMargin", null, 15).transform;
		cms.mapBottomMargin = make("BottomMargin", null, 0, -5).transform;
		cms.mapTopMargin = make("TopMargin", null, 0, 10).transform;

		if (name == "Level2")
		{
			// Built before the player's archer, whose Start then runs last and makes him the one
			// the level follows.
			var act = make("Act").AddComponent<Act2Script>();
			act.scrollAnimator = make("Scroll").AddComponent<Animator>();
			act.creator = scientist(-12, 5);
			act.robot = archer("Robot", -11, 5);
			collider<BoxCollider2D>(make("Balcony", null, -11, 4.3f, 10), 4, 0.4f);
		}
		// Standing on the ground: the ground box at -4.5, 1 high, has its top at -4.0, and the
		// archer's box, reaching 0.6 below its origin at -3.4, ends at -4.0.
		BowmanScript player = archer("Archer", -6, -3.4f);

		GameObject face = make("Interface", tag: "GameController");
		var touches = face.AddComponent<TouchesScript>();
		Transform canvas = ui("Canvas", face.transform).transform;
		touches.pauseCanvas = ui("PausePanel", canvas);
		touches.gameplayCanvas = ui("GameplayPanel", canvas);
		touches.completedCanvas = ui("CompletedPanel", canvas);
		touches.failedCanvas = ui("FailedPanel", canvas);
		// The panels' buttons, bound as the scene binds them.
		GameObject pause = touches.pauseCanvas, gameplay = touches.gameplayCanvas;
		// Each click calls the script and then swaps the active panel itself.
		button("Pause", gameplay.transform, () => { touches.pauseButtonPressed(); pause.SetActive(true); gameplay.SetActive(false); });
		button("Resume", pause.transform, () => { touches.resumeGame(); pause.SetActive(false); gameplay.SetActive(true); });
		// Replay and Levels are on the pause, completed and failed panels; Next is only on the
		// completed one.
		foreach (GameObject panel in new[] { pause, touches.completedCanvas, touches.failedCanvas })
		{
			button("Replay", panel.transform, touches.replayLevel);
			button("Levels", panel.transform, touches.goToLevels);
		}
		button("Next", touches.completedCanvas.transform, touches.goToNextLevel);
		GameObject arrows = ui("ButtonArrows", touches.gameplayCanvas.transform);
		touches.arrowOptionsButton = (RectTransform)arrows.transform;
		GameObject arrowsPanel = ui("ArrowsButtonPanel", arrows.transform);
		touches.arrowButtonsAnimator = arrowsPanel.AddComponent<Animator>();
		var options = new[] { BowmanScript.ArrowType.ArrowTypeNormal, BowmanScript.ArrowType.ArrowTypeBomb, BowmanScript.ArrowType.ArrowTypeRope };
		for (int i = 0; i < options.Length; i++)
		{
			// Copied to a local on each pass, since a lambda capturing i would see its final value
			// 3 on every click.
			int option = (int)options[i];
			button("ButtonOpt" + (i + 1), arrowsPanel.transform, () => touches.didSelectArrowOption(option));
		}

		collider<BoxCollider2D>(make("Ground", null, 0, -4.5f, 10), 40, 1);
		// Levels 1 and 2 have normal arrows only, so their wall is low enough to cross from an arrow
		// stuck in it; the later levels' wall is crossed with a rope arrow.
		bool lowWall = name == "Level1" || name == "Level2";
		// The low wall, centred at -2.8 and 2.4 high, spans -4.0 to -1.6; the high one, centred at
		// -1 and 6 high, spans -4.0 to 2.0; both stand on the ground's top.
		wall("Wall", 4, lowWall ? -2.8f : -1, 1, lowWall ? 2.4f : 6, WallScript.WallType.WallTypeNomal);
		GameObject chip = make("Chip", null, -4, -3.4f);
		chip.AddComponent<Animator>();
		chip.AddComponent<AudioSource>();
		// A trigger circle of radius 0.3 at the archer's height.
		collider<CircleCollider2D>(chip, 0.3f, 0, true);
		chip.AddComponent<ChipScript>();
		GameObject win = make("LevelEnd", null, 12, -3);
		// A 1 by 2 trigger at x 12, beyond the wall at x 4.
		collider<BoxCollider2D>(win, 1, 2, true);
		win.AddComponent<LevelEndTrigger>();

		if (name == "Level1")
		{
			level1(touches, player, cms);
		}
		else
		{
			levelParts();
		}
	}

	private static void level1(TouchesScript touches, BowmanScript player, CameraMoveScript cms)
	{
		var act = make("Act").AddComponent<Act1Script>();
		act.creator = scientist(-9, -3.4f);
		act.robot = player;
		act.scrollAnimator = make("Scroll").AddComponent<Animator>();
		act.bow = sprite("Bow", null, -8, -3.4f).gameObject;
		act.cms = cms;

		// The tips go under the Interface's Canvas, found by name as its direct child.
		GameObject tips = ui("Tips", touches.transform.Find("Canvas"));
		for (int i = 1; i <= 6; i++)
		{
			// Six tips tagged MovingPlatform and a ladder sprite tagged Respawn, under the object
			// that carries UITipsScript.
			ui("Tip" + i, tips.transform, "MovingPlatform");
		}
		sprite("LadderTip", tips.transform).tag = "Respawn";
		touches.uiTips = tips.AddComponent<UITipsScript>();
	}

	private static void levelParts()
	{
		GameObject demo = make("ArrowsDemo", null, -2, 2);
		GameObject openMenu = make("OpenMenuDemo", demo.transform);
		openMenu.AddComponent<Animator>();
		sprite("tut_hand", openMenu.transform, 0, -0.9f);
		foreach (string arrow in new[] { "NormalArrow", "RopeArrow", "BombArrow" })
		{
			make(arrow, demo.transform).AddComponent<Animator>();
		}
		demo.AddComponent<ArrowsDemoScript>();

		WallScript rotor = wall("Rotor", -12, 3, 2, 0.3f, WallScript.WallType.WallTypeRotor);
		rotor.startAnimationOnPlay = true;
		rotor.rotationSpeed = 4;
		// A 2 by 0.3 wall near the left margin, set to start animating at once with rotation speed
		// 4 and one rotation.
		rotor.rotations = 1;
		// Reached from the top of the wall, and above the powered turret's way.
		WallScript platform = wall("Platform", 7, 1.2f, 2, 0.3f, WallScript.WallType.WallTypePlatform, "MovingPlatform");
		platform.startAnimationOnPlay = true;
		platform.platformVector = new Vector2(3, 0);
		// It moves by 3 units along x in 3 seconds, starting at x 7.
		platform.platformMoveTime = 3;

		var geared = make("GearedPlatform", null, -9, 0).AddComponent<GearedPlatformScript>();
		geared.rotationSpeed = 2;
		geared.sideNrOfBlocks = 5;
		geared.edgeNrOfBlocks = 3;
		geared.wallPercent = 50;
		geared.gear1 = make("gear1", geared.transform, 0, 1.5f);
		// The gears sit 1.5 above and below the platform's centre, and the link starts at the
		// lower gear.
		geared.gear2 = make("gear2", geared.transform, 0, -1.5f);
		geared.link = make("Link", geared.transform, 0, -1.5f);
		// The block rides on the link, 0.5 to its side, at the same offset as the two link
		// sprites.
		wall("Wall", 0.5f, 0, 0.3f, 0.3f, WallScript.WallType.WallTypeGearedPlatform, "MovingPlatform", geared.link.transform);
		sprite("linkRenderWall", geared.link.transform, 0.5f);
		sprite("linkRenderStone", geared.link.transform, 0.5f);
		// A plain wall beside the geared platform's top, climbed with a rope arrow; the archer walks
		// under it.
		wall("HighWall", -7.2f, 0.5f, 0.6f, 3, WallScript.WallType.WallTypeNomal);
		collider<BoxCollider2D>(make("Ledge", null, -7.9f, -1.6f, 10), 0.6f, 0.2f);
		// The ledge's top is at -1.5, and the 0.5 stone centred at -1.25 rests on it; its extra
		// trigger circle has radius 1, and its WallScript keeps the default type.
		GameObject stone = make("Stone", null, -7.9f, -1.25f, 12);
		body(stone, false, 2);
		collider<BoxCollider2D>(stone, 0.5f, 0.5f);
		collider<CircleCollider2D>(stone, 1, 0, true);
		stone.AddComponent<WallScript>();

		var turret = make("Turret", null, 9, -3.5f).AddComponent<TurretAI>();
		turret.gameObject.AddComponent<Animator>();
		turret.gameObject.AddComponent<AudioSource>();
		body(turret.gameObject, false);
		collider<BoxCollider2D>(turret.gameObject, 0.8f, 0.8f);
		GameObject radar = make("Radar", turret.transform);
		// A trigger circle of radius 3 that moves with the turret.
		collider<CircleCollider2D>(radar, 3, 0, true);
		radar.AddComponent<TurretRadar>();
		turret.turretRadar = radar.transform;
		turret.wayPoints = new[] { new Vector2(8, 0), new Vector2(11, 0) };
		turret.pauseBetweenPoints = 1;
		turret.maxSpeed = 2;
		turret.forceMultiplier = 5;
		turret.hostile = true;
		// The turret starts unpowered; the battery slot is given the turret's object and the
		// method name powerOn.
		turret.initialyPowered = false;

		WallScript battery = wall("Battery", 1, -3.5f, 0.8f, 0.8f, WallScript.WallType.WallTypeBattery);
		// Made dynamic after wall made it kinematic, unlike the other walls.
		battery.GetComponent<Rigidbody2D>().isKinematic = false;
		GameObject slot = make("BatterySlot", null, 2.5f, -3.5f);
		collider<BoxCollider2D>(slot, 0.6f, 1, true);
		var trigger = slot.AddComponent<BatteryTriggerScript>();
		trigger.batteryPositionOffset = new Vector3(0, 0.1f, 0);
		trigger.batteryZRotation = 90;
		trigger.delegateObject = turret.gameObject;
		trigger.functionName = "powerOn";

		// A tilted rock that the archer pushes into the teleport on the ground, which sends it onto
		// the wall.
		GameObject rock = make("Rock", null, -2.8f, -3.68f, 12);
		// Tilted 20 degrees; the teleport trigger, 2 wide at x -1, covers x -2 to 0 and sends to
		// (4, 2.5), just above the later levels' wall top at 2.0.
		rock.transform.eulerAngles = new Vector3(0, 0, 20);
		body(rock, false, 2);
		collider<BoxCollider2D>(rock, 0.5f, 0.5f);
		GameObject teleport = make("Teleport", null, -1, -3.5f);
		collider<BoxCollider2D>(teleport, 2, 1, true);
		var tp = teleport.AddComponent<TeleportScript>();
		tp.teleportPoint = make("TeleportPoint", null, 4, 2.5f).transform;

		var holder = make("Holder", null, 2, 6).AddComponent<HolderScript>();
		holder.gameObject.AddComponent<LineRenderer>();
		// The holder hangs at y 6, with its line target 3 units below it.
		holder.lineRendererTarget = make("HolderTarget", null, 2, 3).transform;

		GameObject lose = make("LoseTrigger", null, 0, -12);
		collider<BoxCollider2D>(lose, 60, 1, true);
		// A 60-wide trigger 12 units down, under the whole level, set to lose.
		lose.AddComponent<LevelEndTrigger>().triggerLose = true;
	}

	private static void theEnd()
	{
		camera();
		collider<BoxCollider2D>(make("Ground", null, 0, -4.5f, 10), 40, 1);
		var end = make("End").AddComponent<EndScript>();
		end.creator = scientist(-2, -3.4f);
		end.robot = archer("Robot", -6, -3.4f);
		end.scrollAnimator = make("Scroll").AddComponent<Animator>();
		Transform canvas = ui("Canvas", null).transform;
		end.messagesScroll = ui("Messages", canvas).AddComponent<ScrollRect>();
		Button menuButton = button("MainMenuButton", canvas, end.mainMenuBtnPressed);
		end.mainMenuBtnText = text("Text", menuButton.transform, "Main menu");
		// The main menu button starts hidden, with its text already set.
		menuButton.gameObject.SetActive(false);
	}
}
