using UnityEngine;

/// <summary>
/// Counts donuts: full 360 degree turns of the car's yaw, added up frame to frame. Turning back
/// undoes the turn made so far.
/// </summary>
public class DetectDonut : MonoBehaviour {

	public int totalRotation; // full turns this session
	float lastYaw;
	float turned;

	void Start() {
		lastYaw = transform.rotation.eulerAngles.y;
	}

	void Update() {
		float yaw = transform.rotation.eulerAngles.y;
		float step = yaw - lastYaw;
		if (step > 180) step -= 360;
		else if (step < -180) step += 360;
		lastYaw = yaw;
		turned += step;

		// half a degree of slack for the rounding of many small steps
		if (turned >= 359.5f || turned <= -359.5f) {
			turned -= turned > 0 ? 360 : -360;
			totalRotation++;
			if (InitializeTimeTrialMode.instance != null) InitializeTimeTrialMode.instance.didDonut();
			if (InitializeMultiplayerTimeTrialMode.instance != null) InitializeMultiplayerTimeTrialMode.instance.didDonut();
		}
	}

	public int getFinalScore() {
		return totalRotation;
	}
}
