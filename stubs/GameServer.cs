// Stand-in for the game server that finished sessions are uploaded to: a plain stand-in that keeps
// each session and logs one line a session.
using System.Collections.Generic;
using UnityEngine;

public static class GameServer
{
    public static List<SessionV0> sessions = new List<SessionV0>();

    public static void Upload(SessionV0 session)
    {
        sessions.Add(session);
        Debug.Log("GameServer: session " + sessions.Count + " received: " + session);
    }
}
