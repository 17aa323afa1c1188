using UnityEngine;

/// <summary>
/// A place in the level where a supply drop can land.
/// </summary>
public class SupplySpawnPoint : MonoBehaviour {
}
