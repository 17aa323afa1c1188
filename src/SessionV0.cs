using System.Collections.Generic;
using System.Globalization;

// One played session as the game server keeps it.
public class SessionV0
{
    public enum GameMode { DriftAttack, DriftWare, MultiplayerMode, BetweenClubs }
    public enum GameDifficulty { None, Easy, Medium, Hard }

    public GameMode mode;
    public GameDifficulty difficulty;
    public float startTime; // Time.realtimeSinceStartup
    public float endTime;
    public int xp;
    public List<string> events = new List<string>(); // "name" or "name detail", in order

    // the server's log line
    public override string ToString()
    {
        return string.Format(CultureInfo.InvariantCulture, "{0} {1} {2:0.00}-{3:0.00}s xp {4}: {5}",
            mode, difficulty, startTime, endTime, xp, string.Join(", ", events));
    }
}
