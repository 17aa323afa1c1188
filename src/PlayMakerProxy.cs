using UnityEngine;

/// <summary>
/// The flyby before a game: shows the chosen tutorial, then starts the mode, by itself after
/// flyByTime seconds of game time or at once on StopFlyBy.
/// </summary>
public class PlayMakerProxy : MonoBehaviour {

	public static PlayMakerProxy Instance;

	public bool isWatcher;
	public bool isDriftWar;
	public bool isMulti;
	public GameObject tutorialObject;
	public GameObject storePlayerCar;
	public GameObject AnimationObject;
	public GameObject pauseButton;
	public GameObject directorButton;
	public float flyByTime = 5;

	void Awake() {
		Instance = this;
	}

	public void StartFlyBy() {
		if (tutorialObject != null) {
			tutorialObject.SetActive(true);
		}
		Invoke("EndFlyBy", flyByTime);
	}

	// ends the flyby now, also when none was started
	public void StopFlyBy() {
		CancelInvoke("EndFlyBy");
		EndFlyBy();
	}

	void EndFlyBy() {
		if (tutorialObject != null) {
			tutorialObject.SetActive(false);
		}
		if (isMulti) {
			InitializeMultiplayerTimeTrialMode.instance.StartMultiplayerMode();
		} else {
			InitializeTimeTrialMode.instance.StartTimetrialMode();
		}
	}
}
