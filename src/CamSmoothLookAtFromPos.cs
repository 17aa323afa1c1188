using UnityEngine;

/// <summary>
/// The chase camera: sits at pos and looks at its target. Takes the messages SwitchToPathLook2
/// and SwitchToEndCam.
/// </summary>
public class CamSmoothLookAtFromPos : MonoBehaviour {

	public Transform pos;
	public Transform target;
	public string view; // "PathLook2" while playing, "EndCam" after the game

	public void SetTarget(Transform t) {
		target = t;
	}

	void Update() {
		if (pos != null) {
			transform.position = pos.position;
		}
		if (target != null) {
			Vector3 dir = target.position - transform.position;
			// on the end camera pos is the target: keep the rotation
			if (dir.magnitude > 0) {
				transform.rotation = Quaternion.LookRotation(dir);
			}
		}
	}

	// message: back to following the player's car and looking at the cone
	void SwitchToPathLook2() {
		view = "PathLook2";
	}

	// message: the end camera on the given car
	void SwitchToEndCam(GameObject car) {
		view = "EndCam";
		pos = car.transform;
		target = car.transform;
	}
}
