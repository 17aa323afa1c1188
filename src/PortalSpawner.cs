using UnityEngine;

/// <summary>
/// Present in levels where portals can be opened.
/// </summary>
public class PortalSpawner : MonoBehaviour {

	public static PortalSpawner instance;

	void Awake() {
		instance = this;
	}

	void OnDestroy() {
		instance = null;
	}
}
