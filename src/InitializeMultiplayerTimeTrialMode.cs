/*
 * Runs one round of an online car match in the loaded scene: it spawns the local car at a free
 * random spot near the cone spawn point, keeps a shared countdown, and ends the round with a
 * winner view and an automatic level reload. Rooms whose RoomType is Free rank players by rally
 * time and give each car a race timer. Other rooms move a single collectable cone around the map
 * and rank by cones taken. Cross-client state travels through RPCs on this object's view and
 * through cached Photon player and room properties. The master client owns the clock, the cone
 * placement and the restart countdown, and other clients mirror the time it sends. Start spawns
 * the car; spawnCar then calls init, which resets the timer that Update counts down.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using GoogleMobileAds.Api;


#pragma warning disable 0618
/// <summary>
/// Scene controller for the multiplayer round. It derives from Photon.MonoBehaviour so it can send
/// and receive RPCs through photonView.
/// </summary>
public class InitializeMultiplayerTimeTrialMode : Photon.MonoBehaviour
{
    /// <summary>
    /// Backing field for instance. It is filled from the scene on first read and stays null when no
    /// such component exists.
    /// </summary>
    private static InitializeMultiplayerTimeTrialMode _instance;
    public static InitializeMultiplayerTimeTrialMode instance
    {
	    get {
            if(_instance == null){
                _instance = FindObjectOfType<InitializeMultiplayerTimeTrialMode>();
            }
            return _instance;
        }
	}

    private Airborne airTime;
    private WheelieTime wheelieTime;
    private DetectDonut detectDonut;
    /// <summary>
    /// Taken from the car in init when it is not set in the Inspector. Whether it ends up null
    /// decides if the axle button is shown.
    /// </summary>
    public AxleSupport axleSupport;
    /// <summary>
    /// Taken from the car in init when it is not set in the Inspector. Whether it ends up null
    /// decides if the siren button is shown.
    /// </summary>
    public PoliceSiren policeSiren;
    public string defaultCar = "LandCruiser";
    /// <summary>
    /// Owner IDs of the most recent cone pickups seen on this client, oldest first, trimmed to at
    /// most three entries.
    /// </summary>
    List<int> coneOwnedByList = new List<int>();
    public TimedObject styleGui;
    public TimedObject donutGui;
    public TimedObject wheelieGui;
    private ConeSpreeManager coneSpree;
    /// <summary>
    /// Number of cones the local player has taken in a row. It goes back to zero whenever a car
    /// this client does not own takes one.
    /// </summary>
    private int coneSpreeCount;
    public Transform spawnPosition;
    public LookAtTarget[] laserLookAtTarget;
    private GameObject playerCar;
    /// <summary>
    /// Assigning a car also caches its NetworkRigidbody. It makes sure the Airborne, WheelieTime
    /// and DetectDonut components exist, adding any that are missing, because Update and the style
    /// bonuses read them without further checks.
    /// </summary>
    public GameObject PlayerCar {
    	get{ return playerCar;  }  
    	set{
			playerCar = value;

            rigidPlayer = playerCar.GetComponent<NetworkRigidbody>();

            airTime = playerCar.GetComponent<Airborne>();
            if (airTime == null)
                airTime = playerCar.AddComponent<Airborne>();

            wheelieTime = playerCar.GetComponent<WheelieTime>();
            if (wheelieTime == null)
                wheelieTime = playerCar.AddComponent<WheelieTime>();

            detectDonut = playerCar.GetComponent<DetectDonut>();
            if (detectDonut == null)
                detectDonut = playerCar.AddComponent<DetectDonut>();	
    	}
    }

    private NetworkRigidbody rigidPlayer;

    public string current_body_model;

    public LookAtTheTarget smLookAt;

    public GameObject targetFSMObject;

    /// <summary>
    /// Candidate cone prefabs. ResetTimer picks the entry named for the difficulty, and every later
    /// cone instantiation uses that index.
    /// </summary>
    public GameObject[] conePrefab;
    /// <summary>
    /// The single live cone. Between spawns it is hidden rather than destroyed, so its
    /// renderer.enabled also serves as the "a cone is out" flag for newcomers and for a new master.
    /// </summary>
    public GameObject nextCone;
    private int currentConeIndex;

    public Transform coneSpawnPoint;
    /// <summary>
    /// Half-width of the square around coneSpawnPoint used for random car and cone positions. With
    /// 50, the x and z offsets each fall in the range -50 to 50.
    /// </summary>
    public float coneSpawnRadius = 50.0f;

    /// <summary>
    /// Local forward offset at which a RaceTimer is placed in front of its car.
    /// </summary>
    public float raceTimerDistance = 20.0f;
    public GameObject raceTimer;

    public CamSmoothLookAtFromPos camLookAt;

    /// <summary>
    /// Real-time stamps. lastTime marks the last one-second tick handled by Update, and startTime
    /// marks the round start used for totalTime.
    /// </summary>
    private float lastTime,
                  startTime;

    public UILabel timeLeftLabel;
    public GameObject timeIcon;
    public GameObject coneIcon;
    public UILabel countLabel;
    public UILabel highScoreLabel;
    public UILabel winnerLabel;
    public UILabel totalTimeLabel;
    private float totalTime;
    public GameObject gameOverWindow;
    public UILabel difficultyLabel;
    public UIImageButton continueButton;
    public UIImageButton startMultButton;

    public UIAnchor rankObject;
    public UIAnchor rankObject2;
    public UIAnchor rankObjectRally;
    public UIImageButton restartButton;
    public UILabel restartCountdown;
    public GameObject resultLikeButton;

    public int DefaultTime = 1000;

    /// <summary>
    /// Restart countdown value. AutoRestart decrements it before each broadcast, so starting at 11
    /// sends 10 down to 0, one per second.
    /// </summary>
    private int restartCounter = 11;
    /// <summary>
    /// Set by showMultiGameOver. Once it is true, ResetTimer and the scoring hooks do nothing, and
    /// Update only sends the master heartbeat.
    /// </summary>
    public bool isGameOver;
    public bool IamAIPlayer = false;
	public NetworkLobby netLobby;
	
	public GameObject ShatterScreen;
	
	private GameObject carSpawnArea;
	private NumbersPlatesPrefabs npp;
	

	/// <summary>
	/// Becomes true at the end of spawnCar. Until then, Update returns early for anyone who is not
	/// a watcher.
	/// </summary>
	private bool carSpawned = false;
	

	private CarMain carMain;
	
	private GameObject Sunny;

    /// <summary>
    /// While the PlayerPrefs flag for the room type is unset, Start activates one random entry of
    /// the matching array. multiIndex remembers which entry, so StartMultiGame can hide it again.
    /// </summary>
    public GameObject[] multiTutorials;
    public GameObject[] freeModeTutorials;
    public GameObject[] spectatorTutorials;
    private int multiIndex;

    /// <summary>
    /// Every LookAtTarget under the scene object named Laser. SpawnConeMP aims them all at the
    /// current cone.
    /// </summary>
    private LookAtTarget[] allLasers;

    private GUIManager gm;
    private bool gameStarted=false;
    [HideInInspector]
    public bool isFreeMode;
    public bool isWatcher;
    [HideInInspector]
    public bool exitProperly=false;

    /// <summary>
    /// Together with hasTigerHit, this makes the eagle and tiger bonuses fire at most once per
    /// loaded level.
    /// </summary>
    private bool hasFalconSit = false;
    private bool hasTigerHit = false;

    public bool isProMode=false;
    private RelayGUIInput rlInput;

    /// <summary>
    /// Throttles UpdateServerTime to one submission per real-time second.
    /// </summary>
    private float lastSubmitTime = 0;

    /// <summary>
    /// Scene object holding effect templates. It is looked up by name on first use and then reused.
    /// </summary>
    private GameObject preloadedEffect;
    /// <summary>
    /// The single effect clone shown at the cone. It is replaced or destroyed whenever a new effect
    /// is shown or a remote pickup happens.
    /// </summary>
    private GameObject effectIns;
    /// <summary>
    /// Effect name chosen by the local player. It is sent with the next pickup RPC and cleared once
    /// this client's pickup is processed.
    /// </summary>
    private string effectToShow;
	
	/// <summary>
	/// Makes the master block the session at most once per round.
	/// </summary>
	private bool roomStopped=false;

    /// <summary>
    /// Seconds left on each bonus's style message. While any of these is above zero, Update does
    /// not overwrite styleGui with wheelie or air time.
    /// </summary>
    private float lastBulbTaken;
    private float lastHatHit;
    private float lastSnowmanHit;
    private float lastEagleSit;
    private float lastTigerHits;
    private float lastDonut;
    /// <summary>
    /// Time left as seen by a spectator, who has no car to hold it. See gameTime.
    /// </summary>
    private float watcherTime;
    private int lastTimeLeft;
    private float lastTimeLeftChange;
    /// <summary>
    /// Last value received from updateTimer.
    /// </summary>
    private int masterClientTimeLeft;
    /// <summary>
    /// Keeps RegisterStats to one run per round. ResetTimer clears it.
    /// </summary>
    private bool statsRegistered;
    private int bulbCount;

	

    private void SetDirty(){
    }

    /// <summary>
    /// Looks the spawn point up by object name when it is not wired in the Inspector. Awake calls
    /// this too, so the scene lookup also happens at run time.
    /// </summary>
    private void OnValidate() {
        if (coneSpawnPoint == null) {
            GameObject cs = GameObject.Find("coneSpawnPoint");
            if (cs) {
                coneSpawnPoint = cs.transform;
                SetDirty();
            }
        }
    }

    /// <summary>
    /// Prepares the network side before Start runs. Offline it stops after the spawn-point lookup.
    /// Online it gives the view a fixed ID and interest group 10, which later send and receive
    /// switches target. It then reads the room type and, in cone rooms, creates the cone hidden so
    /// it cannot be seen or hit before the master places it.
    /// </summary>
    void Awake()
    {
        OnValidate();
        if(!PhotonNetwork.connected){
            return;
        }
        if(photonView == null){
            gameObject.AddComponent<PhotonView>();
        }
        // Every client sets the same fixed ID, so an RPC sent through this view reaches the
        // matching object on the other clients.
        photonView.viewID       = 2;
        photonView.group        = 10;

        if (PhotonNetwork.room.customProperties.ContainsKey("RoomType"))
        {
            string type = (string)PhotonNetwork.room.customProperties["RoomType"];
            isFreeMode = (type == "Free");

            if (!isFreeMode){
                // Chat is hidden in cone races. Start turns it on again for watchers.
                ChatManager.showChat = false;
            }
        }
        
        if(!isFreeMode){
            if (nextCone == null){
                nextCone            = (GameObject)Instantiate(conePrefab[currentConeIndex], Vector3.zero, Quaternion.Euler(-90,0,0));
            }

            hideCone();
        }

        
        // The director button is hidden both here and through the PlayMakerProxy reference in
        // Start.
        GameObject directorButton = GameObject.Find("Director Button");
        if (directorButton)
        {
            directorButton.SetActive(false);
        }

        // Both coroutines start now but wait until PlayerCar exists before touching the buttons.
        StartCoroutine(refreshSupply());
        StartCoroutine(refreshPortal());
    }

    /// <summary>
    /// Turns off every renderer under the cone plus its own renderer and collider. The cone can
    /// then be neither seen nor collected, but it stays in the scene for reuse.
    /// </summary>
    private void hideCone()
    {
        Renderer [] rr = nextCone.GetComponentsInChildren<Renderer>();
        foreach (Renderer r in rr)
            r.enabled = false;

        nextCone.renderer.enabled= false ;
        nextCone.collider.enabled= false ;
    }

    /// <summary>
    /// Reverse of hideCone. It makes the cone visible and collectable at its current transform.
    /// </summary>
    private void showCone()
    {
        Renderer [] rr = nextCone.GetComponentsInChildren<Renderer>();
        foreach (Renderer r in rr)
            r.enabled = true;

        nextCone.renderer.enabled= true ;
        nextCone.collider.enabled= true;
    }

    /// <summary>
    /// Acts only in free rooms, and only once per car: it returns when the car already has a child
    /// named RaceTimer. Otherwise it asks all clients to attach one to the car whose playerId
    /// matches the local one.
    /// </summary>
    private void SpawnRaceTimer(){
        if(!isFreeMode){
            return;
        }
        if (utiles.findChildByName(playerCar, "RaceTimer", false) != null){
            return;
        }

        photonView.RPC("SpawRaceTimerOnline", PhotonTargets.All, rigidPlayer.playerId);
    }

    [RPC]
    void SpawRaceTimerOnline(string playerId){
        if(raceTimer == null){
            raceTimer = (GameObject)Resources.Load("RaceTimer", typeof(GameObject));
        }
        NetworkRigidbody[] allCars = FindObjectsOfType(typeof(NetworkRigidbody)) as NetworkRigidbody[];
        NetworkRigidbody car = allCars.ToList().Find(x=> x.playerId.Equals(playerId) ); 
        GameObject raceTimerIns = (GameObject)Instantiate(raceTimer);
        raceTimerIns.name = "RaceTimer";
        raceTimerIns.transform.SetParent(car.gameObject.transform);
        raceTimerIns.transform.localPosition    = new Vector3(0f, 0f, raceTimerDistance);
        raceTimerIns.transform.localScale       = Vector3.one;
        raceTimerIns.transform.localRotation    = Quaternion.identity;
    }


    void OnEnable()
    {

    }

    /// <summary>
    /// Spawns the local car at a random free spot, turned toward the cone spawn point.
    /// </summary>
    void InitCar(){
    	carSpawnArea = GameObject.Find("CarSpawnArea");
        Vector3 pos = randomCarPos();
        // The facing is flattened to the ground plane and normalized. For a car at (10, 2, 0) and
        // a spawn point at the origin, dir becomes (-1, 0, 0).
        Vector3 dir = (coneSpawnPoint.position - pos); dir.y = 0; dir.Normalize();
        StartCoroutine(spawnCar(pos,dir));
    }

    
    /// <summary>
    /// Picks a car position in up to 100 attempts. Each attempt takes a random point in the square
    /// around coneSpawnPoint, snaps it to the spawn area when one exists, and rejects it when
    /// another car is too close.
    /// </summary>
    private Vector3 randomCarPos(){
    	NetworkRigidbody[] allCars = FindObjectsOfType(typeof(NetworkRigidbody)) as NetworkRigidbody[];
    	
    	bool tooClose = true;
    	Vector3 point = Vector3.zero;
    	int iteration = 0;
    	while (tooClose){
    		iteration++;
    		// After 100 failed attempts the loop stops, and the last candidate is returned even
    		// though it did not pass the checks.
    		if(iteration > 100){
    			Debug.LogError("Too many tries to find suitable car position");
    			break;
    		}
    	
	        point = coneSpawnPoint.position;
	        point.x += Random.Range(-coneSpawnRadius, coneSpawnRadius);
	        point.z += Random.Range(-coneSpawnRadius, coneSpawnRadius);


	        
	        tooClose = false;
	        
	        
	        // Only when the scene has an object named CarSpawnArea. A ray starts one unit above
	        // the candidate, runs 30 units along the spawn point's local down, and is limited to
	        // the carSpawnArea layer. A hit replaces the candidate with the hit point; a miss
	        // starts the next attempt.
	        if(carSpawnArea != null){
	        	
	        	Ray ray = new Ray(point + Vector3.up, coneSpawnPoint.TransformDirection(Vector3.down));
	        	Debug.DrawRay(ray.origin, ray.direction*30, Color.red, 5, false);
		        int layerMask = 1<<LayerMask.NameToLayer("carSpawnArea");
		        RaycastHit raycastHit = new RaycastHit();
		        Physics.Raycast(ray, out raycastHit, 30, layerMask);
		        if(raycastHit.collider != null){
		        	point = raycastHit.point;
		        }else{
		        	tooClose=true;
		        	continue;        
		        }
		    }

	        // A candidate closer than 15 units to any car already in the scene is rejected, and
	        // the loop tries again.
	        for (int i = 0; i < allCars.Length; i++){
	        	if((allCars[i].transform.position - point).magnitude < 15 ){
	        		tooClose = true;
	        		break;
	        	}
	        }
    	}
        return point;
    }

    /// <summary>
    /// The half-second delay gives new player data time to arrive before the boards are rebuilt.
    /// </summary>
    IEnumerator UpdateLeaderboardAfterWhile()
    {
        yield return new WaitForSeconds(0.5f);
        UpdateLeaderboard();
    }

    /// <summary>
    /// Refreshes the pid slots and brings the newcomer up to date. On the master it also recomputes
    /// the room properties through NetworkLobby and publishes them.
    /// </summary>
    void OnPhotonPlayerConnected(PhotonPlayer player)
    {
        updateRoomPlayersIDs();
        StartCoroutine(_OnPhotonPlayerConnected(player));

        if (PhotonNetwork.isMasterClient)
        {
            ExitGames.Client.Photon.Hashtable props = new ExitGames.Client.Photon.Hashtable();
            NetworkLobby.calculateRoomProperties(ref props);
            PhotonNetwork.room.SetCustomProperties(props, NetworkLobby.UseWebRooms);
        }
    }

    /// <summary>
    /// Runs on every client, but only the master sends anything. It sends the newcomer each
    /// player's cached score, or rally time in free rooms, using 0 for players with no value yet.
    /// It then waits in one-second steps until the cone exists and is visible. In cone rooms it
    /// sends the cone's position to the newcomer alone, with coneSpawnPoint's up as the direction.
    /// </summary>
    IEnumerator _OnPhotonPlayerConnected(PhotonPlayer player)
    {
        StartCoroutine("UpdateLeaderboardAfterWhile");
        if (PhotonNetwork.player == PhotonNetwork.masterClient)
        {
            for (int i = 0; i < PhotonNetwork.playerList.Length; i++)
            {
                if (isFreeMode)
                {
                    double rallytime = 0;
                    
                    if (PhotonNetwork.playerList[i].customProperties.ContainsKey("rallytime")){
                        rallytime = (double)PhotonNetwork.playerList[i].customProperties["rallytime"];
                    }
                    photonView.RPC("updateRallyTime", player, PhotonNetwork.playerList[i], rallytime);
                }
                else
                {
                    int score = 0;
                    if (PhotonNetwork.playerList[i].customProperties.ContainsKey("score")){
                        score = (int)PhotonNetwork.playerList[i].customProperties["score"];
                    }
                    photonView.RPC("updateScore", player, PhotonNetwork.playerList[i], PhotonNetwork.playerList[i].name, score);
                }
            }

            // The cone's visibility marks whether a round is in progress.
            while(nextCone == null || !nextCone.renderer.enabled){
                yield return new WaitForSeconds(1); 
            }
            Vector3 pointOnMesh = nextCone.transform.position;
            Vector3 pointOnMeshNormal = coneSpawnPoint.up;

             if (!isFreeMode){
                photonView.RPC("SpawnConeMP", player, pointOnMesh, pointOnMeshNormal);
            }
        }
    }
    
    /// <summary>
    /// The master publishes one room property per seat, pid1 to pidN for the room's maxPlayers.
    /// With four seats and two players, pid1 and pid2 hold the players' ID properties, and pid3 and
    /// pid4 hold the string null.
    /// </summary>
    private void updateRoomPlayersIDs()
    {
        if (PhotonNetwork.isMasterClient)
        {
            ExitGames.Client.Photon.Hashtable playerInfo = new ExitGames.Client.Photon.Hashtable();
            for (int i = 0; i < PhotonNetwork.room.maxPlayers; i++)
            {
                playerInfo["pid" + (i + 1)] = (i < PhotonNetwork.playerList.Length) ? PhotonNetwork.playerList[i].customProperties["ID"] : "null";
            }
            PhotonNetwork.room.SetCustomProperties(playerInfo, NetworkLobby.UseWebRooms);
        }
    }

    /// <summary>
    /// Refreshes the seats and boards, and on the master recomputes the room properties. When every
    /// remaining player has a true watcher flag, the master closes each of their connections, so a
    /// room left with only spectators is emptied. A player without the watcher key counts as a
    /// racer.
    /// </summary>
    void OnPhotonPlayerDisconnected(PhotonPlayer player)
    {
        updateRoomPlayersIDs();
        UpdateLeaderboard();
        if (PhotonNetwork.isMasterClient)
        {
            ExitGames.Client.Photon.Hashtable props = new ExitGames.Client.Photon.Hashtable();
            NetworkLobby.calculateRoomProperties(ref props);
            PhotonNetwork.room.SetCustomProperties(props, NetworkLobby.UseWebRooms);
            bool allPlayersBeGone = true;
            for (int i = 0; i < PhotonNetwork.playerList.Length; i++)
            {
                PhotonPlayer p = PhotonNetwork.playerList[i];
                if (!p.customProperties.ContainsKey("watcher")||
                    !(bool)p.customProperties["watcher"])
                {
                    allPlayersBeGone = false;
                    break;
                }
            }
            if (allPlayersBeGone)
            {
                for (int i = 0; i < PhotonNetwork.playerList.Length; i++)
                {
                    PhotonPlayer p = PhotonNetwork.playerList[i];
                    PhotonNetwork.CloseConnection(p);
                }
            }
        }
    }

    

    [RPC]
    private void giveMeMyId(PhotonPlayer player)
    {
        if (PhotonNetwork.player != player){
            photonView.RPC("yourIdIs", player, PhotonNetwork.playerList.Length);
        }else{
            yourIdIs(PhotonNetwork.playerList.Length);
        }
    }

    /// <summary>
    /// Spawns the local car at a random free position facing the cone spawn point. The id argument
    /// does not affect the result.
    /// </summary>
    void yourIdIs(int id)
    {
        Vector3 pos = randomCarPos();
        Vector3 dir = (coneSpawnPoint.position  - pos); dir.y = 0; dir.Normalize();

        StartCoroutine(spawnCar(pos, dir));
    }

    /// <summary>
    /// Builds the local car. It loads the model asynchronously, creates the car in one of three
    /// ways (custom networked, Photon instantiate, or offline), adds extras such as the NOS kit,
    /// drift behaviour and neon colour, and finally calls init. Every later step assumes PlayerCar
    /// is set.
    /// </summary>
    IEnumerator spawnCar(Vector3 position, Vector3 forward)
    {
        
        if(npp == null){
            npp   = FindObjectOfType(typeof(NumbersPlatesPrefabs)) as NumbersPlatesPrefabs;
        }

        // The model name comes from PlayerPrefs, with defaultCar as the fallback. For AI players
        // it gets the AICars folder and an AI prefix, so LandCruiser becomes AICars/AILandCruiser.
        current_body_model = PlayerPrefsWrapper.GetString("car_body_model", defaultCar);
        if (current_body_model == "Lowrider")
        {
            RadioChanger rd = FindObjectOfType<RadioChanger>();
            if (rd) rd.LoadSong("StillDR");
        }

        Debug.Log("current_body_model: " + current_body_model);


        if (IamAIPlayer){
            current_body_model = "AICars/AI" + current_body_model;
        }

        // The asynchronous load finishes before any previous car is destroyed. The loaded model is
        // used only on the offline branch.
        ResourceRequest req = Resources.LoadAsync(current_body_model);
        yield return req;
        GameObject model = req.asset as GameObject;

		if( PlayerCar != null){
			Destroy(PlayerCar);
		}
		// Temporary object that turns the forward vector into a rotation. It is destroyed once the
		// car is placed.
		GameObject temp = new GameObject();
                temp.transform.position = position;
                temp.transform.forward = forward;

        if (NetworkLobby.IsMultiplayer())
        {
            if (NetworkLobby.EnableMultiplayerFixV0)
            {
                

                // Turns the message queue and group 10 back on. ResetMultiLevel switched them off
                // before reloading the level, and the new car's RPCs need them.
                PhotonNetwork.isMessageQueueRunning = true;
                PhotonNetwork.SetReceivingEnabled(10, true);
                PhotonNetwork.SetSendingEnabled(10, true);

                // The same allocated view ID is used for the local car and is passed to
                // InstantiateRpc on the other clients, so every copy of this car shares one
                // PhotonView ID.
                int viewID = PhotonNetwork.AllocateViewID();
                string name = PlayerPrefsWrapper.GetString("playerName");
                string country = PlayerPrefsWrapper.GetString("car_CountryCode");
                if (string.IsNullOrEmpty(country))
                {
                    // When no car country is stored, it falls back to the saved Country value and
                    // then to the configured default flag.
                    country = EncryptedPlayerPrefs.GetString("Country", ConfigFile.defaultFlag);
                }
                
                string body_texture = DriverCustomizer.DriverBodyTexture;
                string helmet_texture = PlayerPrefsWrapper.GetString("driver_helmet_texture", "standardhelmet");
                string flag_texture = "theme1/HD/flags/flag_" + country;
				
                createMyCar(viewID, current_body_model, temp.transform.position, temp.transform.rotation);
			
				// createMyCar sets createdByRPC before it returns, so this wait ends at once on
				// success. If the prefab failed to load, the loop keeps polling every 0.05
				// seconds.
				while (createdByRPC == null){
					yield return new WaitForSeconds(0.05f);
				}				
				PlayerCar = createdByRPC;

               

                // Each texture slot loads the local choice and is encoded as name=index;, for
                // example paint=0;rims=1; for two slots. InstantiateRpc splits this string back
                // into slots on the receiving side.
                SetTextureFromPlayerPref[] bodyTextures = PlayerCar.GetComponentsInChildren<SetTextureFromPlayerPref>();
                string texturesInfo = string.Empty;
                for (int i = 0; i < bodyTextures.Length; i++)
                {
                    SetTextureFromPlayerPref bodyTexture = bodyTextures[i];
                    if (bodyTexture)
                    {
                        bodyTexture.LoadLocal();
                        texturesInfo += bodyTexture.tex + "=" + i + ";";
                    }

                }

                // The details are sent to OthersBuffered, so players who join later also get this
                // car built.
                string selectedCar = PlayerPrefsWrapper.GetString("car_body_model", string.Empty);
                string playerImage = PlayerPrefsWrapper.GetString("playerImage", string.Empty);

                // sending my car details to the whole room
                photonView.RPC("InstantiateRpc", PhotonTargets.OthersBuffered, PhotonNetwork.player, name, country, viewID,
                current_body_model, temp.transform.position, temp.transform.rotation,
                NumberPlateSetter.player_Area_plate, NumberPlateSetter.player_code_plate, NumberPlateSetter.player_number_plate, body_texture, helmet_texture, flag_texture, texturesInfo,
                selectedCar, playerImage);

            }
            else
            {
                // Without the fix flag, Photon instantiates the car across the network in group
                // 10. A failed load is only logged.
                PlayerCar = PhotonNetwork.Instantiate(current_body_model, temp.transform.position, temp.transform.rotation, 10);
                if (PlayerCar == null)
                {
                    Debug.LogError("Can not Instantiate " + current_body_model);
                }
            }
            // Marks the car as the local player's networked car before SetMultiplayerInfo runs.
            rigidPlayer = PlayerCar.GetComponent<NetworkRigidbody>();
            rigidPlayer.IsMultiplayer = true;
            rigidPlayer.IsPlayer = true;
            StartCoroutine(rigidPlayer.SetMultiplayerInfo());
        }
        else
        {
            // Offline the prefab is instantiated directly and gets a GravityPull component if it
            // lacks one.
            PlayerCar = (GameObject)Instantiate(model, temp.transform.position, temp.transform.rotation);
            rigidPlayer = PlayerCar.GetComponent<NetworkRigidbody>();
            rigidPlayer.IsPlayer = true;
            rigidPlayer.IsMultiplayer = false;
            if (playerCar.GetComponent<GravityPull>() == null)
                    playerCar.AddComponent<GravityPull>();
        }
        Destroy(temp);

        // NOS left is the purchased amount minus the consumed amount. For example, 5 minus 3 gives
        // 2, which is above zero, so the kit is attached.
        int availableNos = PlayerPrefsWrapper.GetInt("NOS");
        int consumedNos = PlayerPrefsWrapper.GetInt("ConsumedNos");
        int nosLeft = availableNos - consumedNos;

        if (nosLeft > 0)
        {
            // The kit is attached only when the car has a child named nostank. Its local position,
            // scale and rotation are copied from the prefab.
            GameObject nosTank = utiles.findChildByName(PlayerCar, "nostank", false);
            if (nosTank != null)
            {
                req = Resources.LoadAsync("NOS_kit", typeof(GameObject));
                yield return req;
                GameObject nosModel = req.asset as GameObject;
                if (nosModel != null)
                {
                    GameObject nosGo = (GameObject)Instantiate(nosModel);
                    nosGo.transform.parent = nosTank.transform;
                    nosGo.transform.localPosition = nosModel.transform.localPosition;
                    nosGo.transform.localScale = nosModel.transform.localScale;
                    nosGo.transform.localRotation = nosModel.transform.localRotation;
                }
            }
        }

        CarAnimations carAnim = PlayerCar.GetComponentInChildren<CarAnimations>();
        if (carAnim)
        {
            carAnim.StartAnimation();
        }

        
        airTime = playerCar.GetComponent<Airborne>();
        if (airTime == null)
            airTime = playerCar.AddComponent<Airborne>();
        wheelieTime = PlayerCar.GetComponent<WheelieTime>();
        if (wheelieTime == null)
            wheelieTime = PlayerCar.AddComponent<WheelieTime>();
        detectDonut = PlayerCar.GetComponent<DetectDonut>();
        if (detectDonut == null)
            detectDonut = PlayerCar.AddComponent<DetectDonut>();

        // The setting is stored as the string true. Any other value leaves the component off.
        string driftBehaviour = PlayerPrefsWrapper.GetString("DriftBehaviour");
        if (driftBehaviour == "true")
        {
            PlayerCar.AddComponent<DriftBehaviour>();
        }

        // Each colour channel defaults to 1, so a player with no saved colour gets white neon.
        Transform neon = PlayerCar.transform.FindChild("Neon");
        
        if (neon != null && neon.light != null)
        {
            Color color = new Color();
            color.a = PlayerPrefsWrapper.GetFloat("NeonColor_a", 1f);
            
            color.r = PlayerPrefsWrapper.GetFloat("NeonColor_r", 1f);
            color.g = PlayerPrefsWrapper.GetFloat("NeonColor_g", 1f);
            color.b = PlayerPrefsWrapper.GetFloat("NeonColor_b", 1f);
            neon.light.color = color;
        }
        // init needs PlayerCar and rigidPlayer, so it runs last. Setting carSpawned afterwards is
        // what lets Update start counting.
        init();
        
		
		carSpawned = true;
    }

    /// <summary>
    /// Binds the spawned car to the scene. The car becomes CarMain's first car, the input relay
    /// starts, the axle and siren buttons follow the car's components, and the lasers and camera
    /// aim at the car. For a live round the timer is also reset.
    /// </summary>
    void init(){
    	
		
		carMain = (CarMain)GetComponent("CarMain");
		
		CarControl controller = PlayerCar.GetComponent<CarControl>();
		carMain.Cars[0] = controller;
		// The car is disabled and then selected in CarMain, in that order.
		carMain.DisableCar(carMain.Cars[0]);
		carMain.SelectCar(carMain.Cars[0]);
		
		if(rlInput == null){
			rlInput = GetComponent<RelayGUIInput>();
		}
		rlInput.callStart();
		// AI players keep the input relay but have it switched off.
		rlInput.enabled = !IamAIPlayer;
		
		if( axleSupport == null){
			axleSupport = PlayerCar.GetComponent<AxleSupport>();
		}
		
		if(axleSupport != null)
		{
			if(RelayGUIInput.instance != null)
			{
				RelayGUIInput.instance.axleButton.SetActive(true);
				// Shows the axle button and toggles the axle once on each spawn.
				RelayGUIInput.instance.ToggleAxle();
			}
		}
		else{
			if(RelayGUIInput.instance != null){
				RelayGUIInput.instance.axleButton.SetActive(false);
			}
		}
		
		if( policeSiren == null){
			policeSiren = PlayerCar.GetComponent<PoliceSiren>();
		}

		if(policeSiren != null){
			if(RelayGUIInput.instance != null){
				RelayGUIInput.instance.sirenButton.SetActive(true);
			}
		}else{
			if(RelayGUIInput.instance != null){
				RelayGUIInput.instance.sirenButton.SetActive(false);	
			}
		}
		
		foreach (LookAtTarget laser in laserLookAtTarget) {
            if (laser) {
                laser.target = PlayerCar.transform;
            }
        }

        // The high score is stored per level, for example under Desert_Score for a level named
        // Desert.
        string highScoreKey = Application.loadedLevelName + "_Score";
        int highScore = PlayerPrefsWrapper.GetInt(highScoreKey, 0);
        highScoreLabel.text = "Highest Score: " + highScore;

        if (smLookAt == null)
            smLookAt = GameObject.Find("MainCamera").GetComponent<LookAtTheTarget>();
        // Unless the round has ended, the camera follows the car when the game has not started
        // yet, and the countdown restarts at 300 seconds.
        if (!isGameOver)
        {
            if (smLookAt != null && !gameStarted)
            {
                smLookAt.target = PlayerCar.transform;
                smLookAt.enabled = true;
            }

            ResetTimer();
        }
    }

    /// <summary>
    /// Hands the car and its animation object to the PlayMaker proxy and starts the fly-by. It does
    /// nothing when the scene has no proxy.
    /// </summary>
    void InitCameraFlyBy()
    {
      PlayMakerProxy proxy = FindObjectOfType<PlayMakerProxy>();
      if (proxy == null)
          return;

      proxy.storePlayerCar = PlayerCar;
      CarAnimations carAnim = PlayerCar.GetComponentInChildren<CarAnimations>();
      if (carAnim != null)
      {
          proxy.AnimationObject = carAnim.gameObject;
      }
      proxy.StartFlyBy();
    }
    /// <summary>
    /// Sets up the scene after Awake. It turns off the sun light and the Tyres object, and reads
    /// whether this client is a watcher, which decides between spawning a car and only resetting
    /// the timer. It also starts the camera routine when the master is marked as playing, prepares
    /// ads, rank boards and the tutorial that matches the room type, and subscribes to XP events.
    /// </summary>
    void Start()
    {
        if (!enabled)
                return;

        if (Sunny == null)
            Sunny = GameObject.Find("Sun");
        if (Sunny != null)
            Sunny.light.enabled = false;

        GameObject tyres = GameObject.Find("Tyres");
        if (tyres != null)
            tyres.SetActive(false);

      

        GameObject laserObj = GameObject.Find("Laser");
        if (laserObj != null)
        {
            allLasers = laserObj.GetComponentsInChildren<LookAtTarget>(true);
        }

        coneSpree = (ConeSpreeManager)FindObjectOfType(typeof(ConeSpreeManager));
        netLobby = FindObjectOfType(typeof(NetworkLobby)) as NetworkLobby;

        // The watcher flag is a player property. Watchers always get chat.
        if(PhotonNetwork.player.customProperties.ContainsKey("watcher")){
            isWatcher = (bool)PhotonNetwork.player.customProperties["watcher"];
            PlayMakerProxy.Instance.isWatcher = isWatcher;
            ChatManager.showChat = true;
        }
        if (!isWatcher){
            InitCar();
        }else{
        	
            // Watchers never run spawnCar, so they re-enable the message queue and group 10 here.
            if(NetworkLobby.EnableMultiplayerFixV0)
            {
                PhotonNetwork.isMessageQueueRunning = true;
                PhotonNetwork.SetReceivingEnabled(10, true);
                PhotonNetwork.SetSendingEnabled(10, true);
            }
            if (!isGameOver){
                ResetTimer();
            }
        	
        }
        
        // Removes the scene's object named Cars.
        GameObject cars = GameObject.Find("Cars");
		if(cars != null){
			Destroy(cars);
		}

        PlayMakerProxy proxy = FindObjectOfType<PlayMakerProxy>();
        if (proxy!=null)
        {
            if(proxy.pauseButton!=null)
                proxy.pauseButton.SetActive(false);

            if (proxy.directorButton != null)
                proxy.directorButton.SetActive(false);
        }


        if (PhotonNetwork.connected)
        {
            // This writes only into the local copy of the master's properties. Because a missing
            // key is filled with true first, fixCameraAndStart runs unless the cached value is
            // false.
            if (!PhotonNetwork.masterClient.customProperties.ContainsKey("gameIsPlaying"))
            {
                PhotonNetwork.masterClient.customProperties["gameIsPlaying"] = true;
            }

            if (PhotonNetwork.room.customProperties.ContainsKey("RoomType"))
            {
                string type = (string)PhotonNetwork.room.customProperties["RoomType"];
                isFreeMode = (type == "Free");
            }
            
            gameStarted = true;
            if ((bool)PhotonNetwork.masterClient.customProperties["gameIsPlaying"])
            {
                StartCoroutine(fixCameraAndStart());
            }
        }
        
        // Banner ads are considered only on mobile platforms in free rooms. The ad appears after
        // five seconds, and the GUI manager is told whether an ad is open.
        if(Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer){
            if(isFreeMode){
                if(AdManager.IsBannerAdAvailable(AdPosition.Top) && AdManager.ShouldShowAds()){
                    Invoke("ShowBannerAd", 5);
                    if(GUIManager.instance != null){
                        GUIManager.instance.OnAdOpen();
                    }
                }else{
                    if(GUIManager.instance != null){
                        GUIManager.instance.OnAdClose();
                    }
                }
            }
        }
        StartCoroutine(NetworkLobby.getMyCountry());

        if(rankObject != null){
            rankObject.gameObject.SetActive(false);  
        }

        if(rankObject2 != null){
            rankObject2.gameObject.SetActive(false);  
        }

        if(rankObjectRally != null){
            rankObjectRally.gameObject.SetActive(false);  
        }

        // The value is stored as a string. A stored value that is not true or false would make
        // bool.Parse throw.
        bool isEvent = bool.Parse( (PlayerPrefsWrapper.GetString("ClubEvent","false")) ) ;
        GameData.SessionStarted(isEvent ? SessionV0.GameMode.BetweenClubs :SessionV0.GameMode.MultiplayerMode,SessionV0.GameDifficulty.None );
        
        gm = FindObjectOfType<GUIManager>();
        if(gm){
            gm.showGUI(false);
        }
		
        // show tutorial desc
        if (isFreeMode){
            // While the tutorial flag is not 1, a random tutorial is shown and the start button
            // stays up. When it is 1, the start button is hidden and chat is set for the mode: on
            // in free rooms and for watchers, off in cone races.
            int freeIsWatched = PlayerPrefsWrapper.GetInt("TutorialFreeMulti", 0);
            if (freeIsWatched != 1){
                if (freeModeTutorials.Length > 0){
                    multiIndex = Random.Range(0, freeModeTutorials.Length);
                    freeModeTutorials[multiIndex].SetActive(true);
                }
            }
            else
            {
                startMultButton.gameObject.SetActive(false);
                if(RelayGUIInput.instance!=null)
                    RelayGUIInput.instance.effectsButton.gameObject.SetActive(false);
                if (GUIManager.instance!=null)
                    GUIManager.instance.EnableChat();
            }
        }
        else 
        if (isWatcher){
            int watcherIsWatched = PlayerPrefsWrapper.GetInt("TutorialWatcherMulti", 0);
            if (watcherIsWatched != 1){
                if (spectatorTutorials.Length > 0){
                    multiIndex = Random.Range(0, spectatorTutorials.Length);
                    spectatorTutorials[multiIndex].SetActive(true);
                }
            }else{
                startMultButton.gameObject.SetActive(false);
                if (GUIManager.instance!=null)
                    GUIManager.instance.EnableChat();
            }
        }
         else{ // multiplayer race
            int isWatched = PlayerPrefsWrapper.GetInt("TutorialMulti", 0);
            if (isWatched != 1){
                if (multiTutorials.Length > 0){
                    multiIndex = Random.Range(0, multiTutorials.Length);
                    multiTutorials[multiIndex].SetActive(true);
                }
            }else{
                startMultButton.gameObject.SetActive(false);
                if (GUIManager.instance!=null)
                    GUIManager.instance.DisableChat();
            }
             
        }

        // Paired with the unsubscribe in OnDestroy.
        GameData.Current.OnAddXP += onXPAdded;

        updateRoomPlayersIDs();
        
        if(gm == null){
            gm = FindObjectOfType<GUIManager>();
        }
        // The time and cone icons stay hidden until StartMultiplayerMode or the first pickup.
        timeIcon.SetActive(false);
        coneIcon.SetActive(false);

        if(ChatRoom.Instance != null){
            ChatRoom.Instance.gameObject.SetActive(false);
        }
    }
    
    void ShowBannerAd(){
        AdManager.ShowBannerAd(AdPosition.Top);
    }
    
    /// <summary>
    /// Shows the XP popup with the gained amount, which is cast from data to int. Each new gain
    /// restarts the 1.5 second hide timer.
    /// </summary>
    private void onXPAdded(object sender, object data){
        if(gm == null){
            Debug.LogError("GUIManager is null");
            return;
        }

        if(gm.xpAnimation == null){
            Debug.LogError("XpAnimation is null");
            return;
        }

        gm.xpAnimation.gameObject.SetActive(true);
        // The coroutine is started and stopped by name, because StopCoroutine with a string only
        // stops coroutines that were started with a string.
        StopCoroutine("disableXpAnimation");
        StartCoroutine("disableXpAnimation", gm);
        

        UILabel xpCount = utiles.findChildByName<UILabel>(gm.xpAnimation.gameObject, "Xpcount", false);
        if(xpCount != null){
            xpCount.text = ((int)data).ToString() + "XP";
        }
    }
    
    IEnumerator disableXpAnimation(GUIManager gm){
        yield return new WaitForSeconds(1.5f);
        gm.xpAnimation.gameObject.SetActive(false);
    }
    
    void OnDestroy(){
        GameData.Current.OnAddXP -= onXPAdded;
        if(isFreeMode && !exitProperly){
            AdManager.DestroyBannerAd();
        }
    }

    /// <summary>
    /// Starts a fresh 300 second round and puts every result and restart widget back into its
    /// hidden, pre-game state. It does nothing once isGameOver is set. For a player, gameTime
    /// writes into the car's rigidbody, so the car must already exist.
    /// </summary>
    public void ResetTimer()
    {
        if (!enabled)
            return;
        if (isGameOver)
            return;
        gameTime = 300;  // 5 minutes 
        lastTime = startTime = Time.realtimeSinceStartup;
        bulbCount = 0;
        lastBulbTaken = 0;
        lastHatHit = 0;
        lastSnowmanHit = 0;
        statsRegistered = false;

        if (gameOverWindow != null)
            gameOverWindow.SetActiveRecursively(false);
        int highScore = PlayerPrefsWrapper.GetInt(Application.loadedLevelName + "_Score", 0);
        highScoreLabel.text = "Highest Score: " + highScore;
        highScoreLabel.gameObject.SetActiveRecursively(false);

        // For 300 seconds this gives mins 5, secs 0 and frac 0, so the label reads 5:0:0.
        int mins = (int)gameTime / 60;
        int secs = (int)gameTime % 60;
        int frac = (int)(gameTime * 100) % 100;
        timeLeftLabel.text = mins.ToString() + ":" + secs + ":" + frac;
        timeLeftLabel.gameObject.SetActiveRecursively(false);
        timeIcon.SetActive(false);

        // The lookup always searches for ConeMulti. If no prefab has that name, currentConeIndex
        // keeps its previous value.
        string difficulty = "Multi";
        for (int i = 0; i < conePrefab.Length; i++){
            if (conePrefab[i].name == "Cone" + difficulty){
                currentConeIndex = i;
                Debug.Log("current diff: " + "Cone" + difficulty);
                break;
            }
        }
        difficultyLabel.text = "Difficulty: " + difficulty;
        difficultyLabel.gameObject.SetActiveRecursively(false);

        // The cone counter is visible only in cone rooms.
        if(isFreeMode){
            countLabel.gameObject.SetActiveRecursively(false);  
            coneIcon.SetActive(false);
        }else{
            countLabel.gameObject.SetActiveRecursively(true);  
        }   
        totalTime = 0;

        mins = (int)totalTime / 60;
        secs = (int)totalTime % 60;
        totalTimeLabel.text = mins.ToString() + ":" + secs;
        totalTimeLabel.gameObject.SetActiveRecursively(false);


        winnerLabel.gameObject.SetActive(false);
        continueButton.gameObject.SetActiveRecursively(false);
        restartButton.gameObject.SetActiveRecursively(false);
        restartCountdown.gameObject.SetActive(false);
        resultLikeButton.SetActive(false);
        isGameOver = false;
    }

    /// <summary>
    /// Finds the first direct child named StartMarker, sets it and its children active or inactive,
    /// and returns it. It returns null when there is no such child.
    /// </summary>
    GameObject setMarker(GameObject pathObject, bool flag)
    {
        GameObject marker = null;
        foreach (Transform t in pathObject.transform)
            if (t.gameObject.name == "StartMarker")
            {
                marker = t.gameObject;
                break;
            }
        if (marker != null)
            marker.SetActiveRecursively(flag);
        return marker;
    }

    /// <summary>
    /// Shows the donut rotation count from DetectDonut and holds it for 2 seconds, during which the
    /// wheelie and air display is suppressed.
    /// </summary>
    public void didDonut()
    {
        if (!enabled)
            return;
        Debug.Log("Donut!");
        GameData.Donut();
        
        styleGui.Set("x"+detectDonut.totalRotation,"car360");
        
        lastDonut = 2.0f;
    }

    /// <summary>
    /// Ignored in multiplayer. Offline it counts once per level and holds its style message for 4
    /// seconds.
    /// </summary>
    public void EagleSits()
    {
        if (!enabled)
            return;

        if (NetworkLobby.IsMultiplayer())
            return;

        if (hasFalconSit) return;
        Debug.Log("Eagle Sits!");
        hasFalconSit = true;
        GameData.FalconSitsOnCarHood();
        styleGui.Set(string.Empty, "eaglesits");

        lastEagleSit = 4.0f;
    }

    /// <summary>
    /// Counts once per level and holds its style message for 4 seconds.
    /// </summary>
    public void TigerHit()
    {
        if (!enabled)
            return;
        if (hasTigerHit) return;
        Debug.Log("TigerHit!");
        hasTigerHit = true;
        GameData.TigerHits();

        styleGui.Set(string.Empty, "tigerhits");
        lastTigerHits = 4.0f;
    }

    /// <summary>
    /// Sends one like to the round's winner. The button hides first so it can be used only once.
    /// The like is recorded with the winner's ID and bundle, using a fixed default bundle when the
    /// winner has none, and the winner's client shows it through IGotLike.
    /// </summary>
    void OnResultLike()
    {
        resultLikeButton.SetActive(false);

        if (winnerPlayer != null)
        {
            string opponent_country_code = (string) winnerPlayer.customProperties["ID"];

            string opponent_bundle = "com.sollanor.uaedrifting";
            if (winnerPlayer.customProperties.ContainsKey("bundle"))
            {
                opponent_bundle = (string)winnerPlayer.customProperties["bundle"];
            }
            GameData.LikeUsed(opponent_country_code, opponent_bundle);
        
            photonView.RPC("IGotLike", winnerPlayer, PlayerPrefsWrapper.GetString("playerName", string.Empty),GameConfig.bundleIdentifier);
        }
    }

    /// <summary>
    /// Counts a hat hit only for a car this client owns, in a running multiplayer round. It shows
    /// the running total for 2 seconds and sends the total to everyone through IHitHat.
    /// </summary>
    public void hitHat(NetworkRigidbody player)
    {
        if (!enabled)
            return;

        if (!NetworkLobby.IsMultiplayer())
            return;

        if (isGameOver)
            return;
        if (player.IsMine)
        {
            player.HatsOff += 1;
            
            GameData.HatsOff();
            
            styleGui.Set("x"+player.HatsOff.ToString(),"hithat");
            
            lastHatHit = 2.0f;

            if(NetworkLobby.IsMultiplayer())
            {
                Debug.Log("hat hit");
                photonView.RPC("IHitHat", PhotonTargets.All, PhotonNetwork.player ,player.HatsOff);
            }
        }
    }

    /// <summary>
    /// Same flow as hitHat, for snowmen: it counts the hit on an owned car, shows the total for 2
    /// seconds, and broadcasts it through IHitSnowman.
    /// </summary>
    public void bustedSnowman(NetworkRigidbody player)
    {
        if (!enabled)
            return;

        if (!NetworkLobby.IsMultiplayer())
            return;

        if (isGameOver)
            return;

        if (player.IsMine)
        {
            player.SnowmanBusted += 1;            
            GameData.SnowManBursted();            
            styleGui.Set("x"+player.SnowmanBusted.ToString(),"snowman");
            lastSnowmanHit = 2.0f;

            if(NetworkLobby.IsMultiplayer())
            {
                Debug.Log("snow man hit");
                photonView.RPC("IHitSnowman", PhotonTargets.All, PhotonNetwork.player ,player.SnowmanBusted);
            }
        }
    }

     /// <summary>
     /// Keeps only the best rally time in a running free room. A time is stored when the car has
     /// none yet (0) and the new time is positive, or when the new time is lower. For example, 0
     /// then 42.5 stores 42.5, then 40 replaces it, and 45 is ignored. Each stored time is
     /// broadcast to everyone.
     /// </summary>
     public void SaveRallyTime(double rallytime)
    {
        if (!enabled)
            return;

        if (!NetworkLobby.IsMultiplayer())
            return;

        if (!isFreeMode)
            return;

        if (isGameOver)
            return;

        NetworkRigidbody[] allCars = FindObjectsOfType(typeof(NetworkRigidbody)) as NetworkRigidbody[];
        // getMyCar returns null when no car belongs to this player.
        NetworkRigidbody car = getMyCar(allCars, PhotonNetwork.player);
        if (car.IsMine){
            // rallytime
            // 0 - no time yet
            if ((car.RallyTime == 0 && rallytime > 0) || rallytime < car.RallyTime)
            {
                car.RallyTime = rallytime;
                
                photonView.RPC("updateRallyTime", PhotonTargets.All, PhotonNetwork.player, car.RallyTime);
            }
        }
        
    }

    /// <summary>
    /// Handles a cone pickup by any car in a running multiplayer round. An owned car increases its
    /// count, updates the label, feeds the spree logic and broadcasts the new score together with
    /// any chosen effect. A pickup by a car this client does not own resets the local spree.
    /// </summary>
    public void coneCollected(NetworkRigidbody player)
    {
        if (!enabled)
            return;

        if (!NetworkLobby.IsMultiplayer())
            return;

        if (isGameOver)
            return;
        
        // Sliding window of the last three pickups. For example, [1, 2, 2] plus 2 becomes [1, 2,
        // 2, 2], and dropping the oldest leaves [2, 2, 2].
        coneOwnedByList.Add(player.photonView.owner.ID);
        if (coneOwnedByList.Count > 3)
        {
            coneOwnedByList.RemoveAt(0);
        }
        if (coneOwnedByList.Count == 3)
        {
            bool threeAreOurs = true;
            foreach (int owner_id in coneOwnedByList)
            {
                if (owner_id != player.photonView.owner.ID)
                {
                    threeAreOurs = false;
                }
            }
        }

        if (player.IsMine)
        {
            player.ConeCollected += 1;
            if (player.IsPlayer)
            {
                if (!coneIcon.activeInHierarchy)
                {
                    coneIcon.SetActive(true);
                }

                countLabel.text = " : " + player.ConeCollected;

                // From the third cone in a row onward, each further pickup toggles fire on the car
                // for all clients and records a fire drift.
                coneSpreeCount++;
                if (coneSpreeCount >= 3)
                {
                    player.photonView.RPC("fireToggle", PhotonTargets.All);
                    GameData.FireDrift();
                }
                if (coneSpree != null)
                {
                    coneSpree.ProcessSpree(coneSpreeCount);
                }
            }
            else
            {
                // An owned car that is not the player, such as an AI car, breaks the local spree.
                coneSpreeCount = 0;
                if (coneSpree != null)
                {
                    coneSpree.firstBlood = true;
                }
            }

            // The handler on each client stores the score and, on the master, schedules the next
            // cone.
            if(NetworkLobby.IsMultiplayer()){
            	photonView.RPC("ICollectTheCone2", PhotonTargets.All, PhotonNetwork.player, player.ConeCollected, effectToShow);
            }
			// Errors in the stats and tiger bookkeeping are logged, so they cannot stop the pickup
			// from being processed.
			try{
                Vector3 point = nextCone.transform.position;
				GameData.ConeCollectedAt(point);

				Tiger tiger = player.GetComponentInChildren<Tiger>();
                if (tiger)
                {
                    tiger.Events.Add("cone_collected");
                    if (NetworkLobby.IsMultiplayer() && player.photonView)
                    {
                        player.photonView.RPC("syncTigerEvent", PhotonTargets.Others, "cone_collected");
                    }
                }
			}catch(System.Exception ex){
				Debug.LogException(ex);
			}
			
        }
        else
        {
            // Another client's pickup resets the spree and arms the first-blood state of the spree
            // manager.
            coneSpreeCount = 0;
            if (coneSpree != null)
            {
                coneSpree.firstBlood = true;
            }
        }
    }

    public void itemCollected(NetworkRigidbody player){
    }

    [RPC]
    private void IHitHat(PhotonPlayer player, int hatsOff){
         player.customProperties["hat"] = hatsOff;
    }

    [RPC]
    private void IHitSnowman(PhotonPlayer player, int snowmanBusted){
         player.customProperties["snowman"] = snowmanBusted;
    }

    [RPC]
    private void ICollectTheCone(PhotonPlayer player, int score){
        int oldScore = 0;
        if(player.customProperties.ContainsKey("score")){
         oldScore = (int)player.customProperties["score"];
        }
         player.customProperties["score"] = score;
        updateRankLabel();
		
		if(player != PhotonNetwork.player && effectIns != null){
			Destroy(effectIns);
		}

        if (PhotonNetwork.isMasterClient && !isFreeMode)
        {		
            // Stopping before starting means two close pickups leave a single pending spawn.
            StopCoroutine("spawnCone");
            StartCoroutine("spawnCone");
        }
    }
    [RPC]
    private void ICollectTheCone2(PhotonPlayer player, int score, string showEffect){
        int oldScore = 0;
        if(player.customProperties.ContainsKey("score")){
         oldScore = (int)player.customProperties["score"];
        }
         player.customProperties["score"] = score;

         updateRankLabel();
		
		
		if(player == PhotonNetwork.player){
			effectToShow = string.Empty;

            if (effectIns != null)
            {
                ShatterScreen shatterScreen = effectIns.GetComponent<ShatterScreen>();
                if(shatterScreen != null){
                    shatterScreen.OnCarHit(PlayerCar, rigidPlayer);
                }

                if (effectIns.name.ToLower().Contains("tnt") || effectIns.name.ToLower().Contains("default"))
                {
                    // RequireReceiver makes Unity log an error when nothing on MainCamera handles
                    // _ShakeCam.
                    GameObject.Find("MainCamera").SendMessage("_ShakeCam", true, SendMessageOptions.RequireReceiver);
                }
                
            }
			
			rlInput.EffectOff();
		}else{
			if(effectIns){
				Destroy(effectIns); // destroy effect that have been shown on this client
			}
			
			if(!string.IsNullOrEmpty(showEffect)){
				ShowEffect(showEffect);
		
				if (effectIns != null)
				{
					ShatterScreen shatterScreen = effectIns.GetComponent<ShatterScreen>();

					if(shatterScreen != null){
						// The collecting player's car is found through the owner of its
						// PhotonView.
						NetworkRigidbody car = NetworkRigidbody.all.Find(x=> x.photonView.owner== player );
						shatterScreen.OnCarHit(PlayerCar, car);
					}
				}
			}
		}
        if (PhotonNetwork.isMasterClient && !isFreeMode)
        {		
            StopCoroutine("spawnCone");
            StartCoroutine("spawnCone");
        }
    }

    /// <summary>
    /// Runs on the master one second after a pickup. It picks a random point in the spawn square,
    /// snaps the point and its normal to the ground mesh through ConeLocator when one exists, lifts
    /// it 0.075 units, and tells all clients to place the cone there. The RPC is not buffered;
    /// newcomers get the current cone from _OnPhotonPlayerConnected.
    /// </summary>
    IEnumerator spawnCone()
    {
        if(isFreeMode){
            yield return null;
        }
        yield return new WaitForSeconds(1);

         Vector3 pointOnMesh = getRandomConePos();
         Vector3 pointOnMeshNormal = coneSpawnPoint.up;
        if (ConeLocator.instance != null){
            ConeLocator.instance.GetPointOnMesh(ref pointOnMesh, ref pointOnMeshNormal);
            pointOnMesh.y += 0.075f;

        }
        photonView.RPC("SpawnConeMP", PhotonTargets.All, pointOnMesh, pointOnMeshNormal);

    }

    [RPC]
    IEnumerator SpawnConeMP(Vector3 position, Vector3 direction)
    {
        if(isFreeMode){
            yield return null;
        }

        if (nextCone == null){
            nextCone            = (GameObject)Instantiate(conePrefab[currentConeIndex], Vector3.zero, Quaternion.Euler(-90,0,0));
        }

        nextCone.transform.position      = position;
        // The received direction, the surface normal when ConeLocator found one, becomes the
        // cone's forward axis.
        nextCone.transform.rotation      = Quaternion.LookRotation(direction);
		
		showCone();
		
		if(!string.IsNullOrEmpty(effectToShow)){
			ShowEffect(effectToShow);
		}

        while(PlayerCar == null && !isWatcher){
            yield return new WaitForSeconds(1);        
        }
        yield return new WaitForSeconds(0.1f);

        
        // Non-masters then use the first pickableObject found in the scene as their cone
        // reference.
        if (!PhotonNetwork.isMasterClient)
        {
            pickableObject pObj = (pickableObject)FindObjectOfType(typeof(pickableObject));
            if (pObj != null)
            {
                nextCone = pObj.gameObject;
            }
        }
		
		if(camLookAt == null){
			Debug.LogError("camLookAt is null");
		}else if (PlayerCar != null)
        {
			
            camLookAt.pos = PlayerCar.transform;
            if(nextCone == null){
				Debug.LogError("nextConeIs null");
			}else{
				camLookAt.SetTarget(nextCone.transform);
			}
        }
        else if (isWatcher)
        {
			if(nextCone == null){
				Debug.LogError("nextConeIs null");
			}else{
				camLookAt.SetTarget(nextCone.transform);
			}
        }

		// Every laser under the Laser object aims at the cone.
		if(nextCone != null && allLasers != null)
		{
			foreach (LookAtTarget lat in allLasers){
				lat.target = nextCone.transform;
			}
        }
       

        while(PlayerCar == null && !isWatcher){
            yield return new WaitForSeconds(1);        
        }
        yield return new WaitForSeconds(0.1f);
        
        if (isProMode == false)
        {
            GameObject.Find("Main Camera").SendMessage("SwitchToPathLook2", SendMessageOptions.DontRequireReceiver);
        }

        
        
        GameData.ConeSpawnedAt(position);
    }

    [RPC]
    private void updateScore(PhotonPlayer player, string name, int score){
        player.customProperties["score"] = score;
        updateRankLabel();
    }

    [RPC]
    private void updateRallyTime(PhotonPlayer player, double rallytime){
        player.customProperties["rallytime"] = rallytime;
        updateRallyRank();
    }

    /// <summary>
    /// Rebuilds the board that fits the room type: cone ranks in cone rooms and rally times in free
    /// rooms.
    /// </summary>
    public void UpdateLeaderboard()
    {
        if (!enabled)
            return;
        NetworkRigidbody[] allCars = FindObjectsOfType(typeof(NetworkRigidbody)) as NetworkRigidbody[];

        Debug.Log("total cars found: " + allCars.Length);

        if (!isFreeMode)
        {
            updateRankLabel();
        }
        else
        {
            updateRallyRank();
        }
    }

    /// <summary>
    /// Returns the first car whose owner is the given player, or null when there is none.
    /// </summary>
    private NetworkRigidbody getMyCar(NetworkRigidbody[] allCars, PhotonPlayer player){
        foreach (NetworkRigidbody c in allCars){
            if(c.owner == player){
                return c;
            }
        }

        return null;
    }

    

    /// <summary>
    /// Lists only players with a rally time above zero, fastest first, and ranks them by position.
    /// For times 0, 52.3 and 47.9, the list is 47.9 as rank 1 and 52.3 as rank 2. With nobody
    /// listed, the board is hidden.
    /// </summary>
    public void updateRallyRank(){
        if (!enabled)
            return;
        List<RankBoard.RankedPlayer> listOfPlayers = new List<RankBoard.RankedPlayer>();
        foreach (PhotonPlayer p in PhotonNetwork.playerList.Where(x => x.customProperties.ContainsKey("rallytime") && (double)x.customProperties["rallytime"] > 0).OrderBy(x => (double)x.customProperties["rallytime"]))
        {
            RankBoard.RankedPlayer rp = new RankBoard.RankedPlayer();
            rp.player = p;
            rp.rank = listOfPlayers.Count + 1;
            listOfPlayers.Add(rp);
        }
        if (listOfPlayers.Count > 0)
        {
            // While the game is paused, the board stays hidden but its content is still refreshed.
            if (carMain == null || !carMain.gamePaused)
            {
                rankObjectRally.gameObject.SetActive(true);
            }
            rankObjectRally.GetComponent<RankBoard>().RefreshBoardWith("Rally Time", listOfPlayers, false, false);
        }else{
            rankObjectRally.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Splits the cone ranking into at most two boards by club property, with NO CLUB as the
    /// default key. The titles depend on how many groups exist and on whether the local player
    /// shares a club with someone. Does nothing in free rooms.
    /// </summary>
    public void updateRankLabel()
    {
        if (!enabled)
            return;
        if (isFreeMode)
        {
            return;
        }

        if (netLobby == null)
        {
            netLobby = NetworkLobby.Instance;  
        }
        // The code treats GetRanking as lowest score first. The index runs from the end, so the
        // last entry gets rank 1, which matches the winner choice in showMultiGameOver.
        List<PhotonPlayer> sortedRoomCars = netLobby.GetRanking();
        Dictionary<string, List<RankBoard.RankedPlayer>> data = new Dictionary<string, List<RankBoard.RankedPlayer>>();

        string clubIdOfMe = null;
        for (int i = 0; i < sortedRoomCars.Count; i++)
        {
            RankBoard.RankedPlayer rp = new RankBoard.RankedPlayer();
            int index = sortedRoomCars.Count - i - 1;
            rp.player = sortedRoomCars[index];
            rp.rank = i + 1;
            if (rp.player.customProperties.ContainsKey("clubID"))
            {
                rp.clubID = (string)rp.player.customProperties["clubID"];
            }   
            if(string.IsNullOrEmpty(rp.clubID))
                rp.clubID = "NO CLUB";

            if (data.ContainsKey(rp.clubID))
            {
                List<RankBoard.RankedPlayer> list = data[rp.clubID];
                list.Add(rp);

                // clubIdOfMe is set only when an entry joins an existing list that contains this
                // client. A player who is alone in a club is therefore handled like a player with
                // no club.
                if(rp.clubID !="NO CLUB" && list.Exists(x => x.player == PhotonNetwork.player)){
                    clubIdOfMe = rp.clubID;
                }
            }
            else
            {
                List<RankBoard.RankedPlayer> list = new List<RankBoard.RankedPlayer>();
                list.Add(rp);
                data.Add(rp.clubID, list);
            }
            
        }

        List<RankBoard.RankedPlayer> listOfPlayers2 = new List<RankBoard.RankedPlayer>();
        
        List<RankBoard.RankedPlayer> listOfPlayers = new List<RankBoard.RankedPlayer>();
        string title2=string.Empty , title1=string.Empty;

        // One group gives a single board, titled Free 4 All when nobody has a club and Practice
        // otherwise.
        if (data.Count == 1)
        {

            title1 = "Practice";
            if (data.ContainsKey("NO CLUB"))
            {
                title1 = "Free 4 All";
            }
            foreach (KeyValuePair<string, List<RankBoard.RankedPlayer>> entry in data)
            {
                listOfPlayers.AddRange(entry.Value);
            }
        }
        else if (data.Count > 1)
        {
            bool containsNC = data.ContainsKey("NO CLUB");
            
            string ncTitle = "Lone Ranger";
            if(containsNC && data["NO CLUB"].Count >1 ){
                ncTitle = "Free 4 All";
            }

            // Without an own club: more than two groups share one board, titled Free 4 All or Club
            // War. Exactly two groups get one board each, titled with their club ID or with the
            // no-club title.
            if (string.IsNullOrEmpty(clubIdOfMe))
            {
                // no club 
	
                if (data.Count > 2){

                    title1 = (containsNC? "Free 4 All":"Club War");
                    foreach (KeyValuePair<string, List<RankBoard.RankedPlayer>> entry in data)
                    {
                        listOfPlayers.AddRange(entry.Value);
                    }
                }else{

                    foreach (KeyValuePair<string, List<RankBoard.RankedPlayer>> entry in data)
                    {
                        string title = entry.Key;

                        if(entry.Key == "NO CLUB"){
                            title = ncTitle;
                        }
                        if (listOfPlayers.Count == 0)
                        {
                            title1 = title;
                            listOfPlayers.AddRange(entry.Value);
                        }
                        else
                        {
                              title2 = title;
                            listOfPlayers2.AddRange(entry.Value);
                        }
                    }
                }

            }
            else
            {
                // With an own club: that club fills the first board and every other group fills
                // the second.
                title1 = clubIdOfMe;
                listOfPlayers.AddRange(data[clubIdOfMe]);
                
                 

                foreach (KeyValuePair<string, List<RankBoard.RankedPlayer>> entry in data)
                {
                    if (entry.Key != clubIdOfMe){
		                // With two groups the second title is Lone Ranger when one group is the
		                // no-club group, or otherwise the other club's ID. With more groups it is
		                // Free 4 All or Club Mix.
		                title2 = data.Count == 2 ? ( containsNC? "Lone Ranger": entry.Key ) : (containsNC? "Free 4 All":"Club Mix");
                        listOfPlayers2.AddRange(entry.Value);
                    }
                }
            }
        }
        
        
        // A second board marks both boards as live.
        bool isLive = false;
        if (listOfPlayers2.Count > 0)
        {
            isLive = true;
        }
        if (listOfPlayers != null && listOfPlayers.Count > 0)
        {
            // OrderByDescending on rank puts the highest rank number first. For example, ranks 1
            // and 2 are listed as 2, 1.
            if (listOfPlayers.Count > 1){
                listOfPlayers = listOfPlayers.OrderByDescending(x => x.rank).ToList();
            }

            if (carMain == null || !carMain.gamePaused)
            {
                rankObject.gameObject.SetActive(true);
            }
            
            rankObject.GetComponent<RankBoard>().RefreshBoardWith(title1, listOfPlayers, isLive, (listOfPlayers2.Count > 0));
        }else{
             rankObject.gameObject.SetActive(false);
        }
        if (listOfPlayers2 != null && listOfPlayers2.Count > 0)
        {
            if (listOfPlayers2.Count > 1){
                listOfPlayers2 = listOfPlayers2.OrderByDescending(x => x.rank).ToList();
            }
            
            if (carMain == null || !carMain.gamePaused)
            {
                rankObject2.gameObject.SetActive(true);    
            }
            
            rankObject2.GetComponent<RankBoard>().RefreshBoardWith(title2, listOfPlayers2, isLive, (listOfPlayers.Count > 0));
        }else{
            rankObject2.gameObject.SetActive(false);  
        }
        
        
        
    }

    /// <summary>
    /// Enters play from the start button. It shows the player or watcher GUI, hides the start
    /// button, and marks the room type's tutorial as watched. It hides the tutorial at multiIndex,
    /// which Start chose, so Start must have run. It then enables controls, the NOS button, and the
    /// drone button when a HoverCem object exists.
    /// </summary>
    public void StartMultiGame()
    {
        GUIManager gui = FindObjectOfType<GUIManager>();
        if(gui){
            if (isWatcher)
                gui.showWatcherGUI(true);
            else
                gui.showGUI(true);
        }

        startMultButton.gameObject.SetActive(false);

        if (isFreeMode)
        {
            int freeIsWatched = PlayerPrefsWrapper.GetInt("TutorialFreeMulti", 0);
            if (freeIsWatched != 1)
            {
                PlayerPrefsWrapper.SetInt("TutorialFreeMulti", 1);
                freeModeTutorials[multiIndex].SetActive(false);
                
                if(RelayGUIInput.instance!=null)
                    RelayGUIInput.instance.effectsButton.gameObject.SetActive(false);
                if (GUIManager.instance != null)
                    GUIManager.instance.EnableChat();
            }
        }
        else
        if (isWatcher)
        {
            int watcherIsWatched = PlayerPrefsWrapper.GetInt("TutorialWatcherMulti", 0);
            if (watcherIsWatched != 1)
            {
                PlayerPrefsWrapper.SetInt("TutorialWatcherMulti", 1);
                spectatorTutorials[multiIndex].SetActive(false);
                if (GUIManager.instance != null)
                    GUIManager.instance.EnableChat();
            }
        }
         else
        {
            int isWatched = PlayerPrefsWrapper.GetInt("TutorialMulti", 0);
            if (isWatched != 1)
            {
                PlayerPrefsWrapper.SetInt("TutorialMulti", 1);
                multiTutorials[multiIndex].SetActive(false);
                if (GUIManager.instance != null)
                    GUIManager.instance.DisableChat();
            }
        }
		
		if(rlInput == null){
			rlInput = GetComponent<RelayGUIInput>();
		}
        // Controls stay off until this point, and switchToWinnerCam turns them off again at the
        // end of the round.
        rlInput.enableControls = true;
		if(rlInput.nosButton != null)
			rlInput.nosButton.gameObject.SetActive(true);
			
		if(rlInput.droneButton != null)
			if (GameObject.Find("HoverCem") != null)
				rlInput.droneButton.SetActive(true);

        if (ChatRoom.Instance != null)
        {
            ChatRoom.Instance.gameObject.SetActive(true);  
        }
    }

    

    /// <summary>
    /// Starts the delayed pre-start sequence.
    /// </summary>
    public void PreStartMultiplayerMode()
    {
        StartCoroutine(_PreStartMultiplayerMode());
    }

    
    /// <summary>
    /// After one second, unless the round is over, it turns off the follow camera and asks every
    /// client, including future ones through the buffer, to run fixCameraAndStart. Once the local
    /// rigidbody exists, it broadcasts its current time, also buffered.
    /// </summary>
    public IEnumerator _PreStartMultiplayerMode()
    {
        yield return new WaitForSeconds(1.0f);
        if (!enabled)
            yield break;
        Debug.Log("Calling StartGame from " + name);
        if (smLookAt == null)
            smLookAt = GameObject.Find("MainCamera").GetComponent<LookAtTheTarget>();
        if (!isGameOver)
        {
            if (smLookAt != null)
                smLookAt.enabled = false;
            photonView.RPC("fixCameraAndStart", PhotonTargets.AllBuffered);
        }


        while (rigidPlayer == null)
        {
            yield return new WaitForSeconds(0.2f);
        }
        photonView.RPC("updateTimer", PhotonTargets.AllBuffered, (int)gameTime, PhotonNetwork.player);
    }

    /// <summary>
    /// Opens the round in multiplayer. In cone rooms the master places the first cone, buffered for
    /// later joiners, and each player registers a score of 0. In free rooms each player registers a
    /// rally time of 0 and gets a race timer. Players whose tutorial is already watched go straight
    /// to StartMultiGame.
    /// </summary>
    public void StartMultiplayerMode()
    {
        if (!enabled)
            return;
		
		if(NetworkLobby.IsMultiplayer()){
            Debug.Log("coneHit send cone collected");
			if (PhotonNetwork.isMasterClient && !isFreeMode)
            {
		
                Vector3 pointOnMesh = getRandomConePos();
                Vector3 pointOnMeshNormal = coneSpawnPoint.up;
                if (ConeLocator.instance != null)
                {
                    ConeLocator.instance.GetPointOnMesh(ref pointOnMesh, ref pointOnMeshNormal);
                    pointOnMesh.y += 0.075f;
                }
                photonView.RPC("SpawnConeMP", PhotonTargets.AllBuffered, pointOnMesh, pointOnMeshNormal);
            }
			
           
            
            string playerName = PlayerPrefsWrapper.GetString("playerName");
            if (isFreeMode)
            {
                double noRallyTime = 0;

                photonView.RPC("updateRallyTime", PhotonTargets.AllBuffered, PhotonNetwork.player, noRallyTime);
                if (!isWatcher) SpawnRaceTimer();

                countLabel.gameObject.SetActiveRecursively(false);  
                coneIcon.SetActive(false);
            }else{
                photonView.RPC("updateScore", PhotonTargets.AllBuffered, PhotonNetwork.player, playerName, 0);  

                timeLeftLabel.gameObject.SetActiveRecursively(true);
                timeIcon.SetActive(true);

                countLabel.gameObject.SetActiveRecursively(true);  
            }
			
			if(rlInput == null){
				rlInput = GetComponent<RelayGUIInput>();
			}
			
			if(rlInput.nosButton != null)
				rlInput.nosButton.gameObject.SetActive(true);
			
			if(rlInput.droneButton != null)
				if (GameObject.Find("HoverCem") != null)
					rlInput.droneButton.SetActive(true);

            if (isFreeMode){
                int freeIsWatched = PlayerPrefsWrapper.GetInt("TutorialFreeMulti", 0);
                if (freeIsWatched == 1){
                    StartMultiGame();
                }
            }
            else
            if (isWatcher){
                int watcherIsWatched = PlayerPrefsWrapper.GetInt("TutorialWatcherMulti", 0);
                if (watcherIsWatched == 1){
                    StartMultiGame();
                }
            }
            else{
                int isWatched = PlayerPrefsWrapper.GetInt("TutorialMulti", 0);
                if (isWatched == 1){
                    StartMultiGame();
                }
            }
		}
    }

    /// <summary>
    /// Lowers the restart countdown to 3 when it is higher, so a running AutoRestart sends only 2,
    /// 1 and 0 before reloading. It also hides the restart and like buttons.
    /// </summary>
    public void sendRestartGameRPC()
    {
        if (restartCounter > 3)
        {
            restartButton.gameObject.SetActiveRecursively(false);
            resultLikeButton.SetActive(false);
            restartCounter = 3;
        }
    }

    /// <summary>
    /// Clears every player's buffered RPCs when the fix flag is on, waits three seconds, and then
    /// has the master reload the level on all clients.
    /// </summary>
    private IEnumerator _sendRestartGameRPC()
    {
        if (NetworkLobby.EnableMultiplayerFixV0)
        {
            for (int i = 0; i < PhotonNetwork.playerList.Length; ++i)
            {
                PhotonPlayer p = PhotonNetwork.playerList[i];
                PhotonNetwork.RemoveRPCs(p);
            }
        }

        yield return new WaitForSeconds(3.0f);

        if (PhotonNetwork.isMasterClient)
        {
            photonView.RPC("ResetMultiLevel", PhotonTargets.All, PhotonNetwork.player);
        }
    }

    [RPC]
    private IEnumerator fixCameraAndStart()
    {
        Debug.Log("fixCameraAndStart");
        ExitGames.Client.Photon.Hashtable props = new ExitGames.Client.Photon.Hashtable();
        props["gameIsPlaying"] = true;
        props["sessionTime"] = (double)(NetworkLobby.ServerTime / 1000);

        props["Country"] = EncryptedPlayerPrefs.GetString("Country", ConfigFile.defaultFlag);
        if ((GoogleAvatar.image != null) && (!GoogleAvatar.imageIsDefault))
        {
            props["Image"] = GoogleAvatar.image.EncodeToJPG();
        }

        PhotonNetwork.SetPlayerCustomProperties(props);

        if (PhotonNetwork.isMasterClient){
            ExitGames.Client.Photon.Hashtable roomProps = new ExitGames.Client.Photon.Hashtable();
            roomProps["gameIsPlaying"] = true;
            roomProps["sessionIsBlocked"] = false;
            roomProps["sessionTime"] = (double)(NetworkLobby.ServerTime / 1000);
            PhotonNetwork.room.SetCustomProperties(roomProps, NetworkLobby.UseWebRooms);
        }
		
        while (PlayerCar == null && !isWatcher)
        {
            yield return new WaitForSeconds(0.1f);
        }
		if(!isWatcher){
			smLookAt.target = PlayerCar.transform;
		}
        
        PlayMakerProxy proxy = FindObjectOfType<PlayMakerProxy>();
        if (proxy == null)
            yield break;

        proxy.isMulti = true;

        proxy.storePlayerCar = PlayerCar;
        
        if (!isWatcher){
            CarAnimations carAnim = PlayerCar.GetComponentInChildren<CarAnimations>();
            if (carAnim != null){
                proxy.AnimationObject = carAnim.gameObject;
            }
        }
        
        proxy.StopFlyBy();
    }

    /// <summary>
    /// Random point in the square of half-width coneSpawnRadius around coneSpawnPoint, at the spawn
    /// point's height. No ground check is made here.
    /// </summary>
    public Vector3 getRandomConePos()
    {
        Vector3 point = coneSpawnPoint.position;
        point.x += Random.Range(-coneSpawnRadius, coneSpawnRadius);
        point.z += Random.Range(-coneSpawnRadius, coneSpawnRadius);
        return point;
    }


    

    /// <summary>
    /// Publishes the seats and this client's server-time stamp as soon as the room is joined.
    /// </summary>
    void OnJoinedRoom()
    {

        updateRoomPlayersIDs();

        SubmitServerTime();
    }
	
	/// <summary>
	/// Stamps this player's properties with the current server time in seconds. UpdateServerTime
	/// reads these stamps to judge who is still responsive.
	/// </summary>
	void SubmitServerTime(){
        ExitGames.Client.Photon.Hashtable props = new ExitGames.Client.Photon.Hashtable();
        props["ServerTime"] = NetworkLobby.ServerTimeSeconds;
        PhotonNetwork.player.SetCustomProperties(props);
	}
	
	/// <summary>
	/// Runs only when master switching is enabled, at most once per second. Each client publishes
	/// its stamp. A non-master whose view of the master's stamp is more than 5 seconds old hands
	/// the master role to the first player, in GetPlayersSortedByServersTimes order, whose stamp is
	/// under 5 seconds old. For example, at 1000, a master stamp of 993 is 7 seconds old, and a
	/// player stamped 998 takes over.
	/// </summary>
	void UpdateServerTime()
    {
	    if(!NetworkLobby.EnableSwitchMasterServer)
	    {
		    return;
	    }
        float timer = Time.realtimeSinceStartup - lastSubmitTime;
        if (timer >= 1)
        {
            lastSubmitTime = Time.realtimeSinceStartup;
            if (PhotonNetwork.inRoom)
            {
                SubmitServerTime();
            }
			if (!PhotonNetwork.isMasterClient && PhotonNetwork.masterClient !=null)
            {
		        if (!PhotonNetwork.masterClient.customProperties.ContainsKey("ServerTime"))
                {
			        Debug.LogError("masterClient does not has ServerTime");
			        return;
		        }
                if ((NetworkLobby.ServerTimeSeconds - (long)PhotonNetwork.masterClient.customProperties["ServerTime"]) > 5)
                {
                    PhotonPlayer[] playersWithLessTime = netLobby.GetPlayersSortedByServersTimes();
                    for (int i = 0; i < playersWithLessTime.Length; i++)
                    {
					    if (!playersWithLessTime[i].customProperties.ContainsKey("ServerTime"))
                        {
						    Debug.LogError(" player " + playersWithLessTime[i].name + " does not has server time ");
						    continue;
					    }
                        if ((NetworkLobby.ServerTimeSeconds - (long)playersWithLessTime[i].customProperties["ServerTime"]) < 5)
                        {
                            // switch master server    
                            Debug.Log("Switch master server to " + playersWithLessTime[i].name);
                            PhotonNetwork.SetMasterClient(playersWithLessTime[i]);
                            break;
                        }
                    }
                }
			}else if(PhotonNetwork.masterClient == null){
				Debug.LogError("master client is null");
			}
        }
	}

    [RPC]
    private void IAmMasterHere(PhotonPlayer sender)
    {
        Debug.Log("I am master here " + sender.name);
        checkForTwoMasters(sender);
    }
	
	public GameObject EffectIns{
		get{
			return effectIns;
		}
	}
	
	/// <summary>
	/// Stores the effect chosen for the next pickup. It is sent with ICollectTheCone2 and shown on
	/// the next SpawnConeMP.
	/// </summary>
	void SetMyEffect(string effect){
		effectToShow = effect;
	}

    /// <summary>
    /// Clones the named template from under the preloadedEffect object and places it at the cone.
    /// Any previous clone is destroyed first. The clone is linked to the cone's pickableObject as
    /// its shatter effect and made to face the cone camera. It does nothing when disabled or when
    /// there is no cone, and exceptions are logged.
    /// </summary>
    void ShowEffect(string effect)
    {
        try
        {
            if (!enabled)
                return;

            if (nextCone == null) // cone was collected
                return;
            if (preloadedEffect == null)
            {
                preloadedEffect = GameObject.Find("preloadedEffect");

                if (preloadedEffect == null)
                {
                    Debug.LogError("Can not find preloadedEffect object");
                    return;
                }
            }
            GameObject effectObj = utiles.findChildByName(preloadedEffect, effect, false);
            if (effectObj == null)
            {
                Debug.LogError("Can not find effect object : + " + effect);
                return;
            }
            if (effectIns != null)
            {
                Destroy(effectIns);
            }
            effectIns = (GameObject)Instantiate(effectObj);
            effectIns.SetActive(true);
            effectIns.transform.position = nextCone.transform.position;
            pickableObject c = nextCone.GetComponent<pickableObject>();
            if (c != null)
            {
                c.shatterEffect = effectIns.GetComponent<ShatterScreen>();
            }
            LookAtTheTarget l = effectIns.GetComponent<LookAtTheTarget>();
            if (l)
            {
                l.target = camLookAt.transform;
            }



        }
        catch (System.Exception ex)
        {
            Debug.LogException(ex);
        }
    }

    /// <summary>
    /// Time left in the round. A player keeps it on its car's rigidbody and a watcher keeps it in
    /// watcherTime. Reading it as a player needs rigidPlayer; writing without one is only logged.
    /// </summary>
    private float gameTime
    {
        get
        {
            float tLeft = watcherTime;
            if (!isWatcher)
            {
                tLeft = rigidPlayer.TimeLeft;
            }
            return tLeft;
        }
        set
        {
            if (isWatcher)
            {
                watcherTime = value;
            }
            else if (rigidPlayer == null)
            {
                Debug.Log("rigidPlayer == null why?");
            }
            else
            {
                rigidPlayer.TimeLeft = value;
            }
        }
    }

    /// <summary>
    /// Drives the round each frame. It decays the bonus message timers, shows wheelie and air time
    /// when no bonus message is active, and once per real-time second counts the clock down. The
    /// master broadcasts the time and ends the round; other clients only show the time and end the
    /// round locally when it reaches zero.
    /// </summary>
    void Update()
    {
	    // Runs before the enabled check, so server-time stamps and master switching continue.
	    UpdateServerTime();
	    if (!enabled){
		    return;
	    }
	    if (!carSpawned && !isWatcher)
        {
            return;
        }
		
        float now = Time.realtimeSinceStartup;
        float dtime = now - lastTime;
        // After the round ends, the master sends IAmMasterHere once per second, and nothing else
        // runs here.
        if (isGameOver)
        {
            if (dtime >= 1){
                lastTime = Time.realtimeSinceStartup;
                if (PhotonNetwork.isMasterClient)
                {
                    photonView.RPC("IAmMasterHere", PhotonTargets.All, PhotonNetwork.player); 
                }
            }
            return;
        }

		if (lastDonut > 0.0f){
		    lastDonut -= Time.deltaTime;
        }

		if (lastBulbTaken > 0.0f){
		    lastBulbTaken -= Time.deltaTime;
        }
		
		if (lastHatHit > 0.0f){
		    lastHatHit -= Time.deltaTime;
        }
		
		if (lastSnowmanHit > 0.0f){
		    lastSnowmanHit -= Time.deltaTime;
        }
	
        if (lastEagleSit > 0.0f)
        {
            lastEagleSit -= Time.deltaTime;
        }

        if (lastTigerHits > 0.0f){
            lastTigerHits -= Time.deltaTime;
        }

        if (rigidPlayer != null && rigidPlayer.IsPlayer && rigidPlayer.IsMine)
        {
            
            // Any active side wheelie or air time cancels all pending bonus messages, so the live
            // wheelie or air display takes over.
            if (wheelieTime.currentSideWheelieTime>0 || airTime.currentAirTime>0)
            {
                lastBulbTaken = 0.0f;
                lastHatHit = 0.0f;
                lastSnowmanHit = 0.0f;
                lastEagleSit = 0.0f;  
                lastTigerHits = 0.0f;
                lastDonut = 0f;
            }

            // Priority order: front wheelie, then rear wheelie, then side wheelie, then air time,
            // each shown with one decimal place. Nothing is shown on dunes.
            if (!RelayGUIInput.instance.onDunes && styleGui != null && lastBulbTaken <= 0.0f && lastHatHit<=0 && lastSnowmanHit<=0 
                && lastEagleSit <= 0 && lastDonut <= 0 && lastTigerHits<=0)
            {
                
                if (wheelieTime != null && wheelieTime.currentFrontWheelieTime > 0)
                {
                    styleGui.Set(string.Format("{0:0.0}", wheelieTime.currentFrontWheelieTime), "carrise");
                }
                else if (wheelieTime != null && wheelieTime.currentRearWheelieTime > 0)
                {
                    styleGui.Set(string.Format("{0:0.0}", wheelieTime.currentRearWheelieTime), "carrise");
                }
                else if (wheelieTime != null && wheelieTime.currentSideWheelieTime > 0)
                {
                    
                    styleGui.Set(string.Format("{0:0.0}", wheelieTime.currentSideWheelieTime), "carside");
                }
                else if (airTime != null && airTime.currentAirTime > 0)
                {
                    
                    styleGui.Set(string.Format("{0:0.0}", airTime.currentAirTime), "carair");
                }
            }
        }

        // Elapsed real time since ResetTimer.
        totalTime = Time.realtimeSinceStartup - startTime;

        if (dtime >= 1)
        {
            if (rigidPlayer == null && !isWatcher)
            {
                return;
            }

            // The whole elapsed interval is subtracted, not exactly one second, so frame hitches
            // do not slow the clock.
            gameTime -= dtime;
            lastTime = Time.realtimeSinceStartup;

            if (PhotonNetwork.isMasterClient)
            {
                // At zero, the master sends a final 0 and, in cone rooms, a buffered game over to
                // everyone, itself included.
                if (gameTime <= 0)
                {
                    photonView.RPC("updateTimer", PhotonTargets.All, 0, PhotonNetwork.player);
                    if(!isFreeMode){
                        photonView.RPC("showMultiGameOver", PhotonTargets.AllBuffered);
                        fillTimeLabel(0);
                    }
                }
                else
                {
                    photonView.RPC("updateTimer", PhotonTargets.All, (int)gameTime, PhotonNetwork.player);
                    if(!isFreeMode){
                    	fillTimeLabel(gameTime);
                    }
                }

                // With under 60 seconds left in a cone round, the master marks the session as
                // blocked once. A missing key is first filled in as false in the local cache.
                if(!isFreeMode && gameTime<60 && !roomStopped){
                	if(!PhotonNetwork.room.customProperties.ContainsKey("sessionIsBlocked")){
                   		 PhotonNetwork.room.customProperties["sessionIsBlocked"] = false;
                	}
                	if(!(bool)PhotonNetwork.room.customProperties["sessionIsBlocked"]){
                		ExitGames.Client.Photon.Hashtable roomProps = new ExitGames.Client.Photon.Hashtable();
                			roomProps["sessionIsBlocked"] = true;
                			roomStopped = true;
                			PhotonNetwork.room.SetCustomProperties(roomProps, NetworkLobby.UseWebRooms);
                	}
                }

            }
            else
            {
                if (lastTimeLeft != gameTime)
                {
                    lastTimeLeftChange = Time.realtimeSinceStartup;
                }
                // Non-masters rely on the time received through updateTimer and end the round
                // themselves when it reaches zero.
                if(!isFreeMode){
                    if (gameTime <= 0)
                    {
                        fillTimeLabel(0);
                        showMultiGameOver();
                    }
                    else
                    {
                        fillTimeLabel(gameTime);
                    }
                }

            }
        }
    }

    /// <summary>
    /// Used when this client is master and receives a master message from someone else. The two ID
    /// properties are sorted as strings, and if the sender's ID sorts first the master role goes to
    /// the sender. For example, with A7 and B2, the client with A7 keeps it.
    /// </summary>
    private void checkForTwoMasters(PhotonPlayer sender)
    {
        if (PhotonNetwork.isMasterClient)
        {
            if (sender != PhotonNetwork.player)
            {
                Debug.LogError("There is tow master client " + sender.name + " and " + PhotonNetwork.player.name);
                List<string> sortedIds = new List<string>();
                if (sender.customProperties.ContainsKey("ID"))
                {
                    sortedIds.Add(sender.customProperties["ID"].ToString());
                }
                else
                {
                    Debug.LogError(sender.name + " has no ID");
                }
                if (PhotonNetwork.player.customProperties.ContainsKey("ID"))
                {
                    sortedIds.Add(PhotonNetwork.player.customProperties["ID"].ToString());
                }
                else
                {
                    Debug.LogError(PhotonNetwork.player.name + " has no ID");
                }

                if (sortedIds.Count > 0)
                {
                    sortedIds.Sort();
                    if (sortedIds[0] == sender.customProperties["ID"])
                    {
                        PhotonNetwork.SetMasterClient(sender);
                        Debug.LogError("change master to " + sender.name);
                    }
                    else
                    {
                        Debug.LogError("keep me " + PhotonNetwork.player.name + " as master");
                    }
                }
            }
        }
    }
    [RPC]
    private void updateTimer(int tLeft, PhotonPlayer sender)
    {

        masterClientTimeLeft = tLeft;
		if(!PhotonNetwork.isMasterClient){
        	gameTime = tLeft;
		}
        checkForTwoMasters(sender);
    }

    /// <summary>
    /// Shows minutes and seconds with no padding, using white NGUI colour markup, and red at 5
    /// seconds or less. For example, 125.7 seconds shows as 2:5.
    /// </summary>
    private void fillTimeLabel(float tLeft)
    {
        int mins = (int)tLeft / 60;
        int secs = (int)tLeft % 60;

        string leftcolor = "[FFFFFF]";
        if(tLeft <= 5){
            leftcolor = "[FF0000]";
        }

        timeLeftLabel.text = leftcolor + mins + ":" + secs;
    }

    /// <summary>
    /// Last-ranked entry of GetRanking when the round ended. OnResultLike sends the like to this
    /// player.
    /// </summary>
    PhotonPlayer winnerPlayer;

    /// <summary>
    /// Finds the winner's car, which is the owner of the last ranking entry. It turns off local
    /// input unless that car is this client's own, closes and destroys the Director, moves the main
    /// camera to its end view on the winner, and raises the winner's flag.
    /// </summary>
    private void switchToWinnerCam(){
        if (netLobby == null)
        {
            netLobby = NetworkLobby.Instance;  
        }
        List<PhotonPlayer> sortedRoomCars = netLobby.GetRanking();
        NetworkRigidbody[] allCars = FindObjectsOfType(typeof(NetworkRigidbody)) as NetworkRigidbody[];
        GameObject winnerObject=null;
        foreach (NetworkRigidbody r in allCars){
            if(r.owner == sortedRoomCars[sortedRoomCars.Count - 1]){
                Debug.Log("Winner found.");
                winnerObject = r.gameObject;
                break;
            }
        }


        if (winnerObject != playerCar || playerCar == null)
        {
            // disable player's input
            if(rlInput == null){
				rlInput = GetComponent<RelayGUIInput>();
			}
            rlInput.enableControls = false;
        }

        if (Director.instance != null)
        {
            Director.instance.Close();
            Destroy(Director.instance.gameObject);
        }
       if(winnerObject == null){
			Debug.LogError("winnerObject is null");	
			return;			
		}
        GameObject.Find("Main Camera").SendMessage("SwitchToEndCam", winnerObject,SendMessageOptions.RequireReceiver);
        winnerObject.GetComponent<NetworkRigidbody>().SetFlagOut();
    }

    [RPC]
    private void showMultiGameOver()
    {
        if (Director.instance != null){
            Director.instance.Close();
            Destroy(Director.instance);
        }

        isGameOver = true;
		
		if(rlInput == null){
			rlInput = GetComponent<RelayGUIInput>();
		}
        rlInput.isGameOver = isGameOver;
        
        GUIManager gui = FindObjectOfType<GUIManager>();
        if(gui){
            gui.showGUI(false);
        }

        PlayMakerProxy proxy = FindObjectOfType<PlayMakerProxy>();
        if (proxy != null)
            proxy.enabled = false;

        // A failure in the winner camera is logged, so the rest of the game-over screen still
        // appears.
        try{
            switchToWinnerCam();
        }catch(System.Exception ex){
            Debug.LogException(ex);
        }

        if (gameOverWindow != null)
            gameOverWindow.SetActiveRecursively(true);

        timeLeftLabel.gameObject.SetActiveRecursively(false);
        timeIcon.SetActive(false);


        List<PhotonPlayer> sortedRoomCars = netLobby.GetRanking();
        winnerLabel.gameObject.SetActive(true);
        winnerPlayer = sortedRoomCars[sortedRoomCars.Count - 1];
        winnerLabel.text = utiles.ToArabic(winnerPlayer.name) + " WINS!!!";

        if (rigidPlayer != null && rigidPlayer.IsPlayer && rigidPlayer.IsMine)
        {
            
            RegisterStats();
        }

        if (PhotonNetwork.isMasterClient)
        {
            restartButton.gameObject.SetActiveRecursively(true);

            StopCoroutine("AutoRestart");
            StartCoroutine("AutoRestart");
        }

        if (winnerPlayer != PhotonNetwork.player)
        {
            resultLikeButton.gameObject.SetActive(true);
        }

        int score = 0;
        if(PhotonNetwork.player.customProperties.ContainsKey("score")){
            score = (int)PhotonNetwork.player.customProperties["score"];
        }

        // The stored total grows by the cached score. For example, 40 stored plus a score of 7
        // gives 47.
        int totalConeCountMulti = PlayerPrefsWrapper.GetInt("ConeMultiCount", 0);
        totalConeCountMulti = totalConeCountMulti + score;
        PlayerPrefsWrapper.SetInt("ConeMultiCount", totalConeCountMulti);

        Debug.Log("Game Over!");
        if(EveryplayManager.EnableEveryplay && Everyplay.IsRecording()){
            EveryplayManager.StopRecord();
        }
        if(EveryplayManager.Instance != null){
            EveryplayManager.Instance.gameObject.SetActive(false);
        }

    }


    /// <summary>
    /// Finalises the round once: it adds cones to GameData, commits consumables, closes and uploads
    /// the session, and records the online match. Consumed NOS, smoke and effects are saved only if
    /// the new total does not exceed what the player owns. For example, owning 10 NOS with 8
    /// consumed and 3 used now gives 11, so it stays at 8.
    /// </summary>
    public void RegisterStats()
    {
        if (!enabled)
            return;
        if (statsRegistered)
            return;
  if(rlInput == null){
			rlInput = GetComponent<RelayGUIInput>();
		}
		
        if (!isWatcher)
        {
            GameData.Current.ConeMultiCount += rigidPlayer.ConeCollected;
         
          

            int totalNos = PlayerPrefsWrapper.GetInt("NOS");
            int consumedNos = PlayerPrefsWrapper.GetInt("ConsumedNos");

            int finalconsumedNos = consumedNos + rlInput.consumedNos;
            if(finalconsumedNos <= totalNos)
            {
                PlayerPrefsWrapper.SetInt("ConsumedNos", finalconsumedNos);
            }

            int totalSmoke = PlayerPrefsWrapper.GetInt("SMOKE");
            int consumedSmoke = PlayerPrefsWrapper.GetInt("ConsumedSmoke");

            int finalconsumedSmoke = consumedSmoke + rlInput.consumedSmoke;
            if(finalconsumedSmoke <= totalSmoke)
            {
                PlayerPrefsWrapper.SetInt("ConsumedSmoke", finalconsumedSmoke);
            } 

            int totalEffect = PlayerPrefsWrapper.GetInt("EFFECT");
            int consumedEffect = PlayerPrefsWrapper.GetInt("ConsumedEffect");
            int finalconsumedEffect = consumedEffect + rlInput.consumedEffect;
            if (finalconsumedEffect <= totalEffect)
            {
                PlayerPrefsWrapper.SetInt("ConsumedEffect", finalconsumedEffect);
            }
            
            if (detectDonut == null)
            {
                detectDonut = PlayerCar.GetComponent <DetectDonut>();
                if (detectDonut == null)
                    detectDonut = PlayerCar.AddComponent <DetectDonut>();
            }

            int numDonuts = detectDonut.getFinalScore();
            float wheelieTime = this.wheelieTime.getFinalScore();
            int bulbBurst = bulbCount;
            float airTime = this.airTime.getFinalScore();
        }

        statsRegistered = true;

        GameData.SessionFinished();
        GameData.Upload(null,null);

        if(!isWatcher && NetworkLobby.IsMultiplayer()){
            GameData.Current.driftOnlineMatches.Add(rigidPlayer.driftOnlineMatch);
        }
    }

    /// <summary>
    /// Counts a bulb burst in a running round and shows the running count for 2 seconds.
    /// </summary>
    public void HitBulb()
    {
        if (!enabled)
            return;

        if (isGameOver)
            return;
        
        bulbCount += 1;
        
        GameData.BulbBurst();
        
        styleGui.Set("x" + bulbCount.ToString(),"bulbburst");
        
        lastBulbTaken = 2.0f;
    }

    /// <summary>
    /// Master-side restart. With the fix flag, it clears every player's buffered RPCs so the
    /// reloaded level starts clean. It then decrements and broadcasts the counter once per second
    /// until it reaches 0, and reloads the level on all clients.
    /// </summary>
    IEnumerator AutoRestart()
    {
        if (NetworkLobby.EnableMultiplayerFixV0)
        {
            for (int i = 0; i < PhotonNetwork.playerList.Length; ++i)
            {
                PhotonPlayer p = PhotonNetwork.playerList[i];
                PhotonNetwork.RemoveRPCs(p);
            }
        }
        do
        {
            restartCounter--;
            photonView.RPC("UpdateRestartCounter", PhotonTargets.All, restartCounter);
            yield return new WaitForSeconds(1);
        } while (restartCounter > 0);
        photonView.RPC("ResetMultiLevel", PhotonTargets.All, PhotonNetwork.player);
    }

    

    void destroyAllCones(){
        UnityEngine.Object[] cones = FindObjectsOfType(typeof(pickableObject));
        for(int x=0;x<cones.Length;x++){
            Destroy(cones[x]);
        }
    }


    [RPC]
    public void UpdateRestartCounter(int counterFromServer)
    {
        if (counterFromServer <= 3)
        {
            if (PhotonNetwork.isMasterClient)
            {
                restartButton.gameObject.SetActiveRecursively(false);
            }
            restartCountdown.gameObject.SetActive(true);
            restartCountdown.text = counterFromServer.ToString();
        }
        else
        {
            restartCountdown.gameObject.SetActive(false);
        }
    }

	/// <summary>
	/// Car instance built by createMyCar. spawnCar waits for it to be set.
	/// </summary>
	private GameObject createdByRPC;
				

    [RPC]
    public IEnumerator ResetMultiLevel(PhotonPlayer sender)
    {
        if (!enabled)
            yield break;
        if(!NetworkLobby.EnableMultiplayerFixV0){
            Time.timeScale = 1.0f;
        }
        PhotonNetwork.RemoveRPCs(PhotonNetwork.player);

        if(!NetworkLobby.EnableMultiplayerFixV0){
            if (PlayerCar != null)
			{
				PhotonNetwork.Destroy(PlayerCar);
			}
			
            yield return new WaitForSeconds(2);
        }

        PhotonNetwork.SetReceivingEnabled(10, false);
        PhotonNetwork.SetSendingEnabled(10, false);
        PhotonNetwork.isMessageQueueRunning = false;
        Application.LoadLevel(Application.loadedLevelName);

        // Scores in the local cache are reset: -1 for watchers and 0 for racers.
        if (NetworkLobby.EnableMultiplayerFixV0)
        {
            for (int i = 0; i < PhotonNetwork.playerList.Length; ++i)
            {
                PhotonPlayer p = PhotonNetwork.playerList[i];
                if (p.customProperties.ContainsKey("watcher") &&
                    (bool)p.customProperties["watcher"])
                {
                    p.customProperties["score"] = -1;
                }else{
                    p.customProperties["score"] = 0;
                }
            
            
            }
        }
        else
        {
            PhotonNetwork.isMessageQueueRunning = true;
            PhotonNetwork.SetReceivingEnabled(10, true);
            PhotonNetwork.SetSendingEnabled(10, true);
        }
    }

    /// <summary>
    /// Restarts the handover coroutine for each switch. When this client becomes master in pro
    /// mode, it re-broadcasts pro mode as buffered.
    /// </summary>
    public void OnMasterClientSwitched(PhotonPlayer player){
        StopCoroutine("_OnMasterClientSwitched");
        StartCoroutine("_OnMasterClientSwitched", player);
		
		if(player == PhotonNetwork.player && isProMode){
			NetworkLobby.Instance.photonView.RPC("setProMode",PhotonTargets.AllBuffered,true);
		}
    }

    /// <summary>
    /// One second after a switch, a new local master in a cone room places a cone if none exists or
    /// the current one is hidden. If the round is already over, it restarts the countdown from 4,
    /// which gives 3, 2, 1, 0. Every client then rebuilds its board.
    /// </summary>
    IEnumerator _OnMasterClientSwitched(PhotonPlayer player){
        yield return new WaitForSeconds(1);

        

        GUIManager gui = FindObjectOfType(typeof(GUIManager)) as GUIManager;

       
        if (player == PhotonNetwork.player)
        {
            if (!isFreeMode)
            {
                if (nextCone == null)
                {
                    nextCone = (GameObject) Instantiate(conePrefab[currentConeIndex], Vector3.zero, Quaternion.Euler(-90, 0, 0));

                    Vector3 pointOnMesh = getRandomConePos();
                    Vector3 pointOnMeshNormal = coneSpawnPoint.up;
                    if (ConeLocator.instance != null)
                    {
                        ConeLocator.instance.GetPointOnMesh(ref pointOnMesh, ref pointOnMeshNormal);
                        pointOnMesh.y += 0.075f;

                    }
                    photonView.RPC("SpawnConeMP", PhotonTargets.AllBuffered, pointOnMesh, pointOnMeshNormal);
                }
                else if (!nextCone.renderer.enabled)
                {
                    Vector3 pointOnMesh = getRandomConePos();
                    Vector3 pointOnMeshNormal = coneSpawnPoint.up;
                    if (ConeLocator.instance != null)
                    {
                        ConeLocator.instance.GetPointOnMesh(ref pointOnMesh, ref pointOnMeshNormal);
                        pointOnMesh.y += 0.075f;

                    }
                    photonView.RPC("SpawnConeMP", PhotonTargets.AllBuffered, pointOnMesh, pointOnMeshNormal);
                }
            }
            if (isGameOver)
            {
                restartCounter = 4;
                restartButton.gameObject.SetActiveRecursively(true);

                StopCoroutine("AutoRestart");
                StartCoroutine("AutoRestart");
            }
        }

        if (isFreeMode){
            updateRallyRank();
        }else{
            updateRankLabel();
        }
    }

    /// <summary>
    /// Pausing the app disconnects from Photon unless master switching is enabled.
    /// </summary>
    void OnApplicationPause(bool paused)
    {
		if(paused){
			if(!NetworkLobby.EnableSwitchMasterServer){
				PhotonNetwork.Disconnect();
			}
		}
    }

    [RPC]
    public IEnumerator InstantiateRpc(PhotonPlayer owner, string name, string country, int viewID, string prefabName, Vector3 pos, Quaternion rot, string np_area, string np_code, string np_number,
                                      string body_t, string helmet_t, string flag_t,string textureInfo,string selectedCar, string playerImage)
    {
        ResourceRequest req = Resources.LoadAsync(prefabName, typeof(GameObject));
        yield return req;
        GameObject prefab = req.asset as GameObject;
        if (prefab == null)
        {
            Debug.LogError("Can not load " + prefabName);
            yield break;
        }
        
        // The view ID is written into the loaded prefab asset before instantiating and again on
        // the instance.
        prefab.GetPhotonView().viewID = viewID;

        GameObject go = Instantiate(prefab, pos, rot) as GameObject;

        go.GetPhotonView().viewID = viewID;

         //adding flame (flag position mark) creator component 
        go.AddComponent<FlameCreator>();

        NetworkRigidbody rigid = go.GetComponent<NetworkRigidbody>();
        rigid.owner = owner;
        rigid.IsMine = false;
        GameObject cars = GameObject.Find("cars");
        if(cars){
			rigid.transform.parent = cars.transform;
		}
      

        UIPanel panel = rigid.transform.GetComponent<UIPanel>();
        if(panel){
            Destroy(panel);
        }
 
        
        // The car's cone child goes onto the miniMap layer and gets its own red copy of the
        // material, so the shared material is not recoloured.
        Transform inst = rigid.transform.FindChild("cone");
        if (inst != null)
        {
            inst.gameObject.layer = LayerMask.NameToLayer("miniMap");
            inst.renderer.material = new Material(inst.renderer.material);
            inst.renderer.material.color = Color.red;
        }
        // Remote cars are added to the racing system's AI car list.
        RacingSystem sys = FindObjectOfType(typeof(RacingSystem)) as RacingSystem;
        if (sys != null)
        {
            sys.aiCars.Add(go);
        }
        
        rigid.name = name;
        rigid.country = country;

        if (npp == null)
        {
            npp = FindObjectOfType(typeof(NumbersPlatesPrefabs)) as NumbersPlatesPrefabs;
        }
        if (npp)
            npp.LinkToCar(go, np_area, np_code, np_number);



        // When the car has no driver model, one is created: variant 1 if the body texture name
        // contains Driver, otherwise 0.
        PrepareRacer prep = go.GetComponentInChildren<PrepareRacer>();
        if (prep == null)
        {
            if (body_t.Contains("Driver"))
                rigid.createRacer(1);
            else
                rigid.createRacer(0);
        }
        prep = go.GetComponentInChildren<PrepareRacer>();

        prep.Init(body_t, string.Empty, helmet_t, flag_t);


        // Decodes the name=index; string. For example, paint=0;rims=2; sets slot 0 to paint and
        // slot 2 to rims. The empty piece after the last semicolon is skipped, and a malformed
        // pair or an out-of-range index is logged.
        if (!string.IsNullOrEmpty(textureInfo))
        {
            string[] textures = textureInfo.Split(new char[] { ';' });
            if (textures != null)
            {
                SetTextureFromPlayerPref[] bodyTextures = go.GetComponentsInChildren<SetTextureFromPlayerPref>();
                for (int i = 0; i < textures.Length; i++)
                {
                    if (string.IsNullOrEmpty(textures[i])) continue;

                    string[] textureInf = textures[i].Split(new char[] { '=' });
                    if (textureInf.Length == 2)
                    {
                        string texture = textureInf[0];
                        int index;
                        if (int.TryParse(textureInf[1], out index) && index >= 0 && index < bodyTextures.Length && bodyTextures[index] != null)
                        {
                            bodyTextures[index].doSet(texture);
                        }
                        else
                        {
                            Debug.LogError("????");
                        }
                    }else{
                        Debug.LogError("????");
                    }
                }
            }
        }

        // Messages are optional, so an info board without these handlers is skipped without
        // errors.
        Transform infoBoard = rigid.transform.FindChild("InfoBoard");
        if (infoBoard != null)
        {
            infoBoard.gameObject.SendMessage("SetCarName", selectedCar, SendMessageOptions.DontRequireReceiver);
            infoBoard.gameObject.SendMessage("SetDriverName", name, SendMessageOptions.DontRequireReceiver);
            infoBoard.gameObject.SendMessage("SetImageName", playerImage, SendMessageOptions.DontRequireReceiver);
        }
    }
	
	
	/// <summary>
	/// Loads and instantiates the local car synchronously with the allocated view ID, and stores it
	/// in createdByRPC for spawnCar. In cone rooms, the car's interior cone arrow is pointed at the
	/// current cone.
	/// </summary>
	void createMyCar(int viewID, string prefabName, Vector3 pos, Quaternion rot){
		GameObject prefab = Resources.Load<GameObject>(prefabName);
        if (prefab == null)
        {
            Debug.LogError("Can not load " + prefabName);
            return;
        }
        prefab.GetPhotonView().viewID = viewID;
        GameObject go = Instantiate(prefab, pos, rot) as GameObject;
        go.GetPhotonView().viewID = viewID;
        go.AddComponent<FlameCreator>();
        createdByRPC = go;

        CarInterior ci = go.GetComponent<CarInterior>();
        if (ci != null && ci.coneDir != null && !isFreeMode)
        {
            ci.coneDir.target = nextCone.transform;
        }
	}

    /// <summary>
    /// Drives the supply button once the car exists. The button stays hidden unless the car has
    /// Supplysupport and the scene has supply spawn points. Every second, the progress is elapsed
    /// server time in seconds since the stored last use, divided by the refill time, times 100. For
    /// example, 900 of 3600 seconds gives 25 percent.
    /// </summary>
    IEnumerator refreshSupply()
    {
        while (PlayerCar == null)
        {
            yield return null;
        }

        Supplysupport supplySupport = PlayerCar.GetComponent<Supplysupport>();
        if (supplySupport == null)
        {
            RelayGUIInput.instance.supplyButton.SetActive(false);
            yield break;
        }

        SupplySpawnPoint[] spawns = FindObjectsOfType<SupplySpawnPoint>();
        if(spawns==null || spawns.Length == 0){
            RelayGUIInput.instance.supplyButton.SetActive(false);
            yield break;
        }
        RelayGUIInput.instance.supplyButton.SetActive(true);

        string str = PlayerPrefsWrapper.GetString("supply_last_use", "0");
        RelayGUIInput.instance.lastSupplyUseTime = long.Parse(str);

        int refillTime = RelayGUIInput.supplyRefillTime;

        bool isReady = false;

        while (true)
        {
            float diff = NetworkLobby.ServerTime - RelayGUIInput.instance.lastSupplyUseTime;
            diff = diff/1000;


            float progress = (diff/refillTime) * 100;


            // On first reaching 100 percent, it fetches a fresh server time and checks again. Only
            // a passing recheck enables the icon and button and shows Ready; otherwise an error is
            // logged and the next second checks again.
            if (progress >= 100)
            {
                if (!isReady)
                {
                    yield return StartCoroutine(NetworkLobby.getServerTime());
                    diff = NetworkLobby.ServerTime - RelayGUIInput.instance.lastSupplyUseTime;
                    diff = diff/1000;
                    progress = (diff/refillTime) * 100;
                    if (progress < 100)
                    {
                        Debug.LogError("Hack detected");
                    }
                    else
                    {
                        progress = 100;
                        utiles.enableChildrenByName(RelayGUIInput.instance.supplyButton.transform, true, "icon");
                        RelayGUIInput.instance.supplyButton.collider.enabled = true;

                        RelayGUIInput.instance.supplyLabel.color = Color.red;
                        RelayGUIInput.instance.supplyLabel.text = "Ready";

                        isReady = true;
                    }
                }
            }
            else
            {
                // Dropping below 100 percent again, after a use, resets the ready state, so the
                // recheck runs again next time.
                if (isReady)
                {
                    isReady = false;
                }

                RelayGUIInput.instance.supplyLabel.color = Color.white;
                utiles.enableChildrenByName(RelayGUIInput.instance.supplyButton.transform, false, "icon");
                RelayGUIInput.instance.supplyButton.collider.enabled = false;

                // Remaining time shown as hours:minutes:seconds without padding. For example, 2700
                // seconds left gives 0:45:0.
                float left = (int)(refillTime - ((NetworkLobby.ServerTime - RelayGUIInput.instance.lastSupplyUseTime) / 1000));
                int hileft = (int)(left / 3600);
                left = left % 3600;
                int minleft = (int)(left / 60);
                left = left % 60;
                int secleft = (int)left;
                RelayGUIInput.instance.supplyLabel.text = hileft.ToString() + ":" + minleft.ToString() + ":" + secleft.ToString();

            }
            RelayGUIInput.instance.supplyProgress.progress = (int)progress;

            yield return new WaitForSeconds(1);
        }
    }

    /// <summary>
    /// Same cycle as refreshSupply for the portal button. The button is hidden unless the car has
    /// PortalSupport and a PortalSpawner instance exists.
    /// </summary>
    IEnumerator refreshPortal()
    {
        while (PlayerCar == null)
        {
            yield return null;
        }

        PortalSupport portalSupport = PlayerCar.GetComponent<PortalSupport>();
        if (portalSupport == null)
        {
            RelayGUIInput.instance.portalButton.SetActive(false);
            yield break;
        }

        if (PortalSpawner.instance == null)
        {
            RelayGUIInput.instance.portalButton.SetActive(false);
            yield break;
        }
        RelayGUIInput.instance.portalButton.SetActive(true);

        string str = PlayerPrefsWrapper.GetString("portal_last_use", "0");
        RelayGUIInput.instance.lastPortalUseTime = long.Parse(str);

        int refillTime = RelayGUIInput.portalRefillTime;

        bool isReady = false;

        while (true)
        {
            float diff = NetworkLobby.ServerTime - RelayGUIInput.instance.lastPortalUseTime;
            diff = diff / 1000;


            float progress = (diff / refillTime) * 100;


            if (progress >= 100)
            {
                if (!isReady)
                {
                    yield return StartCoroutine(NetworkLobby.getServerTime());
                    diff = NetworkLobby.ServerTime - RelayGUIInput.instance.lastPortalUseTime;
                    diff = diff / 1000;
                    progress = (diff / refillTime) * 100;
                    if (progress < 100)
                    {
                        Debug.LogError("Hack detected");
                    }
                    else
                    {
                        progress = 100;
                        utiles.enableChildrenByName(RelayGUIInput.instance.portalButton.transform, true, "icon");
                        RelayGUIInput.instance.portalButton.collider.enabled = true;

                        RelayGUIInput.instance.portalLabel.color = Color.red;
                        RelayGUIInput.instance.portalLabel.text = "Ready";

                        isReady = true;
                    }
                }
            }
            else
            {
                if (isReady)
                {
                    isReady = false;
                }

                RelayGUIInput.instance.portalLabel.color = Color.white;
                utiles.enableChildrenByName(RelayGUIInput.instance.portalButton.transform, false, "icon");
                RelayGUIInput.instance.portalButton.collider.enabled = false;

                float left = (int)(refillTime - ((NetworkLobby.ServerTime - RelayGUIInput.instance.lastPortalUseTime) / 1000));
                int hileft = (int)(left / 3600);
                left = left % 3600;
                int minleft = (int)(left / 60);
                left = left % 60;
                int secleft = (int)left;
                RelayGUIInput.instance.portalLabel.text = hileft.ToString() + ":" + minleft.ToString() + ":" + secleft.ToString();

            }
            RelayGUIInput.instance.portalProgress.progress = (int)progress;

            yield return new WaitForSeconds(1);
        }
    }

    /// <summary>
    /// Gives a like to another car. It increases that car's like count, records the like with the
    /// owner's ID and bundle, using a fixed default bundle when none is set, and tells the owner's
    /// client through IGotLike.
    /// </summary>
    public void Like(NetworkRigidbody player)
    {
        player.likes += 1;
        PhotonPlayer owner = player.owner;
        string codeOfOpponent = (string)owner.customProperties["ID"];
        string opponent_bundle = "com.sollanor.uaedrifting";
        if (owner.customProperties.ContainsKey("bundle"))
        {
            opponent_bundle = (string)owner.customProperties["bundle"];
        }
        GameData.LikeUsed(codeOfOpponent, opponent_bundle);
        photonView.RPC("IGotLike", player.owner, PlayerPrefsWrapper.GetString("playerName", string.Empty),GameConfig.bundleIdentifier);
            

    }

    [RPC]
    IEnumerator IGotLike(string sender, string bundle)
    {
        Debug.Log("IGotLike  sender == " + sender + " bundle == " + bundle);
        GUIManager.instance.likesAnimation.SetActive(true);
        GUIManager.instance.likeLabel.text = sender;
        
        yield return new WaitForSeconds(2.0f);
        GUIManager.instance.likesAnimation.SetActive(false);
    }
}
