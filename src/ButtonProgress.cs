using UnityEngine;

/// <summary>
/// The progress ring on the supply and portal buttons, in percent.
/// </summary>
public class ButtonProgress : MonoBehaviour {

	public int progress;
}
