using UnityEngine;

/// <summary>
/// The room chat's state: whether it may be used and whether it is shown.
/// </summary>
public class ChatManager : MonoBehaviour {

	public static bool showChat;
	public static bool enableChat;
}
