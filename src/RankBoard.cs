using UnityEngine;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// A ranking board: a title and one row a player, "rank. name value".
/// </summary>
public class RankBoard : MonoBehaviour {

	public class RankedPlayer {
		public PhotonPlayer player;
		public int rank;
		public string clubID;
	}

	public UILabel titleLabel;
	public UILabel[] rows;
	public string valueKey = "score"; // the player property a row shows

	public void Clear() {
		Show(string.Empty, new List<string>());
	}

	// room players; rows by their rank, rank 1 on top
	public void RefreshBoardWith(string title, List<RankedPlayer> players, bool isLive, bool hasOtherBoard) {
		List<string> lines = new List<string>();
		foreach (RankedPlayer p in players.OrderBy(x => x.rank)) {
			// a missing property reads as null and shows as nothing
			lines.Add(p.rank + ". " + p.player.name + " " + p.player.customProperties[valueKey]);
		}
		Show(title, lines);
	}

	// the player and the AI cars, already ranked
	public void RefreshBoardWith(string title, FollowCone.AIPlayerInfo[] players, bool isLive) {
		List<string> lines = new List<string>();
		for (int i = 0; i < players.Length; i++) {
			lines.Add((i + 1) + ". " + players[i].name + " " + players[i].cones);
		}
		Show(title, lines);
	}

	// unused rows are emptied
	void Show(string title, List<string> lines) {
		titleLabel.text = title;
		for (int i = 0; i < rows.Length; i++) {
			rows[i].text = i < lines.Count ? lines[i] : string.Empty;
		}
	}
}
