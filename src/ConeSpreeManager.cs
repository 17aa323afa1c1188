using UnityEngine;

/// <summary>
/// Announces the player's cone spree: "First Blood" for the first cone, then the spree count.
/// </summary>
public class ConeSpreeManager : MonoBehaviour {

	public bool firstBlood = true; // the modes set it again when someone else takes a cone
	public UILabel label;

	public void ProcessSpree(int count) {
		if (firstBlood) {
			firstBlood = false;
			label.text = "First Blood";
		} else {
			label.text = "Spree x" + count;
		}
	}
}
