/*
 * Drives the time trial level through Play. Each test starts with Play.TimeTrial and steps game
 * time with wait lines or single Host.Frame calls. The clock only starts after the opening flyby,
 * so most tests begin with wait 5.1. The assertions then read the car's NetworkRigidbody, the mode
 * instance, labels, PlayerPrefs and the uploaded sessions.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>What the time trial does, one test each, through the example's level.</summary>
public class TimeTrialTests
{
	/// <summary>
	/// Prefs set right after the start are in effect within the first second: the neon red of 0.5,
	/// the NOS kit and the best score of 7. The car stands at (0,0,-30) with the dirt projector on
	/// and the first tutorial shown and marked as seen. No cone exists until the clock starts,
	/// which removes the tutorial, shows 0:30 and opens a DriftAttack session.
	/// </summary>
	[Fact]
	public void StartBuildsTheCarThenTheFlybyStartsTheClock()
	{
		Play.TimeTrial();
		PlayerPrefs.SetInt("NOS", 1); // the test's own purchase
		PlayerPrefs.SetInt("Desert_ConeEasyCount", 7);
		PlayerPrefs.SetFloat("NeonColor_r", 0.5f);
		Play.Do("wait 1");
		GameObject car = Game.PlayerCar;
		Assert.Equal(0.5f, car.transform.FindChild("Neon").light.color.r);
		Assert.Equal(new Vector3(0, 0, -30), car.transform.position);
		Assert.NotNull(utiles.findChildByName(car, "NOS_kit(Clone)", false));
		Assert.True(utiles.findChildByName(car, "Projector_Dirt", false).activeSelf); // a sand level
		Assert.NotNull(car.GetComponent<DetectDonut>());
		Assert.NotNull(GameObject.Find("TutorialTimeTrial0"));
		Assert.Equal(1, PlayerPrefs.GetInt("TutorialEasy"));
		Assert.Null(Play.TimeTrialMode.nextCone);

		Play.Do("wait 4.1");
		Assert.Null(GameObject.Find("TutorialTimeTrial0"));
		Assert.NotNull(Play.TimeTrialMode.nextCone);
		Assert.Equal("[FFFFFF]0:30", Play.Text("TimeLeft"));
		Assert.Equal("Highest Score: 7", Play.TimeTrialMode.highScoreLabel.text);
		Assert.Equal(SessionV0.GameMode.DriftAttack, Play.Session().mode);
	}

	/// <summary>
	/// With 0.3 s frames the clock crosses whole seconds between frames, so the test steps one
	/// frame at a time. It shows white down to 6 and red from 5, and the game ends between 30 and
	/// 30.3 s after startTime, that is within one frame of 30 s.
	/// </summary>
	[Fact]
	public void ClockTurnsRedForTheLastFiveSecondsAndEndsThirtySecondsAfterTheStart()
	{
		Play.TimeTrial();
		Host.frameTime = 0.3f; // a second is not a whole number of frames
		Play.Do("wait 5.5");
		InitializeTimeTrialMode mode = Play.TimeTrialMode;
		while (Play.Car.TimeLeft > 6) Host.Frame();
		Assert.Equal("[FFFFFF]0:6", Play.Text("TimeLeft"));
		while (Play.Car.TimeLeft > 5) Host.Frame();
		Assert.Equal("[FF0000]0:5", Play.Text("TimeLeft"));
		while (!mode.isGameOver) Host.Frame();
		Assert.InRange(Time.time - mode.startTime, 30f, 30.3f);
	}

	/// <summary>
	/// A ConeEasy touch adds its value of 2 plus 1 second and counts the cone in the label, the
	/// spree text and the ConeEasyCount pref. The old cone then compares equal to null, and the
	/// laser, the interior arrow and the camera all aim at the new cone.
	/// </summary>
	[Fact]
	public void ConeAddsItsValuePlusOneSecondCountsAndAimsAtTheNextCone()
	{
		Play.TimeTrial();
		Play.Do("wait 5.1");
		GameObject first = Play.TimeTrialMode.nextCone;
		float time = Play.Car.TimeLeft;
		Play.Do("touch");
		Assert.Equal(time + 3, Play.Car.TimeLeft); // ConeEasy is worth 2
		Assert.Equal(": 1", Play.Text("Count"));
		Assert.Equal("First Blood", Play.Text("SpreeText"));
		Assert.Equal(1, PlayerPrefs.GetInt("ConeEasyCount"));
		Assert.True(first == null);
		Transform next = Play.TimeTrialMode.nextCone.transform;
		Assert.Same(next, GameObject.Find("Laser1").GetComponent<LookAtTarget>().target);
		Assert.Same(next, Play.Car.GetComponent<CarInterior>().coneDir.target);
		Assert.Same(next, Play.Camera.target);
	}

	/// <summary>
	/// An item's trigger, here the bulb entered by the car, replaces the cone without changing the
	/// time or the count, records bulb as the item and removes the bulb.
	/// </summary>
	[Fact]
	public void ItemSpawnsTheNextConeWithoutTimeOrCount()
	{
		Play.TimeTrial();
		Play.Do("wait 5.1");
		GameObject cone = Play.TimeTrialMode.nextCone;
		float time = Play.Car.TimeLeft;
		Play.Do("msg Bulb OnTriggerEnter LandCruiser(Clone)");
		Assert.NotSame(cone, Play.TimeTrialMode.nextCone);
		Assert.Equal(time, Play.Car.TimeLeft);
		Assert.Equal(0, Play.Car.ConeCollected);
		Assert.Equal("bulb", Play.Car.itemCollected);
		Assert.Null(GameObject.Find("Bulb"));
	}

	/// <summary>
	/// Each stunt replaces the banner: a turn, a 1 s rear lift shown as 1.0, a hat hit, then the
	/// eagle.
	/// </summary>
	[Fact]
	public void StuntsShowTheirBanners()
	{
		Play.TimeTrial();
		Play.Do("wait 5.1", "turn 360 2");
		Assert.Equal(new[] { "x1", "car360" }, new[] { Play.Text("StyleText"), Play.Text("StyleIcon") });
		Play.Do("wait 2", "lift rear 1");
		Assert.Equal(new[] { "1.0", "carrise" }, new[] { Play.Text("StyleText"), Play.Text("StyleIcon") });
		Play.Do("msg GameManager hitHat LandCruiser(Clone)");
		Assert.Equal(new[] { "x1", "hithat" }, new[] { Play.Text("StyleText"), Play.Text("StyleIcon") });
		Play.Do("msg GameManager EagleSits");
		Assert.Equal("eaglesits", Play.Text("StyleIcon"));
	}

	/// <summary>
	/// Five NOS are bought and one was used before, so two more uses bring ConsumedNos to 3 at game
	/// over. The single cone becomes the record, Continue appears, the end camera targets the car,
	/// time scale drops to 0.3 and the session lists a ConeCollected event.
	/// </summary>
	[Fact]
	public void GameOverShowsResultsKeepsRecordSavesBoostsAndReports()
	{
		Play.TimeTrial();
		PlayerPrefs.SetInt("NOS", 5); // the test's own purchase
		PlayerPrefs.SetInt("ConsumedNos", 1);
		Play.Do("wait 5.1", "touch", "msg GameManager UseNos", "msg GameManager UseNos", "wait 40");
		Assert.Equal("Highest Score: 1", Play.Text("HighScore"));
		Assert.Equal(1, PlayerPrefs.GetInt("Desert_ConeEasyCount"));
		Assert.Equal(3, PlayerPrefs.GetInt("ConsumedNos"));
		Assert.NotNull(GameObject.Find("Continue"));
		SessionV0 session = GameServer.sessions.Last();
		Assert.Equal(SessionV0.GameMode.DriftAttack, session.mode);
		Assert.Contains(session.events, e => e.StartsWith("ConeCollected"));
		Assert.Equal("EndCam", Play.Camera.view);
		Assert.Same(Game.PlayerCar.transform, Play.Camera.target);
		Assert.Equal(0.3f, Time.timeScale);
	}

	/// <summary>
	/// Top10 toggles the rows on. ResetLevel reloads with time scale 1 and no tutorial. Because the
	/// clock starts at a later game time, TotalTime reads 0:30 only if it is measured from that new
	/// start.
	/// </summary>
	[Fact]
	public void ContinueReloadsTheLevelAndTop10TogglesTheRows()
	{
		Play.TimeTrial();
		Play.Do("wait 40");
		Assert.Null(GameObject.Find("Top1"));
		Play.Do("msg GameManager Top10");
		Assert.NotNull(GameObject.Find("Top1"));
		Play.Do("msg GameManager ResetLevel", "wait 0.1");
		Assert.False(Play.TimeTrialMode.isGameOver);
		Assert.Equal(1f, Time.timeScale);
		Assert.Null(GameObject.Find("TutorialTimeTrial0")); // the tutorial shows once
		Play.Do("wait 5.1");
		Assert.Equal("[FFFFFF]0:30", Play.Text("TimeLeft"));
		Play.Do("wait 31"); // the clock now starts at a later game time
		Assert.Equal("0:30", Play.Text("TotalTime"));
	}

	/// <summary>
	/// Drift War starts at 5:0 and adds no time per cone. AI1 takes two cones and Player one, and
	/// about a second later the board ranks AI1, Player and AI2 by cones under an empty title. The
	/// second start drops the flyby, so 5:0 shows after only 0.1 s.
	/// </summary>
	[Fact]
	public void DriftWarRunsFiveMinutesAndRanksTheAICarsASecondAfterEachCone()
	{
		Play.TimeTrial("--mode", "Drift War");
		Play.Do("wait 5.1");
		Assert.Equal("[FFFFFF]5:0", Play.Text("TimeLeft"));
		Play.Do("touch AI1", "touch AI1", "touch");
		Assert.Equal(300, Play.Car.TimeLeft); // no time added in Drift War
		Assert.Null(GameObject.Find("RankBoard"));
		Play.Do("wait 1.1");
		Assert.Equal(new[] { "", "1. AI1 2", "2. Player 1", "3. AI2 0" }, Play.Rows(Play.TimeTrialMode.rankObject));

		Play.TimeTrial("--mode", "Drift War");
		Play.TimeTrialMode.smLookAt = null; // no flyby: the clock starts at once
		Play.Do("wait 0.1");
		Assert.Equal("[FFFFFF]5:0", Play.Text("TimeLeft"));
	}

	/// <summary>
	/// The bought tnt sits at the cone. Touching the cone shows its crack child, shakes the camera,
	/// shows Effects, gives 5 XP and makes the portal Ready. LaserOnPlayer turns the laser to the
	/// car, and by 4.1 s later the laser is back on the cone and the XP popup is gone.
	/// </summary>
	[Fact]
	public void EffectsLasersCameraPortalAndXpPopup()
	{
		Play.TimeTrial();
		PlayerPrefs.SetInt("EFFECT", 1); // the test's own purchase
		Play.Do("wait 5.1", "msg GameManager UseEffect tnt");
		GameObject effect = GameObject.Find("tnt(Clone)");
		Assert.Equal(Play.TimeTrialMode.nextCone.transform.position, effect.transform.position);
		Assert.Null(GameObject.Find("Effects"));
		Play.Do("touch");
		Assert.NotNull(utiles.findChildByName(effect, "crack", false).activeInHierarchy ? effect : null);
		Assert.True(GameObject.Find("MainCamera").GetComponent<LookAtTheTarget>().shaking);
		Assert.NotNull(GameObject.Find("Effects"));
		Assert.Equal("5XP", Play.Text("Xpcount"));
		Assert.Equal("Ready", Play.Text("PortalLabel"));

		Play.Do("msg GameManager LaserOnPlayer");
		LookAtTarget laser = GameObject.Find("Laser1").GetComponent<LookAtTarget>();
		Assert.Same(Game.PlayerCar.transform, laser.target);
		Play.Do("wait 4.1");
		Assert.Same(Play.TimeTrialMode.nextCone.transform, laser.target);
		Assert.Null(GameObject.Find("Xpcount"));
	}
}
