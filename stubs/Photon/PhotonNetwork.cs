// Stand-in for Photon networking (PUN 1): PhotonNetwork, a plain stand-in of the client. The room it
// is in is set up by PhotonServer (the host's side).
using System.Collections.Generic;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public static class PhotonNetwork
{
    public static bool connected;
    public static Room room;
    public static PhotonPlayer player;
    public static PhotonPlayer masterClient;
    public static bool isMessageQueueRunning = true;
    public static Dictionary<int, bool> receivingEnabled = new Dictionary<int, bool>();
    public static Dictionary<int, bool> sendingEnabled = new Dictionary<int, bool>();
    internal static int lastViewID;

    public static bool inRoom { get { return room != null; } }
    public static PhotonPlayer[] playerList { get { return PhotonServer.players.ToArray(); } }
    public static bool isMasterClient { get { return player != null && player == masterClient; } }

    public static void SetReceivingEnabled(int group, bool enabled) { receivingEnabled[group] = enabled; }
    public static void SetSendingEnabled(int group, bool enabled) { sendingEnabled[group] = enabled; }

    // IDs in the local player's range: player.ID * 1000 + 1, + 2, ...
    public static int AllocateViewID() { return player.ID * 1000 + ++lastViewID; }

    public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, int group)
    {
        GameObject prefab = Resources.Load<GameObject>(prefabName);
        if (prefab == null)
        {
            Debug.LogError("PhotonNetwork.Instantiate: no prefab " + prefabName);
            return null;
        }
        GameObject go = (GameObject)Object.Instantiate(prefab, position, rotation);
        PhotonView view = go.GetPhotonView();
        view.viewID = AllocateViewID();
        view.group = group;
        // Only logged: unlike PUN, nothing is sent for other clients to instantiate.
        Debug.Log("Instantiate " + prefabName + " (view " + view.viewID + ") -> others");
        return go;
    }

    /// <summary>
    /// Local only, unlike PUN, which also destroys the object on the other clients.
    /// </summary>
    public static void Destroy(GameObject go) { Object.Destroy(go); }

    public static void RemoveRPCs(PhotonPlayer sender) { PhotonServer.buffered.RemoveAll(b => b.sender == sender); }

    public static void SetMasterClient(PhotonPlayer newMaster)
    {
        masterClient = newMaster;
        PhotonServer.SendToAll("OnMasterClientSwitched", newMaster);
    }

    public static void SetPlayerCustomProperties(Hashtable props) { player.SetCustomProperties(props); }

    public static void CloseConnection(PhotonPlayer p) { PhotonServer.Leave(p); }

    public static void Disconnect()
    {
        connected = false;
        room = null;
        masterClient = null;
        PhotonServer.players.Clear();
    }
}
