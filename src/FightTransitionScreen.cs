/*
 * Drives the door screen between the base and a fight. On enable the doors close; when entering a
 * fight with no FightContext yet, matchmaking starts and Update steps through State each frame,
 * ending in an online PhotonFight set up from room properties or, when matchmaking gives up, a
 * LocalFight against a computer opponent, then loads the fight scene and shows its progress. When
 * IsQuittingFight is set, it instead waits for the closed-door animation, loads the map scene
 * through the existing context and opens the doors when loading is done. OnDisable clears
 * IsQuittingFight, so each quit must set it again.
 */
using BrareLix.Controller;
using BrareLix.Lang;
using BrareLix.Model;
using UnityEngine;
using UnityEngine.UI;

public class FightTransitionScreen : MonoBehaviour
{
	private const float DURATION_BETWEEN_ATTEMPTS = 3.0f;
	
	public GameObject TextInfo;
	public GameObject Panel;
	public GameObject CancelButton;
	public Image ProgressBar;
	public Animator Anim;
	/// <summary>
	/// Chooses between the leave-fight path and the matchmaking path; OnEnable and Update read it,
	/// and OnDisable clears it.
	/// </summary>
	public bool IsQuittingFight;

	/// <summary>
	/// Update relies on the numeric order: only NotInitialized and WaitingForPlayer (0 and 1) let
	/// matchmaking results change the state.
	/// </summary>
	private enum State
	{
		NotInitialized = 0,
		WaitingForPlayer = 1,
		LoadingOpponentData = 2,
		ReadyToStart = 3,
		LoadingScene = 4,
		WaitingForPlayfabData = 5
	}
	
	//Composants par défault
	private State _currentState = State.NotInitialized;
	private Text _textComponent = null;
	
	private ScreenManager _screenManager = null;
	private FightContext _context = null;
	private AsyncOperation _loadSceneStatus = null;
	/// <summary>
	/// When true, Update drops the network connection and shows the no-missile warning instead of
	/// starting a fight.
	/// </summary>
	private bool _noMissile = false;

	private NetworkController _networkController;

	private float _lastAttemptToJoinRoom = 0.0f;

	private Matchmaking _matchmaking;

	/// <summary>
	/// True only when Photon is online and connected; offline mode always gives false.
	/// </summary>
	public static bool IsConnected
	{
		get
		{
			return !PhotonNetwork.offlineMode && (PhotonNetwork.connectionState == ConnectionState.Connected);
		}
	}

	#region MonoBehaviour Functions

	void Awake()
	{
		_networkController = Singleton<GameController>.Instance.NetworkController;
		_matchmaking = GetComponent<Matchmaking>();
	}

	void preliminaryMissileCheck()
	{
		PlayerData playerData = Singleton<GameController>.Instance.PlayerData;
		// Both lists need at least one entry, so an empty attack list or an empty defense list
		// alone blocks the fight.
		if(playerData.MissileData.Attacks.Count < 1 || playerData.MissileData.Defenses.Count < 1)
		{
			_noMissile = true;
		}
	}

	void initPrefab()
	{
		// Matchmaking and the missile flag are reset on every entry, so nothing carries over from
		// an earlier search.
		_matchmaking.Reset();
		_noMissile = false;
		_screenManager = BrareLix.Controller.Singleton<GameController>.Instance.ScreenManager;
		_context = FindObjectOfType<FightContext>();
		// With no context this is a fresh search, so the text, cancel button and matchmaking
		// start; with one, the fight is already set up and only the silent door animation is used.
		if (_context == null)
		{
			Anim.SetBool("IsWithText", true);
			CancelButton.SetActive(true);
			// Update's per-state switch, including starting the Photon fight, runs only when this
			// is non-null, which happens only on this branch.
			_textComponent = TextInfo.GetComponent<Text>();

			if (TextInfo != null)
			{
				TextInfo.GetComponent<Text>().text = LocalizationManager.ToLocalized("$waiting_for_player_message");
			}
			
			_matchmaking.StartMatchmaking();
			PhotonNetwork.EnableLobbyStatistics = true;
			_currentState = State.NotInitialized;

			// Runs after matchmaking has started, so a missing missile is handled in Update, which
			// disconnects again.
			preliminaryMissileCheck();
		}
		else
		{
			Anim.SetBool("IsWithText", false);
			if (Panel != null)
			{
				Panel.SetActive(false);
			}
		}
	}

	void closeDoor()
	{
		if (Anim != null)
		{
			Anim.Play("fight_doors");
		}
	}

	void openDoor()
	{
		if (Anim != null)
		{
			Anim.Play("fight_doors_open");
		}
	}

	private bool CustomRoomCheck()
	{
		int rank = Singleton<GameController>.Instance.DataController.GetRankFromStars(Singleton<GameController>.Instance.PlayerData.PlayerStats.RANK);
		// Rank window, e.g. rank 30: 30/5/2 = 3, so minRank 26 and maxRank 34, and the strict
		// comparisons below accept 27 to 33; rank 4 gives 3 and 5, accepting only 4.
		int minRank = rank - rank / 5 / 2 - 1;
		int maxRank = rank + rank / 5 / 2 + 1;
		int roomRankValue = 0;

		foreach (RoomInfo room in PhotonNetwork.GetRoomList())
		{
			System.Object rankType;
			rankType = room.customProperties["C5"];
			string rankScore;
			rankScore = rankType.ToString();

			// Only rooms whose C5 property reads "0" are considered, and their C2 property must
			// parse as an integer rank.
			if (rankScore == "0")
			{
				System.Object roomRankObject;
				roomRankObject = room.customProperties["C2"];
				string roomRank;
				roomRank = roomRankObject.ToString();

				if (int.TryParse(roomRank, out roomRankValue))
				{
					if (roomRankValue > minRank && roomRankValue < maxRank)
					{
						return true;
					}
				}
			}
		}

		return false;
	}

	bool isAvailableRoomInLobby()
	{
		bool retVal = false;

		// Counts two seats per room: fewer players in rooms than that means a free seat, e.g. 3
		// rooms with 5 players gives 5 < 6; the seat counts only if CustomRoomCheck also finds a
		// room in rank range.
		if(PhotonNetwork.countOfPlayersInRooms < PhotonNetwork.countOfRooms * 2)
		{
			retVal = true;
		}

		if (retVal && !CustomRoomCheck())
		{
			return false;
		}

		return retVal;
	}

	void OnEnable()
	{
		_loadSceneStatus = null;

		closeDoor();

		// The quit path skips matchmaking: the doors go straight to loading, and Update waits in
		// ReadyToStart for them to close.
		if(!IsQuittingFight)
		{
			initPrefab();
		}
		else
		{
			Anim.SetTrigger("ReadyToLoad");
			_currentState = State.ReadyToStart;
		}
	}

	void OnDisable()
	{
		IsQuittingFight = false;
	}

	void Update()
	{
		if(IsQuittingFight)
		{
			// Checked before the switch, so the doors open on the first frame the map load reports
			// done.
			if (_loadSceneStatus != null && _loadSceneStatus.isDone)
			{
				Anim.SetTrigger("ReadyToOpen");
			}
			switch(_currentState)
			{
			case State.ReadyToStart:
				// The map scene loads only after the animator reaches a closed-door stay state, so
				// loading does not start while the doors are still closing.
				if(Anim != null && (
					Anim.GetCurrentAnimatorStateInfo(0).IsName("fight_doors_stay")||
					Anim.GetCurrentAnimatorStateInfo(0).IsName("fight_doors_stay_with_text")))
				{
					_currentState = State.LoadingScene;
					MainUIScript.IsNeedToDisplayUI = false;
					_context.LoadMapScene(false);
					_loadSceneStatus = _context.LoadSceneOperation;
				}
				break;

			case State.LoadingScene:
				if(ProgressBar != null && _loadSceneStatus != null)
				{
					ProgressBar.fillAmount = _loadSceneStatus.progress;
				}
				break;
				
			default:
				break;
			}
		}
		else
		{
			// Once any context has a load operation, including one created later in this method,
			// each frame only sets ReadyToLoad; activation and opening then follow the animator's
			// states.
			if(_context != null && _context.LoadSceneOperation != null)
			{
				Anim.SetTrigger("ReadyToLoad");
			}
			else
			{
				if(_noMissile)
				{
					cancelPhotonConnexion();
					_screenManager.GotoScreen("WarningNomissile");
				}

				if (_currentState <= State.WaitingForPlayer)
				{
					// Matchmaking gave up: Photon is disconnected, a local fight against the
					// computer is built and its scene load starts, skipping ReadyToStart.
					if (_matchmaking.ShouldAbord)
					{
						PhotonNetwork.Disconnect();
						CreateLocalContext();
						_context.LoadFightScene();
						_loadSceneStatus = _context.LoadSceneOperation;
						cancelPhotonConnexion();
						_currentState = State.LoadingScene;
					}
					else if (_matchmaking.IsReady)
					{
						// The Photon context is built in the text switch below, on this frame or a
						// later one.
						_currentState = State.ReadyToStart;
					}
					else if(_matchmaking.IsLookingForParty && _currentState != State.WaitingForPlayer)
					{
						_currentState = State.WaitingForPlayer;
					}
				}

				if (_textComponent != null)
				{
					switch(_currentState)
					{
					case State.NotInitialized:
						_textComponent.text = LocalizationManager.ToLocalized("$connecting_server_message");
						break;
						
					case State.WaitingForPlayer:
						_textComponent.text = LocalizationManager.ToLocalized("$waiting_for_player_message");
						if(ProgressBar != null)
						{
							// Fill is the matchmaking TimeOut as a fraction of the configured
							// delay, e.g. 15 of 30 gives 0.5.
							ProgressBar.fillAmount = _matchmaking.TimeOut / GameController.CustomConfig.TimeOutDelayFightScene;
						}
						break;
						
					case State.ReadyToStart:
						// Retried every frame while it returns false, which happens on the
						// non-master client until the master's scene object has arrived.
						if(CreatePhotonContext())
						{
							CancelButton.SetActive(false);
							_context.LoadFightScene();
							_loadSceneStatus = _context.LoadSceneOperation;
							_currentState = State.LoadingScene;
							_context.OpponentPlayfabId = _matchmaking.OpponentPlayfabId;
						}

						break;
						
					case State.LoadingScene:
						if(ProgressBar != null && _loadSceneStatus != null)
						{
							ProgressBar.fillAmount = _loadSceneStatus.progress;
						}
							
						break;
					
					default:
						break;
					}
				}
			}
		}
	}

	void CreateLocalContext()
	{
		PlayerData playerData = Singleton<GameController>.Instance.PlayerData;
		// Creates a LocalFight on an object kept across scene loads; Random.Range with int bounds
		// returns 0 or 1, so the human attacks or defends about half the time each. Both fighters
		// use the same player data, with the IA type on the other side.
		GameObject localFightContext = new GameObject("Fight Context", typeof(LocalFight));
		_context = localFightContext.GetComponent<LocalFight>();
		DontDestroyOnLoad(localFightContext);

		if(UnityEngine.Random.Range(0, 2) % 2 == 0)
		{
			_context.InitFightingPlayers<HumanPlayerAttack, IAPlayerDefense>(playerData, playerData);
		}
		else
		{
			_context.InitFightingPlayers<HumanPlayerDefense, IAPlayerAttack>(playerData, playerData);
		}
	}

	bool CreatePhotonContext()
	{
		GameObject photonFightContextGameObject = null;

		// Clearing and re-adding the cache lets InstantiateSceneObject take the PhotonFightContext
		// prefab from the asset bundle by name.
		PhotonNetwork.PrefabCache.Clear();
		photonCacheAddIfExist("PhotonFightContext", "Resources");

		if(PhotonNetwork.isMasterClient)
		{
			photonFightContextGameObject = PhotonNetwork.InstantiateSceneObject("PhotonFightContext", Vector3.zero, Quaternion.identity, 0, null);
		}
		else
		{
			// Unity names instantiated copies with "(Clone)", which is how the non-master finds
			// the master's object.
			photonFightContextGameObject = GameObject.Find("PhotonFightContext(Clone)");

			if (photonFightContextGameObject == null)
			{
				return false;
			}
		}

		_context = photonFightContextGameObject.GetComponent<PhotonFight>();
		// Kept across scene loads so the fight context survives the fight scene load.
		DontDestroyOnLoad(photonFightContextGameObject);

		PlayerData playerData = Singleton<GameController>.Instance.PlayerData;

		if(PhotonNetwork.isMasterClient)
		{
			int isDefending = 0;

			// TryParse leaves isDefending at 0 when C3 is not an integer, so after the error
			// dialog the even branch is taken.
			if (!int.TryParse(PhotonNetwork.room.customProperties["C3"].ToString(), out isDefending))
			{
				_screenManager.ShowSimpleDialog("Room properties error", "The property IsDefending in the room " + PhotonNetwork.room.name + "nust be an integer.");
			}


			// Each client lists its own data first; for the same C3 value the master passes
			// Defense then Attack and the other client Attack then Defense, so the two sides get
			// mirrored roles.
			if(isDefending % 2 == 0)
			{
				_context.InitFightingPlayers<HumanPlayerDefense, HumanPlayerAttack>(playerData, _matchmaking.Opponent);
			}
			else
			{
				_context.InitFightingPlayers<HumanPlayerAttack, HumanPlayerDefense>(playerData, _matchmaking.Opponent);
			}
		}
		else
		{
			int isDefending = 0;
			
			if (!int.TryParse(PhotonNetwork.room.customProperties["C3"].ToString(), out isDefending))
			{
				_screenManager.ShowSimpleDialog("Room properties error", "The property IsDefending in the room " + PhotonNetwork.room.name + "nust be an integer.");
			}

			if(isDefending % 2 == 0)
			{
				_context.InitFightingPlayers<HumanPlayerAttack, HumanPlayerDefense>(playerData, _matchmaking.Opponent);
			}
			else
			{
				_context.InitFightingPlayers<HumanPlayerDefense, HumanPlayerAttack>(playerData, _matchmaking.Opponent);
			}
		}

		return true;
	}

	private GameObject photonCacheAddIfExist(string pPrefabName, string pBundleAssetPath)
	{
		// Returns null for empty names, an already cached prefab or one missing from the bundle;
		// only a newly cached prefab is returned.
		if (string.IsNullOrEmpty(pPrefabName) || string.IsNullOrEmpty(pBundleAssetPath)) return null;

		AssetBundleController assetController = Singleton<GameController>.Instance.AssetBundleController;

		if (!PhotonNetwork.PrefabCache.ContainsKey(pPrefabName))
		{
			GameObject getPrefab = assetController.GetAssetInBundle<GameObject>(pBundleAssetPath, pPrefabName);

			if (getPrefab != null)
			{
				PhotonNetwork.PrefabCache.Add(pPrefabName, getPrefab);
			}

			return getPrefab;
		}

		return null;
	}

	private void cancelPhotonConnexion()
	{
		// Disconnects only while in a room or lobby; otherwise nothing happens.
		if (PhotonNetwork.inRoom || PhotonNetwork.insideLobby)
		{
			PhotonNetwork.Disconnect();
		}
	}

	#endregion

	#region Public Functions

	public void OnButtonCancel()
	{
		// With an animator the doors open; without one the default screen is shown directly.
		// Photon is left in both cases.
		if(Anim != null)
		{
			openDoor();
		}
		else
		{
			_screenManager.GotoScreen(string.Empty);
		}
		cancelPhotonConnexion();
	}
	#endregion
}
