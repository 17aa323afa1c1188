using UnityEngine;

/// <summary>
/// The top 10 leaderboard: its rows can be hidden and shown.
/// </summary>
public class LeaderBoardView : MonoBehaviour {

	public GameObject[] rows;
	bool hideRows;

	public bool HideRows {
		get { return hideRows; }
		set {
			hideRows = value;
			foreach (GameObject row in rows) {
				row.SetActive(!value);
			}
		}
	}
}
