/*
 * Drives the game from text. Start turns command-line options into PlayerPrefs and, for
 * multiplayer, creates a room holding the player, then loads the chosen level. Do splits a command
 * line into words and dispatches on the first one. Movement commands change the player's car and
 * then step the host frame by frame. The msg and rpc commands find methods by reflection so they
 * can convert their text arguments. Join and SendCar add a remote player and deliver an
 * InstantiateRpc for its car, and RemoteClients calls SendCar for every other player when it
 * starts.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

/// <summary>
/// The remote players' clients in the multiplayer level: when it loads again (the room restarts),
/// each sends its car again, as on joining.
/// </summary>
public class RemoteClients : MonoBehaviour
{
	void Start()
	{
		foreach (PhotonPlayer p in PhotonNetwork.playerList)
			if (p != PhotonNetwork.player) Game.SendCar(p);
	}
}

/// <summary>
/// The host's part: writes the menu's choices to PlayerPrefs, loads the level, and plays the
/// player's car, the buttons and the room server, one command a line.
/// </summary>
public static class Game
{
	/// <summary>`timetrial|multiplayer [options]`: the menu's choices, then the level loads.</summary>
	public static void Start(string[] args)
	{
		// This must run first: it resets the host and the room and installs the level loader that
		// Host.LoadLevel below relies on.
		Level.Setup();
		bool multi = args.Length > 0 && args[0] == "multiplayer";
		Dictionary<string, string> o = new Dictionary<string, string>();
		for (int i = 1; i < args.Length; i++)
		{
			// An option takes the next word as its value unless it is last or that word starts
			// with "--". For example, multiplayer --name Ann --free gives name=Ann and free=true.
			// args[0] is read only as the mode word.
			bool flag = i + 1 >= args.Length || args[i + 1].StartsWith("--");
			o[args[i].TrimStart('-')] = flag ? "true" : args[++i];
		}
		string name = Get(o, "name", "Player");
		PlayerPrefs.SetString("playerName", name);
		PlayerPrefs.SetString("car_body_model", Get(o, "car", "LandCruiser"));
		PlayerPrefs.SetString("gameDifficulty", Get(o, "difficulty", "Easy"));
		PlayerPrefs.SetString("gameMode", Get(o, "mode", "Drift Attack"));
		NetworkLobby.EnableSwitchMasterServer = !o.ContainsKey("no-master-switch");
		if (!multi)
		{
			Host.LoadLevel(Level.TimeTrial);
			return;
		}
		ExitGames.Client.Photon.Hashtable room = new ExitGames.Client.Photon.Hashtable();
		room["RoomType"] = o.ContainsKey("free") ? "Free" : "Race";
		ExitGames.Client.Photon.Hashtable me = new ExitGames.Client.Photon.Hashtable();
		me["ID"] = "id-" + name;
		me["watcher"] = o.ContainsKey("watcher");
		if (o.ContainsKey("club")) me["clubID"] = o["club"];
		PhotonServer.CreateRoom("Room1", room, name, me, 8);
		Host.LoadLevel(Level.Multiplayer);
		UnityEngine.Object.FindObjectOfType<RemoteClients>().enabled = false; // on the first load, join sends each car
	}

	static string Get(Dictionary<string, string> o, string key, string fallback)
	{
		return o.ContainsKey(key) ? o[key] : fallback;
	}

	/// <summary>The player's car in whichever mode runs.</summary>
	public static GameObject PlayerCar
	{
		get
		{
			// Time trial is checked first; when neither mode instance exists, the second line
			// throws.
			if (InitializeTimeTrialMode.instance != null) return InitializeTimeTrialMode.instance.PlayerCar;
			return InitializeMultiplayerTimeTrialMode.instance.PlayerCar;
		}
	}

	static GameObject NextCone
	{
		get
		{
			if (InitializeTimeTrialMode.instance != null) return InitializeTimeTrialMode.instance.nextCone;
			return InitializeMultiplayerTimeTrialMode.instance.nextCone;
		}
	}

	static PhotonPlayer Player(string name)
	{
		return PhotonNetwork.playerList.First(p => p.name == name);
	}

	/// <summary>Runs one command line; returns what `show` prints, else an empty string.</summary>
	public static string Do(string line)
	{
		List<string> w = Words(line);
		if (w.Count == 0) return string.Empty;
		switch (w[0])
		{
		case "wait":
			Host.Run(F(w[1]));
			break;
		case "touch":
			// Without a name, the player's car does the touching. A name that is not found leaves
			// car null, and the GetComponent call throws.
			GameObject car = w.Count > 1 ? GameObject.Find(w[1]) : PlayerCar;
			// a hidden cone's trigger is off
			if (NextCone.GetComponent<Collider>().enabled) NextCone.SendMessage("OnTriggerEnter", car.GetComponent<Collider>());
			break;
		case "turn":
			// turn DEG SECONDS spreads the yaw evenly, adding deg * dt / seconds each frame; turn
			// 90 1 with 0.02 s frames adds 1.8 degrees over 50 frames.
			float deg = F(w[1]);
			Move(F(w[2]), dt => PlayerCar.transform.rotation = PlayerCar.transform.rotation * Quaternion.Euler(0, deg * dt / F(w[2]), 0));
			break;
		case "drive":
			// drive KMH SECONDS moves along the car's current forward, and dividing by 3.6 gives
			// m/s; 36 km/h with 0.02 s frames moves 0.2 m a frame.
			Move(F(w[2]), dt => PlayerCar.transform.position = PlayerCar.transform.position + PlayerCar.transform.forward * (F(w[1]) / 3.6f * dt));
			break;
		case "lift":
			// The chosen wheels are forced off the ground for the given time, then forced grounded
			// again whatever they were before.
			WheelCollider[] wheels = PlayerCar.GetComponentsInChildren<WheelCollider>().Where(c => Lifted(w[1], c.transform.localPosition)).ToArray();
			foreach (WheelCollider c in wheels) c.isGrounded = false;
			Host.Run(F(w[2]));
			foreach (WheelCollider c in wheels) c.isGrounded = true;
			break;
		case "msg":
			GameObject target = GameObject.Find(w[1]);
			// The method is looked up only to learn its first parameter's type, so an unknown name
			// throws even without an argument; words after the fourth are ignored.
			MethodInfo m = Method(target, w[2]);
			if (w.Count > 3) target.SendMessage(w[2], Arg(w[3], m.GetParameters()[0].ParameterType));
			else target.SendMessage(w[2]);
			break;
		case "join":
			Join(w[1], w.Count > 2 ? w[2] : null);
			break;
		case "leave":
			PhotonServer.Leave(Player(w[1]));
			break;
		case "pause":
			Host.Pause(true);
			break;
		case "rpc":
			MethodInfo rpc = Method(InitializeMultiplayerTimeTrialMode.instance.gameObject, w[2]);
			ParameterInfo[] ps = rpc.GetParameters();
			object[] values = new object[ps.Length];
			for (int i = 0; i < ps.Length; i++) values[i] = Arg(w[3 + i], ps[i].ParameterType);
			PhotonServer.Deliver(Player(w[1]), 2, w[2], values);
			break;
		case "show":
			// Every UILabel with text, as name: text, one per line.
			return string.Join("\n", UnityEngine.Object.FindObjectsOfType<UILabel>().Where(l => !string.IsNullOrEmpty(l.text)).Select(l => l.name + ": " + l.text));
		default:
			Debug.LogError("Unknown command: " + line);
			break;
		}
		return string.Empty;
	}

	/// <summary>A remote player enters the room; its client sends its car.</summary>
	static void Join(string name, string club)
	{
		ExitGames.Client.Photon.Hashtable props = new ExitGames.Client.Photon.Hashtable();
		props["ID"] = "id-" + name;
		props["ServerTime"] = NetworkLobby.ServerTimeSeconds;
		if (club != null) props["clubID"] = club;
		SendCar(PhotonServer.Join(name, props));
	}

	/// <summary>The remote player's client sends its car, as spawnCar does.</summary>
	public static void SendCar(PhotonPlayer p)
	{
		// Players line up 5 units apart along x at z -20, so ID 2 sits at (10, 0, -20); the int
		// argument is 2001 for ID 2, so it differs between players.
		Vector3 pos = new Vector3(p.ID * 5, 0, -20);
		PhotonServer.Deliver(p, 2, "InstantiateRpc", p, p.name, "un", p.ID * 1000 + 1, "LandCruiser", pos, Quaternion.identity,
			"A", "1", "1234", "standardbody", "standardhelmet", "theme1/HD/flags/flag_un", string.Empty, "LandCruiser", string.Empty);
	}

	static bool Lifted(string which, Vector3 p)
	{
		switch (which)
		{
		case "front": return p.z > 0;
		case "rear": return p.z < 0;
		case "left": return p.x < 0;
		case "right": return p.x > 0;
		default: return true;
		}
	}

	/// <summary>Runs frames for the given seconds, moving the player's car before each.</summary>
	static void Move(float seconds, Action<float> step)
	{
		// Steps until the summed frame times reach seconds. Float rounding can add one extra
		// frame, and zero or negative seconds runs none.
		for (float t = 0; t < seconds; t += Host.frameTime)
		{
			step(Host.frameTime);
			Host.Frame();
		}
	}

	static MethodInfo Method(GameObject go, string name)
	{
		// Searches only components on go itself, inactive ones included, and the first one whose
		// type has the method wins. Overloads make GetMethod throw.
		return go.GetComponentsInChildren<MonoBehaviour>(true).Where(c => c.gameObject == go).Select(c => c.GetType().GetMethod(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)).First(x => x != null);
	}

	static object Arg(string s, Type type)
	{
		// Converts text to an argument: a player or an object by name, a component by type name on
		// the named object, a Vector3 as "1,2.5,0", and anything else via Convert in the invariant
		// culture.
		if (type == typeof(PhotonPlayer)) return Player(s);
		if (type == typeof(GameObject)) return GameObject.Find(s);
		if (typeof(Component).IsAssignableFrom(type)) return GameObject.Find(s).GetComponent(type.Name);
		if (type == typeof(Vector3))
		{
			float[] v = s.Split(',').Select(F).ToArray();
			return new Vector3(v[0], v[1], v[2]);
		}
		return Convert.ChangeType(s, type, CultureInfo.InvariantCulture);
	}

	static float F(string s)
	{
		return float.Parse(s, CultureInfo.InvariantCulture);
	}

	static List<string> Words(string line)
	{
		List<string> words = new List<string>();
		// Pieces between quotes stay whole, and the others split on spaces; msg Car "Set Name" x
		// gives msg, Car, Set Name, x.
		string[] parts = line.Trim().Split('"');
		for (int i = 0; i < parts.Length; i++)
		{
			if (i % 2 == 1) words.Add(parts[i]);
			else words.AddRange(parts[i].Split(' ', StringSplitOptions.RemoveEmptyEntries));
		}
		return words;
	}
}
