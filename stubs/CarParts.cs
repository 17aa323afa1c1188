// Stand-in for the car's physics, art, sound and AI parts: plain stand-ins that keep what they are
// given, nothing more.
using System.Collections.Generic;
using UnityEngine;

public class CarControl : MonoBehaviour { }

public class CarAnimations : MonoBehaviour
{
    public bool playing;
    public void StartAnimation() { playing = true; }
}

public class RadioChanger : MonoBehaviour
{
    public string song;
    public void LoadSong(string name) { song = name; }
}

public class PrepareRacer : MonoBehaviour
{
    public string body, face, helmet, flag;
    public void Init(string body, string face, string helmet, string flag)
    {
        this.body = body; this.face = face; this.helmet = helmet; this.flag = flag;
    }
}

public class RacingSystem : MonoBehaviour
{
    public List<GameObject> aiCars = new List<GameObject>();
}

public class FlameCreator : MonoBehaviour { }
public class GravityPull : MonoBehaviour { }
public class Lights : MonoBehaviour { }
public class DriftBehaviour : MonoBehaviour { }
public class carBodyStatus : MonoBehaviour { }
public class PoliceSiren : MonoBehaviour { }

public class ChatRoom : MonoBehaviour
{
    public static ChatRoom Instance;
    void Awake() { Instance = this; }
}
