// Game-wide settings.
public static class ConfigFile
{
    public static string defaultFlag = "un"; // country code when the player's is unknown
}
