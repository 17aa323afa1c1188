using UnityEngine;

/// <summary>
/// A HUD banner: text and an icon, shown for showTime seconds of game time after each Set.
/// </summary>
public class TimedObject : MonoBehaviour {

	public UILabel label;
	public UILabel iconLabel; // the icon's name, shown as text
	public float showTime = 2;
	float hideTime;

	public void Set(string text, string icon) {
		label.text = text;
		iconLabel.text = icon;
		gameObject.SetActive(true);
		hideTime = Time.time + showTime;
	}

	void Update() {
		if (Time.time >= hideTime) {
			gameObject.SetActive(false);
		}
	}
}
