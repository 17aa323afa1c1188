using UnityEngine;
using System.Linq;
using System.Collections.Generic;

/// <summary>
/// Marks a Drift War AI car (it carries a NetworkRigidbody with IsPlayer false) and ranks the
/// AI cars against the player.
/// </summary>
public class FollowCone : MonoBehaviour {

	public class AIPlayerInfo {
		public string name;
		public int cones;
	}

	// the player and every AI car, most cones first (the player first among equals)
	public static AIPlayerInfo[] GetRanking(string playerName, int playerCones) {
		List<AIPlayerInfo> list = new List<AIPlayerInfo>();
		list.Add(new AIPlayerInfo { name = playerName, cones = playerCones });
		foreach (FollowCone ai in FindObjectsOfType<FollowCone>()) {
			list.Add(new AIPlayerInfo { name = ai.name, cones = ai.GetComponent<NetworkRigidbody>().ConeCollected });
		}
		return list.OrderByDescending(x => x.cones).ToArray();
	}
}
