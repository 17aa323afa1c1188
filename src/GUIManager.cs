using UnityEngine;

/// <summary>
/// The HUD's roots and popups: the player's HUD, the watcher's HUD, the XP and like popups.
/// </summary>
public class GUIManager : MonoBehaviour {

	public static GUIManager instance;

	public GameObject xpAnimation;
	public GameObject likesAnimation;
	public UILabel likeLabel;
	public GameObject leaderboardMenuObject;
	public GameObject hudRoot;     // the player's HUD
	public GameObject watcherRoot; // the watcher's HUD
	public bool adOpen;

	void Awake() {
		instance = this;
	}

	// shows or hides the player's HUD (the watcher's stays hidden)
	public void showGUI(bool show) {
		hudRoot.SetActive(show);
		watcherRoot.SetActive(false);
	}

	// shows or hides the watcher's HUD (the player's stays hidden)
	public void showWatcherGUI(bool show) {
		watcherRoot.SetActive(show);
		hudRoot.SetActive(false);
	}

	public void EnableChat() {
		ChatManager.enableChat = true;
		ChatManager.showChat = true;
	}

	public void DisableChat() {
		ChatManager.enableChat = false;
		ChatManager.showChat = false;
	}

	// a banner ad is on screen
	public void OnAdOpen() {
		adOpen = true;
	}

	public void OnAdClose() {
		adOpen = false;
	}
}
