/*
 * Plays the levels frame by frame through the archer and the level objects. Each test loads a
 * scene, drives the archer with Interface messages, touches or drags, and lets time pass. It then
 * asserts on bodies, transforms, animators, panels and stored PlayerPrefs. Many tests first put an
 * arrow into a wall with ShootAtWall. Loops that wait on a condition mostly carry a frame limit,
 * so a failing run stops rather than hangs.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class LevelTests : SceneTest
{
	/// <summary>
	/// Expression-bodied, so each read fetches the Rigidbody2D of whatever Archer is at that
	/// moment, including after a new Load.
	/// </summary>
	private static Rigidbody2D Body => Archer.GetComponent<Rigidbody2D>();

	[Fact]
	public void J11_Walk()
	{
		Load("Level3");
		Call("Interface", "moveRight");
		Seconds(0.5f);
		Assert.True(Archer.transform.position.x > -5);
		// After half a second of walking right, the speed is at least 1 and at most maxVelocity +
		// 2, which leaves slack over the cap.
		Assert.InRange(Body.velocity.x, 1, Archer.maxVelocity + 2);
		Assert.True(Archer.legsAnimator.GetBool("walk"));
		Assert.Equal(0, Archer.legs.eulerAngles.y);

		Call("Interface", "moveLeft");
		Step();
		Assert.True(Body.velocity.x < 0);
		// Turning left shows as both legs and upper body at 180 degrees about y, against 0 when
		// walking right.
		Assert.Equal(180, Archer.legs.eulerAngles.y);
		Assert.Equal(180, Archer.upperBody.eulerAngles.y);

		Call("Interface", "stopMoving");
		Step();
		// stopMoving takes horizontal speed to exactly 0 within one step, not by slowing down over
		// time.
		Assert.Equal(0, Body.velocity.x);
		Assert.False(Archer.legsAnimator.GetBool("walk"));
	}

	[Fact]
	public void J12_Jump()
	{
		Load("Level3");
		float ground = Archer.transform.position.y;
		Call("Interface", "jump");
		Step(5);
		float speed = Body.velocity.y;
		Assert.True(speed > 0);
		Call("Interface", "jump");
		Step();
		// A second press during the rise adds nothing: vertical speed keeps falling.
		Assert.True(Body.velocity.y < speed);
		Seconds(1.5f);
		// 1.5 s later the archer is back at his starting height to two decimals, and a press from
		// the ground jumps again.
		Assert.Equal(ground, Archer.transform.position.y, 2);
		Call("Interface", "jump");
		Step();
		Assert.True(Body.velocity.y > 0);

		// In the air once the cooldown is over, with no rope, a press does not jump again.
		Seconds(0.5f);
		speed = Body.velocity.y;
		Call("Interface", "jump");
		Step();
		Assert.True(Body.velocity.y < speed);
	}

	[Fact]
	public void J13_AimAndShoot()
	{
		Load("Level3");
		Input.SetTouch(0, 640, 360);
		Step();
		Input.SetTouch(0, 600, 360);
		Step();
		Input.SetTouch(0, 560, 360);
		Step();
		Input.SetTouch(0, 300, 360);
		Step();
		// The touch moves left from x 640 to 300 at a fixed height, so the pull arm is on at 0
		// degrees and the trajectory preview is shown.
		Assert.True(Archer.bow_pull_arm.enabled);
		Assert.True(Archer.trajectoryContainer.activeSelf);
		Assert.Equal(0, Archer.bow_pull_arm.transform.localEulerAngles.z);
		Vector3 firstPoint = Archer.trajectoryPoints[0].position - Archer.trajectoryContainer.transform.position;
		// The first preview point sits 120 × 0.2 × 0.1 = 2.4 units right of the container.
		Assert.Equal(120 * 0.2f * 0.1f, firstPoint.x, 3);

		Input.LiftTouch(0);
		Step(2);
		// Two steps after the finger lifts there is exactly one free arrow, unparented and moving
		// right at 24. The preview is hidden and a fresh Arrow sits in the pull arm.
		ArrowScript arrow = FreeArrows().Single();
		Assert.Null(arrow.transform.parent);
		Assert.Equal(24, arrow.GetComponent<Rigidbody2D>().velocity.x, 2);
		Assert.False(Archer.trajectoryContainer.activeSelf);
		Assert.NotNull(Archer.bow_pull_arm.transform.Find("Arrow"));
	}

	[Fact]
	public void J14_ArrowSticks()
	{
		Load("Level3");
		ArrowScript arrow = ShootAtWall();
		Assert.True(arrow.didHit);
		Assert.Equal("Wall", arrow.transform.parent.name);
		Assert.Null(arrow.GetComponent<Rigidbody2D>());
		// The point 0.32 units along the arrow's own x lands at x 3.5. With its Rigidbody2D gone
		// and Wall as parent, the arrow stays exactly where it stuck.
		Assert.Equal(3.5f, arrow.transform.TransformPoint(new Vector3(0.32f, 0, 0)).x, 2);
		Vector3 stuckAt = arrow.transform.position;
		Seconds(1);
		Assert.Equal(stuckAt, arrow.transform.position);

		// A wall with no body takes arrows too, and a rope arrow in it ties the archer to it.
		Load("Level3");
		Object.Destroy(Find("Wall"));
		var block = new GameObject("Block") { layer = 18 };
		block.transform.position = new Vector3(4, -1, 0);
		block.AddComponent<BoxCollider2D>().size = new Vector2(1, 6);
		block.AddComponent<WallScript>();
		arrow = ShootAtWall(BowmanScript.ArrowType.ArrowTypeRope);
		Assert.Equal("Block", arrow.transform.parent.name);
		// The rope arrow enables the archer's DistanceJoint2D even though Block has no
		// Rigidbody2D.
		Assert.True(Archer.GetComponent<DistanceJoint2D>().enabled);
	}

	[Fact]
	public void J15_StandOnArrows()
	{
		Load("Level3");
		ArrowScript arrow = ShootAtWall();
		Assert.False(Archer.bowmanSupport.activeSelf);
		// Placed one unit above the arrow's tail, the archer lands on it within a second.
		// bowmanSupport, off until then, appears exactly at the tail.
		Archer.transform.position = arrow.arrowTail.transform.position + new Vector3(0, 1, 0);
		Seconds(1);
		Assert.True(Archer.bowmanSupport.activeSelf);
		Assert.Equal(arrow.arrowTail.transform.position, Archer.bowmanSupport.transform.position);
		Call("Interface", "moveLeft");
		Step();
		// One step of walking left off the arrow gives -300 × 0.5 / 3 / 60 ≈ -0.833 in x.
		Assert.Equal(-300 * 0.5f / 3 / 60, Body.velocity.x, 3);
	}

	[Fact]
	public void J16_ArrowMenu()
	{
		Load("Level3");
		Get<SpriteRenderer>("ArrowsDemo/OpenMenuDemo/tut_hand").transform.localPosition = new Vector3(0, -1.3f, 0);
		Step();
		// Moving the tutorial hand to local y -1.3 gives its material a _Length of 0.62 after one
		// step.
		Assert.Equal(0.62f, Get<SpriteRenderer>("ArrowsDemo/OpenMenuDemo/tut_hand").material.floats["_Length"], 3);
		Call("Interface", "showArrowOptions");
		Assert.True(Get<Animator>("Interface/Canvas/GameplayPanel/ButtonArrows/ArrowsButtonPanel").GetBool("showArrows"));
		Press("Interface/Canvas/GameplayPanel/ButtonArrows/ArrowsButtonPanel/ButtonOpt2");
		// ButtonOpt2 selects the bomb arrow for both the archer and the arrow in the pull arm,
		// shows the BombArrow demo and hides OpenMenuDemo.
		Assert.Equal(BowmanScript.ArrowType.ArrowTypeBomb, Archer.arrowType);
		Assert.Equal(BowmanScript.ArrowType.ArrowTypeBomb, Get<ArrowScript>("Archer/upperBody/bow_pull_arm/Arrow").arrowType);
		Assert.True(Find("ArrowsDemo/BombArrow").activeSelf);
		Assert.False(Find("ArrowsDemo/OpenMenuDemo").activeSelf);
	}

	[Fact]
	public void J17_BombArrow()
	{
		Load("Level3");
		ArrowScript arrow = ShootAtWall(BowmanScript.ArrowType.ArrowTypeBomb);
		// At (2.5, -3.4) the archer is left of the arrow, which sticks near x 3.5, so the blast
		// sends him left.
		Archer.transform.position = new Vector3(2.5f, -3.4f, 0);
		Assert.True(arrow.bombIsArmed);
		Seconds(0.7f);
		// The bomb has not gone off 0.7 s after sticking; the loop then steps until the arrow is
		// destroyed.
		Assert.False(arrow == null);
		while (arrow != null)
		{
			Step();
		}
		// The blast sets the archer's speed to 20, and the Explosion object lasts less than 0.6 s.
		Assert.Equal(20, Body.velocity.magnitude, 2);
		Assert.True(Body.velocity.x < 0);
		Assert.NotNull(Find("Explosion"));
		Seconds(0.6f);
		Assert.Null(Find("Explosion"));
	}

	[Fact]
	public void J18_RopeArrow()
	{
		Load("Level3");
		ArrowScript arrow = ShootAtWall(BowmanScript.ArrowType.ArrowTypeRope, 300);
		var joint = Archer.GetComponent<DistanceJoint2D>();
		var line = Archer.GetComponent<LineRenderer>();
		Vector2 anchor = arrow.arrowTypeMarks[2].transform.position;
		Assert.True(joint.enabled);
		// The joint is tied to the wall's own Rigidbody2D. The rope line starts with 2 points and
		// has 9 after half a second of walking right.
		Assert.Equal(Get<Rigidbody2D>("Wall"), joint.connectedBody);
		Assert.Equal(2, line.positions.Length);
		Call("Interface", "moveRight");
		Seconds(0.5f);
		Assert.Equal(9, line.positions.Length);

		// Walking away, the rope holds him and lifts him off the ground into a swing.
		Call("Interface", "moveLeft");
		float farthest = 0, highest = -10;
		for (int i = 0; i < 60; i++)
		{
			Step();
			// Over 60 steps of walking left, this tracks the largest distance from the rope's
			// anchor mark and the greatest height reached.
			farthest = Mathf.Max(farthest, ((Vector2)Archer.transform.position - anchor).magnitude);
			highest = Mathf.Max(highest, Archer.transform.position.y);
		}
		// The distance never passes the joint's distance by more than 0.01 and comes within 0.1 of
		// it. The archer rises above y -3, and the line is back to 2 points.
		Assert.InRange(farthest, joint.distance - 0.1f, joint.distance + 0.01f);
		Assert.True(highest > -3);
		Assert.Equal(2, line.positions.Length);

		// In the air on the tight rope, sideways input gives one impulse, then no walking force.
		Assert.False(Archer.touchingTheGround);
		Vector2 before = Body.velocity;
		Call("Interface", "moveRight");
		Step();
		Vector2 kick = Body.velocity - before;
		before = Body.velocity;
		Step();
		Assert.True(kick.magnitude > 0.3f);
		Assert.True((Body.velocity - before).magnitude < 0.2f);

		Call("Interface", "jump");
		Call("Interface", "jump");
		// Two jump presses in a row release the rope: joint and line are both switched off.
		Assert.False(joint.enabled);
		Assert.False(line.enabled);
	}

	[Fact]
	public void J19_ArrowCleanup()
	{
		Load("Level3");
		Drag(640, 360, 600, 360, 500, 260);
		ArrowScript flying = FreeArrows().Single();
		Seconds(2);
		// The arrow shot here still exists after 2 s and is gone by 7 s.
		Assert.False(flying == null);
		Seconds(5);
		Assert.True(flying == null);

		Drag(640, 360, 640, 300, 640, 420);
		ArrowScript resting = FreeArrows().Single();
		Seconds(7);
		// The second shot still exists at 7 s and is gone 1.2 s later, so it outlives the first.
		Assert.False(resting == null);
		Seconds(1.2f);
		Assert.True(resting == null);
	}

	[Fact]
	public void J20_Camera()
	{
		Load("Level3");
		Camera camera = Camera.main;
		Assert.Equal(7.5f, camera.orthographicSize);
		Assert.Equal(2.5f, camera.transform.position.y);
		Seconds(4);
		// Four seconds in, the camera has zoomed from size 7.5 at y 2.5 to size 3.2, centred at
		// (-6, -1.8).
		Assert.Equal(3.2f, camera.orthographicSize);
		Assert.Equal(-6, camera.transform.position.x, 2);
		Assert.Equal(-1.8f, camera.transform.position.y, 2);

		Input.SetTouch(0, 500, 360);
		Input.SetTouch(1, 700, 360);
		Step();
		Input.SetTouch(0, 550, 360);
		Input.SetTouch(1, 650, 360);
		Step();
		// Two touches 200 px apart, moved to 100 px apart, raise orthographicSize by 1, from 3.2
		// to 4.2.
		Assert.Equal(4.2f, camera.orthographicSize, 3);
	}

	[Fact]
	public void J21_PauseResumeReplayNext()
	{
		const string Panels = "Interface/Canvas/";
		// A level started on its own knows no level count: next goes back to the menu.
		Load("Level2");
		Press(Panels + "CompletedPanel/Next");
		Step();
		Assert.Equal("MainScene", Application.loadedLevelName);

		PlayerPrefs.SetFloat("Level1", 20);
		PlayerPrefs.SetFloat("Level2", 20);
		Load("MainScene");
		Press("Canvas/ButtonsPanel/button2");
		Step(2);
		// With times stored for Level1 and Level2, the third button loads Level3 two steps after
		// the press.
		Assert.Equal("Level3", Application.loadedLevelName);
		Press(Panels + "GameplayPanel/Pause");
		// Pause sets timeScale to 0 and swaps GameplayPanel for PausePanel; Resume undoes both.
		Assert.Equal(0, Time.timeScale);
		Assert.True(Find(Panels + "PausePanel").activeSelf);
		Assert.False(Find(Panels + "GameplayPanel").activeSelf);
		Press(Panels + "PausePanel/Resume");
		Assert.Equal(1, Time.timeScale);
		Assert.False(Find(Panels + "PausePanel").activeSelf);
		Assert.True(Find(Panels + "GameplayPanel").activeSelf);

		GameObject level = Find("Interface");
		Press(Panels + "PausePanel/Replay");
		Step(2);
		// == null is Unity's check for a destroyed object: Replay reloads Level3 and destroys the
		// old Interface.
		Assert.True(level == null);
		Assert.Equal("Level3", Application.loadedLevelName);
		Press(Panels + "CompletedPanel/Next");
		Step(2);
		Assert.Equal("Level4", Application.loadedLevelName);
		Press(Panels + "CompletedPanel/Next");
		Step();
		// From button 2, Next leads Level3 → Level4 → MainScene. The run from button 3, with all
		// four levels timed, reaches TheEnd instead.
		Assert.Equal("MainScene", Application.loadedLevelName);

		for (int i = 1; i <= 4; i++)
		{
			PlayerPrefs.SetFloat("Level" + i, 20);
		}
		Load("MainScene");
		Press("Canvas/ButtonsPanel/button3");
		Step(2);
		Press(Panels + "CompletedPanel/Next");
		Step(2);
		Assert.Equal("TheEnd", Application.loadedLevelName);
		Load("Level4");
		Press(Panels + "CompletedPanel/Next");
		Step();
		// Level4 loaded on its own returns to MainScene both from Next and from the failed panel's
		// Levels button.
		Assert.Equal("MainScene", Application.loadedLevelName);
		Load("Level4");
		Press(Panels + "FailedPanel/Levels");
		Step();
		Assert.Equal("MainScene", Application.loadedLevelName);
	}

	[Fact]
	public void J22_LevelEnd()
	{
		// Level1 won by play: an arrow into the wall, a jump onto it, a jump over the wall and a walk
		// to the end, collecting the chip on the way.
		Load("Level1");
		Input.SetTouch(1, 80, 80);
		Call("Interface", "moveRight");
		Step(100);
		Call("Interface", "stopMoving");
		Input.LiftTouch(1);
		Step(30);
		ShootAtWall(aimY: 330);
		Call("Interface", "jump");
		Step(15);
		Call("Interface", "moveRight");
		Step(40);
		Call("Interface", "stopMoving");
		Step(20);
		Assert.True(Archer.bowmanSupport.activeSelf);
		Call("Interface", "jump");
		Step();
		Call("Interface", "moveRight");
		Seconds(4);
		// Reaching the end pauses the game and swaps GameplayPanel for CompletedPanel.
		Assert.Equal(0, Time.timeScale);
		Assert.True(Find("Interface/Canvas/CompletedPanel").activeSelf);
		Assert.False(Find("Interface/Canvas/GameplayPanel").activeSelf);
		// With timeScale at 0, timeSinceLevelLoad has not moved since the time was saved, so the
		// two match exactly.
		Assert.Equal(Time.timeSinceLevelLoad, PlayerPrefs.GetFloat("Level1"));
		Assert.Equal(2, PlayerPrefs.GetInt("cLevel0"));

		// timeScale is global and was left at 0 by the completed level; without this reset the
		// next level would start paused.
		Time.timeScale = 1;
		Load("Level3");
		Archer.transform.position = new Vector3(0, -12, 0);
		Step();
		// Dropping the archer to y -12 fails the level within one step.
		Assert.True(Find("Interface/Canvas/FailedPanel").activeSelf);
		Assert.False(Find("Interface/Canvas/CompletedPanel").activeSelf);
	}

	[Fact]
	public void J23_Chips()
	{
		Load("Level3");
		Call("Interface", "moveRight");
		Seconds(0.8f);
		Call("Interface", "moveLeft");
		Seconds(0.8f);
		Call("Interface", "moveRight");
		Seconds(0.8f);
		// Walking right, left, then right for 0.8 s each collects one chip. Reaching x 12 then
		// stores 2 under cLevel2.
		Assert.Equal(1, GameState.sharedInstance().collectedChips);
		Assert.True(Get<Animator>("Chip").GetBool("collect"));
		Archer.transform.position = new Vector3(12, -3.4f, 0);
		Step();
		Assert.Equal(2, PlayerPrefs.GetInt("cLevel2"));
	}

	[Fact]
	public void J24_MovingWalls()
	{
		Assert.True(Scenes.Build("Level3"));
		Transform rotor = Find("Rotor").transform;
		// The scene is built without Load, and the rotor's rotations is set before the first Step,
		// so the value is in place from the start.
		rotor.GetComponent<WallScript>().rotations = 0.25f;
		Step();
		Archer.transform.position = new Vector3(-8.5f, 2.8f, 0);
		Seconds(1.2f);
		// At 1.2 s the Stone moves at exactly -2 in x, the archer is left of -8.55 and the rotor
		// has turned 20 to 35 degrees.
		Assert.Equal(-2, Get<Rigidbody2D>("Stone").velocity.x);
		Assert.True(Archer.transform.position.x < -8.55f);
		Assert.InRange(rotor.eulerAngles.z, 20, 35);
		// The turned rotor holds the archer up at its turned corners.
		Archer.transform.position = new Vector3(-12, 4.2f, 0);
		Step(12);
		Assert.InRange(Archer.transform.position.y, 4.15f, 4.35f);
		Assert.True(Archer.touchingTheGround);

		Transform platform = Find("Platform").transform;
		Archer.transform.position = platform.position + new Vector3(0, 0.8f, 0);
		Seconds(1);
		// A second after landing, the archer is a child of Platform and moves with it, with the
		// platform near x 9.4; 1.5 s later the platform is near 9.1.
		Assert.Equal(platform, Archer.transform.parent);
		Assert.Equal(9.4f, platform.position.x, 1);
		Assert.Equal(platform.position.x, Archer.transform.position.x, 1);
		Seconds(1.5f);
		Assert.Equal(9.1f, platform.position.x, 1);
		// A quarter turn a loop: the rotor swings to 90 degrees, then starts over.
		Assert.InRange(rotor.eulerAngles.z, 80, 90);
		Seconds(0.4f);
		Assert.InRange(rotor.eulerAngles.z, 0, 10);
	}

	[Fact]
	public void J25_GearedPlatform()
	{
		// Turned in the scene before it starts: every link runs round the turned loop.
		Assert.True(Scenes.Build("Level3"));
		Transform geared = Find("GearedPlatform").transform;
		geared.eulerAngles = new Vector3(0, 0, 90);
		Step();
		var links = Enumerable.Range(0, geared.childCount).Select(geared.GetChild).Where(t => t.name == "Link").ToArray();
		// There are 16 links; 8 of them have their Wall on layer 12 with linkRenderWall hidden.
		Assert.Equal(16, links.Length);
		Assert.Equal(8, links.Count(l => l.Find("Wall").gameObject.layer == 12 && !l.Find("linkRenderWall").gameObject.activeSelf));
		// With the loop turned 90 degrees, link 0's Wall starts at (-7.5, 0.5). After 1.5 + 1.55 +
		// 2.5 = 5.55 s the link has turned to 180 degrees and its Wall is at (-10.5, -0.5).
		Assert.Equal(-7.5f, links[0].Find("Wall").position.x, 3);
		Assert.Equal(0.5f, links[0].Find("Wall").position.y, 3);
		Seconds(1.5f);
		Assert.NotEqual(0, Find("gear1").transform.localEulerAngles.z);
		Seconds(1.55f);
		Assert.Equal(1.5f, links[0].localPosition.y, 2);
		Seconds(2.5f);
		Assert.Equal(180, links[0].localEulerAngles.z, 1);
		Assert.Equal(-10.5f, links[0].Find("Wall").position.x, 1);
		Assert.Equal(-0.5f, links[0].Find("Wall").position.y, 2);
	}

	[Fact]
	public void J26_Battery()
	{
		Load("Level3");
		ArrowScript arrow = ShootAtWall(aimY: 352);
		// aimY 352 puts the arrow into the Battery rather than the Wall.
		Assert.Equal("Battery", arrow.transform.parent.name);
		// The archer walks right and pushes the battery into its slot.
		Call("Interface", "moveRight");
		Seconds(3);
		Transform battery = Find("Battery").transform;
		Assert.True(arrow == null);
		// In its slot the battery is kinematic, at (2.5, -3.4) and turned 90 degrees. The arrow in
		// it is gone, and the turret is powered and has risen above y -3.
		Assert.True(battery.GetComponent<Rigidbody2D>().isKinematic);
		Assert.Equal(new Vector3(2.5f, -3.4f, 0), battery.position);
		Assert.Equal(90, battery.eulerAngles.z, 2);
		var turret = Get<TurretAI>("Turret");
		Assert.True(turret.powered);
		Assert.True(turret.transform.position.y > -3);
	}

	[Fact]
	public void J27_Teleport()
	{
		Load("Level3");
		Transform rock = Find("Rock").transform, point = Find("TeleportPoint").transform;
		// The archer walks right and pushes the tilted rock into the teleport.
		Call("Interface", "moveRight");
		// Steps until the rock sits exactly on the teleport point; the assertion fails the test
		// past 300 frames instead of looping forever.
		for (int frames = 0; !rock.position.Equals(point.position); frames++)
		{
			Assert.True(frames < 300);
			Step();
		}
		// After teleporting, the rock is upright and at rest. A second later the archer has passed
		// x 0 at ground height -3.4.
		Assert.Equal(0, rock.eulerAngles.z);
		Assert.Equal(Vector2.zero, rock.GetComponent<Rigidbody2D>().velocity);
		Seconds(1);
		Assert.True(Archer.transform.position.x > 0);
		Assert.Equal(-3.4f, Archer.transform.position.y, 2);
	}

	[Fact]
	public void J28_Turret()
	{
		Load("Level3");
		var turret = Get<TurretAI>("Turret");
		Seconds(1);
		Assert.False(turret.powered);
		// Unpowered, the turret is silent and rests at y -3.6. After powerOn its gravityScale is 0
		// and it rises above -3 within 3 s.
		Assert.Equal(0, turret.GetComponent<AudioSource>().volume);
		Assert.Equal(-3.6f, turret.transform.position.y, 2);

		Call("Turret", "powerOn");
		Assert.Equal(0, turret.GetComponent<Rigidbody2D>().gravityScale);
		Seconds(3);
		Assert.True(turret.transform.position.y > -3);

		Vector3 placed = turret.transform.position + new Vector3(-2, 0, 0);
		Archer.transform.position = placed;
		Step(12);
		// Twelve steps after the archer is placed 2 units left of the turret, the radar sees him
		// and the fire flag is set. The radar points between 320 and 340 degrees, and the archer
		// has moved left.
		Assert.True(Get<TurretRadar>("Turret/Radar").enemyInSight);
		Assert.True(turret.GetComponent<Animator>().GetBool("fire"));
		Assert.InRange(Find("Turret/Radar").transform.eulerAngles.z, 320, 340);
		Assert.True(Archer.transform.position.x < placed.x);

		// Powered off, the turret stops pushing him, in sight or not.
		turret.powered = false;
		Seconds(1);
		float x = Archer.transform.position.x;
		Seconds(1);
		Assert.Equal(x, Archer.transform.position.x, 4);
	}

	[Fact]
	public void J30_HolderLine()
	{
		Load("Level3");
		Find("HolderTarget").transform.position = new Vector3(5, 5, 0);
		Step();
		var line = Get<LineRenderer>("Holder");
		// Holder's line runs from (2, 6) to wherever HolderTarget is, one step after the target
		// moves.
		Assert.Equal(new Vector3(2, 6, 0), line.positions[0]);
		Assert.Equal(new Vector3(5, 5, 0), line.positions[1]);
	}

	[Fact]
	public void J31_AtractPair()
	{
		var clock = System.Diagnostics.Stopwatch.StartNew();
		var pair = new AtractPair(new GameObject("a"), new GameObject("b"));
		Assert.False(pair.effectEnded);
		// No frame is stepped, so the pair must end on wall-clock time: SpinUntil waits up to
		// 10000 ms, and the end must come 5.9 to 10 s after construction.
		Assert.True(System.Threading.SpinWait.SpinUntil(() => pair.effectEnded, 10000));
		Assert.InRange(clock.Elapsed.TotalSeconds, 5.9, 10);
	}

	[Fact]
	public void J32_ArrowLink()
	{
		Load("Level3");
		Transform arrow = Object.Instantiate(Archer.arrowPrefab);
		arrow.position = new Vector3(1, 1, 0);
		Step();
		var script = arrow.GetComponent<ArrowScript>();
		script.nextLink = new GameObject("link").transform;
		script.nextLink.position = new Vector3(-3, 1, 0);
		script.preventBreak();
		// preventBreak brings a link 4 units left of the arrow to x 0.1 at the same height, but
		// leaves one about 0.71 away untouched.
		Assert.Equal(0.1f, script.nextLink.position.x, 4);
		Assert.Equal(1, script.nextLink.position.y, 4);
		script.nextLink.position = new Vector3(0.3f, 1.1f, 0);
		script.preventBreak();
		Assert.Equal(new Vector3(0.3f, 1.1f, 0), script.nextLink.position);
	}

	[Fact]
	public void J29_TutorialTips()
	{
		Load("Level1");
		// Tip1 shows on load and stays through a lone jump. Moving left and right brings Tip2, a
		// jump half a second later Tip3, and a two-finger pinch Tip4.
		Assert.Equal(1, ShownTip());
		PressWithFinger("jump");
		Assert.Equal(1, ShownTip());
		PressWithFinger("moveLeft");
		PressWithFinger("moveRight");
		Assert.Equal(2, ShownTip());
		Seconds(0.5f);
		PressWithFinger("jump");
		Assert.Equal(3, ShownTip());

		Seconds(3);
		Input.SetTouch(0, 500, 360);
		Input.SetTouch(1, 700, 360);
		Step();
		Input.SetTouch(0, 550, 360);
		Step();
		Input.LiftTouch(0);
		Input.LiftTouch(1);
		Step();
		Assert.Equal(4, ShownTip());

		ArrowScript arrow = ShootAtWall();
		// An arrow in the wall brings Tip5 and a LadderTip with an iTween component on it.
		// Standing on the arrow brings Tip6 and hides LadderTip, and endLevel1Tips hides every
		// tip.
		Assert.Equal(5, ShownTip());
		Assert.True(Find("Interface/Canvas/Tips/LadderTip").activeSelf);
		Assert.NotNull(Get<iTween>("Interface/Canvas/Tips/LadderTip"));
		Archer.transform.position = arrow.arrowTail.transform.position + new Vector3(0, 1, 0);
		Seconds(1);
		Assert.Equal(6, ShownTip());
		Assert.False(Find("Interface/Canvas/Tips/LadderTip").activeSelf);

		Call("Interface/Canvas/Tips", "endLevel1Tips");
		Assert.Equal(0, ShownTip());
	}

	/// <summary>
	/// Gives the number of the one active tip among Tip1 to Tip6, or 0 when none is.
	/// SingleOrDefault throws if two are active at once, which fails the test.
	/// </summary>
	private static int ShownTip() => Enumerable.Range(1, 6).SingleOrDefault(i => Find("Interface/Canvas/Tips/Tip" + i).activeSelf);

	/// <summary>A UI button pressed with a finger, as on the device: the finger goes down with the press.</summary>
	private static void PressWithFinger(string method)
	{
		// Finger 5 stays down at (40, 40) through the call and one step, then lifts; stopMoving
		// afterwards ends any walk the press began.
		Input.SetTouch(5, 40, 40);
		Call("Interface", method);
		Step();
		Input.LiftTouch(5);
		Call("Interface", "stopMoving");
		Step();
	}

	[Fact]
	public void Bow_AShortPullCancelsTheShot()
	{
		Load("Level3");
		Drag(640, 360, 600, 360, 599, 360);
		// The drag ends one pixel from its second point: no arrow is fired, the arm's Arrow is
		// hidden and the pull arm is off.
		Assert.Empty(FreeArrows());
		Assert.False(Find("Archer/upperBody/bow_pull_arm/Arrow").activeSelf);
		Assert.False(Archer.bow_pull_arm.enabled);
	}

	[Fact]
	public void Touches_AUiPressOrAPauseIsNoBowTouch()
	{
		Load("Level3");
		Call("Interface", "moveRight");
		Drag(640, 360, 600, 360, 480, 360);
		// A drag made after the moveRight message, or with pause pressed, fires nothing.
		Assert.Empty(FreeArrows());

		Call("Interface", "pauseButtonDown");
		Call("Interface", "pauseButtonPressed");
		Drag(640, 360, 600, 360, 480, 360);
		Assert.Empty(FreeArrows());
		Assert.False(Archer.bow_pull_arm.enabled);
	}

	[Fact]
	public void ArrowCap_AFixedWallKeepsTen_AMovingWallFive()
	{
		Load("Level3");
		foreach (var (wall, cap) in new[] { (Get<WallScript>("Wall"), 10), (Get<WallScript>("Battery"), 5) })
		{
			var arrows = Enumerable.Range(0, cap + 1).Select(_ => Object.Instantiate(Archer.arrowPrefab).gameObject).ToArray();
			foreach (var arrow in arrows)
			{
				wall.addArrow(arrow);
			}
			Step();
			// Each wall gets one arrow more than its cap, 11 for Wall and 6 for Battery. After a
			// step only index 0, the first arrow added, has been destroyed.
			Assert.Equal(new[] { 0 }, Enumerable.Range(0, arrows.Length).Where(i => arrows[i] == null));
		}
	}

	[Fact]
	public void Bomb_PushesBodiesInItsRadiusOnly()
	{
		Load("Level3");
		ArrowScript arrow = ShootAtWall(BowmanScript.ArrowType.ArrowTypeBomb);
		Transform stone = Find("Stone").transform;
		// The stone is placed about 1.04 units from the bomb and stopped. After the blast it moves
		// at 30, while the Battery and the archer's x speed stay at 0.
		stone.position = arrow.transform.position + new Vector3(-1, 0.3f, 0);
		stone.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
		while (arrow != null)
		{
			Step();
		}
		Assert.Equal(30, stone.GetComponent<Rigidbody2D>().velocity.magnitude, 2);
		Assert.Equal(Vector2.zero, Get<Rigidbody2D>("Battery").velocity);
		Assert.Equal(0, Body.velocity.x);
	}

	[Fact]
	public void Camera_StaysInTheMargins()
	{
		Load("Level3");
		Seconds(4);
		Archer.transform.position = new Vector3(14, -3.4f, 0);
		Seconds(1);
		// Half the view width is orthographicSize × aspect = 3.2 × 1280 / 720 ≈ 5.69, so an x of
		// about 9.31 keeps the view's right edge at 15.
		Assert.Equal(15 - 3.2f * 1280 / 720, Camera.main.transform.position.x, 2);
	}

	[Fact]
	public void Turret_GoesBackToItsFirstWaypointAfterTheLast()
	{
		Load("Level3");
		Transform turret = Find("Turret").transform;
		Call("Turret", "powerOn");
		foreach (float x in new[] { 8f, 11f, 8f })
		{
			int frames = 0;
			// The turret must come within 1 unit of (8, 0), then (11, 0), then (8, 0) again, each
			// within 1200 frames, and it rests half a second at each.
			while (((Vector2)turret.position - new Vector2(x, 0)).magnitude >= 1)
			{
				Assert.True(++frames < 1200);
				Step();
			}
			Seconds(0.5f);
		}
	}

	[Fact]
	public void LevelEnd_KeepsTheBestChipsAndTime()
	{
		Load("Level3");
		Archer.transform.position = Find("Chip").transform.position;
		Step(2);
		Archer.transform.position = new Vector3(12, -3.4f, 0);
		Step();
		float best = PlayerPrefs.GetFloat("Level3");
		Assert.Equal(2, PlayerPrefs.GetInt("cLevel2"));

		// timeScale is reset because the completed level left it at 0. The second run waits 2 s
		// and skips the chip, yet both stored values stay those of the first run.
		Time.timeScale = 1;
		Load("Level3");
		Seconds(2);
		Archer.transform.position = new Vector3(12, -3.4f, 0);
		Step();
		Assert.Equal(best, PlayerPrefs.GetFloat("Level3"));
		Assert.Equal(2, PlayerPrefs.GetInt("cLevel2"));
	}
}
