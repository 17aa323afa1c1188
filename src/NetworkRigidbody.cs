using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// One car's network body: its scores and state in a session, for the local car and for the
/// copies of remote players' cars alike.
/// </summary>
public class NetworkRigidbody : Photon.MonoBehaviour {

	// every live car
	public static List<NetworkRigidbody> all = new List<NetworkRigidbody>();

	public float TimeLeft = 30; // the prefab's clock until a mode resets it
	public int ConeCollected, HatsOff, SnowmanBusted, likes;
	public double RallyTime;
	public bool IsPlayer;
	public bool IsMine = true;
	public bool IsMultiplayer;
	public PhotonPlayer owner;
	public string country;
	public int coneValue;
	public Transform lastConeTransform;
	public string itemCollected;
	public bool fireDrift;

	/// <summary>
	/// The owner's ID as text. A car whose owner was never set belongs to its view's owner.
	/// </summary>
	public string playerId {
		get {
			PhotonPlayer p = owner != null ? owner : (photonView ? photonView.owner : null);
			return p != null ? p.ID.ToString() : string.Empty;
		}
	}

	/// <summary>This match's record for the player's history: room, cones and likes.</summary>
	public GameData.DriftOnlineMatch driftOnlineMatch {
		get {
			GameData.DriftOnlineMatch match = new GameData.DriftOnlineMatch();
			match.room = PhotonNetwork.room.name;
			match.cones = ConeCollected;
			match.likes = likes;
			return match;
		}
	}

	void Awake() {
		all.Add(this);
	}

	void OnDestroy() {
		all.Remove(this);
	}

	/// <summary>The car takes the local player as owner, with its name and country.</summary>
	public IEnumerator SetMultiplayerInfo() {
		owner = PhotonNetwork.player;
		name = owner.name;
		country = PlayerPrefsWrapper.GetString("car_CountryCode");
		if (string.IsNullOrEmpty(country)) {
			country = EncryptedPlayerPrefs.GetString("Country", ConfigFile.defaultFlag);
		}
		yield return null;
	}

	// shows the winner's flag (child "flag")
	public void SetFlagOut() {
		transform.FindChild("flag").gameObject.SetActive(true);
	}

	// adds the driver: child "Racer0" or "Racer1" carrying a PrepareRacer
	public void createRacer(int type) {
		GameObject racer = new GameObject("Racer" + type);
		racer.transform.parent = transform;
		racer.transform.localPosition = Vector3.zero;
		racer.transform.localRotation = Quaternion.identity;
		racer.AddComponent<PrepareRacer>();
	}

	// fire drift on/off
	[RPC]
	public void fireToggle() {
		fireDrift = !fireDrift;
	}

	// a stunt event that the owner's client saw
	[RPC]
	public void syncTigerEvent(string eventName) {
		Tiger tiger = GetComponentInChildren<Tiger>();
		if (tiger) {
			tiger.Events.Add(eventName);
		}
	}
}
