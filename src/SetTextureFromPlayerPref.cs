using UnityEngine;

// A texture of the car or driver: the player's choice under key, or the one a remote player sent.
public class SetTextureFromPlayerPref : MonoBehaviour
{
    public string tex = "";
    public string key = "";

    // the player's own choice (keeps tex when none is stored)
    public void LoadLocal()
    {
        tex = PlayerPrefsWrapper.GetString(key, tex);
    }

    public void doSet(string name)
    {
        tex = name;
    }
}
