using UnityEngine;

/// <summary>
/// A cone or, with an item name, an item. A car driving into its trigger collects it.
/// </summary>
public class pickableObject : MonoBehaviour {

	public ShatterScreen shatterEffect;
	public int value;
	public string item = string.Empty; // empty for a cone

	void OnTriggerEnter(Collider other) {
		// the car root carries the collider
		NetworkRigidbody car = other.GetComponent<NetworkRigidbody>();
		if (car == null) return;

		bool isItem = !string.IsNullOrEmpty(item);
		car.lastConeTransform = transform;
		car.coneValue = value;
		if (isItem) car.itemCollected = item;

		InitializeTimeTrialMode timeTrial = InitializeTimeTrialMode.instance;
		if (timeTrial != null) {
			if (isItem) timeTrial.itemCollected(car);
			else timeTrial.coneCollected(car);
		}
		InitializeMultiplayerTimeTrialMode multi = InitializeMultiplayerTimeTrialMode.instance;
		if (multi != null) {
			if (isItem) multi.itemCollected(car);
			else multi.coneCollected(car);
		}

		if (NetworkLobby.IsMultiplayer()) {
			// hidden until the master's SpawnConeMP shows and moves it again
			foreach (Renderer r in GetComponentsInChildren<Renderer>(true)) {
				r.enabled = false;
			}
			collider.enabled = false;
		} else {
			Destroy(gameObject);
		}
	}
}
