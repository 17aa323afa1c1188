using UnityEngine;

/// <summary>
/// Wheelie times from the car's four wheels: front pair off (front wheelie), rear pair off
/// (rear wheelie), both wheels of one side off (side wheelie). All four off is air time, not a
/// wheelie. A time drops to 0 when its stunt ends.
/// </summary>
public class WheelieTime : MonoBehaviour {

	public float currentFrontWheelieTime;
	public float currentRearWheelieTime;
	public float currentSideWheelieTime;
	float longest;
	WheelCollider[] wheels;

	void Start() {
		wheels = GetComponentsInChildren<WheelCollider>(true);
	}

	void Update() {
		// count the wheels off the ground: front by localPosition.z > 0, left by localPosition.x < 0
		int off = 0, frontOff = 0, rearOff = 0, leftOff = 0, rightOff = 0;
		foreach (WheelCollider w in wheels) {
			if (w.isGrounded) continue;
			off++;
			Vector3 p = w.transform.localPosition;
			if (p.z > 0) frontOff++; else rearOff++;
			if (p.x < 0) leftOff++; else rightOff++;
		}
		bool air = off == wheels.Length;
		bool front = !air && frontOff == 2;
		bool rear = !air && !front && rearOff == 2;
		bool side = !air && !front && !rear && (leftOff == 2 || rightOff == 2);

		currentFrontWheelieTime = front ? currentFrontWheelieTime + Time.deltaTime : 0;
		currentRearWheelieTime = rear ? currentRearWheelieTime + Time.deltaTime : 0;
		currentSideWheelieTime = side ? currentSideWheelieTime + Time.deltaTime : 0;

		if (currentFrontWheelieTime > longest) longest = currentFrontWheelieTime;
		if (currentRearWheelieTime > longest) longest = currentRearWheelieTime;
		if (currentSideWheelieTime > longest) longest = currentSideWheelieTime;
	}

	// longest wheelie this session
	public float getFinalScore() {
		return longest;
	}
}
