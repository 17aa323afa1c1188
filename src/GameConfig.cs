using UnityEngine;

// What the build says about the game.
public static class GameConfig
{
    public static string bundleIdentifier
    {
        get { return Application.bundleIdentifier; }
    }
}
