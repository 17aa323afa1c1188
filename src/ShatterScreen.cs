using UnityEngine;

/// <summary>
/// A cone effect that cracks the screen of the player whose car hits it: its child "crack" is
/// shown for showTime seconds.
/// </summary>
public class ShatterScreen : MonoBehaviour {

	public float showTime = 2;

	public void OnCarHit(GameObject car, NetworkRigidbody rigid) {
		// only on the local player's own screen
		if (rigid == null || !rigid.IsPlayer || !rigid.IsMine) return;

		transform.FindChild("crack").gameObject.SetActive(true);
		CancelInvoke("HideCrack");
		Invoke("HideCrack", showTime);
	}

	void HideCrack() {
		transform.FindChild("crack").gameObject.SetActive(false);
	}
}
