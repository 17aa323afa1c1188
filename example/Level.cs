/*
 * Builds both levels from code. Setup resets the host and the room, registers asset factories for
 * the two cars, NOS_kit, RaceTimer and the four cones, and installs a level loader that picks a
 * builder by scene name. Each builder runs BuildShared, which creates the objects both modes use,
 * adds the mode script of type T to GameManager and sets its fields by name through reflection.
 * The builder then fills the fields only its mode has. The multiplayer builder also makes the
 * lobby before the shared part and adds RemoteClients at the end.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The two levels as a Unity scene and its Resources would hold them, built in code. The art is a
/// blank placeholder: objects, labels and buttons only.
/// </summary>
public static class Level
{
	public const string TimeTrial = "Desert";
	public const string Multiplayer = "DesertMulti";

	/// <summary>Empties the engine and the room, registers the assets and the level loader.</summary>
	public static void Setup()
	{
		Host.Reset();
		PhotonServer.Reset();
		foreach (string car in new string[] { "LandCruiser", "Lowrider" })
		{
			string name = car;
			Resources.Register(name, Host.Asset(() => Car(name)));
		}
		Resources.Register("NOS_kit", Host.Asset(() => new GameObject("NOS_kit")));
		Resources.Register("RaceTimer", Host.Asset(() => new GameObject("RaceTimer")));
		string[] cones = { "ConeMulti", "ConeEasy", "ConeMedium", "ConeHard" };
		for (int i = 0; i < cones.Length; i++)
		{
			// i is one variable for the whole loop, so the lambdas capture copies; the values run
			// from 1 for ConeMulti to 4 for ConeHard.
			string name = cones[i];
			int value = i + 1;
			Resources.Register(name, Host.Asset(() => Pickable(name, value, string.Empty)));
		}
		// Only the Multiplayer name builds the multiplayer level; any other name, TimeTrial
		// included, builds the time trial.
		Host.levelLoader = name => { if (name == Multiplayer) BuildMultiplayer(); else BuildTimeTrial(); };
	}

	/// <summary>
	/// A null parent leaves the object at the root.
	/// </summary>
	static GameObject Obj(string name, GameObject parent, bool active = true)
	{
		GameObject go = new GameObject(name);
		if (parent != null) go.transform.parent = parent.transform;
		if (!active) go.SetActive(false);
		return go;
	}

	static T Add<T>(string name, GameObject parent, bool active = true) where T : Component
	{
		return Obj(name, parent, active).AddComponent<T>();
	}

	/// <summary>The car prefab: body, four wheels, NOS tank, neon, dirt projector, flag, cone arrow.</summary>
	static GameObject Car(string name)
	{
		GameObject car = new GameObject(name);
		car.AddComponent<Collider>();
		car.AddComponent<Renderer>();
		car.AddComponent<NetworkRigidbody>();
		car.AddComponent<PhotonView>();
		car.AddComponent<CarControl>();
		car.AddComponent<AttachSpeedo>();
		car.AddComponent<AxleSupport>();
		car.AddComponent<PortalSupport>();
		car.AddComponent<Supplysupport>();
		car.AddComponent<Tiger>();
		// Wheels sit at x ±1 and z ±1.5 and are named by side, so x -1, z 1.5 gives WheelFL.
		// Game's lift command picks them by these local positions, two per side.
		foreach (float x in new float[] { -1, 1 })
			foreach (float z in new float[] { 1.5f, -1.5f })
				Add<WheelCollider>("Wheel" + (z > 0 ? "F" : "R") + (x < 0 ? "L" : "R"), car).transform.localPosition = new Vector3(x, 0, z);
		Obj("nostank", car);
		Add<Light>("Neon", car);
		// The dirt projector starts inactive and gets its own material.
		Add<Projector>("Projector_Dirt", car, false).material = new Material();
		Obj("flag", car, false);
		SetTextureFromPlayerPref body = Add<SetTextureFromPlayerPref>("Body", car);
		body.key = "car_body_texture";
		// The cone arrow is a child LookAtTarget handed to the cockpit.
		car.AddComponent<CarInterior>().coneDir = Add<LookAtTarget>("ConeArrow", car);
		return car;
	}

	/// <summary>
	/// Cones are made with an empty item, while the Bulb on the time trial track has value 0 and
	/// item bulb.
	/// </summary>
	static GameObject Pickable(string name, int value, string item)
	{
		GameObject go = new GameObject(name);
		go.AddComponent<Renderer>();
		go.AddComponent<Collider>();
		pickableObject p = go.AddComponent<pickableObject>();
		p.value = value;
		p.item = item;
		return go;
	}

	static UILabel Label(string name, GameObject parent, string text = "")
	{
		UILabel label = Add<UILabel>(name, parent);
		label.text = text;
		return label;
	}

	static GameObject Button(string name, GameObject parent)
	{
		GameObject b = Obj(name, parent);
		b.AddComponent<Collider>();
		b.AddComponent<UIImageButton>();
		Obj("icon", b);
		return b;
	}

	/// <summary>
	/// Makes inactive root objects named with an index, such as TutorialRace0 and TutorialRace1.
	/// </summary>
	static GameObject[] Tutorials(string name, int count)
	{
		GameObject[] t = new GameObject[count];
		for (int i = 0; i < count; i++) t[i] = Obj(name + i, null, false);
		return t;
	}

	static UIAnchor Board(string name, GameObject parent)
	{
		UIAnchor anchor = Add<UIAnchor>(name, parent);
		// The board's title and six rows, Row1 to Row6, are labels under the anchor.
		RankBoard board = anchor.gameObject.AddComponent<RankBoard>();
		board.titleLabel = Label("Title", anchor.gameObject);
		board.rows = new UILabel[6];
		for (int i = 0; i < board.rows.Length; i++) board.rows[i] = Label("Row" + (i + 1), anchor.gameObject);
		return anchor;
	}

	/// <summary>What both levels share. The mode script's fields are wired by name, as the scene file does.</summary>
	static T BuildShared<T>() where T : MonoBehaviour
	{
		// Only the multiplayer mode type turns on the multiplayer parts: the Continue button's
		// parent and the PhotonView.
		bool multi = typeof(T) == typeof(InitializeMultiplayerTimeTrialMode);
		Obj("coneSpawnPoint", null);
		Obj("carSpawnPoint", null).transform.position = new Vector3(0, 0, -30);
		// Two camera objects, Main Camera and MainCamera, carry different scripts and fill the
		// mode's camLookAt and smLookAt fields.
		CamSmoothLookAtFromPos camLookAt = Add<CamSmoothLookAtFromPos>("Main Camera", null);
		LookAtTheTarget smLookAt = Add<LookAtTheTarget>("MainCamera", null);
		Add<SceneParameters>("SceneParameters", null).parameters = new string[] { "Sand" };
		Add<PortalSpawner>("PortalSpawner", null);
		Add<SupplySpawnPoint>("SupplySpawnPoint", null);

		GameObject laser = Obj("Laser", null);
		LookAtTarget[] lasers = new LookAtTarget[] { Add<LookAtTarget>("Laser1", laser), Add<LookAtTarget>("Laser2", laser) };

		GameObject effects = Obj("preloadedEffect", null);
		foreach (string e in new string[] { "tnt", "stars" })
		{
			// Each preloaded effect starts inactive, with an inactive crack child.
			GameObject fx = Obj(e, effects, false);
			fx.AddComponent<ShatterScreen>();
			fx.AddComponent<LookAtTheTarget>();
			Obj("crack", fx, false);
		}

		GameObject hud = Obj("HUD", null);
		// The results stay outside the HUD, which game over hides. The multiplayer script shows its
		// buttons one by one (and never Continue), so they stay outside the results window there.
		GameObject results = Obj("GameOverWindow", null);
		// Keys must name public instance fields of T that accept their values; objects wired
		// directly below never reach the mode script.
		Dictionary<string, object> fields = new Dictionary<string, object> {
			{ "smLookAt", smLookAt }, { "camLookAt", camLookAt }, { "laserLookAtTarget", lasers },
			{ "timeLeftLabel", Label("TimeLeft", hud) }, { "countLabel", Label("Count", hud) },
			{ "timeIcon", Obj("TimeIcon", hud) }, { "coneIcon", Obj("ConeIcon", hud) }, { "gameOverWindow", results },
			{ "highScoreLabel", Label("HighScore", results) }, { "totalTimeLabel", Label("TotalTime", results) },
			{ "difficultyLabel", Label("Difficulty", results) }, { "continueButton", Add<UIImageButton>("Continue", multi ? null : results) },
			{ "rankObject", Board("RankBoard", hud) }, { "styleGui", Add<TimedObject>("StyleBanner", hud) } };

		// The style banner is created inside the dictionary, so its labels are added by casting it
		// back.
		TimedObject banner = (TimedObject)fields["styleGui"];
		banner.label = Label("StyleText", banner.gameObject);
		banner.iconLabel = Label("StyleIcon", banner.gameObject);
		ConeSpreeManager spree = Add<ConeSpreeManager>("ConeSpree", hud);
		spree.label = Label("SpreeText", spree.gameObject);

		GUIManager gui = Add<GUIManager>("GUI", null);
		gui.hudRoot = hud;
		// The watcher HUD and the XP and like popups start inactive.
		gui.watcherRoot = Obj("WatcherHUD", null, false);
		gui.xpAnimation = Obj("XpAnimation", null, false);
		Label("Xpcount", gui.xpAnimation);
		gui.likesAnimation = Obj("LikesAnimation", null, false);
		gui.likeLabel = Label("LikeFrom", gui.likesAnimation);

		GameObject top = Obj("LeaderBoardMenu", null);
		LeaderBoardView lb = Add<LeaderBoardView>("LeaderBoard", top);
		// Two leaderboard rows with placeholder text give HideRows rows to switch.
		lb.rows = new GameObject[] { Label("Top1", lb.gameObject, "1. Player 0").gameObject, Label("Top2", lb.gameObject, "2. Player 0").gameObject };

		PlayMakerProxy proxy = Add<PlayMakerProxy>("FlyBy", null);
		proxy.pauseButton = Obj("Pause Button", null);
		proxy.directorButton = Obj("Director Button", null);

		GameObject manager = Obj("GameManager", null);
		manager.AddComponent<CarMain>();
		// RelayGUIInput's buttons sit under HUD/Buttons, and supply and portal also get a label
		// and a progress ring.
		RelayGUIInput r = manager.AddComponent<RelayGUIInput>();
		GameObject buttons = Obj("Buttons", hud);
		r.axleButton = Button("Axle", buttons);
		r.sirenButton = Button("Siren", buttons);
		r.supplyButton = Button("Supply", buttons);
		r.portalButton = Button("Portal", buttons);
		r.droneButton = Button("Drone", buttons);
		r.nosButton = Button("NOS", buttons);
		r.slowmoButton = Button("SlowMo", buttons);
		r.effectsButton = Button("Effects", buttons);
		r.supplyLabel = Label("SupplyLabel", r.supplyButton);
		r.portalLabel = Label("PortalLabel", r.portalButton);
		r.supplyProgress = r.supplyButton.AddComponent<ButtonProgress>();
		r.portalProgress = r.portalButton.AddComponent<ButtonProgress>();
		// In multiplayer only, the PhotonView is added to GameManager before the mode script.
		if (multi) manager.AddComponent<PhotonView>();
		T mode = manager.AddComponent<T>();
		// GetField returns null for a name T lacks, and SetValue on it throws; a value of the
		// wrong type throws too.
		foreach (KeyValuePair<string, object> f in fields) typeof(T).GetField(f.Key).SetValue(mode, f.Value);
		return mode;
	}

	static void BuildTimeTrial()
	{
		InitializeTimeTrialMode m = BuildShared<InitializeTimeTrialMode>();
		// Cone prefabs go in the order Easy, Medium, Hard; ConeMulti is left to multiplayer.
		m.conePrefab = new GameObject[] { Resources.Load<GameObject>("ConeEasy"), Resources.Load<GameObject>("ConeMedium"), Resources.Load<GameObject>("ConeHard") };
		m.gameOverCountLabel = Label("GameOverCount", m.gameOverWindow);
		m.gameOverLabel = Label("GameOver", m.gameOverWindow, "Game Over");
		m.top10Button = Obj("Top10", m.gameOverWindow).transform;
		m.timetrialTutorials = Tutorials("TutorialTimeTrial", 4);
		// Drift War's rivals: two AI cars that hunt the same cones.
		for (int i = 1; i <= 2; i++)
		{
			GameObject ai = Obj("AI" + i, null);
			// AI cars start at x 10 and 20, level with the car spawn point at z -30.
			ai.transform.position = new Vector3(10 * i, 0, -30);
			ai.AddComponent<Collider>();
			ai.AddComponent<NetworkRigidbody>();
			ai.AddComponent<FollowCone>();
		}
		// An item lying on the track: it is picked up like a cone.
		GameObject item = Pickable("Bulb", 0, "bulb");
		item.transform.position = new Vector3(5, 0, 5);
	}

	static void BuildMultiplayer()
	{
		GameObject lobby = Obj("NetworkLobby", null);
		// The lobby and the number plates exist before BuildShared, so they are in place when
		// GameManager's scripts are added.
		lobby.AddComponent<PhotonView>().viewID = 1;
		lobby.AddComponent<NetworkLobby>();
		Add<NumbersPlatesPrefabs>("NumberPlates", null);
		InitializeMultiplayerTimeTrialMode m = BuildShared<InitializeMultiplayerTimeTrialMode>();
		// HUD exists only after BuildShared, so this lookup must come after it.
		GameObject hud = GameObject.Find("HUD");
		m.conePrefab = new GameObject[] { Resources.Load<GameObject>("ConeMulti") };
		m.winnerLabel = Label("Winner", m.gameOverWindow);
		// Restart, its countdown, the like button and the start button are root objects, outside
		// both the HUD and the results window.
		m.restartButton = Add<UIImageButton>("Restart", null);
		m.restartCountdown = Label("RestartCountdown", null);
		m.resultLikeButton = Obj("LikeWinner", null);
		m.startMultButton = Add<UIImageButton>("StartButton", null);
		m.rankObject2 = Board("RankBoard2", hud);
		m.rankObjectRally = Board("RallyBoard", hud);
		// The rally board ranks by the rallytime value key.
		m.rankObjectRally.GetComponent<RankBoard>().valueKey = "rallytime";
		m.multiTutorials = Tutorials("TutorialRace", 2);
		m.freeModeTutorials = Tutorials("TutorialFree", 2);
		m.spectatorTutorials = Tutorials("TutorialWatcher", 2);
		// RemoteClients is added last, after the mode script exists.
		Add<RemoteClients>("RemoteClients", null);
	}
}
