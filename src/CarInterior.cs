using UnityEngine;

/// <summary>
/// The car's cockpit: the arrow that points at the next cone.
/// </summary>
public class CarInterior : MonoBehaviour {

	public LookAtTarget coneDir;
}
