/*
 * A graph state that builds the FightContext for the chosen kind of fight and keeps it alive
 * across scene loads. Init reads the kind from the int-backed "Context Type" entry; Run only flags
 * the state as running, and Unity's Update then does the work on each frame. Local and
 * BoomizTutorial contexts are built in one pass and finish in that frame, while Photon and Duel
 * retry StartFight every frame until a Matchmaking object exists and, on a non-master client, the
 * networked context has appeared. The static _context and _static_matchmaking are shared by every
 * instance and by the static helpers.
 */
using UnityEngine;
using BrareLix.FSM;
using BrareLix.Controller;
using System.Collections.Generic;
using BrareLix.Model;

[InputValue("Context Type", typeof(FightContextType))]

[OutputValue(0, "SUCCESS")]
[OutputValue(1, "FAIL")]

public class CreateFightContext : MonoBehaviour, IFSMState
{
	int _outputValue = 0;
	private FightContextType _fightContextToCreate;

	/// <summary>
	/// Static, so the last context built by any instance is the one the helpers configure and
	/// StartFight updates.
	/// </summary>
	private static FightContext _context;
    private static Matchmaking _static_matchmaking;

	StateCompletionInfo _comp = new StateCompletionInfo();
	public StateCompletionInfo Progress { get { return _comp; } }

	public int GetOutputValue()
	{
		return _outputValue;
	}

	public void Init(ref FSMContext pContext)
	{
		_comp = new StateCompletionInfo();
		_comp.Completion = 0;
		_comp.IsDone = false;
		_comp.IsRunning = false;
		_comp.Information1 = "Creating Fight Context";
		_fightContextToCreate = (FightContextType)pContext.GetEnum("Context Type");
	}

	public void Run()
	{
		_comp.IsRunning = true;
	}

    public void Update()
    {
        if (_comp.IsRunning)
        {
            switch (_fightContextToCreate)
            {
                case FightContextType.Local:
                    createLocalContext();
                    Done();
                    break;

                // StartFight returns false until the network side is ready, so the same call
                // repeats on the next frame.
                case FightContextType.Photon:
                    if (StartFight<PhotonFight>())
                        Done();
                    break;

                case FightContextType.Duel:
                    if (StartFight<FriendlyFight>())
                        Done();
                    break;

                case FightContextType.BoomizTutorial:
                    CreateBoomizTutoContext();
                    Done();
                    break;
            }
        }
    }

	public void Done()
	{
		_comp.Completion = 1;
		_comp.IsDone = true;
		_comp.IsRunning = false;
	}

	public void Stop()
	{
		_comp.IsDone = false;
		_comp.IsRunning = false;
		_comp.Completion = 0;
	}
	        
	void createLocalContext()
	{
		PlayerData localPlayerData = Singleton<GameController>.Instance.PlayerData;

		// The LocalFight component is created together with the object, and DontDestroyOnLoad
		// keeps it when scenes change.
		GameObject obj = new GameObject("Fight Context", typeof(LocalFight));
		_context = obj.GetComponent<LocalFight>();
		DontDestroyOnLoad(obj);

		//AI DATA
		PlayerData aiPlayerData = new PlayerData();
		// [FIGHTSIDE] and [LEVEL] are placeholders, replaced below using the coin flip and the
		// local townhall level.
		aiPlayerData.PlayerName = "AI_[FIGHTSIDE]_lvl[LEVEL]";
		int lvlBuilding = Singleton<GameController>.Instance.DataController.GetCityEntityLevel(localPlayerData, "townhall", MapType.City);

		// Levels are bucketed from the top. For example, townhall 7 fails >= 8, passes >= 6 and
		// gives "6-7"; anything under 4, including 0 or a negative value, gives "2-3".
		if (lvlBuilding >= 8)
			aiPlayerData.PlayerName = aiPlayerData.PlayerName.Replace("[LEVEL]", "8-9");
		else if (lvlBuilding >= 6)
			aiPlayerData.PlayerName = aiPlayerData.PlayerName.Replace("[LEVEL]", "6-7");
		else if (lvlBuilding >= 4)
			aiPlayerData.PlayerName = aiPlayerData.PlayerName.Replace("[LEVEL]", "4-5");
		else
			aiPlayerData.PlayerName = aiPlayerData.PlayerName.Replace("[LEVEL]", "2-3");

		// The integer form of Random.Range excludes its upper bound, so this is 0 or 1 with equal
		// chance. A 0 gives the AI BTAIPlayerDefense and a name like "AI_Defense_lvl6-7" against a
		// human attacker, and a 1 gives the reverse.
		if (Random.Range(0, 2) % 2 == 0)
		{
			aiPlayerData.PlayerName = aiPlayerData.PlayerName.Replace("[FIGHTSIDE]", "Defense");
			_context.InitFightingPlayers<HumanPlayerAttack, BTAIPlayerDefense>(localPlayerData, aiPlayerData);
		}
		else
		{
			aiPlayerData.PlayerName = aiPlayerData.PlayerName.Replace("[FIGHTSIDE]", "Attack");
			_context.InitFightingPlayers<HumanPlayerDefense, BTAIPlayerAttack>(localPlayerData, aiPlayerData);
		}
	}

    /// <summary>
    /// Returns false when no Matchmaking object is in the scene, and Update simply calls again on
    /// the next frame. On success, the opponent id from matchmaking is copied onto the new context.
    /// </summary>
    public static bool StartFight<T>() where T : FightContext
    {
        _static_matchmaking = FindObjectOfType<Matchmaking>();

        if (_static_matchmaking == null)
            return false;

        bool creationSuccess = createPhotonContext<T>();
        if (creationSuccess)
            _context.OpponentPlayfabId = _static_matchmaking.OpponentPlayfabId;
        else
            CustomDebug.LogFormat("[FightTransitionScreen] Couldn't create {0} context.", typeof(T).Name);

        return creationSuccess;
    }

    static bool createPhotonContext<T>() where T : FightContext
    {
        GameObject obj = null;

        //Fix la bug display d'un ancien context photon puisque des fois le cache contient l'ancien context photon ce
        //qui instancie l'ancien context(Du précédent combat)
        PhotonNetwork.PrefabCache.Clear();
        // The prefab name is built from the type: PhotonFight gives "PhotonFightContext" and
        // FriendlyFight gives "FriendlyFightContext". It is then loaded into the emptied cache.
        string prefabName = typeof(T).Name + "Context";
        photonCacheAddIfExist(prefabName, "Resources");

        // Only the master client instantiates the context as a scene object. Other clients look
        // for that instance in their own scene and return false until it is there.
        if (PhotonNetwork.isMasterClient)
        {
            obj = PhotonNetwork.InstantiateSceneObject(prefabName, Vector3.zero, Quaternion.identity, 0, null);
            CustomDebug.LogWarningFormat("[FightTransitionScreen] Prefab instanciated's name: {0}", prefabName);
        }
        else
        {
            FightContext fightContext = FindObjectOfType<FightContext>();

            if (fightContext == null)
                return false;

            obj = fightContext.gameObject;
        }
        
        _context = obj.GetComponent<T>();
        DontDestroyOnLoad(obj);

        PlayerData localPlayerData = Singleton<GameController>.Instance.PlayerData;

        int isDefending = 0;
        // The room property "C3" holds the side as an integer. If parsing fails, a dialog is shown
        // and TryParse leaves 0, so setup continues as if the value were even.
        if (!int.TryParse(PhotonNetwork.room.customProperties["C3"].ToString(), out isDefending))
        {
            Singleton<GameController>.Instance.ScreenManager.ShowSimpleDialog("Room properties error",
                                                                              "The property IsDefending in the room " + PhotonNetwork.room.name + "nust be an integer.");
        }

        // For the same parity the two branches use opposite type orders, so the master and the
        // other client end up with mirrored role pairs. For example, 4 gives the master
        // <HumanPlayerDefense, HumanPlayerAttack> and the other client <HumanPlayerAttack,
        // HumanPlayerDefense>.
        if (PhotonNetwork.isMasterClient)
        {
            if (isDefending % 2 == 0)
                _context.InitFightingPlayers<HumanPlayerDefense, HumanPlayerAttack>(localPlayerData, _static_matchmaking.Opponent);
            else
                _context.InitFightingPlayers<HumanPlayerAttack, HumanPlayerDefense>(localPlayerData, _static_matchmaking.Opponent);
        }
        else
        {
            if (isDefending % 2 == 0)
                _context.InitFightingPlayers<HumanPlayerAttack, HumanPlayerDefense>(localPlayerData, _static_matchmaking.Opponent);
            else
                _context.InitFightingPlayers<HumanPlayerDefense, HumanPlayerAttack>(localPlayerData, _static_matchmaking.Opponent);
        }

        return true;
    }
        
    /// <summary>
    /// Returns the prefab only when it was newly loaded and added. Empty arguments, a name already
    /// in the cache, or a missing asset all give null, and a null asset is not cached. The caller
    /// ignores the returned value.
    /// </summary>
    static GameObject photonCacheAddIfExist(string pPrefabName, string pBundleAssetPath)
    {
        if (string.IsNullOrEmpty(pPrefabName) || string.IsNullOrEmpty(pBundleAssetPath))
            return null;

        AssetBundleController abc = Singleton<GameController>.Instance.AssetBundleController;

        if (!PhotonNetwork.PrefabCache.ContainsKey(pPrefabName))
        {
            GameObject property = abc.GetAssetInBundle<GameObject>(pBundleAssetPath, pPrefabName);

            if (property != null)
                PhotonNetwork.PrefabCache.Add(pPrefabName, property);

            return property;
        }

        return null;
    }

    /// <summary>
    /// When no missile is passed, a level 1 "bill" is built. Both players get the same generated
    /// defense map, and the local player's missile infos, attacks and defenses are all set to the
    /// tutorial missile. The AI always uses "bill", and the human always attacks against
    /// BTAIPlayerDefense.
    /// </summary>
    public static void CreateBoomizTutoContext(PlayerMissile TutoMissile = null)
    {
        if (TutoMissile == null)
        {
            TutoMissile = new PlayerMissile();
            TutoMissile.FightEntity = new FightEntityInfo() { Id = "bill", Lvl = 1 };
            TutoMissile.Definition = Singleton<GameController>.Instance.FightEntityController.GetFightEntityDefinition<MissileDefinition>("bill");
        }

        PlayerData localPlayerData = generateBoomizTutorialPlayerData(TutoMissile);
        PlayerData iaPlayerData = generateBoomizTutorialPlayerData(TutoMissile);
        
        GameObject TutoGameObject = new GameObject("Fight Context", typeof(BoomizFightContext));
        FightContext tutoFightContext = TutoGameObject.GetComponent<BoomizFightContext>();
        DontDestroyOnLoad(TutoGameObject);
                 
        PlayerMissile localPlayerMissile = new PlayerMissile();
        localPlayerMissile.FightEntity = new FightEntityInfo() { Id = TutoMissile.FightEntity.Id, Lvl = 1 };
        localPlayerMissile.Definition = Singleton<GameController>.Instance.FightEntityController.GetFightEntityDefinition<MissileDefinition>(TutoMissile.GetId());
        tutoFightContext.SetBoomizTutorialMissile(localPlayerMissile);
        
        localPlayerData.MissileData.Infos = new List<FightEntityInfo>() { new FightEntityInfo() { Id = TutoMissile.FightEntity.Id, Lvl = 1 } };
        localPlayerData.MissileData.Attacks = new List<string>() { TutoMissile.FightEntity.Id };
        localPlayerData.MissileData.Defenses = new List<string>() { TutoMissile.FightEntity.Id };

        PlayerMissile iaPlayerMissile = new PlayerMissile();
        iaPlayerMissile.FightEntity = new FightEntityInfo() { Id = "bill", Lvl = 1 };
        iaPlayerMissile.Definition = Singleton<GameController>.Instance.FightEntityController.GetFightEntityDefinition<MissileDefinition>("bill");
        tutoFightContext.SetBoomizTutorialIAMissile(iaPlayerMissile);
         iaPlayerData.PlayerName = "AI_BoomizFightTuto";
        tutoFightContext.InitFightingPlayers<HumanPlayerAttack, BTAIPlayerDefense>(localPlayerData, iaPlayerData);

        // Selects each side's current missile by definition id, the local player's first and the
        // AI's second.
        tutoFightContext.UpdateCurrentMissileForPlayer(localPlayerMissile.Definition.id, iaPlayerMissile.Definition.id);
    }

    /// <summary>
    /// Builds a player whose defense map holds a bunker at (2, 20) and a missile launcher at (2,
    /// 27), each keyed by its entity id (60 and 46).
    /// </summary>
    private static PlayerData generateBoomizTutorialPlayerData(PlayerMissile pMissile)
    {
        PlayerData result = new PlayerData();
        PlayerMapModel mapDefenseModel = new PlayerMapModel();

        PlayerEntity location1 = PlayerEntityOnIsland(PlayerEntityTutorial.Bunker, new int2() {i = 2, j =20 });
        PlayerEntity location2 = PlayerEntityOnIsland(PlayerEntityTutorial.Missile_launcher, new int2() { i = 2, j = 27 });

        mapDefenseModel.Add(location1, location1.id);
        mapDefenseModel.Add(location2, location2.id);
        result.defenseMapData = mapDefenseModel;

        return result;
    }

    /// <summary>
    /// Maps a tutorial entity kind to a fixed id, definition id and node string, then sets the
    /// given coordinates. Missile_launcher and Target share id 46, and any kind not listed falls
    /// back to a missile_launcher with id 51.
    /// </summary>
    private static PlayerEntity PlayerEntityOnIsland(PlayerEntityTutorial pType, int2 pPosition)
    {
        PlayerEntity result = new PlayerEntity();

        switch (pType)
        {
            case PlayerEntityTutorial.Missile_launcher :
                result.id = 46;
                result.gameDefinitionId = "missile_launcher";
                result.currentNode = "242617d28e9fc";
                break;
            case PlayerEntityTutorial.Target:
                result.id = 46;
                result.gameDefinitionId = "target";
                result.currentNode = "242617d28e9fc";
                break;
            case PlayerEntityTutorial.Emp_tower :
                result.id = 50;
                result.gameDefinitionId = "emp_tower";
                result.currentNode = "242617d2832c5";
                break;
            case PlayerEntityTutorial.Bunker:
                result.id = 60;
                result.gameDefinitionId = "bunker";
                result.currentNode = "242617d28e9fc";
                break;
            case PlayerEntityTutorial.Local_shield:
                result.id = 58;
                result.gameDefinitionId = "local_shield";
                result.currentNode = "242617d2832c5";
                break;
            case PlayerEntityTutorial.Rock:
                result.id = 45;
                result.gameDefinitionId = "rock_5";
                result.currentNode = "2426b9112d265";
                break;
            default:
                result.id = 51;
                result.gameDefinitionId = "missile_launcher";
                result.currentNode = "242617d28e9fc";
                break;
        }

        result.coordonates = pPosition;
        return result;
    }
}
