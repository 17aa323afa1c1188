using UnityEngine;

/// <summary>
/// On a car that can call a supply drop.
/// </summary>
public class Supplysupport : MonoBehaviour {
}
