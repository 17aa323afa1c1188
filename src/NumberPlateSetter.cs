using UnityEngine;

// The number plate on a car. The static ones are the player's own plate, as chosen in the garage.
public class NumberPlateSetter : MonoBehaviour
{
    public string area;
    public string code;
    public string number;

    public static string player_Area_plate
    {
        get { return PlayerPrefsWrapper.GetString("plate_area", "A"); }
    }
    public static string player_code_plate
    {
        get { return PlayerPrefsWrapper.GetString("plate_code", "1"); }
    }
    public static string player_number_plate
    {
        get { return PlayerPrefsWrapper.GetString("plate_number", "1234"); }
    }
}
