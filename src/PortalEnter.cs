using UnityEngine;

/// <summary>
/// An open portal. While one exists the portal button waits and the camera looks at it.
/// </summary>
public class PortalEnter : MonoBehaviour {

	public static PortalEnter instance;

	void Awake() {
		instance = this;
	}

	void OnDestroy() {
		instance = null;
	}
}
