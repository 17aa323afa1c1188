using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// The multiplayer lobby: room counts, ranking, and the time server's clock.
public class NetworkLobby : Photon.MonoBehaviour
{
    public static NetworkLobby Instance;

    public static bool EnableMultiplayerFixV0 = true;
    public static bool EnableSwitchMasterServer = true;
    public static bool UseWebRooms = false;

    static bool timeFetched;
    static long fetchedTime;  // the time server's time (ms) at the last getServerTime()
    static float fetchedAt;   // Time.realtimeSinceStartup then

    void Awake()
    {
        Instance = this;
    }

    public static bool IsMultiplayer()
    {
        return PhotonNetwork.connected && PhotonNetwork.inRoom;
    }

    // "racers" and "watchers": how many of the room's players race and watch
    public static void calculateRoomProperties(ref ExitGames.Client.Photon.Hashtable props)
    {
        int watchers = PhotonNetwork.playerList.Count(p => p.customProperties.ContainsKey("watcher") && (bool)p.customProperties["watcher"]);
        props["racers"] = PhotonNetwork.playerList.Length - watchers;
        props["watchers"] = watchers;
    }

    // the room's players by score, lowest first: the last is the leader
    public List<PhotonPlayer> GetRanking()
    {
        return PhotonNetwork.playerList.OrderBy(p => p.customProperties.ContainsKey("score") ? (int)p.customProperties["score"] : 0).ToList();
    }

    // the room's players by their last "ServerTime", freshest first; those without one last
    public PhotonPlayer[] GetPlayersSortedByServersTimes()
    {
        return PhotonNetwork.playerList.OrderByDescending(p => p.customProperties.ContainsKey("ServerTime") ? (long)p.customProperties["ServerTime"] : long.MinValue).ToArray();
    }

    // ms: the time server's time at the last fetch plus the time run since
    public static long ServerTime
    {
        get
        {
            if (!timeFetched) FetchServerTime();
            return fetchedTime + (long)((Time.realtimeSinceStartup - fetchedAt) * 1000);
        }
    }

    public static long ServerTimeSeconds
    {
        get { return ServerTime / 1000; }
    }

    static void FetchServerTime()
    {
        fetchedTime = TimeServer.GetTime();
        fetchedAt = Time.realtimeSinceStartup;
        timeFetched = true;
    }

    public static IEnumerator getServerTime()
    {
        FetchServerTime();
        yield return null;
    }

    // stores the country service's answer as the player's country when none is stored
    public static IEnumerator getMyCountry()
    {
        string country = CountryService.GetCountry();
        if (EncryptedPlayerPrefs.GetString("Country", "") == "" && !string.IsNullOrEmpty(country))
            EncryptedPlayerPrefs.SetString("Country", country);
        yield break;
    }

    [RPC]
    void setProMode(bool proMode)
    {
        InitializeMultiplayerTimeTrialMode.instance.isProMode = proMode;
    }
}
