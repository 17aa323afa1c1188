using UnityEngine;

/// <summary>
/// Air time: how long all of the car's wheels have been off the ground.
/// </summary>
public class Airborne : MonoBehaviour {

	public float currentAirTime; // 0 while any wheel touches the ground
	float longest;
	WheelCollider[] wheels;

	void Start() {
		wheels = GetComponentsInChildren<WheelCollider>(true);
	}

	void Update() {
		bool inAir = true;
		foreach (WheelCollider w in wheels) {
			if (w.isGrounded) inAir = false;
		}
		currentAirTime = inAir ? currentAirTime + Time.deltaTime : 0;
		if (currentAirTime > longest) longest = currentAirTime;
	}

	// longest air time this session
	public float getFinalScore() {
		return longest;
	}
}
