// Stand-in for Photon networking (PUN 1): a plain stand-in of the small types the scripts use:
// Photon.MonoBehaviour, PhotonTargets, the [RPC] attribute, Photon's Hashtable, PhotonPlayer, Room
// and the GetPhotonView() extension.
using System.Collections.Generic;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace ExitGames.Client.Photon
{
    // Photon's Hashtable: a missing key reads as null.
    public class Hashtable : Dictionary<object, object>
    {
        public new object this[object key]
        {
            get { object v; TryGetValue(key, out v); return v; }
            set { base[key] = value; }
        }
    }
}

namespace Photon
{
    public class MonoBehaviour : UnityEngine.MonoBehaviour
    {
        public PhotonView photonView { get { return GetComponent<PhotonView>(); } }
    }
}

public enum PhotonTargets { All, Others, MasterClient, AllBuffered, OthersBuffered }

public class RPC : System.Attribute { }

public class PhotonPlayer
{
    public int ID;
    public string name;
    public Hashtable customProperties = new Hashtable();

    public void SetCustomProperties(Hashtable props)
    {
        foreach (var kv in props) customProperties[kv.Key] = kv.Value;
    }

    public override string ToString() { return "#" + ID + " '" + name + "'"; }
}

public class Room
{
    public string name;
    public Hashtable customProperties = new Hashtable();
    public int maxPlayers;

    public void SetCustomProperties(Hashtable props, bool webForward)
    {
        foreach (var kv in props) customProperties[kv.Key] = kv.Value;
    }
}

public static class GameObjectExtensions
{
    public static PhotonView GetPhotonView(this GameObject go) { return go.GetComponent<PhotonView>(); }
}
