/*
 * Runs one fight scene. On Awake it makes sure the game controller exists, then finds or builds a
 * fight context: a tutorial context in the BoomizFight scene, or otherwise a local fight against
 * an AI on a random side. It then hooks energy and analytics handlers onto that context and fills
 * the missile and power button panels. Each frame, Update reads the context's state and calls the
 * context method that advances it, from initializing through running to over. Other scripts ask
 * this view for live buildings, launchers, bunkers and missiles near a point, convert world
 * positions to map coordinates, and change power energy. Tutorial helpers show hand and dialog
 * hints and can rebuild the context with the sides swapped.
 */
using System;
using System.Collections.Generic;
using BrareLix.Controller;
using BrareLix.Core;
using BrareLix.Lang;
using BrareLix.Model;
using BrareLix.Tools;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// One scene instance reached through the SingletonMonoBehaviour base; OnDestroy only tears down
/// the context when this object is that registered instance.
/// </summary>
public class FightView : SingletonMonoBehaviour<FightView>
{
	public GameObject Clouds;
	public FightContext Context;
	public GameObject TopBar;
	public GameObject BotBar;
	public GameObject FightUiRoot;
	public GameObject PanelBunker;
	public MapBoundaries DefenseMap;
	public Text TimerDisplay;
	/// <summary>
	/// Holds the last cartouche prefab loaded by either createCartoucheButton overload; every call
	/// reassigns it, so it only reflects the most recent load.
	/// </summary>
	private GameObject _misileCartoucheButton;
	public VerticalLayoutGroup MissilePanel;
	public LayoutGroup PowerPanel;
	public PowerActivationMessage PowerActivationMessage;
	public GameObject BunkerPanel;
	private FightEntityController _fightEntityController;
	private AssetBundleController _assetBundleController;
	public BoomizTimer Timer;
	/// <summary>
	/// Time scale pushed to TimedGameObject when the timer fires its RushChrono trigger; StartFight
	/// and the Over state put it back to 1.
	/// </summary>
	public float TimeScaleDuringRush = 1.5f;
	/// <summary>
	/// Both selection names start empty here, but Start sets them to null, so after Start they hold
	/// null rather than an empty string.
	/// </summary>
	public string MissileSelectedName = string.Empty;
	public string PowerSelectedName = string.Empty;
	public GameObject PowerActivation;
	private RawImage _powerActivationImage;
	public int CARTOUCHE_MISSILE_SIZE = 170;
	public float PowerAnimationDuration = 2f;
	private Animator _powerActivationAnimator;
	public FightWarningMessage FightWarningMessage;
	public int NumberText;
	public GameObject NoDragZone;
	private RectTransform _noDragZoneRectTransform;
	public List<GameObject> ToShowInDevMode = new List<GameObject>();
	public float SANITARYDISTANCE = 25f;
	public FightEmoteScript FightEmote;
	/// <summary>
	/// Seconds counted while Context is null; only after a fight has started does passing
	/// nullContextMaxWaitTime send the player to the result screen.
	/// </summary>
	public float nullContextWaitTimer;
	public float nullContextMaxWaitTime = 2f;
	/// <summary>
	/// Becomes true only at the end of init, once the context, panels and handlers are in place.
	/// </summary>
	public bool IsInit { get; private set; }
	/// <summary>
	/// Backing delegate for OnFightInitDone, invoked at the end of init; a subscriber added after
	/// that call is not called for it, so check IsInit first.
	/// </summary>
	private Action _onFightInitDone_Internal;
	public event Action OnFightInitDone
	{
	    add
	    {
	        _onFightInitDone_Internal += value;
	    }

	    remove
	    {
	        _onFightInitDone_Internal -= value;
	    }
	}

	/// <summary>
	/// Set when the Start state is handled, so Update can tell a context lost mid-fight from one
	/// not yet created; cleared after the result screen opens so that happens once.
	/// </summary>
	private bool hasFightStartedYet;
	protected override void Awake()
	{
		// The map is built before any init path runs, because the building searches and
		// WorldPositionToMapCoordinates convert through DefenseMap.
		DefenseMap.BuildMatrix();

		base.Awake ();

		// Caches the image and animator that PlayPowerActivation and HidePowerActivation use; with
		// PowerActivation unassigned they stay null.
		if (PowerActivation != null) {
			_powerActivationImage = PowerActivation.GetComponentInChildren<RawImage>();
			_powerActivationAnimator = PowerActivation.GetComponent<Animator>();
			PowerActivation.SetActive(false);
		}
		foreach (GameObject gameObject in ToShowInDevMode) 
		{
			gameObject.SetActive(false);
		}
		// Keeps the game loop running when the app loses focus, so the fight's timer and states
		// keep moving.
		Application.runInBackground = true;
		IsInit = false;
		// If the controller is not ready, preInit runs now and init waits for OnGameReady;
		// otherwise both run at once. preInit must come first because init uses the controllers it
		// caches.
		if (!GameController.IsInitialized) 
		{
			GameController.Instanciate ();
			GameController.Instance.OnGameReady += init;
			GameController.Instance.Init ();
			GameController.Instance.CreateSocialPlateform ("default");
			preInit ();
		}
		else 
		{
			preInit ();
			init ();
		}
	}

	private GameObject _buildingLine;
	private void Start()
	{
		// Selections are cleared to null once the scene starts.
		MissileSelectedName = null;
		PowerSelectedName = null;
	}

	protected void Update()
	{
		// With no context the frame only counts waiting time; once it passes
		// nullContextMaxWaitTime (2 by default) after a fight has started, the result screen opens
		// with false and the free cost-and-reward.
		if (Context == null)
		{
            nullContextWaitTimer += Time.deltaTime;
            if (nullContextWaitTimer > nullContextMaxWaitTime && hasFightStartedYet)
            {
                var screen = GameController.Instance.ScreenManager.Goto (ScreenManager.LayerName.SCREENS, "ResultMatch");
                var resultMatcScreen = screen.GetComponent<ResultMatchScript> ();
                if (resultMatcScreen != null)
                {
                    resultMatcScreen.SetAnimationData(false, Utils.ToList(CostAndReward.Free));
                }

                hasFightStartedYet = false;
            }
            return;
		}
		// Each branch asks the context to move on (CheckForReadyToStart, NotifyStart, StartFight,
		// CheckForGameOver, NotifyGameOver); this view never sets State itself.
		switch (Context.State)
		{
		case FightState.Initializing:
	
			AnimateCloud[] clouds = Clouds.GetComponentsInChildren<AnimateCloud>();

			// The side line is made once. Defenders get the defense line, clouds drifting down and
			// the cloud layer turned 180 degrees; attackers get the attack line with clouds
			// drifting up and no rotation.
			if (_buildingLine == null)
			{
				if (Context.Player.IsDefending)
				{
					_buildingLine = Instantiate(GameController.Instance.AssetBundleController.GetAssetInBundle<GameObject>("hud", "Line_Def"));
					for (int i = 0; i < clouds.Length; i++)
					{
                        clouds[i].direction = new Vector2(0f, -5f);
					}
                    Clouds.transform.localRotation = Quaternion.Euler(0,0,180);
				}
				else
				{
					_buildingLine = Instantiate(GameController.Instance.AssetBundleController.GetAssetInBundle<GameObject>("hud", "Line_Atk"));
					for (int i = 0; i < clouds.Length; i++)
					{
						clouds[i].direction = new Vector2(0f, 5f);
					}
					Clouds.transform.localRotation = Quaternion.Euler(0,0,0);
				}
				
				// The asset lookup may give null, so the line is only parented to this view when
				// it exists.
				if (_buildingLine != null)
				{
					_buildingLine.transform.SetParent(gameObject.transform);
				}
			}

			Context.CheckForReadyToStart();
			break;
		case FightState.ReadyToStart:
			Context.NotifyStart();
	    	// Defenders see the bunker panel turned 180 degrees to match their flipped view; its
	    	// Show method is called by name three seconds later through Invoke.
	    	PowerActivationMessage.SetPosition(Context.Player.IsDefending);
	    	if (Context.Player.IsDefending)
	    	{
	     	   PanelBunker.transform.rotation = Quaternion.Euler(0,0,180);
	    	}
		    var di = PanelBunker.GetComponent<DisplayBunkerLeft>();
		    if(di != null)
		    {
			    di.Invoke("Show",3);
		    }
			Context.InstanciateMenuStartFight();
			break;
		case FightState.Start:
			Context.StartFight();
		    // Marks the fight as started, so a later loss of Context leads to the result screen.
		    hasFightStartedYet = true;
            DisplayBunkerLeft bunker = PanelBunker.GetComponent<DisplayBunkerLeft>();
		    if (bunker != null)
		    {
			    bunker.Hide();
		    }
			
			break;
		case FightState.Running:
			RunFight();
			Context.CheckForGameOver();
			break;
		case FightState.Cinematic:
			Context.CinemaModActive();
				break;
		// The timer stops and time scale returns to 1 before the context hears the game is over,
		// so the rush speed does not carry past the fight.
		case FightState.Over:
			Timer.End();
			TimedGameObject.SetTimeScale(1f);
			Context.NotifyGameOver();
			break;
		default:
			break;
		}
	}

	private void init()
	{
		// Reuses a context already in the scene, such as one kept alive across a scene load; only
		// when none exists is a new one built.
		Context = FindObjectOfType<FightContext>();
		if (Context == null)
		{
		    if (SceneManager.GetActiveScene().name == "BoomizFight")
		    {
		        initBoomizTutorialContext(true);
		    }
		    else
		    {
		        var contextGameObject = new GameObject("Fight Context", typeof (LocalFight));
		        Context = contextGameObject.GetComponent<LocalFight>();
		        // Integer Random.Range(0, 2) gives 0 or 1, so the human attacks or defends with
		        // even odds against a behaviour-tree AI that has fresh PlayerData.
		        if (UnityEngine.Random.Range(0, 2) >= 1)
		        {
		            Context.InitFightingPlayers<HumanPlayerAttack, BTAIPlayerDefense>(
		                GameController.Instance.PlayerData, new PlayerData());
		        } else
		        {
		            Context.InitFightingPlayers<HumanPlayerDefense, BTAIPlayerAttack>(
		                GameController.Instance.PlayerData, new PlayerData());
		        }

		        // On the defending side only entities whose row i is above 4 are active defenses;
		        // for example, i = 5 is active and i = 4 is not.
		        var boomizDefPlayer = Context.Player.IsDefending ? Context.Player : Context.Opponent;
		        foreach (var entity in boomizDefPlayer.GetPlayerData().defenseMapData.entitiesOnMap)
		        {
		            entity.IsActiveDefenseEntity = entity.coordonates.i > 4;
		        }
		    }
        }
        else if (SceneManager.GetActiveScene().name == "BoomizFight")
        {
            firstDialog();
        }



        // The context is prepared and the battle started with 120 before the panels read which
        // entities the player owns.
        Context.PreInit();
		Context.InitBattle(120f);
		// The analytics handler removes itself when it runs for a non-tutorial fight.
		Context.OnFightEnd += SendEndFightAnalytics;
		setMissilePanel();
		setPowerPanel();
	    // These handlers feed power energy: attackers gain when they launch, and defenders gain
	    // when their side destroys a missile, including through Glouton effects.
	    Context.OnMissileInstantiated += onMissileInstantiatedPowerUp;
	    Context.OnFightActorExplodes += onMissileExplodePowerUp;
        Context.OnFightActorDoesActionOnFightActor += onFightActorDoesActionOnFightActorHandleEnergy;

		SoundController.Instantiate();
		SoundController.Instance.Play("jingle_prefight", "Fx");
		IsInit = true;
		// Fires OnFightInitDone once setup is finished.
		if (_onFightInitDone_Internal != null)
		{
			_onFightInitDone_Internal();
		}
	}



	/// <summary>
	/// Energy is kept per power entry: each key in PlayerFightEntities that contains "power" is
	/// raised by pAmount, with no upper cap here; other keys are left alone.
	/// </summary>
	public void AddEnergyAmount(float pAmount)
	{
        var keys = Context.Player.PlayerFightEntities.Keys;
	    foreach (var key in keys)
	    {
	        if (!key.Contains("power")) continue;
	        Context.Player.SetCurrentEnergy(key, Context.Player.GetCurrentEnergy(key) + pAmount);
	    }
	}

    /// <summary>
    /// Same as AddEnergyAmount but clamped at 0; for example, 3 minus 5 becomes 0.
    /// </summary>
    public void RemoveEnergyAmount(float pAmount)
    {
        foreach (var key in Context.Player.PlayerFightEntities.Keys)
        {
            if (!key.Contains("power")) continue;
            Context.Player.SetCurrentEnergy(key, Mathf.Max(0f, Context.Player.GetCurrentEnergy(key) - pAmount));
        }
    }

    /// <summary>
    /// Opponent version of AddEnergyAmount, with the same "power" key filter and no cap.
    /// </summary>
    public void AddOpponentEnergyAmount(float pAmount)
    {
        foreach (var key in Context.Opponent.PlayerFightEntities.Keys)
        {
            if (!key.Contains("power")) continue;
            Context.Opponent.SetCurrentEnergy(key, Context.Opponent.GetCurrentEnergy(key) + pAmount);
        }
    }

    /// <summary>
    /// Opponent version of RemoveEnergyAmount, clamped at 0.
    /// </summary>
    public void RemoveOpponentEnergyAmount(float pAmount)
    {
        foreach (var key in Context.Opponent.PlayerFightEntities.Keys)
        {
            if (!key.Contains("power")) continue;
            Context.Opponent.SetCurrentEnergy(key, Mathf.Max(0f, Context.Opponent.GetCurrentEnergy(key) - pAmount));
        }
    }

    private void SendEndFightAnalytics(FightEndArgs pFightEndArgs)
	{
        // Tutorial fights return before tracking and before unsubscribing.
        if (GameController.Instance.PlayerData.IsInTuto) return;
        
        var analyticsController = GameController.Instance.AnalyticsController;

		// Equipped missile ids fill slots 1 to 4 in order; any slot left unfilled stays null in
		// the event parameters.
		var missileEquipped = new string[4];
		Context.OnFightEnd -= SendEndFightAnalytics;
		var index = 0;
		foreach (var missileId in pFightEndArgs.EquippedMissileIds)
		{
			missileEquipped [index++] = missileId;
		}

		// is_player_attacking is the negation of IsPlayerDefending; type_of_fight is "local" only
		// for a LocalFight context and "online" for any other type.
		analyticsController.TrackCustomEvent ("end_fight", "has_won", pFightEndArgs.HasPlayerWin.ToString (),
			new string[] {
				"is_player_attacking",(!pFightEndArgs.IsPlayerDefending).ToString ()
				, "slot_1", missileEquipped[0]
				,"slot_2",missileEquipped[1]
				,"slot_3",missileEquipped[2]
				,"slot_4",missileEquipped[3],
				"type_of_fight",Context is LocalFight ? "local" :"online"
			});
	}

	/// <summary>
	/// Caches the controllers and creates the live missile list; this must run before init and
	/// before any missile lookup.
	/// </summary>
	private void preInit()
	{
		_fightEntityController = GameController.Instance.FightEntityController;
		_assetBundleController = GameController.Instance.AssetBundleController;
		AllLiveMissiles = new List<MissileView>();
	}

	/// <summary>
	/// Called from outside to begin play. It invokes the context's start, resets time scale to 1,
	/// and hooks the rush trigger before the timer plays.
	/// </summary>
	public void StartFight()
	{
		Context.InvokeStartFight();
		TimedGameObject.SetTimeScale(1f);
		if (Timer != null)
		{
			Timer.OnTriggerReached += OnRushStarted;
			Timer.Play();
		}
	}

	private void OnRushStarted(string pTriggerName)
	{
		// Only the RushChrono trigger changes speed; any other trigger name is ignored.
		if (pTriggerName == "RushChrono")
		{
			TimedGameObject.SetTimeScale(TimeScaleDuringRush);
		}
	}

	public void OnTimerOver()
	{
		
		
	}

	/// <summary>
	/// Runs on every Running frame: it makes the missile panel's parent visible and advances both
	/// players' cooldowns by TimedGameObject's delta time.
	/// </summary>
	private void RunFight()
	{
		MissilePanel.transform.parent.gameObject.SetActive(true);
		Context.Player.UpdateFightEntityCooldownProgressList(TimedGameObject.GetDeltaTime());
		Context.Opponent.UpdateFightEntityCooldownProgressList(TimedGameObject.GetDeltaTime());
	}


    /// <summary>
    /// An attacking owner gains energy on each launch, except for ids containing "loco". The gain
    /// is the powerAtk stat at the owner's level, indexed as level minus 1, so level 3 reads
    /// BaseStatsPerLevel[2].
    /// </summary>
    private void onMissileInstantiatedPowerUp(MissileInstantiatedArgs pArgs){
 
    		var missile = pArgs.InstantiatedMissileGO.GetComponent<MissileView>();
             var missileOwner = missile.Owner;


	    if (pArgs.MissileId.Contains("loco"))
	    {
	        return;
	    }
        if (!missileOwner.IsDefending)
        {
            var missileDefinition = _fightEntityController.GetFightEntityDefinition<MissileDefinition>(pArgs.MissileId);
            foreach (var key in missileOwner.PlayerFightEntities.Keys)
            {
                if (!key.Contains("power")) continue;
                var powerUpFactor = missileDefinition.BaseStatsPerLevel[missileOwner.GetFightEntityLevel(pArgs.MissileId) - 1].GetStat("powerAtk");
                missileOwner.SetCurrentEnergy(key, missileOwner.GetCurrentEnergy(key) + powerUpFactor);
            }
        }
    }

    /// <summary>
    /// When a missile is destroyed, the owner of its destroyer gets the missile's powerDef stat on
    /// each power entry, but only if that owner is defending and the destroyer is not an EMPView.
    /// </summary>
    private void onMissileExplodePowerUp(FightActor pExplodingActor)
    {
        if (pExplodingActor is MissileView && pExplodingActor.Destroyer != null && !(pExplodingActor.Destroyer is EMPView))
        {
            var missileOwner = pExplodingActor.Destroyer.Owner;
            if (missileOwner != null && missileOwner.IsDefending)
            {
                foreach (var key in missileOwner.PlayerFightEntities.Keys)
                {
                    if (!key.Contains("power")) continue;
                    missileOwner.SetCurrentEnergy(key, missileOwner.GetCurrentEnergy(key) + pExplodingActor.GetCurrentStat("powerDef"));
                }
            }
        }
    }

    /// <summary>
    /// A Glouton effect acting for a defender counts as destroying the actor it hits, so the
    /// explosion reward is reused; that actor must still be a missile with a destroyer for energy
    /// to be added.
    /// </summary>
    private void onFightActorDoesActionOnFightActorHandleEnergy(FightActor pActorDoingTheAction, FightActor pActorSufferringTheAction)
    {
        var effect = pActorDoingTheAction as MissileEffect;
        if (pActorDoingTheAction.Owner.IsDefending && effect != null && effect.Type == MissileEffectType.Glouton)
        {
            onMissileExplodePowerUp(pActorSufferringTheAction);
        }
    }

    /// <summary>
    /// Creates one button for each missile definition the player owns, in the order the definitions
    /// enumerate.
    /// </summary>
    private void setMissilePanel()
	{
		
		var missileDefinitions = _fightEntityController.AllMissileDefinitions;
		foreach (KeyValuePair<string, MissileDefinition> pair in missileDefinitions)
		{
            if (Context.Player.HasThePlayerThisFightEntity(pair.Value.Type,pair.Value.id))
			{
                createCartoucheButton(pair.Value);
			}
	
		}
	}

	private void setPowerPanel()
	{
		var powerDefinitions = _fightEntityController.AllPowerDefinitions;
		foreach (KeyValuePair<string, PowerDefinition> pair in powerDefinitions)
		{
            if (Context.Player.HasThePlayerThisFightEntity(pair.Value.Type,pair.Value.id))
			{
                createCartoucheButton(pair.Value);
			}
		}
	}

    /// <summary>
    /// Both overloads load the cartouche prefab from the asset bundle on every call and return
    /// quietly if the definition or prefab is missing. The instance is named Cartouche_ plus the id
    /// and parented with worldPositionStays false, so the layout places it.
    /// </summary>
    private void createCartoucheButton(MissileDefinition missileDefinition)
    {
        if (missileDefinition == null)
        {
            return;
        }
        _misileCartoucheButton =
            _assetBundleController.GetAssetInBundle<GameObject>(
                "screens", "Cartouche_Boomiz_Fight");
        if (_misileCartoucheButton == null)
        {
            return;
        }
        GameObject instanceButton = Instantiate(_misileCartoucheButton);
        instanceButton.name = "Cartouche_" + missileDefinition.id;
        instanceButton.transform.SetParent(MissilePanel.transform, false);
        instanceButton.GetComponent<FightActorCartouche>().SetFightEntityDefinition(missileDefinition);
    }

    /// <summary>
    /// Power version of the missile overload, using the power prefab and PowerPanel.
    /// </summary>
    private void createCartoucheButton(PowerDefinition powerDefinition)
    {
        if (powerDefinition == null)
        {
            return;
        }
        _misileCartoucheButton =
            _assetBundleController.GetAssetInBundle<GameObject>(
                "screens", "Cartouche_Power_Fight");
        if (_misileCartoucheButton == null)
        {
            return;
        }
        GameObject instanceButton = Instantiate(_misileCartoucheButton);
        instanceButton.name = "Cartouche_" + powerDefinition.id;
        instanceButton.transform.SetParent(PowerPanel.transform, false);
        instanceButton.GetComponent<FightActorCartouche>().SetFightEntityDefinition(powerDefinition);
    }

    public void OnButtonCancelMenuPressed()
    {
        CustomDebug.Log("MenuCancelPressed");
        GameController.Instance.ScreenManager.Goto(ScreenManager.LayerName.SCREENS, string.Empty);
    }
    public void OnButtonMenuFightPressed()
    {
        CustomDebug.Log("MenuFightPressed");
        GameController.Instance.ScreenManager.Goto(ScreenManager.LayerName.SCREENS, "MenuFightWindow");
    }

    public void OnButtonConfirmLeavePressed()
    {
        CustomDebug.Log("OnButtonConfirmLeavePressed");
    }

	/// <summary>
	/// Only direct children of this view are scanned; destroyed buildings and deeper children are
	/// left out.
	/// </summary>
	public List<BuildingView> GetAliveBuilding()
	{
		List<BuildingView> result = new List<BuildingView> ();
		for (int i = 0; i < gameObject.transform.childCount; ++i) 
		{
			var currentBuilding = transform.GetChild (i).GetComponent<BuildingView> ();
			if (currentBuilding != null && !currentBuilding.IsDestroyed)
			{
				result.Add (currentBuilding);
			}
		}
		return result;
	}

    /// <summary>
    /// Same scan as GetAliveBuilding, returning building ids instead.
    /// </summary>
    public List<int> GetAvailableBuildingIdsForShot()
    {
        List<int> result = new List<int>();
        for (int i = 0; i < gameObject.transform.childCount; ++i)
        {
            var currentBuilding = transform.GetChild(i).GetComponent<BuildingView>();
            if (currentBuilding != null && !currentBuilding.IsDestroyed)
            {
                result.Add(currentBuilding.Id);
            }
        }
        return result;
    }

	/// <summary>
	/// Created in preInit; null until then.
	/// </summary>
	public List<MissileView> AllLiveMissiles { get; private set; }

	/// <summary>
	/// Entries whose Unity object has been destroyed compare equal to null and are skipped.
	/// </summary>
	public void ExplodeEverything()
	{
		for (int i = 0; i < AllLiveMissiles.Count; ++i)
		{
			MissileView missileView = AllLiveMissiles[i];
			if (missileView != null)
			{
				missileView.Explode();
			}
		}
	}


    /// <summary>
    /// The defending side's buildings are searched whichever side the player is on.
    /// </summary>
    public BuildingView GetMissilesLauncherAround(Vector3 pPositionTarget)
    {
        var allLaunchers = Context.Player.IsDefending
            ? Context.Player.GetDefenseBuildings()
            : Context.Opponent.GetDefenseBuildings();
        return selectClosestMissileLauncher(allLaunchers, pPositionTarget);
    }

    /// <summary>
    /// The probe point takes each missile's z before the bounds test, so only x and y decide a hit;
    /// the first match in list order wins.
    /// </summary>
    public MissileView GetMissileAt(Vector3 pPositionTarget)
    {
        foreach (var missile in AllLiveMissiles)
        {
            if (missile == null) continue;

            var searchedMissileCollider = missile.GetComponent<Collider2D>();
            if (searchedMissileCollider == null) continue;

            pPositionTarget.z = missile.transform.position.z;

            if (searchedMissileCollider.bounds.Contains(pPositionTarget))
            {
                return missile;
            }
        }
        return null;
    }
	public BuildingView GetBuildingAround(Vector3 pPositionTarget)
	{
		var allBuildings = Context.Player.IsDefending ? Context.Player.GetDefenseBuildings() : Context.Opponent.GetDefenseBuildings();
		return selectClosestBuilding(allBuildings, pPositionTarget);
	}

    /// <summary>
    /// Closeness uses only the x of map-local positions. The first building is taken as is, then
    /// replaced when it has no hitpoints or when a live candidate is strictly nearer; if Utils
    /// gives 6 for the current and 2 for the candidate, the candidate wins. Ties keep the earlier
    /// one. An empty list gives null, and if all are dead the last one is returned.
    /// </summary>
    protected BuildingView selectClosestBuilding(List<BuildingView> pBuildings, Vector3 pPositionTarget)
    {
        BuildingView resultBuilding = null;
        foreach (var building in pBuildings)
        {
            if (resultBuilding == null)
            {
                resultBuilding = building;
                continue;
            }
            var positionCandidate = DefenseMap.MapCoordToLocalPosition(building.BuildingEntity.coordonates);
            var positionCurrentBuilding = DefenseMap.MapCoordToLocalPosition(resultBuilding.BuildingEntity.coordonates);
            if (resultBuilding.GetCurrentStat("hitpoint") <= 0f)
            {
                resultBuilding = building;
            }
            else if (Utils.DistanceBetweenTwoPosition(positionCandidate.x, pPositionTarget.x) < Utils.DistanceBetweenTwoPosition(positionCurrentBuilding.x, pPositionTarget.x) 
                            && building.GetCurrentStat("hitpoint") > 0f)
            {
                resultBuilding = building;
            }
        }
        return resultBuilding;
    }
    /// <summary>
    /// Same selection rule as selectClosestBuilding, but only for buildings whose definition id is
    /// missile_launcher.
    /// </summary>
    protected BuildingView selectClosestMissileLauncher(List<BuildingView> pBuildings, Vector3 pPositionTarget)
    {
        BuildingView resultBuilding = null;
        foreach (var building in pBuildings)
        {
            if (building.BuildingEntity.gameDefinitionId != "missile_launcher") continue;

            if (resultBuilding == null)
            {
                resultBuilding = building;
                continue;
            }
            var positionCandidate = DefenseMap.MapCoordToLocalPosition(building.BuildingEntity.coordonates);
            var positionCurrentBuilding = DefenseMap.MapCoordToLocalPosition(resultBuilding.BuildingEntity.coordonates);
            if (resultBuilding.GetCurrentStat("hitpoint") <= 0f)
            {
                resultBuilding = building;
            }
            else if (Utils.DistanceBetweenTwoPosition(positionCandidate.x, pPositionTarget.x) < Utils.DistanceBetweenTwoPosition(positionCurrentBuilding.x, pPositionTarget.x)
                            && building.GetCurrentStat("hitpoint") > 0f)
            {
                resultBuilding = building;
            }
        }
        return resultBuilding;
    }


	/// <summary>
	/// The world point is moved into this view's local space and offset by the map origin.
	/// Multiplying by the inverse PassageMatrix gives grid units, which are rounded to the nearest
	/// integers for i and j.
	/// </summary>
	public int2 WorldPositionToMapCoordinates(Vector3 worldPos, MapType pMapType)
	{
		var defenseMapVertexes = DefenseMap;
		var localCoord = transform.InverseTransformPoint(worldPos) - defenseMapVertexes.OriginPosition;
		var passageMatrix = defenseMapVertexes.PassageMatrix;
		var matrixResult = passageMatrix.inverse.MultiplyPoint(localCoord);
		int2 result = new int2 { i = Mathf.RoundToInt(matrixResult.x), j = Mathf.RoundToInt(matrixResult.y) };
		return result;
	}

	/// <summary>
	/// First tries one random bunker. If it is dead, it falls back to the living bunker with the
	/// most hitpoints, or null when none is alive. The Count check after Random.Range always holds
	/// because the upper bound is exclusive.
	/// </summary>
	public BuildingView GetBunkerStillAlive()
	{
		var allBuildings = Context.Player.IsDefending ? Context.Player.GetDefenseBuildings() : Context.Opponent.GetDefenseBuildings();

		var bunkers = allBuildings.FindAll(b => b.BuildingEntity.gameDefinitionId == "bunker");
		BuildingView candidate = null;
		if (bunkers != null && bunkers.Count > 0)
		{
			var candidateIndex = UnityEngine.Random.Range(0, bunkers.Count);
			if (bunkers.Count > candidateIndex && bunkers[candidateIndex].GetCurrentStat("hitpoint") > 0f)
			{
				return bunkers[candidateIndex];
			}

			for (int i = 0; i < bunkers.Count; ++i)
			{
				var bunkerCandidate = bunkers[i];
				if (bunkerCandidate.GetCurrentStat("hitpoint") <= 0f)
					continue;
				if (candidate == null || candidate.GetCurrentStat("hitpoint") < bunkerCandidate.GetCurrentStat("hitpoint"))
				{
					candidate = bunkerCandidate;
				}
			}
		}
		return candidate;
	}

	/// <summary>
	/// Returns the first living missile launcher in the defending side's building list order.
	/// </summary>
	public BuildingView GetFirstMissileLauncherStillAlive()
	{
		var allBuildings = Context.Player.IsDefending ? Context.Player.GetDefenseBuildings() : Context.Opponent.GetDefenseBuildings();
		if (allBuildings != null)
		{
			for (int i = 0; i < allBuildings.Count; ++i)
			{
				var building = allBuildings[i];
				if (building.BuildingEntity.gameDefinitionId == "missile_launcher" && building.GetCurrentStat("hitpoint") > 0f)
					return building;
			}
		}
		return null;
	}

	/// <summary>
	/// The RectTransform is fetched on first use. A touch counts when its y is at or below the
	/// zone's position y plus its height times lossyScale.y, so any point below that top edge
	/// counts.
	/// </summary>
	public bool IsScreenPositionInNoDragZone(Vector2 pTouchedScreenPosition)
	{
		if (_noDragZoneRectTransform == null)
		{
			_noDragZoneRectTransform = NoDragZone.GetComponent<RectTransform>();
		}
		return pTouchedScreenPosition.y <= _noDragZoneRectTransform.position.y + _noDragZoneRectTransform.rect.height * _noDragZoneRectTransform.lossyScale.y;
	}

	/// <summary>
	/// Loads a texture named after the power id plus _Description from the thumbnails bundle, plays
	/// PowerShow, and calls HidePowerActivation by name after PowerAnimationDuration seconds. It
	/// needs the image and animator cached in Awake.
	/// </summary>
	public void PlayPowerActivation(string pPowerId)
	{
		string powerDescriptionName = pPowerId + "_Description";
		Texture2D powerGraphic = GameController.Instance.AssetBundleController.GetAssetInBundle<Texture2D>("thumbnails", powerDescriptionName);
		_powerActivationImage.texture = powerGraphic;
		PowerActivation.SetActive(true);
		_powerActivationAnimator.Play("PowerShow");
		Invoke("HidePowerActivation", PowerAnimationDuration);
	}

	public void HidePowerActivation()
	{
		_powerActivationAnimator.Play("PowerHide");
	}

	/// <summary>
	/// Only the registered singleton destroys the context's GameObject, so destroying a duplicate
	/// view leaves the live fight untouched.
	/// </summary>
	private void OnDestroy()
	{
		if(SingletonMonoBehaviour<FightView>.instance == this && Context != null)
		{
			Destroy(Context.gameObject);
		}
	}

	public void OnButtonExitFightPressed()
	{
		// Sets the city map as the next destination before going through the entry doors screen.
		NewFightTransitionScreen.NextDestination = NewFightTransitionScreen.TransitionDestination.CityMap;
		GameController.Instance.ScreenManager.Goto(ScreenManager.LayerName.DOORS, "FightEntryDoors", false, new ScreenManager.LayerName[1]);
	}

	/// <summary>
	/// Swaps sides in the tutorial: a defending player attacks in the new context, then the context
	/// reloads the tutorial scene.
	/// </summary>
	public void OnButtonAttDefShiftPressed(){

		var boomizIsAtt = false;
		if (Context.Player.IsDefending)
		{
			boomizIsAtt = true;
		}
		attDefShifttBoomizTutorialContext(boomizIsAtt);
		Context.LoadBoomizTutorialFightScene();
	}

	public void OnButtonHowToFightPressed(){

		tutoDialogGenerator();
	}

	/// <summary>
	/// Hand position, angle and dialog key come from the tutorial data for the current missile and
	/// side; _boomizDirective must already be loaded by firstDialog.
	/// </summary>
	private void tutoDialogGenerator(){

		bool isAttack = false;
		if (!Context.Player.IsDefending) {
			isAttack = true;
		}
		string missileId = Context.GetBoomizTutorialMissile().Definition.id;
		float hand_X = _boomizDirective.GetBoomizTutorialPathpositionX(missileId, isAttack);
		float hand_Y = _boomizDirective.GetBoomizTutorialPathpositionY(missileId, isAttack);
		float hand_RotZ = _boomizDirective.GetBoomizTutorialPathAngle(missileId, isAttack);
		string dialog = _boomizDirective.GetBoomizTutorialDialog(missileId, isAttack);
        createDialogTuto(hand_X, hand_Y, hand_RotZ, dialog);
	}

	/// <summary>
	/// Hides every hint object that is assigned and clears the toggle flag.
	/// </summary>
	public void DeactivateDialogTuto(){
		if (GeoDialogTutorial != null)
		{
			GeoDialogTutorial.SetActive(false);
		}
		if (DragStraightMissile != null)
		{
			DragStraightMissile.SetActive(false);
		}
		if (DragCustomMissile != null)
		{
			DragCustomMissile.SetActive(false);
		}
		_bommizTutoOn = false;
	}


	private bool _bommizTutoOn;
	private RectTransform _rect;


	public GameObject GeoDialogTutorial;
	public GameObject DragStraightMissile;
	public GameObject DragCustomMissile;

	/// <summary>
	/// Works as a toggle: if a hint is already showing, it hides it instead. Otherwise it shows the
	/// localized dialog, picks the hand for bent or sinusoidal versus straight trajectories, then
	/// places it, turns it about z and sizes it to 500 by 600.
	/// </summary>
	private void createDialogTuto(float pHandX, float pHandY, float pHandRotZ, string pDialog){

		if (GeoDialogTutorial == null || DragStraightMissile == null || DragCustomMissile == null) {
			return;
		}

		bool trajectoryTypeIsBentOrIsSinusoidal = true;
		if (Context.GetBoomizTutorialMissile().Missile.trajectoryType == TrajectoryType.Straight)
		{
			trajectoryTypeIsBentOrIsSinusoidal = false;
		}

		if(_bommizTutoOn){
			DeactivateDialogTuto();
			return;
		}

		GeoDialogTutorial.SetActive(true);
		var dialog = GeoDialogTutorial.GetComponent<DialogScreen>();
		if (dialog != null)
		{
			dialog.SetDialog(BrareLix.Lang.LocalizationManager.ToLocalized(pDialog), false);
		}

		if (trajectoryTypeIsBentOrIsSinusoidal) 
		{
			DragCustomMissile.SetActive(true);
			_rect = DragCustomMissile.GetComponent<RectTransform>();
		} 
		 else
		{
			DragStraightMissile.SetActive(true);
			_rect = DragStraightMissile.GetComponent<RectTransform>();
		}

		_rect.localPosition = new Vector3(pHandX, pHandY, _rect.localPosition.z);
		_rect.rotation = Quaternion.AngleAxis(pHandRotZ, Vector3.forward);
		// Width and height are set in separate calls, so each call keeps the other dimension's
		// current value.
		RecTransformSetSize (_rect, new Vector2 (500f, _rect.rect.size.y));
		RecTransformSetSize (_rect, new Vector2 (_rect.rect.size.x, 600f));
		_bommizTutoOn = true;

	}

	/// <summary>
	/// Resizes by moving the offsets around the pivot. For example, going from width 400 to 500
	/// with pivot x 0.5 moves offsetMin.x by -50 and offsetMax.x by +50.
	/// </summary>
	public void RecTransformSetSize(RectTransform trans, Vector2 newSize){
		Vector2 oldSize = trans.rect.size;
		Vector2 deltaSize = newSize - oldSize;
		trans.offsetMin = trans.offsetMin - new Vector2(deltaSize.x * trans.pivot.x, deltaSize.y * trans.pivot.y);
		trans.offsetMax = trans.offsetMax + new Vector2(deltaSize.x * (1f - trans.pivot.x), deltaSize.y * (1f - trans.pivot.y));
	}


	/// <summary>
	/// Builds a tutorial context in which both sides use "bill" at level 1, and the AI has bill as
	/// its only attack and defense; pAtt decides whether the human attacks. init calls it with
	/// true.
	/// </summary>
	private void initBoomizTutorialContext(bool pAtt)
	{
		var contextGameObject = new GameObject("Fight Context", typeof(BoomizFightContext));
		Context = contextGameObject.GetComponent<BoomizFightContext>();
		var missile = new PlayerMissile ();
		missile.Definition = _fightEntityController.GetFightEntityDefinition<MissileDefinition>("bill");
		missile.FightEntity = new FightEntityInfo (){ Id = "bill", Lvl = 1 };
		((BoomizFightContext)Context).SetBoomizTutorialMissile (missile);
		((BoomizFightContext)Context).SetBoomizTutorialIAMissile (missile);
        var boomizPlayerData = ((BoomizFightContext)Context).GenerateBoomizTutorialPlayerData (missile);
        var boomizIAPlayerData = ((BoomizFightContext)Context).GenerateBoomizTutorialPlayerData (missile);
        boomizIAPlayerData.MissileData.Infos = new List<FightEntityInfo> (){ new FightEntityInfo () { Id = "bill", Lvl = 1 } };
        boomizIAPlayerData.MissileData.Attacks = new List<string> (){ "bill" };
        boomizIAPlayerData.MissileData.Defenses = new List<string> (){ "bill" };
		if (pAtt) {
			Context.InitFightingPlayers<HumanPlayerAttack, IAPlayerDefense>(boomizPlayerData , boomizIAPlayerData);
		} else {
			Context.InitFightingPlayers<HumanPlayerDefense, IAPlayerAttack>(boomizPlayerData , boomizIAPlayerData);
		}
		firstDialog ();
	}

	/// <summary>
	/// Shows the dialog and the hand hint that match the missile's trajectory, clears the toggle
	/// flag and loads the tutorial data, then builds the dialog. Because the flag is false,
	/// createDialogTuto shows the hint rather than hiding it.
	/// </summary>
	private void firstDialog(){

		bool trajectoryTypeIsBentOrIsSinusoidal = true;
		if (Context.GetBoomizTutorialMissile().Missile.trajectoryType == TrajectoryType.Straight)
		{
			trajectoryTypeIsBentOrIsSinusoidal = false;
		}
		if (GeoDialogTutorial != null)
		{
			GeoDialogTutorial.SetActive(true);
		}
		if (DragStraightMissile != null) 
		{
			if (trajectoryTypeIsBentOrIsSinusoidal) 
			{
				DragStraightMissile.SetActive (false);
			}
			else 
			{
				DragStraightMissile.SetActive (true);
			}
		}
		if (DragCustomMissile != null)
		{
			if (trajectoryTypeIsBentOrIsSinusoidal) 
			{
				DragCustomMissile.SetActive (true);
			}
			else 
			{
				DragCustomMissile.SetActive (false);
			}
		}
		_bommizTutoOn = false;
		_boomizDirective = GameController.Instance.BoomizTutorialData;
		_boomizDirective.LoadBoomizTutorialData();
		tutoDialogGenerator();
	}

	/// <summary>
	/// Assigned and loaded in firstDialog; tutoDialogGenerator reads it.
	/// </summary>
	private BoomizTutorialData _boomizDirective;

	/// <summary>
	/// Builds the next tutorial context before the scene reload and keeps it with
	/// DontDestroyOnLoad, so init finds it through FindObjectOfType. The player keeps the chosen
	/// missile, the AI missile is bill, and the AI data comes from the player's missile under its
	/// own name.
	/// </summary>
	private void attDefShifttBoomizTutorialContext(bool pAtt)
	{
		var attDefShiftContextGameObject = new GameObject("Fight Context", typeof(BoomizFightContext));
		var attDefShiftContext = attDefShiftContextGameObject.GetComponent<BoomizFightContext>();
		DontDestroyOnLoad (attDefShiftContextGameObject);
		var playerMissile = Context.GetComponent<BoomizFightContext> ().GetBoomizTutorialMissile ();
		attDefShiftContext.SetBoomizTutorialMissile (playerMissile);
		var IAMissile = new PlayerMissile ();
		IAMissile.FightEntity = new FightEntityInfo () { Id = "bill", Lvl = 1 };
		IAMissile.Definition = _fightEntityController.GetFightEntityDefinition<MissileDefinition>("bill");
		attDefShiftContext.SetBoomizTutorialIAMissile (IAMissile);

		var playerBoomizPlayerData = attDefShiftContext.GetComponent<BoomizFightContext> ().GenerateBoomizTutorialPlayerData (playerMissile);
		playerBoomizPlayerData.MissileData.Infos = new List<FightEntityInfo> (){ new FightEntityInfo () { Id = playerMissile.FightEntity.Id, Lvl = 1 } };
		playerBoomizPlayerData.MissileData.Attacks = new List<string> (){ playerMissile.FightEntity.Id };
		playerBoomizPlayerData.MissileData.Defenses = new List<string> (){ playerMissile.FightEntity.Id };

		var iAPlayerBoomizPlayerData = attDefShiftContext.GetComponent<BoomizFightContext> ().GenerateBoomizTutorialPlayerData ( playerMissile);
		iAPlayerBoomizPlayerData.PlayerName = "AI_BoomizFightTuto";

		if (pAtt) {
			attDefShiftContext.InitFightingPlayers<HumanPlayerAttack, BTAIPlayerDefense>(playerBoomizPlayerData , iAPlayerBoomizPlayerData);
		} else {
			attDefShiftContext.InitFightingPlayers<HumanPlayerDefense, BTAIPlayerAttack>(playerBoomizPlayerData , iAPlayerBoomizPlayerData);
		}
		attDefShiftContext.UpdateCurrentMissileForPlayer (playerMissile.Definition.id, "bill");
	}

	
}
