using UnityEngine;

/// <summary>
/// The HUD's buttons and what they relay to the car and the mode. Sits on the game manager object,
/// beside the mode script and CarMain.
/// </summary>
public class RelayGUIInput : MonoBehaviour {

	public static RelayGUIInput instance;

	public GameObject CarObject;

	// buttons
	public GameObject axleButton, sirenButton, supplyButton, portalButton, droneButton;
	public GameObject nosButton, slowmoButton, effectsButton;
	public UILabel supplyLabel, portalLabel;
	public ButtonProgress supplyProgress, portalProgress;

	// seconds until a used supply drop or portal is ready again
	public static int supplyRefillTime = 3600;
	public static int portalRefillTime = 3600;
	public long lastSupplyUseTime, lastPortalUseTime; // server time in ms

	public bool onDunes;
	public bool isGameOver;
	public bool enableControls;

	// boosts used this session
	public int consumedNos, consumedSmoke, consumedEffect;

	void Awake() {
		instance = this;
	}

	// the mode has put the player's car in CarMain's slot 0
	public void callStart() {
		CarObject = GetComponent<CarMain>().Cars[0].gameObject;
		consumedNos = 0;
		consumedSmoke = 0;
		consumedEffect = 0;
	}

	public void ToggleAxle() {
		AxleSupport axle = CarObject.GetComponent<AxleSupport>();
		axle.automatic = !axle.automatic;
	}

	public void ToggleSlowMo() {
		CarMain carMain = GetComponent<CarMain>();
		carMain.isSlowMo = !carMain.isSlowMo;
		Time.timeScale = carMain.isSlowMo ? 0.3f : 1f;
	}

	// the effect in use has gone off: the effects button is offered again
	public void EffectOff() {
		effectsButton.SetActive(true);
	}

	// a boost is used only while some of what was bought is left
	bool hasLeft(string bought, string consumed, int used) {
		return PlayerPrefsWrapper.GetInt(bought) - PlayerPrefsWrapper.GetInt(consumed) - used > 0;
	}

	// NOS button
	public void UseNos() {
		if (hasLeft("NOS", "ConsumedNos", consumedNos)) consumedNos++;
	}

	// smoke button
	public void UseSmoke() {
		if (hasLeft("SMOKE", "ConsumedSmoke", consumedSmoke)) consumedSmoke++;
	}

	// an effect button: the effect goes on the next cone, one at a time
	public void UseEffect(string effect) {
		if (!hasLeft("EFFECT", "ConsumedEffect", consumedEffect)) return;
		consumedEffect++;
		effectsButton.SetActive(false);
		gameObject.SendMessage(NetworkLobby.IsMultiplayer() ? "SetMyEffect" : "ShowEffect", effect, SendMessageOptions.RequireReceiver);
	}
}
