/*
 * Drives the multiplayer level through Play. Each test starts a game with Play.Multiplayer, whose
 * options pick a watcher, free-mode or no-master-switch variant, and then feeds Play.Do script
 * lines such as wait, join, leave, rpc, touch and msg. The assertions read the result from the
 * static PhotonNetwork and PhotonServer state, the room's and players' custom properties,
 * PlayerPrefs, the sessions uploaded to GameServer and the labels that Play.Text finds. All of
 * this state is shared, so the tests run one at a time.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>What the multiplayer mode does, one test each, through the example's level and room.</summary>
public class MultiplayerTests
{
	/// <summary>
	/// A driver gets a car named Player, sends one InstantiateRpc to the others, has that call kept
	/// in the server's buffered list and has its id stored in the room as pid1. It also sees a
	/// multiplayer tutorial.
	/// </summary>
	[Fact]
	public void JoiningSpawnsTheCarSendsItToTheOthersAndShowsATutorial()
	{
		Play.Multiplayer();
		Play.Do("wait 1");
		Assert.Equal("Player", Game.PlayerCar.name);
		Assert.Equal("Player", Assert.Single(Play.Sent("InstantiateRpc"))[1]); // the driver's name
		Assert.Contains(PhotonServer.buffered, b => b.method == "InstantiateRpc");
		Assert.Equal("id-Player", PhotonNetwork.room.customProperties["pid1"]);
		Assert.Contains(Play.MultiMode.multiTutorials, t => t.activeSelf);

		// A second start in the same test begins a new game as a watcher, which has no car and
		// shows the spectator tutorial instead.
		Play.Multiplayer("--watcher");
		Play.Do("wait 1");
		Assert.Null(Game.PlayerCar);
		Assert.True(PlayMakerProxy.Instance.isWatcher);
		Assert.Contains(Play.MultiMode.spectatorTutorials, t => t.activeSelf);
	}

	/// <summary>
	/// Before StartMultiGame the camera follows the car, the first cone is visible and its
	/// SpawnConeMP is buffered, the score property is 0 and no TimeLeft label exists. The message
	/// hides the tutorial, records it as seen, removes the start button and shows the clock.
	/// </summary>
	[Fact]
	public void StartFixesTheCameraSpawnsTheConeForAllAndTheStartButtonClosesTheTutorial()
	{
		Play.Multiplayer();
		Play.Do("wait 1");
		Assert.Same(Game.PlayerCar.transform, GameObject.Find("MainCamera").GetComponent<LookAtTheTarget>().target);
		Assert.True(Play.MultiMode.nextCone.GetComponent<Renderer>().enabled);
		Assert.Contains(PhotonServer.buffered, b => b.method == "SpawnConeMP");
		Assert.Equal(0, PhotonNetwork.player.customProperties["score"]);
		Assert.Null(Play.Text("TimeLeft"));
		Play.Do("msg GameManager StartMultiGame");
		Assert.DoesNotContain(Play.MultiMode.multiTutorials, t => t.activeSelf);
		Assert.Equal(1, PlayerPrefs.GetInt("TutorialMulti"));
		Assert.Null(GameObject.Find("StartButton"));
		Assert.NotNull(Play.Text("TimeLeft"));
	}

	/// <summary>
	/// The cone's position before the touch is saved so the move can be checked. The touch scores
	/// 1, sends one ICollectTheCone2 and ranks Player above Bob, whose row shows no score. The cone
	/// hides at once and reappears elsewhere within 1.2 s, because this client is the master.
	/// </summary>
	[Fact]
	public void ConeScoresToAllRanksThePlayersAndTheMasterMovesIt()
	{
		Play.Multiplayer();
		Play.Do("wait 1", "msg GameManager StartMultiGame", "join Bob", "wait 1");
		GameObject cone = Play.MultiMode.nextCone;
		Vector3 at = cone.transform.position;
		Play.Do("touch");
		Assert.Equal(" : 1", Play.Text("Count"));
		Assert.Equal(1, PhotonNetwork.player.customProperties["score"]);
		Assert.Single(Play.Sent("ICollectTheCone2"));
		Assert.Equal(new[] { "Free 4 All", "1. Player 1", "2. Bob " }, Play.Rows(Play.MultiMode.rankObject));
		Assert.False(cone.GetComponent<Renderer>().enabled);
		Play.Do("wait 1.2");
		Assert.True(cone.GetComponent<Renderer>().enabled);
		Assert.NotEqual(at, cone.transform.position);
	}

	/// <summary>
	/// Bob's rpc gives him 2 points against Player's 0, so Bob wins. The room is still open 10 s in
	/// and marked sessionIsBlocked after 240 s more. After 50 s further the winner screen is up.
	/// </summary>
	[Fact]
	public void MasterCountsDownBlocksTheRoomUnderAMinuteThenShowsTheWinnerAndRestarts()
	{
		Play.Multiplayer();
		Play.Do("wait 1", "msg GameManager StartMultiGame", "join Bob", "rpc Bob ICollectTheCone2 Bob 2 \"\"", "wait 10");
		Assert.False((bool)PhotonNetwork.room.customProperties["sessionIsBlocked"]);
		Play.Do("wait 240");
		Assert.True((bool)PhotonNetwork.room.customProperties["sessionIsBlocked"]);
		Play.Do("wait 50");
		Assert.Equal("Bob WINS!!!", Play.Text("Winner"));
		Assert.NotNull(GameObject.Find("LikeWinner"));
		Assert.NotNull(GameObject.Find("Restart")); // shown to the master
		Assert.Equal(SessionV0.GameMode.MultiplayerMode, GameServer.sessions.Last().mode);
		// OnResultLike sends exactly one IGotLike, addressed to Bob, the winner.
		Play.Do("msg GameManager OnResultLike");
		Assert.Single(Play.Sent("IGotLike", "Bob"));
		// 6.5 s after the like the restart countdown reads 3. Four seconds later the level has
		// reloaded, Bob's score is back at 0 and his car is in the scene again.
		Play.Do("wait 6.5");
		Assert.Equal("3", Play.Text("RestartCountdown"));
		Play.Do("wait 4");
		Assert.False(Play.MultiMode.isGameOver); // the level was loaded again
		Assert.Equal(0, Play.Player("Bob").customProperties["score"]);
		Assert.NotNull(GameObject.Find("Bob")); // his client sent his car again
		Assert.Contains(Play.Session().events, e => e.StartsWith("LikeUsed")); // given after the last session
	}

	/// <summary>
	/// Bob's updateTimer rpcs make him master, as in TwoMastersSettleOnTheLowerId. His second one
	/// sets the time to 0 after Player's touch, so Player wins but gets none of the master's
	/// buttons.
	/// </summary>
	[Fact]
	public void AWinnerWhoIsNotMasterGetsNoLikeRestartOrContinueButton()
	{
		Play.Multiplayer();
		Play.Do("wait 1", "msg GameManager StartMultiGame", "join Bob", "rpc Bob updateTimer 100 Bob", "touch", "rpc Bob updateTimer 0 Bob", "wait 1");
		Assert.Equal("Player WINS!!!", Play.Text("Winner"));
		Assert.Null(GameObject.Find("LikeWinner"));
		Assert.Null(GameObject.Find("Restart"));
		Assert.Null(GameObject.Find("Continue"));
	}

	/// <summary>
	/// The second word of the join line is the club. A newcomer receives two updateScore rpcs and
	/// one SpawnConeMP, is counted in racers and is stored as pid2. His car arrives owned by his
	/// PhotonPlayer, with its plate number and body set. After he leaves, racers is 1 again and
	/// pid2 holds the string "null" rather than a null value.
	/// </summary>
	[Fact]
	public void NewcomerGetsScoresAndConeAndItsCarArrivesWithNamePlatesAndDriver()
	{
		Play.Multiplayer();
		Play.Do("wait 1", "join Bob A", "wait 0.1");
		Assert.Equal(2, Play.Sent("updateScore", "Bob").Length);
		Assert.Single(Play.Sent("SpawnConeMP", "Bob"));
		Assert.Equal(2, PhotonNetwork.room.customProperties["racers"]);
		Assert.Equal("id-Bob", PhotonNetwork.room.customProperties["pid2"]);
		GameObject bob = GameObject.Find("Bob");
		Assert.Same(Play.Player("Bob"), bob.GetComponent<NetworkRigidbody>().owner);
		Assert.Equal("1234", bob.GetComponentInChildren<NumberPlateSetter>().number);
		Assert.Equal("standardbody", bob.GetComponentInChildren<PrepareRacer>().body);
		Play.Do("leave Bob");
		Assert.Equal(1, PhotonNetwork.room.customProperties["racers"]);
		Assert.Equal("null", PhotonNetwork.room.customProperties["pid2"]);
	}

	/// <summary>
	/// This client is a watcher, so when Bob, the only driver, leaves, it leaves the room.
	/// </summary>
	[Fact]
	public void MasterClosesTheRoomWhenOnlyWatchersAreLeft()
	{
		Play.Multiplayer("--watcher");
		Play.Do("wait 1", "join Bob", "leave Bob");
		Assert.False(PhotonNetwork.inRoom);
	}

	/// <summary>
	/// Bob claims master with IAmMasterHere and wins on id order, so this client's touch leaves the
	/// cone hidden after 2 s. After 5 s more this client is master again, and 2.5 s after that the
	/// cone is shown.
	/// </summary>
	[Fact]
	public void AStaleMasterIsReplacedAndTheNewMasterRespawnsTheCone()
	{
		Play.Multiplayer();
		Play.Do("wait 1", "join Bob", "rpc Bob IAmMasterHere Bob");
		Assert.Same(Play.Player("Bob"), PhotonNetwork.masterClient); // "id-Bob" sorts first
		Play.Do("touch", "wait 2");
		Assert.False(Play.MultiMode.nextCone.GetComponent<Renderer>().enabled); // only the master moves it
		Play.Do("wait 5");
		Assert.True(PhotonNetwork.isMasterClient); // Bob's ServerTime went stale
		Play.Do("wait 2.5");
		Assert.True(Play.MultiMode.nextCone.GetComponent<Renderer>().enabled);
	}

	/// <summary>
	/// Zed's claim loses to this client's lower id. Bob's later updateTimer makes him master
	/// because his id sorts first of the three.
	/// </summary>
	[Fact]
	public void TwoMastersSettleOnTheLowerId()
	{
		Play.Multiplayer();
		Play.Do("wait 1", "join Zed", "rpc Zed IAmMasterHere Zed");
		Assert.True(PhotonNetwork.isMasterClient); // "id-Player" sorts before "id-Zed"
		Play.Do("join Bob", "rpc Bob updateTimer 100 Bob");
		Assert.Same(Play.Player("Bob"), PhotonNetwork.masterClient);
	}

	/// <summary>
	/// --free puts a RaceTimer under the car. SaveRallyTime keeps the lower time, so 60 after 50
	/// leaves 50. The rally board shows one row per player with that player's best time, fastest
	/// first.
	/// </summary>
	[Fact]
	public void FreeModeGivesARaceTimerAndRanksOnlyTheBestRallyTimes()
	{
		Play.Multiplayer("--free");
		Play.Do("wait 1");
		Assert.NotNull(utiles.findChildByName(Game.PlayerCar, "RaceTimer", false));
		Play.Do("msg GameManager SaveRallyTime 50", "msg GameManager SaveRallyTime 60");
		Assert.Equal(50, Play.Car.RallyTime);
		Play.Do("msg GameManager SaveRallyTime 40", "join Bob", "rpc Bob updateRallyTime Bob 30");
		Assert.Equal(new[] { "Rally Time", "1. Bob 30", "2. Player 40" }, Play.Rows(Play.MultiMode.rankObjectRally));
	}

	/// <summary>
	/// Liking Bob's car raises the likes on his NetworkRigidbody and sends him an IGotLike whose
	/// first argument is the sender's name. An IGotLike from Bob shows his name in LikeFrom, which
	/// is gone again after 2.1 s.
	/// </summary>
	[Fact]
	public void LikesGoToTheCarsOwnerAndAReceivedLikeIsShown()
	{
		Play.Multiplayer();
		Play.Do("wait 1", "join Bob", "wait 0.1", "msg GameManager Like Bob");
		Assert.Equal(1, GameObject.Find("Bob").GetComponent<NetworkRigidbody>().likes);
		Assert.Equal("Player", Play.Sent("IGotLike", "Bob")[0][0]);
		Play.Do("rpc Bob IGotLike Bob com.example.other");
		Assert.Equal("Bob", Play.Text("LikeFrom"));
		Play.Do("wait 2.1");
		Assert.Null(Play.Text("LikeFrom"));
	}

	/// <summary>
	/// A 360° turn in 2 s gives the car360 banner and 10 XP. A bought tnt effect travels as the
	/// third argument of the next ICollectTheCone2. Pause keeps the room by default, but
	/// disconnects in a game started with --no-master-switch.
	/// </summary>
	[Fact]
	public void StuntsEffectsButtonsXpAndPause()
	{
		Play.Multiplayer();
		PlayerPrefs.SetInt("EFFECT", 1); // the test's own purchase
		Play.Do("wait 1", "msg GameManager StartMultiGame", "join Bob", "turn 360 2");
		Assert.Equal(new[] { "x1", "car360" }, new[] { Play.Text("StyleText"), Play.Text("StyleIcon") });
		Assert.Equal("10XP", Play.Text("Xpcount"));
		Play.Do("msg GameManager UseEffect tnt", "touch");
		Assert.Equal("tnt", Play.Sent("ICollectTheCone2")[0][2]);
		Assert.Equal("Ready", Play.Text("SupplyLabel"));
		Assert.Equal("Ready", Play.Text("PortalLabel"));
		Play.Do("pause");
		Assert.True(PhotonNetwork.inRoom); // master switching keeps the room
		Play.Multiplayer("--no-master-switch");
		Play.Do("wait 1", "pause");
		Assert.False(PhotonNetwork.connected);
	}
}
