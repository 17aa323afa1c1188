using System.Linq;
using UnityEngine;
using Xunit;

// The engine, the room and the player's data are static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts the example's levels and plays its commands, as the example does.</summary>
static class Play
{
	public static void TimeTrial(params string[] options) { Game.Start(new[] { "timetrial" }.Concat(options).ToArray()); }

	public static void Multiplayer(params string[] options) { Game.Start(new[] { "multiplayer" }.Concat(options).ToArray()); }

	public static void Do(params string[] lines) { foreach (string line in lines) Game.Do(line); }

	/// <summary>The text of an active label, or null when it is hidden.</summary>
	public static string Text(string label)
	{
		GameObject go = GameObject.Find(label);
		return go == null ? null : go.GetComponent<UILabel>().text;
	}

	public static NetworkRigidbody Car { get { return Game.PlayerCar.GetComponent<NetworkRigidbody>(); } }

	public static InitializeTimeTrialMode TimeTrialMode { get { return InitializeTimeTrialMode.instance; } }

	public static InitializeMultiplayerTimeTrialMode MultiMode { get { return InitializeMultiplayerTimeTrialMode.instance; } }

	public static CamSmoothLookAtFromPos Camera { get { return GameObject.Find("Main Camera").GetComponent<CamSmoothLookAtFromPos>(); } }

	/// <summary>The RPCs sent to others (or to the named player) with that method.</summary>
	public static object[][] Sent(string method, string to = "others")
	{
		return PhotonServer.sent.Where(s => s.method == method && s.to == to).Select(s => s.args).ToArray();
	}

	/// <summary>The session being played, ended now and uploaded.</summary>
	public static SessionV0 Session()
	{
		GameData.SessionFinished();
		GameData.Upload(null, null);
		return GameServer.sessions.Last();
	}

	public static PhotonPlayer Player(string name) { return PhotonNetwork.playerList.First(p => p.name == name); }

	public static string[] Rows(UIAnchor board)
	{
		RankBoard b = board.GetComponent<RankBoard>();
		return new[] { b.titleLabel.text }.Concat(b.rows.Select(r => r.text).Where(t => t.Length > 0)).ToArray();
	}
}
