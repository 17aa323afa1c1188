using UnityEngine;

/// <summary>
/// The car's speed in km/h, from how far it moved since the last frame.
/// </summary>
public class AttachSpeedo : MonoBehaviour {

	public float speed;
	Vector3 lastPosition;

	void Start() {
		lastPosition = transform.position;
	}

	void Update() {
		// no game time passes while paused
		if (Time.deltaTime > 0) {
			speed = (transform.position - lastPosition).magnitude / Time.deltaTime * 3.6f;
		}
		lastPosition = transform.position;
	}
}
