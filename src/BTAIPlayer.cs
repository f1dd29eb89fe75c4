/*
 * Drives a computer-controlled fighter. A behavior tree agent, loaded from an asset bundle in
 * Init, calls back into the public methods to pick missiles, powers and targets and to launch
 * them. Alongside it, an interception planner answers incoming enemy missiles:
 * OnMissileInstantiation scores each new enemy missile by the buildings it is headed for and
 * stores it in _missilesOnBoard. AutomatedKillingMachine then predicts positions, groups threats,
 * builds candidate launches per launcher and missile type, keeps the best per threat and fires at
 * most one per call. Update must see a running fight before it binds the opponent, buildings and
 * clock and starts the tree, and many helpers clear, fill and return shared list fields, so their
 * results hold only until the next such call.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using BrareLix.Controller;
using BrareLix.Core;
using BrareLix.Model;
using BrareLix.BehaviorTree;

/// <summary>
/// Per-missile-type stats are cached at Init in dictionaries keyed by definition id, so
/// GenerateSolutions and the post-launch damage bookkeeping read them without going back to the
/// definitions.
/// </summary>
public class BTAIPlayer : BoomizFightingPlayer
{
    #region FIELDS

    /// <summary>
    /// Bound in Start when the FightView singleton already exists, otherwise in Update's first
    /// running frame; Init does not set these and reads the singleton directly instead.
    /// </summary>
    protected FightView _fightView;
    protected FightContext _fightContext;

    /// <summary>
    /// When true, the planner writes every new, updated, chosen and launched solution through
    /// Debug.Log, which can be several lines per frame.
    /// </summary>
    public Boolean AI_VERBOSE_DEBUG = false;
    /// <summary>
    /// When true, threats, clusters, launch lines and building top edges are drawn with
    /// Debug.DrawLine and DebugExtension.
    /// </summary>
    public Boolean AI_VISUAL_DEBUG = false;

    /// <summary>
    /// Minimum seconds between two launches by LaunchSelectedMissile. TryConsumeSolutions waits for
    /// the larger of this and 0.5, and AutomatedKillingMachine drops planned actions more than a
    /// tenth of it (0.1 s) past their launch time.
    /// </summary>
    public const float REACTION_TIME = 1.0f;

    /// <summary>
    /// Null until the first running Update, which fills it with this side's defense buildings;
    /// GenerateSolutions and AutomatedKillingMachine index it without a null check, so they rely on
    /// that frame having passed.
    /// </summary>
    protected List<BuildingView> _myBuildings;
	/// <summary>
	/// Subset of _myBuildings whose entity id is "missile_launcher"; GetRandomLauncherPosition
	/// later narrows it to launchers with hitpoints left and keeps the narrowed list.
	/// </summary>
	protected List<BuildingView> _myMissileLaunchers;

    /// <summary>
	/// A list of BrareLix.Core.FightActor tmps. This collection is used for performances and avoid using alloc
	/// </summary>
    protected List<BrareLix.Core.FightActor> _fightActors = new List<BrareLix.Core.FightActor>();
    /// <summary>
	/// A list containing the building of the player remaining alive on the fight
	/// </summary>
	protected List<FightActor> _opponentBuildings = new List<FightActor>();
	/// <summary>
	/// A list containing the missiles of the opponent player
	/// </summary>
	protected List<FightActor> _opponentMissiles = new List<FightActor>();
    /// <summary>
	/// A list containing the missiles of this player
	/// </summary>
	protected List<FightActor> _myMissiles = new List<FightActor>();

    /// <summary>
    /// A list containing the missiles level of this player
    /// </summary>
    protected Dictionary<string, int> EquipedMissilesLevels = new Dictionary<string, int>();
    /// <summary>
    /// A list containing the powers level of this player
    /// </summary>
    protected Dictionary<string, int> EquipedPowersLevels = new Dictionary<string, int>();
    /// <summary>
    /// A list containing the missile definitions the player will use for attacking.
    /// </summary>
    protected List<BrareLix.Model.MissileDefinition> _missileDefinitions = new List<BrareLix.Model.MissileDefinition>(0);
    /// <summary>
    /// A list containing the speed of the missile the player will use for attacking.
    /// </summary>
    protected Dictionary<string, float> EquipedMissilesSpeed = new Dictionary<string, float>();
    /// <summary>
    /// A list containing the cooldown of the missile the player will use for attacking.
    /// </summary>
    protected Dictionary<string, float> EquipedMissilesCooldowns = new Dictionary<string, float>();
    /// <summary>
    /// A list containing the damage of the missile the player will use for attacking.
    /// </summary>
    protected Dictionary<string, float> EquipedMissilesDamage = new Dictionary<string, float>();
    /// <summary>
    /// A list containing the explosion radius of the missile the player will use for attacking.
    /// </summary>
    protected Dictionary<string, float> EquipedMissilesExplosionRadius = new Dictionary<string, float>();
    /// <summary>
    /// A list containing the explosion damage of the missile the player will use for attacking.
    /// </summary>
    protected Dictionary<string, float> EquipedMissilesExplosionDamage = new Dictionary<string, float>();

    /// <summary>
    /// Collider bounds per building definition id, captured in Update from the first building of
    /// each id; GenerateSolutions uses their top edge as the lowest height at which an interception
    /// may happen.
    /// </summary>
    protected Dictionary<string, Bounds> BuildingsBounds = new Dictionary<string, Bounds>();
	protected Dictionary<string, Bounds> BuildingsBoundsMax = new Dictionary<string, Bounds>();

	/// <summary>
	/// The behavior tree agent
	/// </summary>
    protected BehaviorTreeAgent bt;

    /// <summary>
    /// Holds the fixed tuning numbers and lookup tables the planner reads.
    /// </summary>
    private HeuristicValuation heuristicValuation = new HeuristicValuation();
	/// <summary>
	/// Enemy threats registered by OnMissileInstantiation with positive valuation.
	/// AutomatedKillingMachine lowers their simulated hitpoints after each interception and removes
	/// those at zero or below, and SelectMissilesToDestroy removes entries whose view is gone.
	/// </summary>
	private List<TargetData> _missilesOnBoard = new List<TargetData>();

    /// <summary>
    /// AI Possible Actions
    /// </summary>
    private Dictionary<string, AIAction> _possibleActions = new Dictionary<string, AIAction>();
    /// <summary>
    /// Reused output buffers of SelectMissilesToDestroy and GenerateMissileCombinations, cleared at
    /// the start of each call.
    /// </summary>
    private List<TargetData> missileToDestroy = new List<TargetData>();
    List<List<TargetData>> missileCombinations = new List<List<TargetData>>();

    private float expirationDate = float.PositiveInfinity;

    /// <summary>
    /// Per-call buffers of SelectBestSolutions: the chosen actions, and the missile definition ids
    /// those actions already use, so one missile type is committed to at most one solution per
    /// pass.
    /// </summary>
    private List<KeyValuePair<string, AIAction>> bestSolutions = new List<KeyValuePair<string, AIAction>>();
    private List<string> usedMissiles = new List<string>();

    /// <summary>
    /// Time within the fight has started
    /// </summary>
    private float _timePassed;
    /// <summary>
    /// Time left within the fight
    /// </summary>
    private float _timeLeft;

    /// <summary>
    /// Set once Update has seen a running fight and pushed OPPONENT_REF into the tree context;
    /// after that the one-time checks are skipped.
    /// </summary>
    private bool IsInit;
	/// <summary>
	/// Indicates we should delay the missile by this number of seconds
	/// </summary>
	private float timingError;

	/// <summary>
	/// Indicates the type of failure that is applied (timing / position / both)
	/// </summary>
	private TypeOfFailure errorMask;

	/// <summary>
	/// Position of the position the missile is meant to reach
	/// </summary>
	private Vector2 aimedPosition;
	/// <summary>
	/// Indicates when the player last used a missile
	/// </summary>
	private float LastLaunchTime;

    /// <summary>
    /// Launch start point chosen by ComputeTrajectory and read by LaunchSelectedMissile when it
    /// builds the trajectory.
    /// </summary>
    private Vector2 sp;

    /// <summary>
    /// A list the player can't target
    /// </summary>
    private List<BrareLix.Core.FightActor> _notToTarget = new List<BrareLix.Core.FightActor>();

    /// <summary>
	/// Holds the list of missiles of this faction currently equipped.
	/// </summary>
	public List<MissileDefinition> EquipedMissiles { get; private set; }
	/// <summary>
	/// Holds the list of powers of this faction currently equipped.
	/// </summary>
	public List<PowerDefinition> EquipedPowers { get; private set; }
    /// <summary>
    /// Holds the Target Selected
    /// </summary>
    /// 
    public BrareLix.Core.FightActor SelectedTarget { get; private set; }

    #endregion

    #region ENGINE METHODS
    /// <summary>
    /// Calls the base Start first, then binds the fight view and context if the FightView singleton
    /// exists.
    /// </summary>
    public void Start()
    {

        base.Start();

        // Binding Data
        if (!SingletonMonoBehaviour<FightView>.IsInstantiated)
        {
            // Without a FightView the fields stay null and Update binds them later.
            return;
        }

        _fightView = SingletonMonoBehaviour<FightView>.Instance;
        _fightContext = _fightView.Context;



        // A tree already running at this point is stopped; Update calls Run again once the fight
        // state is Running.
        if (bt != null && bt.IsRunning)
		{
			bt.Stop();
		}

	}
    public override void Init()
    {
		// The agent is added and its asset chosen before bt.Init, and its context is written only
		// after bt.Init. playerData is filled from the asset (defense map, missiles, powers)
		// before base.Init runs. The missile-instantiation event is subscribed last, through the
		// FightView singleton, which must already exist.
		EquipedMissiles = new List<MissileDefinition>();
		EquipedPowers = new List<PowerDefinition>();

        bt = gameObject.AddComponent<BehaviorTreeAgent>();


        // Random IA
        if (string.IsNullOrEmpty(playerData.PlayerName))
        {
            if (IsDefending)
                bt.btAsset = GameController.Instance.AssetBundleController.GetAssetInBundle<BTAsset>("ai", "AI_Simple_Defense");
            else
                bt.btAsset = GameController.Instance.AssetBundleController.GetAssetInBundle<BTAsset>("ai", "AI_Simple_Attack");
        }
        else // Specialized IA
            bt.btAsset = GameController.Instance.AssetBundleController.GetAssetInBundle<BTAsset>("ai", playerData.PlayerName);


		bt.Init();




        bt.context.Set<BoomizFightingPlayer>("IA_PLAYER_REF", this);
        PlayerMapModel _newMap = new PlayerMapModel();
		
		// The asset's defense map JSON overwrites a fresh model, which then replaces the player's
		// defense map. Entities whose i coordinate is above 4 are flagged as active defense, e.g.
		// i = 5 is flagged and i = 4 is not.
		JsonUtility.FromJsonOverwrite(bt.btAsset._defMap, _newMap);
        for(int i = 0; i < _newMap.entitiesOnMap.Count; i++)
        {
            _newMap.entitiesOnMap[i].IsActiveDefenseEntity = (_newMap.entitiesOnMap[i].coordonates.i > 4) ;
        }
		playerData.defenseMapData = _newMap;

        // Info, attack and defense lists are replaced, so whatever playerData held before is
        // discarded.
        playerData.MissileData.Infos = new List<FightEntityInfo>();
        playerData.MissileData.Attacks = new List<string>();
        playerData.MissileData.Defenses = new List<string>();

		// Each asset missile is registered as both attack and defense, equipped, and its per-level
		// stats cached. Levels are 1-based, so level 3 reads BaseStatsPerLevel[2] and
		// ExplosionData[2]. Ids must be unique here, since Dictionary.Add throws on a repeated
		// key.
		for (int i = 0; i < bt.btAsset._boomiz.Count; i++) 
		{
			EntityDescription _newEntityDescription = bt.btAsset._boomiz [i];

			BrareLix.Model.MissileDefinition _missileDef = GameController.Instance.FightEntityController.GetFightEntityDefinition<MissileDefinition> (_newEntityDescription.id);
			playerData.MissileData.AddFightEntity (_newEntityDescription.id, _newEntityDescription.level);
            playerData.MissileData.Attacks.Add(_newEntityDescription.id);
            playerData.MissileData.Defenses.Add(_newEntityDescription.id);
			EquipedMissiles.Add (_missileDef);

            EquipedMissilesLevels.Add(_newEntityDescription.id, _newEntityDescription.level);

			Stats _currStats = _missileDef.BaseStatsPerLevel [EquipedMissilesLevels [_missileDef.id] - 1];
            EquipedMissilesSpeed.Add(_newEntityDescription.id, _currStats.GetStat("speed"));
            EquipedMissilesCooldowns.Add(_newEntityDescription.id, _currStats.GetStat("cooldown"));
            // The cached damage is the damage against missiles; the planner uses it for
            // interception scoring and for booking simulated hitpoint loss.
            EquipedMissilesDamage.Add(_newEntityDescription.id, _currStats.GetStat("damageVsMissile"));
            EquipedMissilesExplosionRadius.Add(_newEntityDescription.id, _missileDef.ExplosionData[EquipedMissilesLevels[_missileDef.id] - 1].stats.GetStat("radius"));
            EquipedMissilesExplosionDamage.Add(_newEntityDescription.id, _missileDef.ExplosionData[EquipedMissilesLevels[_missileDef.id] - 1].stats.GetStat("damageVsMissile"));
        }

        playerData.PowerData.Infos = new List<FightEntityInfo>();
        playerData.PowerData.Attacks = new List<string>();
        playerData.PowerData.Defenses = new List<string>();
        for (int i = 0; i < bt.btAsset._powers.Count; i++) 
		{
			EntityDescription _newEntityDescription = bt.btAsset._powers [i];

			playerData.PowerData.AddFightEntity (_newEntityDescription.id, _newEntityDescription.level);
            playerData.PowerData.Attacks.Add(_newEntityDescription.id);
            playerData.PowerData.Defenses.Add(_newEntityDescription.id);
			EquipedPowers.Add (GameController.Instance.FightEntityController.GetFightEntityDefinition<PowerDefinition> (_newEntityDescription.id));
            
            // Unlike missiles, a repeated power id keeps its first level instead of throwing.
            if (!EquipedPowersLevels.ContainsKey(_newEntityDescription.id))
                EquipedPowersLevels.Add(_newEntityDescription.id, _newEntityDescription.level);
		}

		base.Init ();


        // From here on every missile spawned in the fight reaches OnMissileInstantiation, which
        // ignores this player's own.
        SingletonMonoBehaviour<FightView>.Instance.Context.OnMissileInstantiated += OnMissileInstantiation;
    }

    protected override void Update()
    {
        // Does nothing before Init has created the agent. The first running frame binds the
        // context and sets OPPONENT_REF. Later frames bind buildings once, advance the fight
        // clock, push it to the tree and restart the tree whenever it is not running.
        if (bt == null)
            return;
        base.Update();

		if (!IsInit) 
		{
			if (!SingletonMonoBehaviour<FightView>.IsInstantiated) 
			{
				return;
			}

			// The one-time setup waits for a Running fight, so a player created during setup stays
			// idle until then.
			if (SingletonMonoBehaviour<FightView>.Instance.Context.State != FightState.Running) 
			{
				return;
			}



			if (_fightContext == null) 
			{
				_fightView = SingletonMonoBehaviour<FightView>.Instance;
				_fightContext = _fightView.Context;
			}

			// The local player's opponent is the context's Opponent, and any other player's
			// opponent is the context's Player.
			if (IsLocalPlayer)
				bt.context.Set<BoomizFightingPlayer>("OPPONENT_REF", _fightContext.Opponent);
			else
				bt.context.Set<BoomizFightingPlayer>("OPPONENT_REF", _fightContext.Player);


			IsInit = true;
		}

		// Once the fight leaves Running nothing below runs, so the clock stops advancing and the
		// tree is not restarted.
		if (_fightContext.State != FightState.Running)
		{
			return;
		}




		// Binding building
		if (_myBuildings == null) 
		{
			// This side's buildings depend on IsLocalPlayer. The list is captured once and keeps
			// destroyed buildings, which later loops skip through IsDestroyed.
			_myBuildings = IsLocalPlayer ? _fightContext.Player.GetDefenseBuildings () : _fightContext.Opponent.GetDefenseBuildings ();

			for (int i = 0; i < _myBuildings.Count; i++) 
			{
				BuildingView _currBuilding = _myBuildings [i];
				// Only the first building of each definition id supplies bounds; later buildings
				// with the same id share them.
				if (!BuildingsBounds.ContainsKey (_currBuilding.GameDefinitionId)) 
				{
					BuildingsBounds.Add (_currBuilding.GameDefinitionId, _currBuilding.Collider2D.bounds);
				}
			}

		}

		if (_myMissileLaunchers == null) 
		{
			_myMissileLaunchers = _myBuildings.Where (obj => obj.BuildingEntity.gameDefinitionId == "missile_launcher").ToList ();
		}

        // _timePassed sums TimedGameObject's delta over running frames; FIGHT_TIME_LEFT is the
        // fightTimer stat minus that sum, e.g. 180 - 30.5 = 149.5.
        _timePassed += TimedGameObject.GetDeltaTime();

        _timeLeft = _fightContext.GetCurrentStat("fightTimer") - _timePassed;


        bt.context.Set("FIGHT_TIME", _timePassed);
        bt.context.Set("FIGHT_TIME_LEFT", _timeLeft);

        // Update the AI
        if (!bt.IsRunning)
        {
            bt.Run();
        }
    }

    /// <summary>
    /// Writes a typed value into the tree context under pKey; bt must exist, so this works only
    /// after Init.
    /// </summary>
    public void SetContextValue<T>(string pKey, T pValue)
    {
		bt.context.Set<T> (pKey, pValue);
	}


    #endregion ENGINE METHODS

    #region INTERNALS
    /// <summary>
    /// Get stats value according to stats enum
    /// </summary>
    private float GetStatsValue(BrareLix.Model.MissileDefinition pMissileDef, StatsNames pStats, int pLevelIndex = 0)
    {
        // The equipped level overrides pLevelIndex, turned into a 0-based index (level 2 gives
        // index 1); the argument is used only for missiles not in EquipedMissilesLevels. A
        // StatsNames value outside the listed cases yields 0.
        if (EquipedMissilesLevels.ContainsKey(pMissileDef.id))
            pLevelIndex = EquipedMissilesLevels[pMissileDef.id] - 1;
        float _ret = 0;
        switch (pStats)
        {
            case StatsNames.damageToBuilding:
				_ret = pMissileDef.BaseStatsPerLevel[pLevelIndex].GetStat("damageToBuilding");
                break;
            case StatsNames.hitpoint:
				_ret = pMissileDef.BaseStatsPerLevel[pLevelIndex].GetStat("hitpoint");
                break;
            case StatsNames.damageVsMissile:
				_ret = pMissileDef.BaseStatsPerLevel[pLevelIndex].GetStat("damageVsMissile");
                break;
            case StatsNames.lifeTime:
				_ret = pMissileDef.BaseStatsPerLevel[pLevelIndex].GetStat("lifeTime");
                break;
            case StatsNames.speed:
				_ret = pMissileDef.BaseStatsPerLevel[pLevelIndex].GetStat("speed");
                break;
            case StatsNames.cooldown:
				_ret = pMissileDef.BaseStatsPerLevel[pLevelIndex].GetStat("cooldown");
                break;
            case StatsNames.radius:
				_ret = pMissileDef.BaseStatsPerLevel[pLevelIndex].GetStat("radius");
                break;
        }

        return _ret;
    }

    /// <summary>
    /// Reads the actor's current runtime value of the stat instead of a definition value; unlisted
    /// stat names yield 0.
    /// </summary>
    private float GetStatsValue(FightActor pActor, StatsNames pStats)
    {
        float _ret = 0;
        switch (pStats)
        {
            case StatsNames.damageToBuilding:
                _ret = pActor.GetCurrentStat("damageToBuilding");
                break;
            case StatsNames.hitpoint:
                _ret = pActor.GetCurrentStat("hitpoint");
                break;
            case StatsNames.damageVsMissile:
                _ret = pActor.GetCurrentStat("damageVsMissile");
                break;
            case StatsNames.lifeTime:
                _ret = pActor.GetCurrentStat("lifeTime");
                break;
            case StatsNames.speed:
                _ret = pActor.GetCurrentStat("speed");
                break;
            case StatsNames.cooldown:
                _ret = pActor.GetCurrentStat("cooldown");
                break;
            case StatsNames.radius:
                _ret = pActor.GetCurrentStat("radius");
                break;
        }

        return _ret;
    }

    /// <summary>
    /// Gets the opponent missiles
    /// </summary>
    /// <returns></returns>
    private List<FightActor> GetOpponentMissiles(List<MissileView> pAliveMissiles, bool filterTrajectory = true)
	{
		// Refills the shared _opponentMissiles buffer and returns that same list, so a later call
		// replaces what an earlier caller received. With the default filter, only non-null
		// straight-flying missiles not owned by this player and not in _notToTarget are kept.
		_opponentMissiles.Clear();
		for (int i = 0; i < pAliveMissiles.Count; i++) 
		{
			FightActor _currActor = pAliveMissiles [i];
			if (_currActor != null && _currActor.Owner != this && !_notToTarget.Contains(_currActor) && filterTrajectory && (_currActor as MissileView).MissileTrajectoryType == TrajectoryType.Straight || !filterTrajectory) {
				_opponentMissiles.Add (_currActor);
			}
		}

        return _opponentMissiles;
	}

	
	private List<FightActor> GetMyMissiles(List<MissileView> pAliveMissiles)
    {
        _myMissiles.Clear();
        for (int i = 0; i < pAliveMissiles.Count; i++)
        {
            FightActor _currActor = pAliveMissiles[i];
            if (_currActor != null && _currActor.Owner == this)
            {
                _myMissiles.Add(_currActor);
            }
        }
        return _myMissiles;
    }

    /// <summary>
    /// Gets the building opponent buildings
    /// </summary>
    /// <param name="pBuildings"></param>
    /// <returns></returns>
    private List<FightActor> GetOpponentBuilding(List<BuildingView> pBuildings)
    {
        // Refills the shared _opponentBuildings buffer with buildings not owned by this player
        // whose current hitpoints are above zero, and returns that buffer.
        _opponentBuildings.Clear();
        for (int i = 0; i < pBuildings.Count; i++)
        {
            FightActor _currActor = pBuildings[i];
            if (_currActor.Owner != this && _currActor.GetCurrentStat("hitpoint") > 0f)
            {
                _opponentBuildings.Add(_currActor);
            }
        }

        return _opponentBuildings;
    }
    /// <summary>
    /// Gets the buildings from the given name.
    /// </summary>
    private List<FightActor> GetBuildingsFromName(List<FightActor> pBuildings, string pBuilding)
    {
        // Fills the shared _fightActors buffer with buildings whose entity id equals pBuilding;
        // the lowercased name of BuildingNames.Any matches every building. Each element is cast to
        // BuildingView, so pBuildings must hold buildings.
        _fightActors.Clear();
        for (int i = 0; i < pBuildings.Count; i++)
        {
            BuildingView _currActor = pBuildings[i] as BuildingView;
            if (_currActor.BuildingEntity.gameDefinitionId == pBuilding
                || pBuilding == BuildingNames.Any.ToString().ToLower())
            {
                _fightActors.Add(_currActor as FightActor);
            }
        }

        return _fightActors;
    }
    /// <summary>
    /// Gets the missiles from the given name.
    /// </summary>
    private List<FightActor> GetBoomizFromName(List<FightActor> pTargets, string pBoomizName)
    {
        // Keeps, in input order, the targets whose missile definition id equals pBoomizName, in
        // the shared _fightActors buffer; each element is cast to MissileView.
        _fightActors.Clear();

        for (int i = 0; i < pTargets.Count; i++)
        {
            MissileView _currMissile = pTargets[i] as MissileView;
            if (_currMissile.MissileDefinition.id == pBoomizName)
            {
                _fightActors.Add(pTargets[i]);
            }
        }

        return _fightActors;
    }
    /// <summary>
    /// Gets the missiles from the given name.
    /// </summary>
    private List<BrareLix.Model.MissileDefinition> GetBoomizFromName(List<BrareLix.Model.MissileDefinition> pTargets, string pBoomizName)
    {
        // Same filter over definitions, written into the shared _missileDefinitions buffer;
        // SetSelectedMissile relies on getting that buffer back.
        _missileDefinitions.Clear();

        for (int i = 0; i < pTargets.Count; i++)
        {
            BrareLix.Model.MissileDefinition _currMissile = pTargets[i];
            if (_currMissile.id == pBoomizName)
            {
                _missileDefinitions.Add(pTargets[i]);
            }
        }

        return _missileDefinitions;
    }
    /// <summary>
	/// Gets the opponent based on targeted stats
	/// </summary>
	/// <returns>The candidates from stat.</returns>
	/// <param name="pTargets">P targets.</param>
	/// <param name="pComparison">P comparison.</param>
	/// <param name="pStats">P stats.</param>
	/// <param name="pValue">P value.</param>
	private List<FightActor> GetCandidatesFromStat(List<FightActor> pTargets, FightActorComparisonOperator pComparison, StatsNames pStats, float pValue)
    {
        _fightActors.Clear();

        float _value = 0;
        bool _valid = false;

        if (pComparison == FightActorComparisonOperator.Lowest || pComparison == FightActorComparisonOperator.Greatest)
        {
            _fightActors.Add(pTargets[0]);
            pValue = GetStatsValue(pTargets[0], pStats);
        }

        for (int i = 0; i < pTargets.Count; i++)
        {
            if (pTargets[i].Owner != this)
            {
                _value = GetStatsValue(pTargets[i], pStats);
                if (pComparison == FightActorComparisonOperator.Lowest)
                {
                    if (_value < pValue)
                    {
                        _fightActors.Clear();
                        _fightActors.Add(pTargets[i]);
                        pValue = _value;
                    }
                    else if (_value == pValue)
                    {
                        _fightActors.Add(pTargets[i]);
                    }
                }
                else if (pComparison == FightActorComparisonOperator.Greatest)
                {
                    if (_value > pValue)
                    {
                        _fightActors.Clear();
                        _fightActors.Add(pTargets[i]);
                        pValue = _value;
                    }
                    else if (_value == pValue)
                    {
                        _fightActors.Add(pTargets[i]);
                    }
                }
                else
                {
                    _valid = false;
                    switch (pComparison)
                    {
                        case FightActorComparisonOperator.LowerThan:
                        case FightActorComparisonOperator.LowerThanField:
                            _valid = _value < pValue;
                            break;
                        case FightActorComparisonOperator.GreaterThan:
                        case FightActorComparisonOperator.GreaterThanField:
                            _valid = _value > pValue;
                            break;
                        case FightActorComparisonOperator.Equals:
                        case FightActorComparisonOperator.EqualsToField:
                            _valid = _value == pValue;
                            break;
                        case FightActorComparisonOperator.LowerThanOrEqual:
                        case FightActorComparisonOperator.LowerThanOrEqualToField:
                            _valid = _value <= pValue;
                            break;
                        case FightActorComparisonOperator.GreaterThanOrEqual:
                        case FightActorComparisonOperator.GreaterThanOrEqualToField:
                            _valid = _value >= pValue;
                            break;
                        case FightActorComparisonOperator.Exists:
                            _valid = !float.IsNaN(_value);
                            break;
                        case FightActorComparisonOperator.NotExists:
                            _valid = float.IsNaN(_value);
                            break;
                    }
                    if (_valid)
                    {
                        _fightActors.Add(pTargets[i]);
                    }
                }
            }
        }

        return _fightActors;
    }
    /// <summary>
    /// Gets the opponent based on targeted stats
    /// </summary>
    private List<FightActor> GetCandidatesFromStat(List<FightActor> pTargets, BoomizComparisonData pComp)
    {
        // Selects, in the shared _fightActors buffer, the targets not owned by this player whose
        // stat satisfies pComp. Lowest and Greatest first reset pComp.Value to the opposite
        // extreme and keep every actor tied at the best value, e.g. hitpoints 40, 25, 25 with
        // Lowest keep both 25s. The other operators compare with pComp.Value, each Field variant
        // behaving like its plain one, and Exists/NotExists test for NaN.
        _fightActors.Clear();

		if (pTargets.Count <= 0)
			return _fightActors;

        float _value = 0;
        bool _valid = false;

        if (pComp.Comparison == FightActorComparisonOperator.Lowest || pComp.Comparison == FightActorComparisonOperator.Greatest)
        {
            pComp.Value = pComp.Comparison == FightActorComparisonOperator.Lowest ? float.MaxValue : float.MinValue;
        }

        for (int i = 0; i < pTargets.Count; i++)
        {
            if (pTargets[i].Owner != this)
            {
                _value = GetStatsValue(pTargets[i], pComp.Stats);
                if (pComp.Comparison == FightActorComparisonOperator.Lowest)
                {
                    if (_value < pComp.Value)
                    {
                        _fightActors.Clear();
                        _fightActors.Add(pTargets[i]);
                        pComp.Value = _value;
                    }
                    else if (_value == pComp.Value)
                    {
                        _fightActors.Add(pTargets[i]);
                    }
                }
                else if (pComp.Comparison == FightActorComparisonOperator.Greatest)
                {
                    if (_value > pComp.Value)
                    {
                        _fightActors.Clear();
                        _fightActors.Add(pTargets[i]);
                        pComp.Value = _value;
                    }
                    else if (_value == pComp.Value)
                    {
                        _fightActors.Add(pTargets[i]);
                    }
                }
                else
                {
                    _valid = false;
                    switch (pComp.Comparison)
                    {
                        case FightActorComparisonOperator.LowerThan:
                        case FightActorComparisonOperator.LowerThanField:
                            _valid = _value < pComp.Value;
                            break;
                        case FightActorComparisonOperator.GreaterThan:
                        case FightActorComparisonOperator.GreaterThanField:
                            _valid = _value > pComp.Value;
                            break;
                        case FightActorComparisonOperator.Equals:
                        case FightActorComparisonOperator.EqualsToField:
                            _valid = _value == pComp.Value;
                            break;
                        case FightActorComparisonOperator.LowerThanOrEqual:
                        case FightActorComparisonOperator.LowerThanOrEqualToField:
                            _valid = _value <= pComp.Value;
                            break;
                        case FightActorComparisonOperator.GreaterThanOrEqual:
                        case FightActorComparisonOperator.GreaterThanOrEqualToField:
                            _valid = _value >= pComp.Value;
                            break;
                        case FightActorComparisonOperator.Exists:
                            _valid = !float.IsNaN(_value);
                            break;
                        case FightActorComparisonOperator.NotExists:
                            _valid = float.IsNaN(_value);
                            break;
                    }
                    if (_valid)
                    {
                        _fightActors.Add(pTargets[i]);
                    }
                }
            }
        }


        return _fightActors;
    }
    /// <summary>
    /// Gets the opponent based on targeted stats
    /// </summary>
    private List<BrareLix.Model.MissileDefinition> GetCandidatesFromStat(List<BrareLix.Model.MissileDefinition> pTargets, FightActorComparisonOperator pComparison, StatsNames pStats, float pValue)
    {
        // Picks equipped definitions by their stat at the equipped level, skipping those still on
        // cooldown. Lowest and Greatest keep all ties, e.g. speeds 10, 20, 10 with Lowest return
        // both 10s. Results go into the shared _missileDefinitions buffer.
        _missileDefinitions.Clear();

        float _value = 0;
        bool _valid = false;

        if (pComparison == FightActorComparisonOperator.Lowest)
        {
            pValue = float.MaxValue;
        }
        else if (pComparison == FightActorComparisonOperator.Greatest)
        {
            pValue = float.MinValue;
        }

        for (int i = 0; i < pTargets.Count; i++)
        {
            if (!isTheFightEntityReadyToFire(pTargets[i].id))
                continue;
            _value = GetStatsValue(pTargets[i], pStats);
            if (pComparison == FightActorComparisonOperator.Lowest)
            {
                if (_value < pValue)
                {
                    _missileDefinitions.Clear();
                    _missileDefinitions.Add(pTargets[i]);
                    pValue = _value;
                }
                else if (_value == pValue)
                {
                    _missileDefinitions.Add(pTargets[i]);
                }
            }
            else if (pComparison == FightActorComparisonOperator.Greatest)
            {
                if (_value > pValue)
                {
                    _missileDefinitions.Clear();
                    _missileDefinitions.Add(pTargets[i]);
                    pValue = _value;
                }
                else if (_value == pValue)
                {
                    _missileDefinitions.Add(pTargets[i]);
                }
            }
            else
            {
                _valid = false;
                switch (pComparison)
                {
                    case FightActorComparisonOperator.LowerThan:
                    case FightActorComparisonOperator.LowerThanField:
                        _valid = _value < pValue;
                        break;
                    case FightActorComparisonOperator.GreaterThan:
                    case FightActorComparisonOperator.GreaterThanField:
                        _valid = _value > pValue;
                        break;
                    case FightActorComparisonOperator.Equals:
                    case FightActorComparisonOperator.EqualsToField:
                        _valid = _value == pValue;
                        break;
                    case FightActorComparisonOperator.LowerThanOrEqual:
                    case FightActorComparisonOperator.LowerThanOrEqualToField:
                        _valid = _value <= pValue;
                        break;
                    case FightActorComparisonOperator.GreaterThanOrEqual:
                    case FightActorComparisonOperator.GreaterThanOrEqualToField:
                        _valid = _value >= pValue;
                        break;
                    case FightActorComparisonOperator.Exists:
                        _valid = !float.IsNaN(_value);
                        break;
                    case FightActorComparisonOperator.NotExists:
                        _valid = float.IsNaN(_value);
                        break;
                }
                if (_valid)
                {
                    _missileDefinitions.Add(pTargets[i]);
                }
            }
        }

        return _missileDefinitions;
    }

    #endregion INTERNALS


    #region DECISION MAKING

    #region DEFENSE
    protected override bool createPower(bool pIsTapped)
    {
        // Chooses what the power applies to, then hands over to the base. Area powers get no
        // choice here. Building powers take a random allowed unit id and the first defense
        // building with that id (null if none has it), or any random defense building when no ids
        // are listed. Boomiz powers take the first live missile not owned by this player, limited
        // to a random allowed id when ids are listed.
        PowerDefinition _powerDefinition;
        _powerDefinition = selectedDefinition as PowerDefinition;
        if (_powerDefinition == null)
            return false;

        switch (_powerDefinition.TargetingSystem)
        {
            case PowerTargetingSystem.Area:
                {
                }
                break;
            case PowerTargetingSystem.Building:
                {
                    if (_powerDefinition.ObjectTargetSettings.TargetabledUnitIds != null && _powerDefinition.ObjectTargetSettings.TargetabledUnitIds.Count > 0)
                    {
                        int _rand = UnityEngine.Random.Range(0, _powerDefinition.ObjectTargetSettings.TargetabledUnitIds.Count);

                        string _id = _powerDefinition.ObjectTargetSettings.TargetabledUnitIds[_rand];
                        powerBuildingClickedOn = (from obj in DefenseBuildings where obj.GameDefinitionId == _id select obj).ToList<BuildingView>().Find(obj => obj.GameDefinitionId == _id);
                    }
                    else
                    {
                        // No Restrictions - Global Power
                        powerBuildingClickedOn = DefenseBuildings[UnityEngine.Random.Range(0, DefenseBuildings.Count)];
                    }
                }
                break;

            case PowerTargetingSystem.Boomiz:
                {
                    if (SingletonMonoBehaviour<FightView>.Instance.AllLiveMissiles != null)
                    {
                        if (_powerDefinition.ObjectTargetSettings.TargetabledUnitIds != null && _powerDefinition.ObjectTargetSettings.TargetabledUnitIds.Count > 0)
                        {
                            int _rand = UnityEngine.Random.Range(0, _powerDefinition.ObjectTargetSettings.TargetabledUnitIds.Count);

                            string _id = _powerDefinition.ObjectTargetSettings.TargetabledUnitIds[_rand];
                            boomizClickedOn = (from obj in SingletonMonoBehaviour<FightView>.Instance.AllLiveMissiles where obj.GameDefinitionId == _id select obj).ToList<MissileView>().Find(obj => obj.Owner != this);
                        }
                        else
                        {
                            // No Restrictions - Global Power
                            boomizClickedOn = SingletonMonoBehaviour<FightView>.Instance.AllLiveMissiles.Find(obj => obj.Owner != this);
                        }
                    }
                }
                break;
        }
        return base.createPower(pIsTapped);
    }
    #endregion DEFENSE




    public List<TargetData> SelectMissilesToDestroy(ref List<TargetData> pMissilesOnBoard)
    {
        // Walks the board backwards so RemoveAt does not shift entries not yet visited, dropping
        // those whose view reads as null. Each survivor's SimulatedPos is predicted
        // BaseSimulationTime seconds ahead, or CustomMissileSimulatedTime for custom trajectories.
        // Entries with positive valuation that are not handled are returned, in reverse board
        // order, through the reused missileToDestroy list.
        missileToDestroy.Clear();
        for (int i = pMissilesOnBoard.Count - 1; i >= 0; i--)
        {
            TargetData data = pMissilesOnBoard[i];

            if (data.View != null)
            {
                FightActor _currActor = data.View;


                float _simulationTime = heuristicValuation.BaseSimulationTime;
                if(_currActor as MissileView != null && (_currActor as MissileView).MissileTrajectoryType == TrajectoryType.Custom)
                {
                    _simulationTime = heuristicValuation.CustomMissileSimulatedTime;
                }


                data.SimulatedPos = _currActor.GetNextPositionInTime(_simulationTime);

                if (data.View as MissileView != null && (data.View as MissileView).MissileTrajectoryType != TrajectoryType.Custom)
                {
                    // Straight missiles are clamped to their impact point, e.g. an impact at y =
                    // -40 and a prediction at y = -55 leave SimulatedPos at the impact position.
                    if (data.SimulatedPos.y < data.ImpactPosition.y)
                    {
                        data.SimulatedPos = data.ImpactPosition;
                    }
                }

                if (data.Valuation <= 0)
                {
                    if (AI_VISUAL_DEBUG)
                        Debug.DrawLine(_currActor.transform.position, data.SimulatedPos, Color.white);
                    continue;
                }

                if (AI_VISUAL_DEBUG)
                    Debug.DrawLine(_currActor.transform.position, data.SimulatedPos, Color.red);

                if (!data.IsHandled)
                    missileToDestroy.Add(data);

            }
            else
            {
                pMissilesOnBoard.RemoveAt(i);
            }
        }




        return missileToDestroy;
    }


    public List<List<TargetData>> GenerateMissileCombinations(List<TargetData> pMissiles)
    {
        // Builds the groups of threats one missile may hit together: every non-empty proper subset
        // of the straight-flying threats with at most 3 members, plus the whole input as one group
        // whatever its size or trajectory types. For straight threats A and B this gives [B] and
        // [A] from GetCombination, then [A, B].
        missileCombinations.Clear();
        if (pMissiles.Count <= 0)
            return missileCombinations;

        // Generates all other possibilities
        GetCombination<TargetData>(pMissiles.Where(obj => (obj.View as MissileView).MissileTrajectoryType == TrajectoryType.Straight).ToList(), missileCombinations, 3);
        if (pMissiles.Count > 0)
            missileCombinations.Add(pMissiles);


        // Returns a new list sorted by group size, largest first; OrderByDescending is stable, so
        // groups of equal size keep their generated order, e.g. [A, B], [B], [A].
        return missileCombinations.OrderByDescending(s => s.Count).ToList();

    }
    public Dictionary<string, AIAction> GenerateSolutions(List<List<TargetData>> AllPossibleCombinations, Dictionary<string, AIAction> pExistingActions)
    {
        // For each intact launcher, equipped missile type and threat group, checks whether one
        // missile fired from the launcher's collider centre at the group's average predicted
        // position can catch the whole group. Each passing case is recorded as an AIAction keyed
        // by launcher instance id, missile id and the threats' UniqueIDs. pExistingActions is
        // updated in place and returned, so solutions persist across frames.
        if (AllPossibleCombinations.Count <= 0)
            return pExistingActions;
        for (int building_i = 0; building_i < _myMissileLaunchers.Count; building_i++)
        {
            BuildingView building = _myMissileLaunchers[building_i];
            if (building.IsDestroyed)
                continue;

            int buildingInstanceId = building.GetInstanceID();
            Vector3 launchingPoint = building.Collider2D.bounds.center;

            if (AI_VISUAL_DEBUG)
                DebugExtension.DebugCircle(launchingPoint, new Vector3(0, 0, 1), Color.yellow, heuristicValuation.fixRadius);


            for (int k = 0; k < EquipedMissiles.Count; k++)
            {
                MissileDefinition missile = EquipedMissiles[k];

                float _missileSpeed = EquipedMissilesSpeed[missile.id];
                float _missileDamage = EquipedMissilesDamage[missile.id];
                float _missileExplosionRadius = EquipedMissilesExplosionRadius[missile.id];


                for (int a = 0; a < AllPossibleCombinations.Count; a++)
                {
                    List<TargetData> combination = AllPossibleCombinations[a];

                    float _maxSimulationDate = heuristicValuation.BaseSimulationTime;

                    Vector2 _centroid = Vector2.zero;
                    List<Vector3> positions = new List<Vector3>(combination.Count);
                    bool _IgnoreSolution = false;


                    for (int b = 0; b < combination.Count; b++)
                    {
                        TargetData target = combination[b];

                        _centroid += target.SimulatedPos;
                        positions.Add(target.SimulatedPos);


                        // A group is discarded if any member is predicted below the top of any
                        // intact building plus that member's own explosion radius, e.g. a top at y
                        // = -30 and radius 8 reject a prediction at y = -35.
                        for (int building_j = 0; building_j < _myBuildings.Count; building_j++)
                        {
                            BuildingView building_ = _myBuildings[building_j];
                            if (building_.IsDestroyed)
                                continue;
                            Vector3 upper_side = BuildingsBounds[building_.GameDefinitionId].max;


                            float correctDetectionHeight = upper_side.y + target.SimulatedExplosionRadius;


                            if (AI_VISUAL_DEBUG)
                            {
                                Debug.DrawLine(upper_side, upper_side - new Vector3(BuildingsBounds[building_.GameDefinitionId].size.x, 0.0f), Color.blue);
                            }
                            if (target.SimulatedPos.y < correctDetectionHeight)
                            {
                                _IgnoreSolution = true;
                            }

                            if (AI_VISUAL_DEBUG)
                            {
                                Debug.DrawLine(new Vector2(-9999f, correctDetectionHeight), new Vector2(9999f, correctDetectionHeight), Color.black);
                            }

                        }


                    }

                    // Mean of the predicted positions; groups are never empty, so the division is
                    // defined.
                    Vector2 _averagePos = _centroid / combination.Count;




                    // Every member must lie within the chosen missile type's explosion radius of
                    // the centroid, e.g. radius 10 accepts members 6 and 9 away but rejects one 12
                    // away.
                    bool _isValidConfiguration = true;
                    float _maxClustringDistance = float.PositiveInfinity;
                    for (int i = 0; i < combination.Count; i++)
                    {
                        TargetData target = combination[i];

                        if(AI_VISUAL_DEBUG)
                            DebugExtension.DebugCircle(_averagePos, new Vector3(0, 0, 1), Color.yellow, Vector2.Distance(_averagePos, target.SimulatedPos));
                        if (Vector2.Distance(_averagePos, target.SimulatedPos) > _missileExplosionRadius)
                        {
                            _isValidConfiguration = false;
                            break;
                        }
                        else
                        {
                            _maxClustringDistance = Mathf.Max(Vector2.Distance(_averagePos, target.SimulatedPos), _maxClustringDistance);
                        }

                    }

                    _maxClustringDistance = Mathf.Min(_maxClustringDistance, _missileExplosionRadius / 2f);

                    if (AI_VISUAL_DEBUG && combination.Count > 1)
                        DebugExtension.DebugCircle(_averagePos, new Vector3(0, 0, 1), _isValidConfiguration && !_IgnoreSolution ? Color.green : Color.red, _missileExplosionRadius);

                    var _vectorLen = Vector2.Distance(launchingPoint, _averagePos);

                    // The launcher must also be closer than fixRadius to the centroid.
                    if (_isValidConfiguration && !_IgnoreSolution && _vectorLen < heuristicValuation.fixRadius)
                    {
                        // Flight time is distance over speed plus the current timingError, and the
                        // launch is scheduled so the missile arrives when the look-ahead window
                        // ends. Example: distance 60 and speed 30 give 2 s against a 4 s window,
                        // so launch at Time.time + 2; a 5 s flight is dropped.
                        float _duration = Vector2.Distance(launchingPoint, _averagePos) / _missileSpeed;
                        _duration += timingError;

                        float _maximumThreatSimulationTime = heuristicValuation.BaseSimulationTime;
                        // A lone custom-trajectory threat uses the shorter custom look-ahead, the
                        // same span SelectMissilesToDestroy predicted it over.
                        if (combination.Count == 1 && (combination[0].View as MissileView).MissileTrajectoryType == TrajectoryType.Custom)
                        {
                            _maximumThreatSimulationTime = heuristicValuation.CustomMissileSimulatedTime;
                        }

                        float _launchDate = Time.time + _maximumThreatSimulationTime - _duration;
                        if(_launchDate < Time.time || _duration > _maximumThreatSimulationTime)
                        {
                            continue;
                        }

                        // Key format is {instanceId}(missileId) followed by [UniqueID] per member
                        // in group order, so the same launcher, type and group always map to the
                        // same entry.
                        string keyName = "{" + buildingInstanceId + "}" + "(" + missile.id + ")";
                        float _evaluationScore = 0;

                        // The score sums, for each member with hitpoints left, its valuation times
                        // the share of its simulated hitpoints the missile's damage removes,
                        // capped at 1: valuation 4, damage 30 and hitpoints 60 add 2.
                        for (int i = 0; i < combination.Count; i++)
                        {
                            TargetData _targetedMissile = combination[i];
                            if(_targetedMissile.SimulatedHitpoint > 0)
                                _evaluationScore += _targetedMissile.Valuation * Mathf.Clamp01(_missileDamage / _targetedMissile.SimulatedHitpoint);


                            keyName += "[" + combination[i].UniqueID + "]";
                        }


                        // An existing entry is refreshed when the new score is higher or its
                        // launch time is more than 0.1 s past; otherwise the earlier plan, launch
                        // time included, is kept.
                        if (pExistingActions.ContainsKey(keyName))
                        {

                            bool hasImprovement = _evaluationScore > pExistingActions[keyName]._evaluationScore;
                            bool isExpired = pExistingActions[keyName].expiredTime > 0.1f;
                            if (hasImprovement || isExpired)
                            {
                                if (AI_VERBOSE_DEBUG)
                                    Debug.Log("UPDATE SOLUTION " + pExistingActions[keyName] + "=> " + hasImprovement + " || " + isExpired + " (" + pExistingActions[keyName].expiredTime + ")");
                                pExistingActions[keyName]._startingBuilding = building;
                                pExistingActions[keyName]._targetedMissileData = combination;
                                pExistingActions[keyName]._usedEntityDefinitionId = missile.id;
                                pExistingActions[keyName]._targetPosition = _averagePos;
                                pExistingActions[keyName]._launchTime = _launchDate;
                                pExistingActions[keyName]._reachTime = _duration;
                                pExistingActions[keyName]._evaluationScore = _evaluationScore;
                            }
                        }
                        else
                        {
                            pExistingActions.Add(keyName, new AIAction
                            {
                                _startingBuilding = building,
                                _targetedMissileData = combination,
                                _usedEntityDefinitionId = missile.id,
                                _targetPosition = _averagePos,
                                _launchTime = _launchDate,
                                _reachTime = _duration,
                                _evaluationScore = _evaluationScore,
                            });
                            if (AI_VERBOSE_DEBUG)
                                Debug.Log("NEW SOLUTION " + pExistingActions[keyName]);
                        }


                    }
                    else if (AI_VISUAL_DEBUG && _isValidConfiguration && _IgnoreSolution && Vector2.Distance(launchingPoint, _averagePos) < heuristicValuation.fixRadius)
                    {
                        Debug.DrawLine(launchingPoint, _averagePos, Color.red);
                    }
                    else if (AI_VISUAL_DEBUG && _isValidConfiguration && !_IgnoreSolution && Vector2.Distance(launchingPoint, _averagePos) < heuristicValuation.fixRadius)
                    {
                        Debug.DrawLine(launchingPoint, _averagePos, Color.cyan);
                    }
                    else if (AI_VISUAL_DEBUG && !_isValidConfiguration && !_IgnoreSolution && Vector2.Distance(launchingPoint, _averagePos) < heuristicValuation.fixRadius)
                    {
                        Debug.DrawLine(launchingPoint, _averagePos, Color.gray);
                    }

                }

            }
        }


        return pExistingActions;
    }
    public List<KeyValuePair<string, AIAction>> SelectBestSolutions(List<TargetData> pMissilesToManage, Dictionary<string, AIAction> pExistingActions)
    {
        // Goes through threats from highest valuation down and picks at most one action per
        // threat, skipping threats covered by an earlier pick. A candidate must include that
        // threat, launch no more than 0.5 s in the past, and use a missile type that is off
        // cooldown and not already chosen in this pass.
        expirationDate = float.PositiveInfinity;


        usedMissiles.Clear();
        bestSolutions.Clear();

        if (pExistingActions.Count > 0)
        {

            List<int> missilesAlreadyUsed = new List<int>();
            foreach (var missile in pMissilesToManage.OrderByDescending(obj => obj.Valuation))
            {
                if (missilesAlreadyUsed.Contains(missile.UniqueID))
                    continue;



                if (AI_VISUAL_DEBUG)
                {
                    foreach (KeyValuePair<string, AIAction> pair in pExistingActions)
                    {
                        if(!pair.Value._startingBuilding.IsDestroyed)
                            Debug.DrawLine(pair.Value._startingBuilding.Collider2D.bounds.center, pair.Value._targetPosition, Color.green);
                    }
                }


                var _filteredCurrentSolution = pExistingActions.Where(obj => obj.Value._launchTime - Time.time > -0.5f)
                    .Where(obj => obj.Value._targetedMissileData.Any(miss => miss.UniqueID == missile.UniqueID) && isTheFightEntityReadyToFire(obj.Value._usedEntityDefinitionId) && !usedMissiles.Contains(obj.Value._usedEntityDefinitionId))
                    ;

                if (_filteredCurrentSolution.Count() > 0)
                {
                    // Only top-scoring candidates remain. Enumerable.OrderBy is stable, so the
                    // last orderby is the main key and the earlier ones break ties: Last() returns
                    // the cheapest type by GetMissileCosts, then the earliest launch, then the
                    // shortest reach time.
                    float MaxScore = (from obj in _filteredCurrentSolution select obj.Value._evaluationScore).Max();

                    var _finalList = from obj in _filteredCurrentSolution
                                     where obj.Value._evaluationScore == MaxScore
                                     orderby obj.Value._reachTime descending
                                     orderby obj.Value._launchTime descending
                                     orderby heuristicValuation.GetMissileCosts(obj.Value._usedEntityDefinitionId) descending
                                     select obj;

                    if (AI_VERBOSE_DEBUG)
                    { 
                        foreach (var a in _finalList)
                        {
                            Debug.Log(" - " + a.Value);
                        }
                    }
                    

                    var chosenMissile = _finalList.Last();
                    float _minimumDurationBeforeExpiration = chosenMissile.Value._launchTime;

                    bestSolutions.Add(chosenMissile);

                    missilesAlreadyUsed.AddRange(chosenMissile.Value._targetedMissileData.Select(obj => obj.UniqueID));


                    // expirationDate keeps the earliest launch time among this pass's picks and is
                    // read only by the debug log here.
                    expirationDate = Mathf.Min(expirationDate, _minimumDurationBeforeExpiration);
                    usedMissiles.Add(chosenMissile.Value._usedEntityDefinitionId);

                    if (AI_VERBOSE_DEBUG)
                        Debug.Log("BEST SOLUTION FOR " + missile.View.GameDefinitionId + "(" + missile.UniqueID + ") == " + chosenMissile.Value + "  (expiration date = " + expirationDate + ")");
                }
            }
        }




        return bestSolutions;
    }



    public string TryConsumeSolutions(List<KeyValuePair<string, AIAction>> pActionList)
    {
        // Fires at most one action per call and returns its key, or an empty string. Nothing fires
        // within max(REACTION_TIME, 0.5) = 1 s of the last launch. Actions are tried in list
        // order, and one fires when its launch time has passed, its launcher stands and its
        // missile type is off cooldown.
        if (pActionList.Count > 0)
        {
            if (Time.time > LastLaunchTime + Mathf.Max(REACTION_TIME, 0.5f))
            {

                foreach (KeyValuePair<string, AIAction> currAction in pActionList)
                {

                    if(currAction.Value._startingBuilding.IsDestroyed)
                        continue;


                    if (AI_VISUAL_DEBUG)
                        Debug.DrawLine(currAction.Value._startingBuilding.Collider2D.bounds.center, currAction.Value._targetPosition, Color.blue);


                    if (Time.time > currAction.Value._launchTime)
                    {
                        MissileDefinition _missile = (from obj in EquipedMissiles where obj.id == currAction.Value._usedEntityDefinitionId select obj).ToList().Find(obj => obj.id == currAction.Value._usedEntityDefinitionId);

                        if (isTheFightEntityReadyToFire(_missile.id))
                        {
                            // The missile flies straight from the launcher's collider centre to
                            // the planned point, shifted by a random offset in each axis from
                            // positionningError when errorMask has POSITION.
                            Vector2 _position = currAction.Value._targetPosition;
                            if ((errorMask & TypeOfFailure.POSITION) != 0)
                            {
                                _position += new Vector2(UnityEngine.Random.Range(bt.btAsset.positionningError.x, bt.btAsset.positionningError.y), UnityEngine.Random.Range(bt.btAsset.positionningError.x, bt.btAsset.positionningError.y));
                            }

                            List<Vector2> _customTrajectory = new List<Vector2>()
                            {
                                currAction.Value._startingBuilding.Collider2D.bounds.center,
                                _position,
                            };

                            CreateMissile(_missile, _customTrajectory, IsDefending ? FightSide.Defense : FightSide.Attack, IsLocalPlayer ? _fightContext.Player : _fightContext.Opponent);


                            // Cooldown and LastLaunchTime are both updated, so this type is not
                            // reused until ready and the 1 s spacing applies to the next call.
                            RestartFightEntityCooldown(_missile.id);
                            LastLaunchTime = Time.time;

                            if (AI_VERBOSE_DEBUG)
                                Debug.Log("ACTIVATING " + currAction.Key + " = " + currAction.Value);

                            return currAction.Key;
                        }

                    }
                }
            }
        }
        return string.Empty;



    }


    public void AutomatedKillingMachine()
    {
        
        // One planner tick: roll error flags, refresh timingError on every tenth frame, then
        // select threats, combine them, generate and choose solutions and fire, in that order.
        // errorPercents are stacked into thresholds and compared with an integer roll from 0 to
        // 99; with (10, 20, 5), rolls 0 to 10 give POSITION, 11 to 30 TIMING, 31 to 35 both, and
        // higher none.
        float _p1 = bt.btAsset.errorPercents.x;
        float _p2 = _p1 + bt.btAsset.errorPercents.y;
        float _p3 = _p2 + bt.btAsset.errorPercents.z;


        errorMask = 0;

        float _rand = UnityEngine.Random.Range(0, 100);
        if (_rand <= _p1)
        {
            errorMask = errorMask | TypeOfFailure.POSITION;
        }
        else if (_rand > _p1 && _rand <= _p2)
        {
            errorMask = errorMask | TypeOfFailure.TIMING;
        }
        else if (_rand > _p2 && _rand <= _p3)
        {
            errorMask = errorMask | TypeOfFailure.POSITION;
            errorMask = errorMask | TypeOfFailure.TIMING;
        }

        // timingError changes only on frames divisible by 10 and holds in between. A zero advance
        // range always delays by the late range, a zero late range always advances (a negative
        // value), and otherwise a coin flip picks one; without the TIMING flag it resets to 0.
        if (Time.frameCount % 10 == 0)
        {

            if ((errorMask & TypeOfFailure.TIMING) != 0)
            {
                if (bt.btAsset.timingErrorAdvance == Vector2.zero)
                {
                    timingError = UnityEngine.Random.Range(bt.btAsset.timingErrorLate.x, bt.btAsset.timingErrorLate.y);
                }
                else if (bt.btAsset.timingErrorLate == Vector2.zero)
                {
                    timingError = UnityEngine.Random.Range(bt.btAsset.timingErrorAdvance.x, bt.btAsset.timingErrorAdvance.y) * -1.0f;
                }
                else
                {
                    if (UnityEngine.Random.Range(0f, 1f) > 0.5f)
                    {
                        timingError = UnityEngine.Random.Range(bt.btAsset.timingErrorLate.x, bt.btAsset.timingErrorLate.y);
                    }
                    else
                    {
                        timingError = UnityEngine.Random.Range(bt.btAsset.timingErrorAdvance.x, bt.btAsset.timingErrorAdvance.y) * -1.0f;
                    }
                }
            }
            else
            {
                timingError = 0f;
            }
        }



        // SELECT MISSILES TO HANDLE
        List<TargetData> _missilesToProces = SelectMissilesToDestroy(ref _missilesOnBoard);

        // GENERATE ALL POSSIBLE OPTIMIZED COMBINATIONS
        _possibleActions = GenerateSolutions(GenerateMissileCombinations(_missilesToProces), _possibleActions);



        List<KeyValuePair<string, AIAction>> _foundActions = SelectBestSolutions(_missilesToProces, _possibleActions);
        string executedAction = TryConsumeSolutions(_foundActions);

        // After a launch, each targeted threat still on the board loses the missile's damage plus
        // its explosion damage, both against missiles. Example: 40 + 15 against 50 hitpoints
        // leaves -5, so the threat is removed along with every action aimed at it; at 70 hitpoints
        // it stays with 15.
        if (!string.IsNullOrEmpty(executedAction))
        {
            int index = _foundActions.FindIndex(obj => obj.Key == executedAction);
            if (index <= -1)
                return;
            KeyValuePair<string, AIAction> currAction = _foundActions[index];
            MissileDefinition _missile = (from obj in EquipedMissiles where obj.id == currAction.Value._usedEntityDefinitionId select obj).ToList().Find(obj => obj.id == currAction.Value._usedEntityDefinitionId);

            _possibleActions.Remove(executedAction);
            for (int i = 0; i < currAction.Value._targetedMissileData.Count; i++)
            {
                TargetData _currTarget = currAction.Value._targetedMissileData[i];

                var missileUniqueID = _currTarget.UniqueID;

                var _actualTargetIndex = _missilesOnBoard.FindIndex(obj => obj.UniqueID == missileUniqueID);

                if (_actualTargetIndex > -1)
                {
                    var _receivedDamageAmount = 0.0f;

                    _receivedDamageAmount += EquipedMissilesDamage[_missile.id];
                    _receivedDamageAmount += EquipedMissilesExplosionDamage[_missile.id];

                    _missilesOnBoard[_actualTargetIndex].SimulatedHitpoint -= _receivedDamageAmount;

                    if (_missilesOnBoard[_actualTargetIndex].SimulatedHitpoint <= 0f)
                    {
                        _missilesOnBoard.RemoveAt(_actualTargetIndex);
                        var _actionToRemove = _possibleActions.Where(obj => obj.Value._targetedMissileData.Any(missile => missile.UniqueID == missileUniqueID)).ToList();
                        foreach (var _removedAction in _actionToRemove)
                        {
                            _possibleActions.Remove(_removedAction.Key);
                        }
                    }
                }

            }
        }


        // Actions whose launch time is more than REACTION_TIME × 0.1 = 0.1 s past are dropped. The
        // keys are copied first because entries cannot be removed while enumerating the
        // dictionary.
        if (_possibleActions.Count > 0)
        {
            List<string> keyList = new List<string>(_possibleActions.Keys);
            for (int i = 0; i < keyList.Count; i++)
            {
                string _key = keyList[i];
                if (_possibleActions[_key].expiredTime > REACTION_TIME * 0.1f)
                {
                    _possibleActions.Remove(_key);
                }
            }
        }

        // Visual debug only: outlines each intact building and its top edge.
        for (int building_j = 0; building_j < _myBuildings.Count; building_j++)
        {
            BuildingView building_ = _myBuildings[building_j];
            if (building_.IsDestroyed)
                continue;
            if (AI_VISUAL_DEBUG)
            {
                DebugExtension.DebugBounds(building_.Collider2D.bounds, Color.magenta);
                Vector3 upper_side = building_.Collider2D.bounds.max;
                Debug.DrawLine(upper_side, upper_side - new Vector3(building_.Collider2D.bounds.size.x, 0.0f), Color.blue);
            }

        }


    }

    /// <summary>
    /// Combinisons of missile that can be sent simultaneously
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="set"></param>
    /// <param name="result"></param>
    /// <param name="pMaxNb"></param>
    private void GetCombination<T>(List<T> set, List<List<T>> result, int pMaxNb)
    {

        // Removes one element at a time and recurses, adding each resulting subset of up to pMaxNb
        // members not already in result; the duplicate check also stops the recursion, so each
        // subset is expanded once. Element order is kept. With A, B, C, D and max 3, [B, C, D] is
        // added first, then [C, D], [D], [C], and so on; the full set itself is never added.
        for (var i = 0; i < set.Count; i++)
        {
            var temp = new List<T>(set.Where((s, index) => index != i));

            if (temp.Count > 0 && result.Where(l => l.Count == temp.Count).Any(l => l.SequenceEqual(temp)) == false)
            {
                if (temp.Count <= pMaxNb)
                {
                    result.Add(temp);
                }
                GetCombination(temp, result, pMaxNb);
            }
        }
    }

    /// <summary>
    /// Registers an opponent missile as a threat and evaluates the damage it may deal to the buildings
    /// </summary>
    /// <param name="pArgs"></param>
    public void OnMissileInstantiation(MissileInstantiatedArgs pArgs)
    {
        // Turns each enemy missile spawn into a TargetData threat. Ids on the exclusion list are
        // not scored and never reach the board. Custom-trajectory missiles are valued by their
        // damageToBuilding alone. Straight ones are swept along their first trajectory segment and
        // valued by the first building hit plus any other buildings inside the explosion, and only
        // positive valuations are stored.
        MissileView _missileView = pArgs.InstantiatedMissileGO.GetComponent<MissileView>();
        if (_missileView.Owner == this)
            return;

        TargetData _data = new TargetData();
        _data.UniqueID = _missileView.GetInstanceID();
        _data.SimulatedHitpoint = _missileView.GetCurrentStat("hitpoint");
        _data.SimulatedSpeed = _missileView.GetCurrentStat("speed");
        _data.SimulatedExplosionRadius = _missileView.ExplosionStats.GetStat("radius");
        _data.View = _missileView;
        _data.IsHandled = false;
        _data.DamageToBeDone = new List<DamageThreatData>();
        _data.IsARealThreat = !heuristicValuation.IsExcludedFromComputing(_missileView.MissileDefinition.id);

        if (_data.IsARealThreat)
        {
            // The collider is swept up to 500 units into a five-slot buffer; unused slots keep a
            // null collider and zero distance, so they sort first and are skipped.
            Vector2 _direction = _missileView.trajectory[1] - _missileView.trajectory[0];
            Collider2D _collider = _missileView.GetComponent<Collider2D>();
            RaycastHit2D[] _hits = new RaycastHit2D[5];
            int _castDistance = 500;
            _collider.Cast(_direction, _hits, _castDistance);

            if (_missileView.MissileTrajectoryType == TrajectoryType.Custom)
            {
                _data.Valuation = _missileView.GetCurrentStat("damageToBuilding");
            }
            else
            {
                foreach (RaycastHit2D _hit in _hits.OrderBy(obj => obj.distance))
                {
                    if (_hit.collider == null)
                        continue;

                    BuildingView _building = _hit.collider.GetComponent<BuildingView>();
                    if (_building != null)
                    {
                        DamageThreatData _threat = new DamageThreatData();
                        _threat.AttackingEntity = _missileView;
                        _threat.TargetedEntity = _building;
                        _threat.IsByExplosion = false;
                        // The direct threat is damageToBuilding times the building's weight, e.g.
                        // 30 against a bunker (weight 2) is 60. The hit's centroid becomes the
                        // impact point that SelectMissilesToDestroy clamps predictions to.
                        _threat.ThreatValuation = _missileView.GetCurrentStat("damageToBuilding") * heuristicValuation.GetBuildingValue(_building.BuildingEntity.gameDefinitionId);
                        _data.DamageToBeDone.Add(_threat);
                        _data.Valuation += _threat.ThreatValuation;
                        _data.ImpactPosition = _hit.centroid;

                        // The explosion radius comes from the bundled explosion prefab as its
                        // world x scale times its circle collider radius, e.g. scale 2 and radius
                        // 1.5 give 3.
                        string _explosionName = "explosion_" + pArgs.MissileId;
                        GameObject _explosion = GameController.Instance.AssetBundleController.GetAssetInBundle<GameObject>("missiles", _explosionName);
                        float _scale = _explosion.transform.lossyScale.x;
                        float _colliderRadius = _explosion.GetComponent<CircleCollider2D>().radius;
                        float _explosionRadius = _scale * _colliderRadius;

                        if (AI_VISUAL_DEBUG)
                            DebugExtension.DebugCross(_data.ImpactPosition, _explosionRadius, Color.red, 20f);

                        Collider2D[] _overlaps = Physics2D.OverlapCircleAll(_hit.point, _explosionRadius, 1 << LayerMask.NameToLayer("BuildingFight"));
                        // More than one overlap means another building is in range. Each other
                        // building adds explosion damageToBuilding times its weight, e.g. 10 on a
                        // missile launcher takes the bunker example from 60 to 70.
                        if (_overlaps.Length > 1)
                        {
                            PlayerMissile _playerMissile = GameController.Instance.FightEntityController.GetPlayerMissile(playerData, _missileView.MissileDefinition.id);
                            float _explosionDamage = _missileView.MissileDefinition.ExplosionData[_playerMissile.FightEntity.Lvl - 1].stats.GetStat("damageToBuilding");
                            for (int i = 0; i < _overlaps.Length; i++)
                            {
                                BuildingView _otherBuilding = _overlaps[i].GetComponent<BuildingView>();
                                if (_otherBuilding != null && _otherBuilding != _building)
                                {
                                    DamageThreatData _explosionThreat = new DamageThreatData();
                                    _explosionThreat.AttackingEntity = _missileView;
                                    _explosionThreat.TargetedEntity = _otherBuilding;
                                    _explosionThreat.IsByExplosion = true;
                                    _explosionThreat.ThreatValuation = _explosionDamage * heuristicValuation.GetBuildingValue(_otherBuilding.BuildingEntity.gameDefinitionId);
                                    _data.DamageToBeDone.Add(_explosionThreat);
                                    _data.Valuation += _explosionThreat.ThreatValuation;
                                }
                            }
                        }
                        // Only the nearest building hit is scored.
                        break;
                    }
                }
            }

            if (_data.Valuation > 0f)
            {
                if (AI_VERBOSE_DEBUG)
                    Debug.Log("Adding Missile '" + (_data.View as MissileView).MissileDefinition.id + "' with threat = '" + _data.Valuation + "'");
                _missilesOnBoard.Add(_data);
            }
        }
    }
    #endregion DECISION MAKING


    #region PUBLIC_FUNCTIONS

	/// <summary>
	/// Planner record for one enemy missile. UniqueID is the view's instance id and links actions
	/// to threats. SimulatedPos is refreshed by SelectMissilesToDestroy, and SimulatedHitpoint is
	/// reduced by AutomatedKillingMachine after each interception until it reaches zero and the
	/// threat is removed.
	/// </summary>
	public class TargetData
	{
		public int UniqueID;
		public Vector2 SimulatedPos;
		public float SimulatedHitpoint; // Life - Damage Received After explosion
		public Vector2 ImpactPosition;
		public bool IsARealThreat;
		public bool IsHandled;
		public float Valuation;
		public List<DamageThreatData> DamageToBeDone;
		public FightActor View;
        public float SimulatedSpeed;
        public float SimulatedExplosionRadius;
    }

    /// <summary>
    /// One building a threat may damage, directly or by explosion, with the weighted damage that
    /// was added to the threat's Valuation.
    /// </summary>
    public struct DamageThreatData
    {
        public float ThreatValuation;
        public FightActor TargetedEntity;
        public FightActor AttackingEntity;
        public bool IsByExplosion;
    }

    /// <summary>
    /// Bit flags: POSITION and TIMING combine to 3 when both apply, and 0 means no error.
    /// </summary>
    public enum TypeOfFailure
    {
        POSITION = 0x1,
        TIMING = 0x2,
    };
    /// <summary>
    /// A planned interception: which missile type to fire from which launcher, toward which point,
    /// at what Time.time, against which threats, and with what score. GenerateSolutions creates and
    /// refreshes these, SelectBestSolutions chooses among them and TryConsumeSolutions fires them.
    /// </summary>
    public class AIAction {
        public string _usedEntityDefinitionId;
        public float _evaluationScore;
        public List<TargetData> _targetedMissileData;
        public BuildingView _startingBuilding;
        public Vector2 _targetPosition;
        public float _launchTime;
        public float _reachTime;

        public Boolean hasExpired
        {
            get
            {
                return Time.time > _launchTime;
            }
        }
        /// <summary>
        /// Seconds since the planned launch time, negative while the launch is still ahead; launch
        /// at 12.0 with Time.time 12.3 gives 0.3, which AutomatedKillingMachine treats as stale
        /// (over 0.1).
        /// </summary>
        public float expiredTime
        {
            get
            {
                return Time.time - _launchTime;
            }
        }

        /// <summary>
        /// Text used by the verbose debug logs.
        /// </summary>
        public override string ToString()
        {

            return "Launch " + _usedEntityDefinitionId + " to " + _targetPosition + " at " + _launchTime + "(actualTime = " + Time.time + ") (evaluation=" + _evaluationScore + ")(reachtime = " + _reachTime + ")";
        }
    }
    public class HeuristicValuation
    {

        /// <summary>
        /// fixRadius bounds the launcher-to-target distance GenerateSolutions accepts. The two
        /// times are look-ahead seconds, used both for predicting threat positions and for
        /// scheduling launches.
        /// </summary>
        public float fixRadius = 100;
        public float BaseSimulationTime = 4;
        public float CustomMissileSimulatedTime = 2;

        /// <summary>
        /// Missile ids listed here are not scored by OnMissileInstantiation and so never become
        /// threats.
        /// </summary>
        private List<string> exclusionList = new List<string>() { "pepper" };
        /// <summary>
        /// Weights applied to damage against each building type; unlisted buildings weigh 1.
        /// </summary>
        private Dictionary<string, float> buildingValue = new Dictionary<string, float>()
        {
            { "bunker", 2 },
            { "missile_launcher", 1 },
        };
        /// <summary>
        /// Per-missile cost, the main tie-break in SelectBestSolutions with the cheapest first;
        /// unlisted missiles cost 0, so they win ties.
        /// </summary>
        private Dictionary<string, float> missileCosts = new Dictionary<string, float>()
        {
            { "bill", 4 },
            { "cruzader", 7 },
            { "lee", 10 },
            { "flash", 8 }
        };

        public bool IsExcludedFromComputing(string pEntityId)
        {
            return exclusionList.Contains(pEntityId);
        }
        public float GetBuildingValue(string pBuildingId)
        {
            if(buildingValue.ContainsKey(pBuildingId))
            {
                return buildingValue[pBuildingId];
            }
            return 1;
        }
        public float GetMissileCosts(string pMissileId)
        {
            if (missileCosts.ContainsKey(pMissileId))
            {
                return missileCosts[pMissileId];
            }
            return 0;
        }


    }
    #endregion



    #region BT COMPLIANCE
    /// <summary>
    /// Defines the Boomiz composition to use
    /// </summary>
    /// <param name="pComposition"></param>
    /// <returns></returns>
    public List<BrareLix.Model.MissileDefinition> SetBoomizComposition(List<EntityDescription> pComposition)
    {
        // Replaces the equipped missiles with pComposition, matching ids in lower case. Stat
        // dictionaries are written by indexer, so entries are overwritten rather than rebuilt, and
        // ids no longer equipped keep theirs. A repeated id is equipped twice but keeps its first
        // level. If any id fails to resolve, the resolved ones stay equipped but null is returned.
        EquipedMissiles.Clear();
        EquipedMissilesLevels.Clear();
        for (int i = 0; i < pComposition.Count; i++)
        {
            var _missileDef = GameController.Instance.FightEntityController.GetFightEntityDefinition<BrareLix.Model.MissileDefinition>(pComposition[i].id.ToString().ToLower());
            if (_missileDef != null)
            {
                EquipedMissiles.Add(_missileDef);

                if(!EquipedMissilesLevels.ContainsKey(pComposition[i].id.ToString().ToLower()))
                    EquipedMissilesLevels.Add(pComposition[i].id.ToString().ToLower(), pComposition[i].level);

                int _levelIndex = EquipedMissilesLevels[pComposition[i].id.ToString().ToLower()] - 1;
                Stats _currStats = _missileDef.BaseStatsPerLevel[_levelIndex];
                EquipedMissilesSpeed[_missileDef.id] = _currStats.GetStat("speed");
                EquipedMissilesCooldowns[_missileDef.id] = _currStats.GetStat("cooldown");
                EquipedMissilesDamage[_missileDef.id] = _currStats.GetStat("damageVsMissile");
                EquipedMissilesExplosionRadius[_missileDef.id] = _missileDef.ExplosionData[_levelIndex].stats.GetStat("radius");
                EquipedMissilesExplosionDamage[_missileDef.id] = _missileDef.ExplosionData[_levelIndex].stats.GetStat("damageVsMissile");

            }
        }
        bool _isValid = EquipedMissiles.Count == pComposition.Count;


        return _isValid ? EquipedMissiles : null;
    }

    /// <summary>
    /// Defines the Building Composition to use
    /// </summary>
    /// <param name="pComposition"></param>
    /// <returns></returns>
    public List<EntityDefinitionModel> SetBuildingComposition(List<EntityDescription> pComposition)
    {
		// Useless
        return null;
    }


    /// <summary>
    /// Defines the Powers Composition to use
    /// </summary>
    /// <param name="pComposition"></param>
    /// <returns></returns>
    public List<PowerDefinition> SetPowerComposition(List<EntityDescription> pComposition)
    {
		// Useless
        return null;
    }
    /// <summary>
    /// Defines the power to select
    /// </summary>
    /// <param name="pPowerName"></param>
    /// <returns></returns>
    public PowerDefinition SetSelectedPower(PowerNames pPowerName)
    {
        // Looks the power up by the enum's name in PlayerFightEntities. An unknown name leaves the
        // current selection unchanged, and the result is null when that selection is not a
        // PowerDefinition.
        string _powerName = pPowerName.ToString();
        if (PlayerFightEntities.ContainsKey(_powerName))
        {
            UpdateCurrentFightEntity(PlayerFightEntities[_powerName].Definition);
        }

        return selectedDefinition as PowerDefinition;

    }

    /// <summary>
    /// Defines the selected missile with multiple tricks
    /// </summary>
    /// <param name="pSelector"></param>
    /// <param name="pBoomizName"></param>
    /// <param name="pComparison"></param>
    /// <param name="pStats"></param>
    /// <param name="pValue"></param>
    /// <param name="pDoCheckCooldown"></param>
    /// <returns></returns>
    public MissileDefinition SetSelectedMissile(BoomizSelector pSelector, BoomizNames pBoomizName, FightActorComparisonOperator pComparison, StatsNames pStats, float pValue, bool pDoCheckCooldown)
    {
        // Clears the selection first, so a failed pick returns null. Name and Stats write into the
        // shared _missileDefinitions buffer, Random copies the equipped list, and the Stats path
        // already excludes types on cooldown. The cooldown filter runs backwards so RemoveAt keeps
        // indices valid, then one survivor is chosen uniformly at random.
        _missileDefinitions.Clear();
        selectedDefinition = null;
        switch (pSelector)
        {
            case BoomizSelector.Name:
                _missileDefinitions = GetBoomizFromName(EquipedMissiles, pBoomizName.ToString().ToLower());
                break;
            case BoomizSelector.Random:
                _missileDefinitions = new List<MissileDefinition>(EquipedMissiles);
                break;
            case BoomizSelector.Stats:
                _missileDefinitions = GetCandidatesFromStat(EquipedMissiles, pComparison, pStats, pValue);
                break;
        }

        if (pDoCheckCooldown)
        {
            for(int i = _missileDefinitions.Count - 1; i >= 0; i--)
            {
                if (!isTheFightEntityReadyToFire(_missileDefinitions[i].id))
                    _missileDefinitions.RemoveAt(i);
            }
        }

        if (_missileDefinitions.Count > 0)
        {
            selectedDefinition = _missileDefinitions[UnityEngine.Random.Range(0, _missileDefinitions.Count)];
        }


        return (MissileDefinition)selectedDefinition;
    }


    /// <summary>
    /// This method is used to computed the trajectory of the missile to use
    /// </summary>
    public Status ComputeTrajectory()
    {
        // Sets sp and aimedPosition for LaunchSelectedMissile. Attackers start from a random
        // attack point and defenders from the nearest live launcher. Buildings are aimed at
        // directly, straight enemy missiles are led by intersecting their path with a firing line,
        // and custom-trajectory missiles fail; POSITION errors shift the final aim.
        if (SelectedTarget == null)
        {
            return Status.Failure;
        }

        if (IsDefending == false)
        {
            sp = GetRandomAttackPoint();
        }
        else
        {
            sp = GetRandomLauncherPosition();
        }





        if (SelectedTarget as MissileView != null)
        {
            MissileView _missileView = SelectedTarget as MissileView;

            if (_missileView.MissileTrajectoryType == TrajectoryType.Straight)
            {
                // The target's direction runs from the first to the last trajectory point,
                // normalized. The speed ratio divides our missile's speed at its level by the
                // target's current speed, e.g. 60 over 30 gives 2, and UtilsAI turns it into a
                // firing direction.
                Vector2 v_m = _missileView.trajectory[_missileView.trajectory.Count - 1] - _missileView.trajectory[0];
                v_m = v_m.normalized;
                MissileDefinition _missileDefinition = selectedDefinition as MissileDefinition;

                float _boomizSpeed = (_missileDefinition.BaseStatsPerLevel[_fightContext.Opponent.GetFightEntityLevel(_missileDefinition.id) - 1].GetStat("speed") / _missileView.GetCurrentStat("speed"));

                // v_m并不是a->b的向量而是b自身的速度向量，局部变量锚点对象是a。
                Vector2 v_i = UtilsAI.IntersectVectorMovingTarget_2(SelectedTarget.transform.position, v_m, sp, _boomizSpeed);


                // UtilsAI reports no solution with -Vector2.one.
                if (v_i == -Vector2.one)
                {
                    return Status.Failure;
                }

                // The aim point is where the target's path meets the firing ray, each extended 200
                // units from its start.
                bool _intersectionFound = UtilsAI.LineIntersectionPoint(SelectedTarget.transform.position, SelectedTarget.transform.position + (Vector3)(v_m * 200.0f), sp, sp + v_i * 200.0f, out aimedPosition, false);


                if (!_intersectionFound)
                {
                    return Status.Failure;
                }

                Vector3 screenPoint = Camera.main.WorldToViewportPoint(aimedPosition);
                // For the local player an aim point at or below 1% of the viewport height, and for
                // any player an aim below y = -90, puts the target in _notToTarget so later target
                // lists skip it.
                if (IsLocalPlayer && screenPoint.y <= 0.01 || aimedPosition.y < -90f)
                {
                    _notToTarget.Add(SelectedTarget);
                    return Status.Failure;
                }






                // A defender also fails when the target's distance to the aim point, times the
                // speed ratio plus timingError, exceeds the launch point's distance to it, unless
                // the two are approximately equal.
                float _chargingTime = Vector2.Distance(SelectedTarget.transform.position, aimedPosition) * _boomizSpeed;


                float _missileFlightTime = Vector2.Distance(sp, aimedPosition);
                _chargingTime += timingError;
                if (IsDefending && _chargingTime > _missileFlightTime && !Mathf.Approximately(_chargingTime, _missileFlightTime))
                {
                    return Status.Failure;
                }



                float _randomFactor = 0.0f;
                aimedPosition += UnityEngine.Random.insideUnitCircle * _randomFactor;
            }
            else
            {
                return Status.Failure;
            }
        }
        else
        {
            aimedPosition = SelectedTarget.transform.position;
        }



        if ((errorMask & TypeOfFailure.POSITION) != 0)
        {
            aimedPosition += new Vector2(UnityEngine.Random.Range(bt.btAsset.positionningError.x, bt.btAsset.positionningError.y), UnityEngine.Random.Range(bt.btAsset.positionningError.x, bt.btAsset.positionningError.y));
        }

        return Status.Success;
    }

	/// <summary>
	/// x is 35 times an integer from 0 to 3, giving 0, 35, 70 or 105. A second roll of 0, 1 or 2
	/// negates it when even, so two of three draws flip the sign; SetStartPoint then builds the
	/// point at height 123.
	/// </summary>
	public Vector2 GetRandomAttackPoint()
    {
        Vector2 _spawningPoint = new Vector2();

        float _x = 35 * UnityEngine.Random.Range(0, 4);
        if (UnityEngine.Random.Range(0, 3) % 2 == 0)
        {
            _x *= -1;
        }
        _spawningPoint = SetStartPoint(_x, 123f);

        return _spawningPoint;
    }
    /// <summary>
    /// Removes launchers with no hitpoints from _myMissileLaunchers for good, then returns the
    /// position of the one nearest SelectedTarget, or the zero vector when none remain.
    /// SelectedTarget must be set.
    /// </summary>
    public Vector2 GetRandomLauncherPosition()
    {
        Vector2 _spawningPoint = new Vector2();

        _myMissileLaunchers = _myMissileLaunchers.Where(obj => obj.GetCurrentStat("hitpoint") > 0f).ToList();
        if (_myMissileLaunchers.Count <= 0)
        {
            return _spawningPoint;
        }

        _myMissileLaunchers = _myMissileLaunchers.OrderBy(obj => Vector3.Distance(obj.transform.position, SelectedTarget.transform.position)).ToList();

        _spawningPoint = _myMissileLaunchers[0].transform.position;

        return _spawningPoint;
    }


    /// <summary>
    /// Use the given power and return the status of it
    /// </summary>
    /// <returns></returns>
    public Status UseSelectedPower()
    {
        // Success when the overridden createPower, and through it the base, reports the power was
        // created.
        return this.createPower(false) ? Status.Success : Status.Failure;
    }
    /// <summary>
    /// Launches the given missile and return the status of it
    /// </summary>
    /// <returns></returns>
    public Status LaunchSelectedMissile(bool pDoCheckCooldown = true, List<Vector2> customTrajectory = null)
    {

        // Rerolls errorMask and timingError the same way AutomatedKillingMachine does, but on
        // every call, so the roll applies to this launch.
        float _p1 = bt.btAsset.errorPercents.x;
        float _p2 = _p1 + bt.btAsset.errorPercents.y;
        float _p3 = _p2 + bt.btAsset.errorPercents.z;


        errorMask = 0;

        float _rand = UnityEngine.Random.Range(0, 100);
        if (_rand <= _p1)
        {
            errorMask = errorMask | TypeOfFailure.POSITION;
        }
        else if (_rand > _p1 && _rand <= _p2)
        {
            errorMask = errorMask | TypeOfFailure.TIMING;
        }
        else if (_rand > _p2 && _rand <= _p3)
        {
            errorMask = errorMask | TypeOfFailure.POSITION;
            errorMask = errorMask | TypeOfFailure.TIMING;
        }

        {
            if ((errorMask & TypeOfFailure.TIMING) != 0)
            {
                if (bt.btAsset.timingErrorAdvance == Vector2.zero)
                {
                    timingError = UnityEngine.Random.Range(bt.btAsset.timingErrorLate.x, bt.btAsset.timingErrorLate.y);
                }
                else if (bt.btAsset.timingErrorLate == Vector2.zero)
                {
                    timingError = UnityEngine.Random.Range(bt.btAsset.timingErrorAdvance.x, bt.btAsset.timingErrorAdvance.y) * -1.0f;
                }
                else
                {
                    if (UnityEngine.Random.Range(0f, 1f) > 0.5f)
                    {
                        timingError = UnityEngine.Random.Range(bt.btAsset.timingErrorLate.x, bt.btAsset.timingErrorLate.y);
                    }
                    else
                    {
                        timingError = UnityEngine.Random.Range(bt.btAsset.timingErrorAdvance.x, bt.btAsset.timingErrorAdvance.y) * -1.0f;
                    }
                }
            }
            else
            {
                timingError = 0f;
            }
        }



        // Fails when the fight is not running, when there is neither a target nor a custom
        // trajectory, when nothing is selected, when the type is on cooldown (if checked), or when
        // less than REACTION_TIME has passed since the last launch.
        if (SingletonMonoBehaviour<FightView>.Instance.Context.State != FightState.Running)
        {
            return Status.Failure;
        }
        if (SelectedTarget == null && customTrajectory == null || selectedDefinition == null)
        {
            return Status.Failure;
        }

        if (pDoCheckCooldown && !isTheFightEntityReadyToFire(selectedDefinition.id))
        {
            return Status.Failure;
        }
        if (Time.time < LastLaunchTime + REACTION_TIME)
        {
            return Status.Failure;
        }

        List<Vector2> _customTrajectory;

        // A custom trajectory starts at its own first point; otherwise ComputeTrajectory must
        // succeed and supply sp and aimedPosition.
        if (customTrajectory != null && customTrajectory.Count > 0)
        {
            _customTrajectory = SetTrajectory(customTrajectory.First(), customTrajectory);
        }
        else
        {
            if (ComputeTrajectory() == Status.Failure)
            {
                return Status.Failure;
            }
            _customTrajectory = SetTrajectory(sp, null, aimedPosition);
        }


        GameObject _missileObject = CreateMissile((MissileDefinition)selectedDefinition, _customTrajectory, IsDefending ? FightSide.Defense : FightSide.Attack, IsLocalPlayer ? _fightContext.Player : _fightContext.Opponent);
        if (_missileObject != null)
        {
            LastLaunchTime = Time.time;

            MissileDefinition _missileDefinition = selectedDefinition as MissileDefinition;

            // If the target's hitpoints do not exceed this missile's damage against missiles at
            // its level, e.g. 40 against 50, the target goes into _notToTarget so later selections
            // do not fire at it again.
            if (SelectedTarget != null && SelectedTarget.GetCurrentStat("hitpoint") <= _missileDefinition.BaseStatsPerLevel[_fightContext.Opponent.GetFightEntityLevel(_missileDefinition.id) - 1].GetStat("damageVsMissile"))
            {
                _notToTarget.Add(SelectedTarget);
            }

            RestartFightEntityCooldown(selectedDefinition.id);

            return Status.Success;
        }

        return Status.Failure;
    }

    /// <summary>
    /// Select a target for this cycle
    /// </summary>
    /// <param name="pTargetType"></param>
    /// <returns></returns>
    public FightActor SetTarget(TargetSelection pTargetType, BoomizComparisonData pComp)
    {
        // Clears the previous target, then builds candidates by type: opponent missiles filtered
        // by name or stats or all of them, or the other side's living buildings filtered the same
        // ways. Only candidates at y 70 or below remain. For missiles the lowest one is chosen,
        // for buildings a random one, and null is returned when nothing qualifies.
        _fightActors.Clear();
        SelectedTarget = null;
        switch (pTargetType)
        {
            case TargetSelection.BoomizName:
                _fightActors = GetBoomizFromName(GetOpponentMissiles(_fightView.AllLiveMissiles), pComp.Boomiz.ToString().ToLower());
                break;
            case TargetSelection.BoomizRandom:
                _fightActors = GetOpponentMissiles(_fightView.AllLiveMissiles);
                break;
            case TargetSelection.BoomizStats:
                _fightActors = GetCandidatesFromStat(GetOpponentMissiles(_fightView.AllLiveMissiles), pComp);
                break;
            case TargetSelection.BuildingName:
                // The local player targets the context's Opponent's buildings, any other player
                // the context's Player's.
                if (IsLocalPlayer)
                    _fightActors = GetBuildingsFromName(GetOpponentBuilding(_fightContext.Opponent.GetDefenseBuildings()), pComp.Building.ToString().ToLower());
                else
                    _fightActors = GetBuildingsFromName(GetOpponentBuilding(_fightContext.Player.GetDefenseBuildings()), pComp.Building.ToString().ToLower());
                break;
            case TargetSelection.BuildingStats:
                if (IsLocalPlayer)
                    _fightActors = GetCandidatesFromStat(GetOpponentBuilding(_fightContext.Opponent.GetDefenseBuildings()), pComp);
                else
                    _fightActors = GetCandidatesFromStat(GetOpponentBuilding(_fightContext.Player.GetDefenseBuildings()), pComp);
                break;
            case TargetSelection.BuildingRandom:
                if (IsLocalPlayer)
                    _fightActors = GetOpponentBuilding(_fightContext.Opponent.GetDefenseBuildings());
                else
                    _fightActors = GetOpponentBuilding(_fightContext.Player.GetDefenseBuildings());
                break;

        }

        // ToList creates a new list, so from here _fightActors no longer points at a helper
        // buffer.
        _fightActors = _fightActors.Where(obj => obj.transform.position.y <= 70f).ToList();

        if (_fightActors.Count > 0)
        {
            if (pTargetType == TargetSelection.BoomizName || pTargetType == TargetSelection.BoomizRandom || pTargetType == TargetSelection.BoomizStats)
                SelectedTarget = _fightActors.OrderBy(obj => obj.transform.position.y).ToList()[0];
            else
                SelectedTarget = _fightActors[UnityEngine.Random.Range(0, _fightActors.Count)];
        }



        return SelectedTarget;
    }
    #endregion BT COMPLIANCE
}
