using UnityEngine;

/// <summary>
/// The level's parameters, e.g. "Snow" or "Sand".
/// </summary>
public class SceneParameters : MonoBehaviour {

	public string[] parameters = new string[0];

	// a SceneParameters object in the level lists the name
	public static bool ParamExist(string name) {
		foreach (SceneParameters sp in FindObjectsOfType<SceneParameters>()) {
			if (System.Array.IndexOf(sp.parameters, name) >= 0) return true;
		}
		return false;
	}
}
