/*
 * Checks rules that the time trial and multiplayer levels share, using the same Play helpers: a
 * test starts a level, feeds script lines and reads the car, the mode instance, labels and
 * PlayerPrefs. The last test calls utiles directly, without a level.
 */
using UnityEngine;
using Xunit;

/// <summary>The rules both modes rest on.</summary>
public class RuleTests
{
	/// <summary>
	/// drive 60 for 0.5 s gives the car speed before the cone is placed 5 units away. A head-on
	/// touch leaves fireDrift false and a side touch sets it. After standing still for 0.1 s, the
	/// flag is still true following another side touch.
	/// </summary>
	[Fact]
	public void OnlyAFastSideHitMakesAFireDrift()
	{
		Play.TimeTrial();
		Play.Do("wait 5.1", "drive 60 0.5");
		Transform car = Game.PlayerCar.transform;
		Play.TimeTrialMode.nextCone.transform.position = car.position + car.forward * 5;
		Play.Do("touch");
		Assert.False(Play.Car.fireDrift);
		Play.TimeTrialMode.nextCone.transform.position = car.position + car.TransformDirection(Vector3.right) * 5;
		Play.Do("touch");
		Assert.True(Play.Car.fireDrift);
		Play.Do("wait 0.1"); // standing still
		Play.TimeTrialMode.nextCone.transform.position = car.position + car.TransformDirection(Vector3.right) * 5;
		Play.Do("touch");
		Assert.True(Play.Car.fireDrift);
	}

	/// <summary>
	/// The stored best is 5 and this game scores 1, so after the game ends the record stays 5 and
	/// the label shows 5.
	/// </summary>
	[Fact]
	public void TheRecordIsOnlyRaised()
	{
		Play.TimeTrial();
		PlayerPrefs.SetInt("Desert_ConeEasyCount", 5);
		Play.Do("wait 5.1", "touch", "wait 36");
		Assert.Equal(5, PlayerPrefs.GetInt("Desert_ConeEasyCount"));
		Assert.Equal("Highest Score: 5", Play.Text("HighScore"));
	}

	/// <summary>
	/// With one NOS bought, only the first UseNos counts, and the smoke and tnt that were not
	/// bought count nothing and spawn nothing. Forcing consumedNos above the purchase before the
	/// end leaves ConsumedNos at 0 in PlayerPrefs.
	/// </summary>
	[Fact]
	public void BoostsWorkOnlyWithinWhatWasBoughtAndMoreIsNotSaved()
	{
		Play.TimeTrial();
		PlayerPrefs.SetInt("NOS", 1); // the test's own purchase
		Play.Do("wait 5.1", "msg GameManager UseNos", "msg GameManager UseNos", "msg GameManager UseSmoke", "msg GameManager UseEffect tnt");
		RelayGUIInput relay = RelayGUIInput.instance;
		Assert.Equal(new[] { 1, 0, 0 }, new[] { relay.consumedNos, relay.consumedSmoke, relay.consumedEffect });
		Assert.Null(GameObject.Find("tnt(Clone)"));
		relay.consumedNos = 2; // more than was bought
		Play.Do("wait 31");
		Assert.Equal(0, PlayerPrefs.GetInt("ConsumedNos"));
	}

	/// <summary>
	/// Each row holds this player's club (empty for none), the others' clubs, and the expected
	/// titles of the first and second rank boards. For example, "A" against "B C" gives Club War
	/// and an empty second title.
	/// </summary>
	[Theory]
	[InlineData("A", "A", "Practice", "")]
	[InlineData("", "A", "A", "Lone Ranger")]
	[InlineData("A", "A B", "A", "B")]
	[InlineData("A", "B C", "Club War", "")]
	public void RankBoardTitlesFollowTheClubs(string myClub, string others, string title, string otherTitle)
	{
		if (myClub.Length > 0) Play.Multiplayer("--club", myClub);
		else Play.Multiplayer();
		Play.Do("wait 1");
		string[] clubs = others.Split(' ', System.StringSplitOptions.RemoveEmptyEntries);
		// The others join as P0, P1 and so on, each with one club.
		for (int i = 0; i < clubs.Length; i++) Play.Do("join P" + i + " " + clubs[i]);
		Play.Do("wait 1");
		Assert.Equal(title, Play.Rows(Play.MultiMode.rankObject)[0]);
		Assert.Equal(otherTitle, Play.Rows(Play.MultiMode.rankObject2)[0]);
	}

	/// <summary>
	/// A front lift for 2 s and then a left lift for 0.5 s leave a side wheelie of about 0.5 s, and
	/// lifting all four wheels resets it. The final scores keep the best: about 2 s of wheelie and
	/// 1 s of air. Turning 350° each way nets 0, while 720° counts 2.
	/// </summary>
	[Fact]
	public void StuntTrackersReadTheWheelsAndKeepTheSessionsBest()
	{
		Play.TimeTrial();
		Play.Do("wait 5.1", "lift front 2", "lift left 0.5");
		WheelieTime wheelie = Game.PlayerCar.GetComponent<WheelieTime>();
		Airborne air = Game.PlayerCar.GetComponent<Airborne>();
		Assert.InRange(wheelie.currentSideWheelieTime, 0.45f, 0.55f);
		Play.Do("lift all 1");
		Assert.Equal(0, wheelie.currentSideWheelieTime); // all four off is air time
		Play.Do("wait 0.1");
		Assert.InRange(wheelie.getFinalScore(), 1.95f, 2.05f);
		Assert.InRange(air.getFinalScore(), 0.95f, 1.05f);

		DetectDonut donut = Game.PlayerCar.GetComponent<DetectDonut>();
		Play.Do("turn 350 1", "turn -350 1");
		Assert.Equal(0, donut.totalRotation);
		Play.Do("turn 720 2");
		Assert.Equal(2, donut.getFinalScore());
	}

	/// <summary>
	/// A bulb-hit banner stays through a following wheelie, but half a second of air replaces it
	/// with carair.
	/// </summary>
	[Fact]
	public void AStuntBannerHoldsAgainstWheeliesButAirTimeTakesOver()
	{
		Play.TimeTrial();
		Play.Do("wait 5.1", "msg GameManager HitBulb", "lift front 1");
		Assert.Equal("bulbburst", Play.Text("StyleIcon"));
		Play.Do("lift all 0.5");
		Assert.Equal("carair", Play.Text("StyleIcon"));
	}

	/// <summary>
	/// Latin text passes through unchanged. Arabic input comes back reshaped and reversed, and the
	/// expected results are written as escapes.
	/// </summary>
	[Fact]
	public void ToArabicShapesAndReversesArabicAndLeavesOtherTextAlone()
	{
		Assert.Equal("Bob", utiles.ToArabic("Bob"));
		Assert.Equal("\uFE96\uFEF4\uFE91", utiles.ToArabic("\u0628\u064A\u062A"));
		Assert.Equal("\uFEE1\uFEFC\uFEB3", utiles.ToArabic("\u0633\u0644\u0627\u0645")); // lam-alef joined
	}
}
