using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

// The player's record: the session being played, its events and the XP they earn.
public class GameData
{
    public static GameData Current = new GameData();

    public event EventHandler<object> OnAddXP; // data: the XP added (boxed int)
    public int ConeMultiCount;
    public List<DriftOnlineMatch> driftOnlineMatches = new List<DriftOnlineMatch>();

    public class DriftOnlineMatch
    {
        public string room;
        public int cones;
        public int likes;
    }

    // XP of an event; events not listed earn none
    static readonly Dictionary<string, int> xpTable = new Dictionary<string, int>
    {
        { "Donut", 10 }, { "FalconSitsOnCarHood", 50 }, { "TigerHits", 50 }, { "HatsOff", 20 },
        { "SnowManBursted", 20 }, { "BulbBurst", 10 }, { "FireDrift", 30 }, { "ConeCollected", 5 }, { "LikeUsed", 5 },
    };
    static readonly List<string> items = new List<string>(); // an item's ID is its index here

    SessionV0 session; // the one being played
    SessionV0 next = new SessionV0(); // what comes between sessions, kept for the next one
    readonly List<SessionV0> finished = new List<SessionV0>(); // waiting for upload

    public static void SessionStarted(SessionV0.GameMode mode, SessionV0.GameDifficulty difficulty)
    {
        Current.session = Current.next;
        Current.session.mode = mode;
        Current.session.difficulty = difficulty;
        Current.session.startTime = Time.realtimeSinceStartup;
        Current.next = new SessionV0();
    }

    public static void SessionFinished()
    {
        if (Current.session == null) return;
        Current.session.endTime = Time.realtimeSinceStartup;
        Current.finished.Add(Current.session);
        Current.session = null;
    }

    // hands every finished session to the game server
    public static void Upload(Action onDone, Action<string> onFail)
    {
        foreach (SessionV0 s in Current.finished)
            GameServer.Upload(s);
        Current.finished.Clear();
        if (onDone != null) onDone();
    }

    public static void Donut() { Record("Donut", null); }
    public static void FalconSitsOnCarHood() { Record("FalconSitsOnCarHood", null); }
    public static void TigerHits() { Record("TigerHits", null); }
    public static void HatsOff() { Record("HatsOff", null); }
    public static void SnowManBursted() { Record("SnowManBursted", null); }
    public static void BulbBurst() { Record("BulbBurst", null); }
    public static void FireDrift() { Record("FireDrift", null); }
    public static void ConeCollectedAt(Vector3 pos) { Record("ConeCollected", At(pos)); }
    public static void ConeSpawnedAt(Vector3 pos) { Record("ConeSpawned", At(pos)); }
    public static void LikeUsed(string code, string bundle) { Record("LikeUsed", code + " " + bundle); }

    public static int GetItemID(string item)
    {
        if (!items.Contains(item)) items.Add(item);
        return items.IndexOf(item);
    }

    static string At(Vector3 p)
    {
        return string.Format(CultureInfo.InvariantCulture, "({0:0.#}, {1:0.#}, {2:0.#})", p.x, p.y, p.z);
    }

    // adds the event and its XP to the session, or between sessions to the next one
    static void Record(string name, string detail)
    {
        GameData data = Current;
        SessionV0 s = data.session != null ? data.session : data.next;
        s.events.Add(detail == null ? name : name + " " + detail);
        int xp;
        if (!xpTable.TryGetValue(name, out xp)) return;
        s.xp += xp;
        if (data.OnAddXP != null) data.OnAddXP(data, (object)xp);
    }
}
