// Stand-in for the Photon game server: a plain stand-in of the room server, for the host. It puts this
// client in a room, lets remote players join and leave, delivers the RPCs they send, keeps buffered
// RPCs, and records (and logs) the RPCs this client sends to others.
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public static class PhotonServer
{
    public static List<PhotonPlayer> players = new List<PhotonPlayer>();
    public static List<(PhotonPlayer sender, PhotonView view, string method, object[] args)> buffered = new();
    public static List<(string to, PhotonView view, string method, object[] args)> sent = new();
    static int nextID;

    public static void Reset()
    {
        PhotonNetwork.Disconnect();
        PhotonNetwork.player = null;
        PhotonNetwork.isMessageQueueRunning = true;
        PhotonNetwork.receivingEnabled.Clear();
        PhotonNetwork.sendingEnabled.Clear();
        PhotonNetwork.lastViewID = 0;
        buffered.Clear();
        sent.Clear();
    }

    // This client joins a new room as its first player (ID 1) and master.
    public static void CreateRoom(string room, Hashtable roomProps, string localName, Hashtable localProps, int maxPlayers)
    {
        PhotonNetwork.room = new Room { name = room, maxPlayers = maxPlayers };
        PhotonNetwork.room.SetCustomProperties(roomProps, false);
        PhotonNetwork.player = new PhotonPlayer { ID = 1, name = localName };
        PhotonNetwork.player.SetCustomProperties(localProps);
        players.Clear();
        players.Add(PhotonNetwork.player);
        PhotonNetwork.masterClient = PhotonNetwork.player;
        PhotonNetwork.connected = true;
        nextID = 2;
        SendToAll("OnJoinedRoom", null);
    }

    public static PhotonPlayer Join(string name, Hashtable props)
    {
        PhotonPlayer p = new PhotonPlayer { ID = nextID++, name = name };
        p.SetCustomProperties(props);
        players.Add(p);
        SendToAll("OnPhotonPlayerConnected", p);
        return p;
    }

    // A player leaves; the local player leaving is a disconnect. If the master left, the player
    // with the lowest ID becomes master.
    public static void Leave(PhotonPlayer p)
    {
        if (p == PhotonNetwork.player)
        {
            PhotonNetwork.Disconnect();
            return;
        }
        players.Remove(p);
        if (p == PhotonNetwork.masterClient)
        {
            PhotonNetwork.masterClient = players.Count > 0 ? players[0] : null;
            SendToAll("OnMasterClientSwitched", PhotonNetwork.masterClient);
        }
        SendToAll("OnPhotonPlayerDisconnected", p);
    }

    // An RPC that a remote player sent, run on the active view with that ID.
    public static void Deliver(PhotonPlayer sender, int viewID, string method, params object[] args)
    {
        foreach (PhotonView v in Object.FindObjectsOfType<PhotonView>())
        {
            if (v.viewID == viewID)
            {
                Run(v, method, args);
                return;
            }
        }
        Debug.LogError("RPC " + method + " from " + sender.name + ": no view " + viewID);
    }

    // Runs an RPC on every MonoBehaviour of the view's object that has the method (IEnumerator
    // results are started as coroutines).
    internal static void Run(PhotonView view, string method, object[] args)
    {
        const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        foreach (MonoBehaviour mb in view.GetComponentsInChildren<MonoBehaviour>(true))
        {
            if (mb.gameObject != view.gameObject) continue;
            foreach (MethodInfo m in mb.GetType().GetMethods(flags))
            {
                if (m.Name != method || m.GetParameters().Length != args.Length) continue;
                object result = m.Invoke(mb, BindingFlags.DoNotWrapExceptions, null, args, null);
                if (result is System.Collections.IEnumerator routine) mb.StartCoroutine(routine);
            }
        }
    }

    internal static void Send(PhotonView view, string to, string method, object[] args)
    {
        sent.Add((to, view, method, args));
        Debug.Log("RPC " + method + " -> " + to + ": " + string.Join(", ", args));
    }

    // The server's messages go to every active object with MonoBehaviours, as PUN sends them.
    internal static void SendToAll(string message, object arg)
    {
        List<GameObject> targets = new List<GameObject>();
        foreach (MonoBehaviour mb in Object.FindObjectsOfType<MonoBehaviour>())
            if (!targets.Contains(mb.gameObject)) targets.Add(mb.gameObject);
        foreach (GameObject go in targets)
            if (go != null) go.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
    }
}
