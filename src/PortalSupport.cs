using UnityEngine;

/// <summary>
/// On a car that can open portals.
/// </summary>
public class PortalSupport : MonoBehaviour {
}
