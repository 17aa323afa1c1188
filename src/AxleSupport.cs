using UnityEngine;

/// <summary>
/// A car with a switchable axle: automatic or manual (RelayGUIInput.ToggleAxle switches it).
/// </summary>
public class AxleSupport : MonoBehaviour {

	public bool automatic;
}
