using UnityEngine;

/// <summary>
/// Turns to face its target each frame. On "MainCamera" it also takes the camera shake message.
/// </summary>
public class LookAtTheTarget : MonoBehaviour {

	public Transform target;
	public float shakeTime = 0.5f;
	public bool shaking;

	// protected, so subclasses (LookAtTarget) get it too
	protected void Update() {
		if (target != null) {
			transform.rotation = Quaternion.LookRotation(target.position - transform.position);
		}
	}

	// message: shake the camera for a moment
	void _ShakeCam(bool shake) {
		shaking = shake;
		CancelInvoke("StopShake");
		Invoke("StopShake", shakeTime);
	}

	void StopShake() {
		shaking = false;
	}
}
