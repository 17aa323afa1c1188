using UnityEngine;

/// <summary>
/// Puts a point onto the ground: a ray cast straight down from above it.
/// </summary>
public class ConeLocator : MonoBehaviour {

	public static ConeLocator instance;
	public float height = 100; // the ray starts this far above the point

	void Awake() {
		instance = this;
	}

	// on a hit, point and normal are the ground's there
	public bool GetPointOnMesh(ref Vector3 point, ref Vector3 normal) {
		RaycastHit hit;
		Ray ray = new Ray(point + Vector3.up * height, Vector3.down);
		if (!Physics.Raycast(ray, out hit, height * 2, -1)) {
			return false;
		}
		point = hit.point;
		normal = hit.normal;
		return true;
	}
}
