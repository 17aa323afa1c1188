using UnityEngine;

/// <summary>
/// The director view (free camera). The modes close it when the game ends.
/// </summary>
public class Director : MonoBehaviour {

	public static Director instance;

	void Awake() {
		instance = this;
	}

	public void Close() {
		gameObject.SetActive(false);
	}
}
