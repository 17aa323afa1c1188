/*
 * A thin pass-through to Unity's PlayerPrefs. The one-argument getters read a missing key as the
 * empty string or 0, and integers are the only values written here.
 */
using UnityEngine;

// The player's settings, read and written through PlayerPrefs.
public static class PlayerPrefsWrapper
{
    public static string GetString(string key) { return PlayerPrefs.GetString(key, ""); }
    public static string GetString(string key, string defaultValue) { return PlayerPrefs.GetString(key, defaultValue); }

    /// <summary>
    /// A key never written reads as 0, so an item never bought or consumed counts as none.
    /// </summary>
    public static int GetInt(string key) { return PlayerPrefs.GetInt(key, 0); }
    public static int GetInt(string key, int defaultValue) { return PlayerPrefs.GetInt(key, defaultValue); }

    public static float GetFloat(string key, float defaultValue) { return PlayerPrefs.GetFloat(key, defaultValue); }

    public static void SetInt(string key, int value) { PlayerPrefs.SetInt(key, value); }
}
