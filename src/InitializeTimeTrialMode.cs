/*
 * Loads the player's chosen car, runs a timed round of collecting cones, and shows the game-over
 * screen with saved records. Start calls InitCar to build the car from a Resources prefab at
 * spawnPosition and attach helper components. It then either starts a camera flyby or calls
 * StartTimetrialMode, which resets the round and spawns the first cone. Update takes one second
 * off playerRigid.TimeLeft per elapsed second and drives the style display. Each cone pickup
 * spawns the next cone and, outside Drift War, adds time. When TimeLeft reaches zero, showGameOver
 * clears the cones, raises the saved high score and registers the round's stats.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class InitializeTimeTrialMode : MonoBehaviour {
	
	/// <summary>
	/// Backing field for the lazy singleton. The getter searches the scene only while it is empty
	/// or refers to a destroyed object, and returns null when no instance exists.
	/// </summary>
	static InitializeTimeTrialMode _instance;
	static public InitializeTimeTrialMode instance {
		get {
			if (!_instance) {
				_instance = FindObjectOfType(typeof(InitializeTimeTrialMode)) as InitializeTimeTrialMode;
			}
			
			return _instance;
		}
	}

	/// <summary>
	/// coneSpree is found in Start. coneSpreeCount counts the local player's cone pickups and drops
	/// to 0 whenever another rigidbody collects a cone.
	/// </summary>
	ConeSpreeManager coneSpree;
	int coneSpreeCount;
	
	//Variables to control the behvaiour of the script
	public Transform spawnPosition; //other CarControllers may want to access this variable
	/// <summary>
	/// Start overwrites this with every LookAtTarget in the scene, so values set in the inspector
	/// are replaced.
	/// </summary>
	public LookAtTarget []laserLookAtTarget;
	public GameObject playerCar;
	/// <summary>
	/// Cached components of playerCar, set by InitCar or by the PlayerCar setter. Update and
	/// RegisterStats read them without null checks.
	/// </summary>
	NetworkRigidbody playerRigid;
	Airborne airTime;
	WheelieTime wheelieTime;
	DetectDonut detectDonut;
	
	/// <summary>
	/// Prefab name used when the "car_body_model" preference has never been saved.
	/// </summary>
	public string defaultCar = "LandCruiser";
	
	/// <summary>
	/// Cached by the getter on first use. Start writes it directly through the setter.
	/// </summary>
	AxleSupport _axleSupport;
	public AxleSupport axleSupport {
		get 
		{
			if (_axleSupport == null && PlayerCar != null)
				_axleSupport = PlayerCar.GetComponent<AxleSupport>();
		
			return _axleSupport; 
		}
		set { _axleSupport = value; }
	
	}
	
	PoliceSiren _policeSiren;
	public PoliceSiren policeSiren {
		get { 	
			if (_policeSiren == null && PlayerCar != null)
				_policeSiren = PlayerCar.GetComponent<PoliceSiren>();
			
			return _policeSiren; 
		}
		set { _policeSiren = value; }
	}
	
	/// <summary>
	/// Setting a car re-reads its components and adds WheelieTime, Airborne and DetectDonut when
	/// they are missing, so later reads of these fields find them. The value must not be null,
	/// because GetComponent is called on it at once. axleSupport and policeSiren are looked up only
	/// while their caches are empty.
	/// </summary>
	public GameObject PlayerCar {
		get { return playerCar; }
		set { 
			playerCar = value; 
			playerRigid = playerCar.GetComponent<NetworkRigidbody>();			
			wheelieTime = playerCar.GetComponent<WheelieTime>();
			if (wheelieTime == null) wheelieTime = playerCar.AddComponent<WheelieTime>();
			airTime = playerCar.GetComponent<Airborne>();
			if (airTime == null) airTime = playerCar.AddComponent<Airborne>();
			detectDonut = playerCar.GetComponent<DetectDonut>();
			if (detectDonut == null) detectDonut = playerCar.AddComponent<DetectDonut>();
			if (axleSupport == null) axleSupport = playerCar.GetComponent<AxleSupport>();
			if (policeSiren == null) policeSiren = playerCar.GetComponent<PoliceSiren>();
		}
	}
	
	// style displays
	public TimedObject styleGui;
	public TimedObject donutGui;
	public TimedObject wheelieGui;
	
	/// <summary>
	/// Update Portal button status.
	/// </summary>
	IEnumerator refreshPortal() {
		while (PlayerCar == null) yield return null;
		
		// Polls once a second. If the car has no PortalSupport or no PortalSpawner exists, the
		// button is hidden and the coroutine ends, so it is never shown again.
		while(true)
		{
			PortalSupport portal = PlayerCar.GetComponent<PortalSupport>();
			if (portal == null) {
				// disable
				RelayGUIInput.instance.portalButton.SetActive(false);
				yield break;
			}
			
			// have portal support
			if (PortalSpawner.instance == null)
			{
				RelayGUIInput.instance.portalButton.SetActive(false);
				yield break;
			}
			RelayGUIInput.instance.portalButton.SetActive(true);
			
			// While a PortalEnter exists, the button shows its icon and ignores clicks. Otherwise
			// it is clickable, reads "Ready" in green and shows full progress.
			if (PortalEnter.instance != null) {
				utiles.enableChildrenByName(RelayGUIInput.instance.portalButton.transform, true, "icon");
				RelayGUIInput.instance.portalButton.collider.enabled = false;			
				RelayGUIInput.instance.portalLabel.color = Color.white;
				RelayGUIInput.instance.portalLabel.text = string.Empty;
				RelayGUIInput.instance.portalProgress.progress = 0;
				 
			} else {
				utiles.enableChildrenByName(RelayGUIInput.instance.portalButton.transform, false, "icon");
				RelayGUIInput.instance.portalButton.collider.enabled = true;
				RelayGUIInput.instance.portalLabel.color = Color.green;
				RelayGUIInput.instance.portalLabel.text = "Ready";
				RelayGUIInput.instance.portalProgress.progress = 100;
			}
			
			yield return new WaitForSeconds(1);
		}
	}
	
    void OnEnable()
    {
        
    }
	
	void SetDirty()
	{
     
	}
	
	/// <summary>
	/// Fills coneSpawnPoint and spawnPosition from scene objects with fixed names, only when they
	/// are unset. Awake also calls it, so they are resolved before InitCar places the car at
	/// spawnPosition.
	/// </summary>
	void OnValidate()
	{		
		if (coneSpawnPoint == null)
		{
			GameObject go = GameObject.Find("coneSpawnPoint");
			if (go)
			{
				coneSpawnPoint = go.transform;
				SetDirty();
			}
		}
		
		if (spawnPosition == null)
		{
			GameObject go = GameObject.Find("carSpawnPoint");
			if (go)
			{
				spawnPosition = go.transform;
				SetDirty();
			}
		}
	}
	
	/// <summary>
	/// Hold timers in seconds, counted down in Update. While any of them is above zero, the style
	/// display keeps the last event and the wheelie and airtime readouts are held back. Events set
	/// 2 s, except the eagle and tiger events, which set 4 s.
	/// </summary>
	private float lastBulbTaken = 0f;
	private float lastHatHit = 0f;
	private float lastSnowmanHit = 0f;
	private float lastEagleSit = 0f;
	private float lastTigerHits = 0f;
	private float lastDonut = 0f;

	/// <summary>
	/// Called first in Start. It sets playerCar and playerRigid, which nearly every other method
	/// here needs.
	/// </summary>
	void InitCar() {
		// select car
		current_body_model = PlayerPrefsWrapper.GetString("car_body_model", defaultCar);
		Debug.Log("-----------------current_body_model: " + current_body_model);
		// AI players load from a prefixed path, so "LandCruiser" becomes "AICars/AILandCruiser".
		if (IamAIPlayer) {
			current_body_model = "AICars/AI" + current_body_model;
		}
		
		// play music
		if (current_body_model == "Lowrider") {
			RadioChanger ra = FindObjectOfType(typeof(RadioChanger)) as RadioChanger;
			if (ra) {
				ra.LoadSong("StillDR");
			}
		}

		// Create PlayerCar Instance
		GameObject child = (GameObject)Resources.Load(current_body_model);		
        // Returns before anything else is set up, leaving the playerCar field unchanged.
        if (child == null)
        {
            Debug.LogError("Can not load prefab " + current_body_model);
            return;
        }
		PhotonView childPhotonView = child.GetComponent<PhotonView>();
		// The flag is cleared on the prefab asset only around the Instantiate call and is then
		// restored, so the asset keeps its original value.
		if (childPhotonView) {
			childPhotonView.enableRegister = false;
		}
		playerCar = (GameObject) Instantiate(child, spawnPosition.position, spawnPosition.rotation );
        if (childPhotonView)
        {
            childPhotonView.enableRegister = true;
        }
		
		if (playerCar.GetComponent<GravityPull>() == null) {
			playerCar.AddComponent<GravityPull>();
		}
		
		// attach NOS kit if needed
		int noss = PlayerPrefsWrapper.GetInt("NOS");
		int consumedNOS = PlayerPrefsWrapper.GetInt("ConsumedNos");
		// The kit is attached only while bought exceeds used. NOS 3 with ConsumedNos 2 attaches
		// it; 3 and 3 does not. The kit is parented under the "nostank" child, and the prefab's
		// local transform becomes its offset from that node.
		if (noss - consumedNOS > 0) {
			GameObject nosnode = utiles.findChildByName(playerCar, "nostank", false);
			if (nosnode != null) {
				GameObject nosPrefab = (GameObject)Resources.Load("NOS_kit");
				if (nosPrefab != null) {
					GameObject go = Instantiate(nosPrefab) as GameObject;
					go.transform.parent = nosnode.transform;
					go.transform.localPosition = nosPrefab.transform.localPosition;    
		            go.transform.localScale = nosPrefab.transform.localScale;
		            go.transform.localRotation = nosPrefab.transform.localRotation;
				}
			}
		}
		
		// enable exhaust fire animation if possible.
		CarAnimations ca = playerCar.GetComponentInChildren<CarAnimations>();
		if (ca) {
			ca.StartAnimation();
		}
		
		// attach lights controls
		Lights lc = playerCar.GetComponent<Lights>();
		if (lc == null) {
			lc = playerCar.AddComponent<Lights>();
		}
		
		// specific dirt projector
		bool snow = SceneParameters.ParamExist("Snow");
		// The dirt projector is enabled when either scene parameter exists. If both exist, the
		// snow tint wins.
		bool sand = SceneParameters.ParamExist("Sand");
		
		// enable Projector dirt on car body
		utiles.enableChildrenByName(playerCar.transform, snow || sand, "Projector_Dirt");
		
		// enable NE snow color if neece
		if (snow || sand) {
			Projector px = utiles.findChildByName<Projector>(playerCar.transform, "Projector_Dirt", false);
			if (px != null && px.material != null) {	
				if (snow) {
					px.material.color =  new Color32(158,170,178,217);
				} else {
					px.material.color = new Color32(204,120,66,200);
				}
			}
		}
		
		// attach effect for car
        playerRigid = playerCar.GetComponent<NetworkRigidbody>(); 
		// IsPlayer marks this as the local car. coneCollected, Update and showGameOver check
		// IsPlayer together with IsMine before acting on the player's behalf.
		playerRigid.IsPlayer = true;
        playerRigid.IsMultiplayer = NetworkLobby.IsMultiplayer();
		playerCar.AddComponent<FlameCreator>();
		airTime = playerCar.GetComponent<Airborne>();
		if (airTime == null) airTime = playerCar.AddComponent<Airborne>();		
		wheelieTime = playerCar.GetComponent<WheelieTime>();
		if (wheelieTime == null) wheelieTime = playerCar.AddComponent<WheelieTime>();
		detectDonut = playerCar.GetComponent<DetectDonut>();
		if (detectDonut == null) detectDonut = playerCar.AddComponent<DetectDonut>();
		
		// attach DriftBehaviours
		string DriftBehaviour = PlayerPrefsWrapper.GetString("DriftBehaviour");
		// Only the exact string "true" adds the component.
		if (DriftBehaviour == "true") {
            playerCar.AddComponent<DriftBehaviour>();
        }
		
		// setup neon colors
		Transform neon = playerCar.transform.FindChild("Neon");
		if (neon != null && neon.light != null) {
			Color neonColor;
			neonColor.a = PlayerPrefsWrapper.GetFloat("NeonColor_a", 1);
			neonColor.r = PlayerPrefsWrapper.GetFloat("NeonColor_r", 1);
			neonColor.g = PlayerPrefsWrapper.GetFloat("NeonColor_g", 1);
			neonColor.b = PlayerPrefsWrapper.GetFloat("NeonColor_b", 1);
			neon.light.color = neonColor;
		}
	}
	
	// new parameters
	public string current_body_model;
	public LookAtTheTarget smLookAt;
	public GameObject targetFSMObject;
	public GameObject[] conePrefab;
	public GameObject nextCone;
	public int currentConeIndex;
	public string currentDifficulty = "Easy";
    /// <summary>
    /// Half the side of the square, in world units on x and z around coneSpawnPoint, in which
    /// spawnCone places cones.
    /// </summary>
    public float coneSpawnRadius = 50;
    /// <summary>
    /// Round length in seconds outside Drift War. ResetTimer truncates it, so 30.9 gives 30.
    /// </summary>
    public float DefaultTime = 30;
	
	/// <summary>
	/// Without a PlayMakerProxy in the scene, this returns without starting a flyby and without
	/// calling StartTimetrialMode.
	/// </summary>
	void InitCameraFlyBy() {
		
		PlayMakerProxy proxy = FindObjectOfType(typeof(PlayMakerProxy)) as PlayMakerProxy;
		if (proxy == null) {
			return;
		}
		
   
		// find difficulty info
		currentDifficulty = PlayerPrefsWrapper.GetString("gameDifficulty");
		isDriftWar = ( PlayerPrefsWrapper.GetString("gameMode") == "Drift War" );
		
		// The Easy tutorial check ignores difficulty, so the first non-war round shows it even on
		// Medium or Hard. Each tutorial sets its flag to 1 and shows only once. Example: a first
		// Medium round shows Easy, and the next Medium round shows Medium. The array is read up to
		// index 3 here, so it needs four entries.
		if (timetrialTutorials.Length > 0) {
			int etimes = PlayerPrefsWrapper.GetInt("TutorialEasy", 0);
			int mtimes = PlayerPrefsWrapper.GetInt("TutorialMedium", 0);
			int htimes = PlayerPrefsWrapper.GetInt("TutorialHard", 0);
			int wartimes = PlayerPrefsWrapper.GetInt("TutorialWars", 0);
			
			if (!isDriftWar && etimes != 1) {
				PlayerPrefsWrapper.SetInt("TutorialEasy", 1);
				proxy.tutorialObject = timetrialTutorials[0];
			} else if (!isDriftWar && currentDifficulty == "Medium" && mtimes != 1) {
				PlayerPrefsWrapper.SetInt("TutorialMedium", 1);
				proxy.tutorialObject = timetrialTutorials[1];
			} else if (!isDriftWar && currentDifficulty == "Hard" && htimes != 1) {
				PlayerPrefsWrapper.SetInt("TutorialHard", 1);
				proxy.tutorialObject = timetrialTutorials[2];
			}			
			if (isDriftWar && wartimes != 1) {
				PlayerPrefsWrapper.SetInt("TutorialWars", 1);
				proxy.tutorialObject = timetrialTutorials[3];
			}
		}
		// The proxy gets the mode, the car and the car's animation object before the flyby starts.
		proxy.isDriftWar = isDriftWar;
		
		// assign target
		proxy.storePlayerCar = playerCar;
           
        CarAnimations ca = playerCar.GetComponentInChildren<CarAnimations>();
        if (ca != null)
        {
            proxy.AnimationObject = ca.gameObject;
        }
		
		// start flyby
		proxy.StartFlyBy();
	}
	
	public Transform coneSpawnPoint;
	public CamSmoothLookAtFromPos camLookAt;
	
	// timing
	public float lastTime;
	public float startTime;
	
	// HUD
	public UILabel timeLeftLabel;
	public GameObject timeIcon;
	public UILabel countLabel;
	public GameObject coneIcon;
	public UILabel gameOverCountLabel;
	public UILabel highScoreLabel;
	public UILabel gameOverLabel;
	public UILabel totalTimeLabel;
	public float totalTime;
	public GameObject gameOverWindow;
	public UILabel difficultyLabel;
	public UIImageButton continueButton;
	public Transform top10Button;
	
	/// <summary>
	/// Set by showGameOver and cleared by ResetTimer. While set, Update and most event handlers
	/// return early.
	/// </summary>
	public bool isGameOver;
	public bool IamAIPlayer;
	public bool isDriftWar;
	public UIAnchor rankObject;
	public string playerName;
	public GameObject[] timetrialTutorials;
	
	/// <summary>
	/// Taken from this GameObject when first needed, in Start, ResetTimer, showGameOver and
	/// RegisterStats.
	/// </summary>
	RelayGUIInput rlInput;
	/// <summary>
	/// Once set, these stay set for the life of the component, because ResetTimer does not clear
	/// them. The eagle and tiger events therefore fire at most once.
	/// </summary>
	bool hasFalconSit;
	bool hasTigerHit;
	int itemSpawnedCount;
	
	/// <summary>
	/// Position and surface normal of the latest cone, written by spawnCone.
	/// </summary>
	[HideInInspector]
	public Vector3 pointOnMesh;
	[HideInInspector]
	public Vector3 pointOnMeshNormal;

	/// <summary>
	/// OnValidate resolves the spawn points before Start needs them. refreshPortal waits on its own
	/// until PlayerCar is non-null.
	/// </summary>
	void Awake() {
		OnValidate();
		StartCoroutine(refreshPortal());
	}
	
	
    // Use this for initialization
    void Start()
    {
        // A disabled component skips all setup, including creating the car.
        if (!enabled) return;

        ChatManager.showChat = false;
        ChatManager.enableChat = false;

        InitCar();

        coneSpree = (ConeSpreeManager)FindObjectOfType(typeof(ConeSpreeManager));
        // CarMain is fetched by name from this GameObject. Slot 0 is replaced with the new car
        // before DisableCar and SelectCar are called on it.
        CarMain carMain = (CarMain)GetComponent("CarMain");
        CarControl player = playerCar.GetComponent<CarControl>();
        carMain.Cars[0] = player;
        carMain.DisableCar(carMain.Cars[0]);
        carMain.SelectCar(carMain.Cars[0]);

        // find rlib
        if (rlInput == null) rlInput = GetComponent<RelayGUIInput>();
        rlInput.callStart();
        // AI players get no GUI input.
        rlInput.enabled = !IamAIPlayer;

        // get car axle support
        if (axleSupport == null)
            axleSupport = playerCar.GetComponent<AxleSupport>();
        if (axleSupport != null) {
            if (RelayGUIInput.instance != null) {
                RelayGUIInput.instance.axleButton.SetActive(true);
                RelayGUIInput.instance.ToggleAxle();   // default automatic
            }
        } else {
            if (RelayGUIInput.instance != null) {
                RelayGUIInput.instance.axleButton.SetActive(false);
            }
        }

        // get police siren support
        if (policeSiren == null)
            policeSiren = playerCar.GetComponent<PoliceSiren>();
        if (policeSiren != null) {
            if (RelayGUIInput.instance != null) {
                RelayGUIInput.instance.sirenButton.SetActive(true);
            }
        } else {
            if (RelayGUIInput.instance != null) {
                RelayGUIInput.instance.sirenButton.SetActive(false);
            }
        }

        // Every laser in the scene starts aimed at the car. StartTimetrialMode clears these
        // targets, and spawnCone then points them at the cone.
        laserLookAtTarget = GameObject.FindObjectsOfType(typeof(LookAtTarget)) as LookAtTarget[];
        foreach (LookAtTarget target in laserLookAtTarget)
        {
            target.target = playerCar.transform;
        }

        // Select Level
        currentDifficulty = PlayerPrefsWrapper.GetString("gameDifficulty", "Easy");
        // The high score key is per scene and difficulty, for example "Desert_ConeEasyCount".
        string prefKey = Application.loadedLevelName + "_Cone" + currentDifficulty + "Count";
        int highestScore = PlayerPrefsWrapper.GetInt(prefKey, 0);
        highScoreLabel.text = "Highest Score: " + highestScore;

        // Read before the flyby: without one, StartTimetrialMode runs at once and needs it, and
        // InitCameraFlyBy only sets isDriftWar when a PlayMakerProxy exists.
        isDriftWar = (PlayerPrefsWrapper.GetString("gameMode") == "Drift War");

        // Camera flyby
        if (smLookAt != null) {
            // With a look-at rig, the flyby runs first. Without one, the round starts at once.
            smLookAt.target = playerCar.transform;
            smLookAt.enabled = true;
            InitCameraFlyBy();
        } else {
            StartTimetrialMode();
        }

        playerName = PlayerPrefsWrapper.GetString("playerName", "Player");

        // The rank board is emptied and hidden. updateRankLabel shows it again in Drift War.
        if (rankObject != null)
        {
            rankObject.gameObject.GetComponent<RankBoard>().Clear();
            rankObject.gameObject.SetActive(false);
        }

        // Any difficulty string other than the three shown maps to None.
        SessionV0.GameDifficulty diff = SessionV0.GameDifficulty.None;
        if (currentDifficulty == "Hard") diff = SessionV0.GameDifficulty.Hard;
        else if (currentDifficulty == "Medium") diff = SessionV0.GameDifficulty.Medium;
        else if (currentDifficulty == "Easy") diff = SessionV0.GameDifficulty.Easy;
        
        if (isDriftWar)
        {
            GameData.SessionStarted(SessionV0.GameMode.DriftWare, diff);
        }
        else
        {
            GameData.SessionStarted(SessionV0.GameMode.DriftAttack, diff);
        }

        // Paired with the removal in OnDestroy, so the shared GameData does not keep calling a
        // destroyed component.
        GameData.Current.OnAddXP += onXPAdded;
        
        // The icons stay hidden during the flyby. ResetTimer shows them.
        coneIcon.SetActive(false);
        timeIcon.SetActive(false);
    }

    /// <summary>
    /// data must be a boxed int, or the cast throws.
    /// </summary>
    void onXPAdded(object sender, object data)
    {
        GUIManager gm = GameObject.FindObjectOfType(typeof(GUIManager)) as GUIManager;
        if (gm == null)
        {
            Debug.LogError("GUIManager is null");
            return;
        }
        if (gm.xpAnimation == null)
        {
            Debug.LogError("XpAnimation is null");
            return;
        }
        gm.xpAnimation.SetActive(true);
        // Stopping by name and restarting resets the 1.5 s hide timer. Rapid gains keep the
        // animation visible until 1.5 s after the last one. StopCoroutine with a string stops only
        // coroutines that were started by string, which is why both calls use the name.
        StopCoroutine("disableXpAnimation");
        StartCoroutine("disableXpAnimation", gm);
        UILabel lb = utiles.findChildByName<UILabel>(gm.xpAnimation, "Xpcount", false);
        if (lb != null)
        {
            lb.text = ((int)data).ToString() + "XP";
        }
    }

    IEnumerator disableXpAnimation(GUIManager gm) {
        yield return new WaitForSeconds(1.5f);
        gm.xpAnimation.SetActive(false);
    }

    void OnDestroy()
    {
        // Remove the event handler from the data before destroying the object.
        GameData.Current.OnAddXP -= onXPAdded;
    }	
	
    /// <summary>
    /// Points every laser at the car for 4 s, then back at the cone. CancelInvoke makes a repeat
    /// call restart the 4 s instead of queuing a second switch.
    /// </summary>
    public void LaserOnPlayer()
    {
        foreach (LookAtTarget target in laserLookAtTarget)
        {
            if (target != null)
            {
                target.target = playerCar.transform;
            }
        }
        CancelInvoke("LaserOnCone");
        Invoke("LaserOnCone", 4);
    }

    public void LaserOnCone()
    {
        // Does nothing while no cone exists.
        if (nextCone != null && laserLookAtTarget != null)
        {
            foreach (LookAtTarget target in laserLookAtTarget)
            {
                target.target = nextCone.transform;
            }
        }
    }
	
    /// <summary>
    /// ResetTimer must run before spawnCone, because it selects currentConeIndex for the current
    /// difficulty.
    /// </summary>
    public void StartTimetrialMode()
    {
        if (!enabled) return;
        Debug.Log("Calling StartGame from "+this.name);

        foreach (LookAtTarget target in laserLookAtTarget)
        {
            target.target = null;
        }

        ResetTimer();
        
        spawnCone();
		GameObject.Find ("Main Camera").SendMessage("SwitchToPathLook2", SendMessageOptions.DontRequireReceiver);
    }
	
	/// <summary>
	/// Prepares a fresh round. Drift War always gets 300 s; other modes get DefaultTime.
	/// </summary>
	public void ResetTimer() {
        if (!enabled) return;

        currentDifficulty = PlayerPrefsWrapper.GetString("gameDifficulty", "Easy");
        if (isDriftWar)
        {
            playerRigid.TimeLeft = 300.0f;
        }
        else
        {
            playerRigid.TimeLeft = (int)DefaultTime;
        }
        // Both marks are equal, so the first tick comes one second later and totalTime starts at
        // 0.
        lastTime = startTime = Time.time;
		gameOverWindow.SetActiveRecursively(false);

        // clear stats
        bulbCount = 0;
        lastBulbTaken = 0f;
        lastHatHit = 0f;
        lastSnowmanHit = 0f;
        lastDonut = 0f;
        statsRegistered = false;

        string prefKey = Application.loadedLevelName + "_Cone" + currentDifficulty + "Count";
        int highestScore = PlayerPrefsWrapper.GetInt(prefKey, 0);
        highScoreLabel.text = "Highest Score: " + highestScore;
		highScoreLabel.gameObject.SetActiveRecursively(false);

        // Minutes and seconds are not zero-padded, so 65 s shows "1:5". From 5 s down the NGUI
        // colour prefix turns red, for example "[FF0000]0:5".
        int min = (int)playerRigid.TimeLeft / 60;
		int sec = (int)playerRigid.TimeLeft % 60;
        string s_color = "[FFFFFF]";
        if (playerRigid.TimeLeft <= 5)
        {
            s_color = "[FF0000]";
        }
        timeLeftLabel.text = s_color + min + ":" + sec;
		timeLeftLabel.gameObject.SetActiveRecursively(true);
		timeIcon.SetActive(true);
		
		// search for proper cone prefab, store index.
		for (int i = 0; i < conePrefab.Length; i++) {
			if (conePrefab[i].name == "Cone"+currentDifficulty) {
				currentConeIndex = i;
                Debug.Log("current diff: " + "Cone" + currentDifficulty);
				break;
			}
		}
		
		// difficulty
        difficultyLabel.text = "Difficulty: " + currentDifficulty;
		difficultyLabel.gameObject.SetActiveRecursively(false);
		
		countLabel.gameObject.SetActiveRecursively(true);
		coneIcon.SetActive(true);
        gameOverCountLabel.gameObject.SetActiveRecursively(false);
        // The total-time label reads "0:0" and stays hidden until game over.
        totalTime = 0;
        int totalMin = (int)totalTime / 60;
        int totalSec = (int)totalTime % 60;
        totalTimeLabel.text = "Total time: " + totalMin + ":" + totalSec;
        totalTimeLabel.gameObject.SetActiveRecursively(false);
		gameOverLabel.gameObject.SetActive(false);
		continueButton.gameObject.SetActiveRecursively(false);
		
		countLabel.gameObject.SetActiveRecursively(true);
		coneIcon.SetActive(true);

        isGameOver = false;

        // update rlib
        if (rlInput == null) rlInput = GetComponent<RelayGUIInput>();
        rlInput.isGameOver = isGameOver;
	}
	
	/// <summary>
	/// Searches only the direct children for the first one named "StartMarker", sets its active
	/// state to flag and returns it. Returns null if there is none.
	/// </summary>
	private GameObject setMarker(GameObject pathObject, bool flag) {
        GameObject gameObject = null;
		foreach (Transform transform in pathObject.transform)
		{
			if (transform.gameObject.name == "StartMarker")
			{
				gameObject = transform.gameObject;
				break;
			}
		}
        if (gameObject != null)
        {
            gameObject.SetActiveRecursively(flag);
        }
        return gameObject;
        
	}
		
    public void didDonut()
    {
        if (!enabled) return;

        if (isGameOver) return;

        Debug.Log("Donut!");
        GameData.Donut();

        // Shows DetectDonut's totalRotation value and holds the display for 2 s.
        styleGui.Set("x" + detectDonut.totalRotation, "car360");
        lastDonut = 2f;
    }
		
    /// <summary>
    /// Unlike the hat, snowman and donut events, this does not check isGameOver.
    /// </summary>
    public void EagleSits()
    {
        if (!enabled) return;

        if (hasFalconSit) return;

        Debug.Log("Eagle Sits!");
        hasFalconSit = true;
		
		GameData.FalconSitsOnCarHood();
		
        styleGui.Set(string.Empty, "eaglesits");
        lastEagleSit = 4f;
    }
	
    public void TigerHit()
    {
        if (!enabled) return;

        if (hasTigerHit) return;

        Debug.Log("TigerHit!");
        hasTigerHit = true;
		
		GameData.TigerHits();
		
        styleGui.Set(string.Empty, "tigerhits");
        lastTigerHits = 4f;
    }
	
    public void hitHat(NetworkRigidbody player)
    {
        if (!enabled) return;

        if (isGameOver) return;

        Debug.Log("Hats Off!");
        // Counts hats on the rigidbody passed in, not on playerRigid.
        player.HatsOff++;
		GameData.HatsOff();
		
        styleGui.Set("x" + player.HatsOff.ToString(), "hithat");
        lastHatHit = 2f;
    }

    public void bustedSnowman(NetworkRigidbody player)
    {
        if (!enabled) return;

        if (isGameOver) return;
		
        player.SnowmanBusted++;
		
		GameData.SnowManBursted();
		
        styleGui.Set("x" + player.SnowmanBusted.ToString(), "snowman");
        lastSnowmanHit = 2f;
    }
	
    /// <summary>
    /// Does nothing in multiplayer.
    /// </summary>
    public void coneCollected(NetworkRigidbody player)
    {
        if (!enabled || NetworkLobby.IsMultiplayer()) return;

		// coneValue is read before the isGameOver check. It sets the time bonus below and decides
		// whether the global counter grows.
		float todayCones = player.coneValue;
		
        if (isGameOver) return;
				
        Vector3 position = Vector3.zero;
        // Exceptions from the analytics and tiger calls are logged, so the respawn and counting
        // below still run. A missing nextCone throws here and is caught.
        try
        {
            if (player.IsPlayer && player.IsMine)
            {
                position = nextCone.transform.position;
				GameData.ConeCollectedAt(position);
            }
            Tiger tiger = player.GetComponentInChildren<Tiger>();
            
            if (tiger)
            {
                tiger.Events.Add("cone_collected");
            }
        }
        catch (System.Exception ex)
        {
            Debug.LogException(ex);
        }

        if (player.IsPlayer && player.IsMine)
        {
            // Clearing effectToShow before spawnCone means the new cone gets no effect. The
            // current effect instance still gets its hit handling. Names containing "tnt" or
            // "default", in any case, also shake the camera.
            effectToShow = string.Empty;

            if (effectIns != null)
            {
                ShatterScreen shatter = effectIns.GetComponent<ShatterScreen>();
                if (shatter != null)
                {
                    shatter.OnCarHit(player.gameObject, player);
                }
                if (effectIns.name.ToLower().Contains("tnt") || effectIns.name.ToLower().Contains("default"))
                {
                    GameObject.Find("MainCamera").SendMessage("_ShakeCam", true, SendMessageOptions.DontRequireReceiver);
                }
            }

            rlInput.EffectOff();
        }

        // The next cone is spawned before the counters change, so a cone is always in play.
        spawnCone();
        player.ConeCollected++;
		if (player.IsPlayer && player.IsMine)
		{
			if (!isDriftWar) {
				// The bonus is coneValue + 1 truncated. coneValue 2.5 adds 3 s; 0 adds 1 s.
				player.TimeLeft += (int)(todayCones + 1);
			}
			coneSpreeCount += 1;
			
			AttachSpeedo speedo = player.gameObject.GetComponent<AttachSpeedo>();
			// A fast pickup counts as a fire drift only when the cone lies to the car's side (see
			// calculateAngle).
			if (speedo != null && speedo.speed > 40) {
				// collect side of cone, make a fire drift
				string hitSide = calculateAngle(player.lastConeTransform, player.transform);
				if (hitSide == "Side") {
					player.gameObject.SendMessage("fireToggle", SendMessageOptions.DontRequireReceiver);
					GameData.FireDrift();
				}
			}
				
			if (coneSpree != null)
			{
				coneSpree.ProcessSpree(coneSpreeCount);
			}

	        countLabel.text = ": " + player.ConeCollected;
	        gameOverCountLabel.text = ": " + player.ConeCollected;
			
			//Increase global counter
	        if (todayCones > 0)
	        {
	            // This key has no scene name, unlike the high-score key, so it sums cones across
	            // all levels of one difficulty, for example "ConeEasyCount".
	            string prefKey = "Cone" + currentDifficulty + "Count";
	            int prevCount = PlayerPrefsWrapper.GetInt(prefKey, 0);
	            prevCount += 1;
	            PlayerPrefsWrapper.SetInt(prefKey, prevCount);
	        }
		} else {
			// A pickup by any other rigidbody ends the local spree and sets firstBlood.
			coneSpreeCount = 0;
			if (coneSpree != null)
			{
				coneSpree.firstBlood = true;
			}
		}
    }

	/// <summary>
	/// Follows coneCollected, but gives no time bonus, does not raise ConeCollected or
	/// coneSpreeCount, and keeps effectToShow. The spree is re-processed with the unchanged count,
	/// and the labels show the unchanged total.
	/// </summary>
	public void itemCollected(NetworkRigidbody player)
	{
		if (!enabled || NetworkLobby.IsMultiplayer()) return;
		
		 
		if (isGameOver) return;
		
		Vector3 position = Vector3.zero;
		
		try
		{
			if (player.IsPlayer && player.IsMine)
			{
				position = nextCone.transform.position;
				int itemID = GameData.GetItemID(player.itemCollected);
			}
			Tiger tiger = player.GetComponentInChildren<Tiger>();
			
			if (tiger)
			{
				tiger.Events.Add("cone_collected");
			}
		}
		catch (System.Exception ex)
		{
			Debug.LogException(ex);
		}
		
		spawnCone();
		
		if (player.IsPlayer && player.IsMine)
		{
			AttachSpeedo speedo = player.gameObject.GetComponent<AttachSpeedo>();
			if (speedo != null && speedo.speed > 40) {
				// collect side of cone, make a fire drift
				string hitSide = calculateAngle(player.lastConeTransform, player.transform);
				if (hitSide == "Side") {
					player.gameObject.SendMessage("fireToggle", SendMessageOptions.DontRequireReceiver);
					GameData.FireDrift();
				}
			}
			
			if (coneSpree != null)
			{
				coneSpree.ProcessSpree(coneSpreeCount);
			}

			countLabel.text = ": " + player.ConeCollected;
			gameOverCountLabel.text = ": " + player.ConeCollected;
		} else {
			coneSpreeCount = 0;
			if (coneSpree != null)
			{
				coneSpree.firstBlood = true;
			}
		}
	}
	
   /// <summary>
   /// Returns "Side" unless the cone lies within 20° of the car's forward direction. eulerAngles.y
   /// is already in 0..360. Example: a cone to the right gives 90, so "Side"; one 10° to the left
   /// gives 350, so empty. A cone behind, at 180, also counts as "Side".
   /// </summary>
   string calculateAngle(Transform conT/*cone*/, Transform carT /*player_car*/)
    {        
        float f = Quaternion.FromToRotation( carT.forward, ( conT.position - carT.position).normalized ).eulerAngles.y;

        while (f > 360)
        {
            f -= 360;
        }

         if (f > 20 && f < 340)
        {
            return "Side"; 
        }
		return string.Empty;
	}
	
    public void updateRankLabel()
    {
        if (!enabled) return;

		// Ranks the local player, by name and cone count, against the AI players, then shows the
		// board.
		FollowCone.AIPlayerInfo[] plist = FollowCone.GetRanking(playerName, playerRigid.ConeCollected);
		if (rankObject != null)
		{
		  if (!rankObject.gameObject.activeSelf)
		  {
			rankObject.gameObject.SetActive(true);
          }
		  rankObject.GetComponent<RankBoard>().RefreshBoardWith(string.Empty, plist, false);
        }
    }
	
    public void spawnCone()
    {
        if (!enabled) return;

        // The cone lands at a random point in a square around coneSpawnPoint. With radius 50, x
        // and z each shift by up to ±50. Without a ConeLocator, the height and the up normal stay
        // those of the spawn point.
        pointOnMesh = coneSpawnPoint.position;
        pointOnMeshNormal = coneSpawnPoint.up;
		
        pointOnMesh.x += Random.Range(-coneSpawnRadius, coneSpawnRadius);
        pointOnMesh.z += Random.Range(-coneSpawnRadius, coneSpawnRadius);
                
		if (ConeLocator.instance != null)
		{
			ConeLocator.instance.GetPointOnMesh(ref pointOnMesh, ref pointOnMeshNormal);
			// raise 7.5 cm to prevent interfere the ground
			pointOnMesh.y += 0.075f;
		}
		
		
        
		if (isDriftWar)
		{
			Object conePrefab = Resources.Load("ConeMulti", typeof(GameObject));
			// LookRotation points the cone's forward (z) axis along the surface normal. Drift War
			// loads the shared "ConeMulti" prefab on every spawn.
			nextCone = (GameObject) Instantiate(conePrefab, pointOnMesh, Quaternion.LookRotation(pointOnMeshNormal));
		}
		else
		{
			nextCone = (GameObject) Instantiate(conePrefab[currentConeIndex], pointOnMesh, Quaternion.LookRotation(pointOnMeshNormal));
		}

        //update cone direction on playerCar

        CarInterior interior = playerCar.GetComponent<CarInterior>();

        // Aims the in-car direction indicator at the new cone, if the car has one.
        if (interior && interior.coneDir)
        {
            interior.coneDir.target = nextCone.transform;
        }
		
		camLookAt.pos = playerCar.transform;

        UpdateLookAtTarget();

        if (isDriftWar)
        {
            // In Drift War the ranking is refreshed a second after each spawn.
            Invoke("updateRankLabel", 1.0f);
        }

        if (nextCone != null && laserLookAtTarget != null)
        {
            foreach (LookAtTarget target in laserLookAtTarget)
            {
                if (target != null)
                {
                    target.target = nextCone.transform;
                }
            }
        }

        // log the cone spawn position
        GameData.ConeSpawnedAt(pointOnMesh);

        // create FX 
        if (!string.IsNullOrEmpty(effectToShow))
        {
            ShowEffect(effectToShow);
        }
    }

    /// <summary>
    /// An open portal takes priority over the cone as the camera target.
    /// </summary>
    void UpdateLookAtTarget()
    {
        if (PortalEnter.instance != null)
        {
            camLookAt.SetTarget(PortalEnter.instance.transform);
        }
        else
        {
            camLookAt.SetTarget(nextCone.transform);
        }
    }

    public void LookAtPortal()
    {
        if (PortalEnter.instance != null)
        {
            camLookAt.SetTarget(PortalEnter.instance.transform);
        }
    }

    public void LookAtCone()
    {
        if (nextCone != null)
        {
            camLookAt.SetTarget(nextCone.transform);
        }
    }

    /// <summary>
    /// preloadedEffect is the scene object holding effect templates, found by name once. effectIns
    /// is the single live effect copy. effectToShow is the pending effect's name.
    /// </summary>
    GameObject preloadedEffect;
    GameObject effectIns;
    string effectToShow;

    /// <summary>
    /// The name is stored before the cone check, so a request made with no cone is shown by the
    /// next spawnCone. Each call destroys the previous copy and places a new copy of the named
    /// template at the cone.
    /// </summary>
    void ShowEffect(string effect)
    {
        if (!enabled) return;

        effectToShow = effect;

        if (nextCone == null) return;

        // searching effect object that already pre loaded
        if (preloadedEffect == null)
        {
            preloadedEffect = GameObject.Find("preloadedEffect");
            if (preloadedEffect == null)
            {
                Debug.LogError("Can not find preloadedEffect object");
                return;
            }
        }
        GameObject effectObj = utiles.findChildByName(preloadedEffect, effectToShow, false);
        if (effectObj == null)
        {
            Debug.LogError("Can not find effect object : + " + effectToShow);
            return;
        }

        if (effectIns != null)
        {
            Destroy(effectIns);
        }
        effectIns = Instantiate(effectObj) as GameObject;
        effectIns.SetActive(true);
        effectIns.transform.position = nextCone.transform.position;

        // The cone's pickableObject gets the effect's ShatterScreen.
        pickableObject pickable = nextCone.GetComponent<pickableObject>();
        if (pickable != null)
        {
            pickable.shatterEffect = effectIns.GetComponent<ShatterScreen>();
        }

        LookAtTheTarget looker = effectIns.GetComponent<LookAtTheTarget>();
        if (looker)
        {
            looker.target = camLookAt.transform;
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (!enabled) return;

        if (isGameOver) return;

        float currentTime = Time.time;
        // The countdown takes off one whole second at each tick of at least 1 s, independent of
        // frame rate. lastTime keeps the part of the second past the tick, so ticks stay on whole
        // seconds from the start.
        float elapsedTime = currentTime - lastTime;

        totalTime = Time.time - startTime;

        if (elapsedTime >= 1f)
        {
            playerRigid.TimeLeft--;
            int min = (int)playerRigid.TimeLeft / 60;
			int sec = (int)playerRigid.TimeLeft % 60;
            string s_color = "[FFFFFF]";
            if (playerRigid.TimeLeft <= 5)
            {
                s_color = "[FF0000]";
            }
            timeLeftLabel.text = s_color + min + ":" + sec;

            // Example: lastTime 10.0, with a frame at 11.3, gives one tick and lastTime 11.0. The
            // next tick comes at the first frame at or after 12.0.
            lastTime = currentTime - elapsedTime % 1f;
        }

        if (lastDonut > 0)
        {
            lastDonut -= Time.deltaTime;
        }

        if (lastBulbTaken > 0)
        {
            lastBulbTaken -= Time.deltaTime;
        }
        if (lastHatHit > 0)
        {
            lastHatHit -= Time.deltaTime;
        }
        if (lastSnowmanHit > 0)
        {
            lastSnowmanHit -= Time.deltaTime;
        }
		
		if (lastEagleSit > 0)
        {
            lastEagleSit -= Time.deltaTime;
        }
		if (lastTigerHits > 0)
        {
            lastTigerHits -= Time.deltaTime;
        }		

        if (playerRigid != null && playerRigid.IsPlayer && playerRigid.IsMine)
        {
            // A side wheelie or any airtime cancels all event hold timers, so the live readout
            // replaces the event display at once.
            if (wheelieTime.currentSideWheelieTime > 0 || airTime.currentAirTime > 0)
            {
                lastBulbTaken = 0f;
                lastHatHit = 0f;
                lastSnowmanHit = 0f;
                lastEagleSit = 0f;
                lastTigerHits = 0f;
                lastDonut = 0f;
            }

            // Styles display
            if (!rlInput.onDunes && styleGui != null)
            {
                // With no hold active, the order of precedence is front wheelie, rear wheelie,
                // side wheelie, then airtime. Each is shown to one decimal, so 2.34 s shows "2.3".
                if (lastBulbTaken <= 0 && lastHatHit <= 0 && lastSnowmanHit <= 0 && lastEagleSit <= 0 && lastDonut <= 0 && lastTigerHits <= 0)
                {
                    if (wheelieTime != null && wheelieTime.currentFrontWheelieTime > 0f)
                    {
                        styleGui.Set(string.Format("{0:0.0}", wheelieTime.currentFrontWheelieTime), "carrise");
                    }
                    else if (wheelieTime != null && wheelieTime.currentRearWheelieTime > 0f)
                    {
                        styleGui.Set(string.Format("{0:0.0}", wheelieTime.currentRearWheelieTime), "carrise");
                    }
                    else if (wheelieTime != null && wheelieTime.currentSideWheelieTime > 0f)
                    {
                        styleGui.Set(string.Format("{0:0.0}", wheelieTime.currentSideWheelieTime), "carside");
                    }
                    else if (airTime != null && airTime.currentAirTime > 0f)
                    {
                        styleGui.Set(string.Format("{0:0.0}", airTime.currentAirTime), "carair");
                    }
                }
            }
        }

        // showGameOver sets isGameOver, so Update returns early from then on and the game-over
        // path runs once per round.
        if (playerRigid.TimeLeft <= 0)
        {
            showGameOver();
        }
    }

    /// <summary>
    /// Order matters here: isGameOver is set and the cones are destroyed before the UI switches.
    /// RegisterStats runs only for the local player.
    /// </summary>
    void showGameOver() {
        if (!enabled) return;
		
        // close director to allow player see the game
		if (Director.instance != null)
		{
			Director.instance.Close();
			Destroy(Director.instance);
		}
	
        isGameOver = true;
        destroyAllCones();
        
        // update rlib
        if (rlInput == null) rlInput = GetComponent<RelayGUIInput>();
        rlInput.isGameOver = isGameOver;

        GUIManager gm = FindObjectOfType(typeof(GUIManager)) as GUIManager;
        if (gm)
        {
            gm.showGUI(false);
        }

        CarMain carMain = (CarMain)GetComponent("CarMain");
        // This is a toggle, so it is called only when slow motion is off. The round always ends in
        // slow motion.
        if(!carMain.isSlowMo) rlInput.ToggleSlowMo();
        rlInput.slowmoButton.gameObject.SetActive(false);
        rlInput.nosButton.gameObject.SetActive(false);
        rlInput.axleButton.SetActive(false);
        rlInput.sirenButton.SetActive(false);
        gameOverWindow.SetActiveRecursively(true);
        gameOverLabel.gameObject.SetActive(true);
		
		currentDifficulty = PlayerPrefsWrapper.GetString("gameDifficulty", "Easy");

        string gameLogicType = PlayerPrefsWrapper.GetString("gameLogicType");
		string gameDifficulty = PlayerPrefsWrapper.GetString("gameDifficulty", "Easy");
        string prefKey = Application.loadedLevelName + "_Cone" + gameDifficulty + "Count";
        int highestScore = PlayerPrefsWrapper.GetInt(prefKey, 0);
        // The record is only raised, never lowered. The key is the one Start and ResetTimer show.
        if (highestScore < playerRigid.ConeCollected)
        {
            highestScore = playerRigid.ConeCollected;
            PlayerPrefsWrapper.SetInt(prefKey, highestScore);
        }

		// Leaderboard rows start hidden. Top10 toggles them.
		LeaderBoardView lb = FindObjectOfType(typeof(LeaderBoardView)) as LeaderBoardView;
		if (lb)
		{
		    lb.HideRows = true;
		
		    GUIManager gmgr = FindObjectOfType(typeof(GUIManager)) as GUIManager;
		    gmgr.leaderboardMenuObject = lb.transform.root.gameObject;
		}
		
        // The shown value is the stored record or the new one, whichever is higher.
        highScoreLabel.text = "Highest Score: " + highestScore;
		highScoreLabel.gameObject.SetActiveRecursively(true);
        
		timeLeftLabel.gameObject.SetActiveRecursively(false);

        difficultyLabel.text = "Difficulty: " + currentDifficulty;
		difficultyLabel.gameObject.SetActiveRecursively(true);
        countLabel.text = ": " + playerRigid.ConeCollected;
        gameOverCountLabel.text = ": " + playerRigid.ConeCollected;
        countLabel.gameObject.SetActiveRecursively(false);
        gameOverCountLabel.gameObject.SetActiveRecursively(true);
        // The game ends on a tick, a whole number of seconds after the start: rounding keeps the
        // game time's float error from taking a second off.
        int totalMin = (int)(totalTime + 0.5f) / 60;
        // Example: totalTime 59.98 becomes (int)60.48 = 60, which shows "1:0".
        int totalSec = (int)(totalTime + 0.5f) % 60;
        totalTimeLabel.text = totalMin + ":" + totalSec;
        totalTimeLabel.gameObject.SetActiveRecursively(true);
        continueButton.gameObject.SetActiveRecursively(true);
        top10Button.gameObject.SetActiveRecursively(true);
		
		if (playerRigid.IsPlayer && playerRigid.IsMine) {
			RegisterStats();
		}
		
        Debug.Log("Game Over!");

        // Any running Everyplay recording is stopped, and the manager object is deactivated.
        if (EveryplayManager.EnableEveryplay)
        {
            if (Everyplay.IsRecording())
                EveryplayManager.StopRecord();
        }
        if (EveryplayManager.Instance != null)
        {
            EveryplayManager.Instance.gameObject.SetActive(false);
        }
		
        // close director to allow player see the game
        if (Director.instance != null)
		{
			Director.instance.Close();
			Destroy(Director.instance.gameObject);
		}
		
		// switch to chase cam
        if (RelayGUIInput.instance != null)
        {
		    GameObject.Find("Main Camera").SendMessage("SwitchToEndCam", RelayGUIInput.instance.CarObject, SendMessageOptions.DontRequireReceiver);
        }
    }
	
    /// <summary>
    /// Guards against adding the same round's stats twice. ResetTimer clears it.
    /// </summary>
    bool statsRegistered = false;
    public void RegisterStats()
    {
        if (!enabled || statsRegistered) return;

        // update rlib
        if (rlInput == null) rlInput = GetComponent<RelayGUIInput>();

        // Adds this round's cones to a running total, for example "tempConeEasyCount" 12 + 5 gives
        // 17.
        string prefKey = "Cone" + currentDifficulty + "Count";
        int _cCnt = PlayerPrefsWrapper.GetInt("temp" + prefKey, 0);
        PlayerPrefsWrapper.SetInt("temp" + prefKey, _cCnt + playerRigid.ConeCollected);

        int noss = PlayerPrefsWrapper.GetInt("NOS");
        int consumedNOS = PlayerPrefsWrapper.GetInt("ConsumedNos");
        // Usage is saved only if the new total stays within the amount owned. Owned 5, used 4,
        // this round 2 gives 6, so nothing is saved and ConsumedNos stays 4. Smoke and effects
        // below follow the same rule.
        int todayConsumedNOS = consumedNOS + rlInput.consumedNos;
        if (todayConsumedNOS <= noss)
        {
            PlayerPrefsWrapper.SetInt("ConsumedNos", todayConsumedNOS);
        }

        int smokes = PlayerPrefsWrapper.GetInt("SMOKE");
        int consumedSmoke = PlayerPrefsWrapper.GetInt("ConsumedSmoke");
        int todayConsumedSmoke = consumedSmoke + rlInput.consumedSmoke;
        if (todayConsumedSmoke <= smokes)
        {
            PlayerPrefsWrapper.SetInt("ConsumedSmoke", todayConsumedSmoke);
        }

        int effects = PlayerPrefsWrapper.GetInt("EFFECT");
        int consumedEffect = PlayerPrefsWrapper.GetInt("ConsumedEffect");
        int todayConsumedEffect = consumedEffect + rlInput.consumedEffect;
        if (todayConsumedEffect <= effects)
        {
            PlayerPrefsWrapper.SetInt("ConsumedEffect", todayConsumedEffect);
        }

        int todayDonut = detectDonut.getFinalScore();
        float todayWheelie = wheelieTime.getFinalScore();
        int todayBulb = bulbCount;
        float todayAirborne = airTime.getFinalScore();
        carBodyStatus bodyStatus = FindObjectOfType(typeof(carBodyStatus)) as carBodyStatus;
		
        statsRegistered = true;
        
        // Closes the analytics session that Start opened, then uploads.
        GameData.SessionFinished();
		GameData.Upload(null, null);
    }

    /// <summary>
    /// Cleared by ResetTimer. Each burst shows the running count and holds the display for 2 s.
    /// </summary>
    int bulbCount = 0;
    public void HitBulb()
    {
        if (!enabled || isGameOver) return;
        bulbCount++;
		GameData.BulbBurst();
		
        styleGui.Set("x" + bulbCount.ToString(), "bulbburst");
        lastBulbTaken = 2f;
    }
	
	void destroyAllCones() {
        if (!enabled) return;

        // Removes every pickableObject in the scene, not only the current cone.
        pickableObject[] cones = (pickableObject[])FindObjectsOfType(typeof(pickableObject));
    
        for (int c = 0; c < cones.Length; c++)
        {
            Destroy(cones[c].gameObject);
        }
	}
	
    public void ResetLevel()
    {
        if (!enabled) return;

        // Time.timeScale persists across level loads, so slow motion from game over is undone
        // before the reload.
        Time.timeScale = 1f;


        AdManager.ShowGameExitAd();


        Application.LoadLevel(Application.loadedLevelName);
    }
	
	public void Top10() {
		LeaderBoardView lb = FindObjectOfType(typeof(LeaderBoardView)) as LeaderBoardView;
		if (lb)
		{
	          // Flips the row visibility that showGameOver set to hidden.
	          lb.HideRows = !lb.HideRows;
		}
	}

    public void setCamToPlayer(GameObject playerCar)
    {
        if (!enabled) return;
        // Retargets the flyby look-at rig. smLookAt must be assigned.
        smLookAt.target = playerCar.transform;
    }
}
