// Stand-in for Photon networking (PUN 1): PhotonView, a plain stand-in. An RPC meant for this client
// runs at once (PhotonServer.Run); one meant for others is logged (PhotonServer.Send).
using UnityEngine;

public class PhotonView : MonoBehaviour
{
    public int viewID;
    public int group;
    public bool enableRegister = true;

    // The room player whose ID is viewID / 1000 (null if none).
    public PhotonPlayer owner
    {
        get { return PhotonServer.players.Find(p => p.ID == viewID / 1000); }
    }

    public bool isMine { get { return owner != null && owner == PhotonNetwork.player; } }

    public void RPC(string methodName, PhotonTargets target, params object[] parameters)
    {
        if (target == PhotonTargets.AllBuffered || target == PhotonTargets.OthersBuffered)
            PhotonServer.buffered.Add((PhotonNetwork.player, this, methodName, parameters));
        bool all = target == PhotonTargets.All || target == PhotonTargets.AllBuffered;
        if (!all || PhotonNetwork.playerList.Length > 1)
            PhotonServer.Send(this, "others", methodName, parameters);
        if (all)
            PhotonServer.Run(this, methodName, parameters);
    }

    public void RPC(string methodName, PhotonPlayer target, params object[] parameters)
    {
        if (target == PhotonNetwork.player)
            PhotonServer.Run(this, methodName, parameters);
        else
            PhotonServer.Send(this, target.name, methodName, parameters);
    }
}
