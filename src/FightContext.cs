/*
 * Runs one fight between a local Player and an Opponent. It is a StatsHandler that holds the fight
 * timer stat and tracks a FightState. It turns a power activation into modifier calls and spawns,
 * gives the winner rewards, and loads the fight and map scenes. InitFightingPlayers must create
 * both players before InitBattle, which calls Init, since most methods here read Player and
 * Opponent. Other public methods each set one State value, and SetFightOver sets Over and raises
 * OnFightEnd with the result. Subclasses supply spawning, modifier application and per-mode
 * details through the abstract members, and views raise events through the public Invoke methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrareLix.Core;
using BrareLix.Controller;
using BrareLix.Model;
using BrareLix.Error;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Abstract base that concrete fight modes derive from; it owns the shared state machine, event
/// plumbing and power targeting, and leaves every spawn and stat change to subclasses.
/// </summary>
public abstract class FightContext : StatsHandler
{
    #region Constants
    /// <summary>
    /// Limit or most common value used by FightContext and other fighting objects
    /// </summary>
    public const float GLOBAL_COOLDOWN = 0.5f;
    public const string DEFAULT_NAME_EXPLOSION = "explosions";
    public const string TRAIL_PREFAB_NAME = "trails";
    /// <summary>
    /// Also one of the effect names that missileEffectInstanceSpecific answers false for.
    /// </summary>
    public const string GRENADEPARTY_PREFAB_NAME = "MaxEffect";
    protected const string BUILDING_PREFAB_NAME = "defBuildingTop";

    #endregion

    #region Properties
    /// <summary>
    /// if the fight has an initisalised states
    /// </summary>
    public bool IsSet;
    public BrareLix.Model.PlayerMissile BoomizTutorialMissile;
    public BrareLix.Model.PlayerPower BoomizTutorialPower;
    public BrareLix.Model.PlayerMissile BoomizTutorialIAMissile;
    public BrareLix.Model.PlayerPower BoomizTutorialIAPower;
    /// <summary>
    /// Holds the last asynchronous load started by LoadFightScene, LoadMapScene(bool) or
    /// LoadBoomizTutorialFightScene; SyncAndLoadMapScene clears it to null, so
    /// SetLoadSceneOperation needs one of those loaders to have run first.
    /// </summary>
    public UnityEngine.AsyncOperation LoadSceneOperation { get; protected set; }
    public Camera mainCamera;
    public bool CinemaMod;  //for justify the state condition, prefer using this in case of the definition of the cinema mod is not finished.
    public enum CameraAction
    {
        NotInitialized,
        Zoom,
        Dezoom,
        Cinema,
        LoadingScene,
        NoEvent
    };
    /// <summary>
    /// Track the number of destroyed bunkers
    /// </summary>
    public int BunkerDestroyCount;

    public string OpponentPlayfabId;

    /// <summary>
    /// Taken from GameController in Awake and used by reward crediting and the sync-then-leave
    /// flow.
    /// </summary>
    protected BrareLix.Controller.NetworkController networkController;

    protected BrareLix.Controller.AssetBundleController _assetBundleController;

    /// <summary>
    /// If we don't want to continue a fight without transition. We need a fightcontext to mesure the battle duration
    /// </summary>
    private float _battleDuration;

    /// <summary>
    /// Assigned and loaded in Init, so giveWinnerReward can only run after Init.
    /// </summary>
    private CalculateFightReward _calculateFightReward;

    /// <summary>
    /// This object contains everything related to the visuals and the locals players, for a PVE or PVP match ...
    /// </summary>
    public BoomizFightingPlayer Player { get; protected set; }

    public BoomizFightingPlayer Opponent { get; protected set; }

    /// <summary>
    /// Used when someone raIsesChanged
    /// </summary>
    public int RankBeforeBattle { get; protected set; }

    private FightState _state;
    /// <summary>
    /// To know if the game is not in a pause or normal state. F.P.S is getting faster and attacks are happening.
    /// </summary>
    public FightState State
    {
        get { return _state; }
        // Every assignment goes through here, so setting ReadyToStart raises OnContextReadyToStart
        // each time, even when the state already was ReadyToStart; other values raise nothing.
        protected set
        {
            _state = value;

            if (_state == FightState.ReadyToStart && onContextReadyToStart_Internal != null)
            {
                onContextReadyToStart_Internal();
            }
        }
    }

    /// <summary>
    /// To know if the context is ready for the countdown
    /// </summary>
    public bool IsReady { get; private set; }
    #endregion

    #region Events
    /// <summary>
    /// Kept private so only the State setter can raise the ready event, while the other backing
    /// delegates are protected so subclasses can raise them directly.
    /// </summary>
    private Action onContextReadyToStart_Internal;
    public event Action OnContextReadyToStart
    {
        add { onContextReadyToStart_Internal += value; }
        remove { onContextReadyToStart_Internal -= value; }
    }
    protected Action<FightEndArgs> onFightEnd_Internal = null;
    public event Action<FightEndArgs> OnFightEnd
    {
        add { onFightEnd_Internal += value; }
        remove { onFightEnd_Internal -= value; }
    }
    protected Action<MissileInstantiatedArgs> onMissileInstantiated_Internal = null;
    public event Action<MissileInstantiatedArgs> OnMissileInstantiated
    {
        add { onMissileInstantiated_Internal += value; }
        remove { onMissileInstantiated_Internal -= value; }
    }

    protected Action<FightActor, FightActor> onFightActorDoesActionOnFightActor_Internal = null;
    public event Action<FightActor, FightActor> OnFightActorDoesActionOnFightActor
    {
        add { onFightActorDoesActionOnFightActor_Internal += value; }
        remove { onFightActorDoesActionOnFightActor_Internal -= value; }
    }

    /// <summary>
    /// Public raisers let views outside the class fire these events; each one does nothing when no
    /// listener is attached.
    /// </summary>
    public void InvokeFightActorDoesActionOnFightActor(FightActor pActorDoingTheAction, FightActor pActorSufferringTheAction)
    {
        if (onFightActorDoesActionOnFightActor_Internal != null)
        {
            onFightActorDoesActionOnFightActor_Internal(pActorDoingTheAction, pActorSufferringTheAction);
        }
    }

    protected Action<FightActor> onFightActorExplodes_Internal = null;
    public event Action<FightActor> OnFightActorExplodes
    {
        add { onFightActorExplodes_Internal += value; }
        remove { onFightActorExplodes_Internal -= value; }
    }
    public void InvokeFightActorExplodes(FightActor pExplodingActor)
    {
        if (onFightActorExplodes_Internal != null)
        {
            onFightActorExplodes_Internal(pExplodingActor);
        }
    }

    protected Action<PowerDefinition> onPlayerUsedPower_Internal = null;
    public event Action<PowerDefinition> OnPlayerUsedPower
    {
        add { onPlayerUsedPower_Internal += value; }
        remove { onPlayerUsedPower_Internal -= value; }
    }

    public void InvokePlayerUsedPower(PowerDefinition pUsedPower)
    {
        if (onPlayerUsedPower_Internal != null)
        {
            onPlayerUsedPower_Internal(pUsedPower);
        }
    }
    #endregion

    #region Management of states
    /// <summary>
    /// Needs GameController.Instance to exist when this component wakes, and registers this context
    /// for achievement tracking before any fight event can fire.
    /// </summary>
    protected virtual void Awake()
    {
        networkController = GameController.Instance.NetworkController;
        _assetBundleController = GameController.Instance.AssetBundleController;
        GameController.Instance.ListenToFightEventsRelatedToAchievement(this);
    }

    /// <summary>
    /// Load the context for the loading screen only
    /// </summary>
    public virtual void PreInit()
    {

    }

    /// <summary>
    /// Creates the SoundController singleton that StartFight and playMissileSound later use through
    /// Instance, and loads the reward normalization data that giveWinnerReward relies on.
    /// </summary>
    public virtual void Init()
    {
        // Initializes And Play Cymbal Jingle with soundController
        SingletonMonoBehaviour<SoundController>.Instantiate();
        SingletonMonoBehaviour<SoundController>.Instance.Play("jingle_prefight", "Fx");

        _calculateFightReward = BrareLix.Controller.GameController.Instance.CalculateFightReward;
        _calculateFightReward.LoadNormalizeData();

        State = FightState.Initializing;
    }

    /// <summary>
    /// Fight can starts first step
    /// </summary>
    public virtual void StartFight()
    {
        // Assumes Init has already instantiated the SoundController.
        State = FightState.Running;
        SingletonMonoBehaviour<SoundController>.Instance.Play("music_fight", "Music");
    }

    /// <summary>
    /// Invoke fight start
    /// </summary>
    public void InvokeStartFight()
    {
        State = FightState.Start;
    }

    public BoomizFightingPlayer GetOpponentOf(BoomizFightingPlayer pAskingPlayer)
    {
        // Any argument that is not Opponent, including null, gets Opponent back; only the exact
        // Opponent instance gets Player.
        return pAskingPlayer == Opponent ? Player : Opponent;
    }

    /// <summary>
    /// Initialize the players according to their roles
    /// </summary>
    public void InitFightingPlayers<TPlayers, TOpponent>(PlayerData pPlayersData, PlayerData pOpponentsData)
        where TPlayers : BoomizFightingPlayer
        where TOpponent : BoomizFightingPlayer
    {
        // Both players are components on the context's own gameObject, so destroying the context
        // also removes them.
        Player = gameObject.AddComponent<TPlayers>();
        Player.SetPlayerData(pPlayersData);
        Player.IsLocalPlayer = true;

        Opponent = gameObject.AddComponent<TOpponent>();
        Opponent.SetPlayerData(pOpponentsData);
        Opponent.IsLocalPlayer = false;

        // A valid fight needs exactly one defender; if both flags are equal, no side owns the
        // defense buildings.
        if (Player.IsDefending == Opponent.IsDefending)    //they have the same team ?
        {
            throw new BoomizGameLogicException("the fighting player aren't compatible");
        }
    }

    public void NotifyStart()
    {
        State = FightState.CountDown;
    }

    /// <summary>
    /// Order matters: Init sets the state and sound, the players are initialized before the defense
    /// line reads the defender's map data, and the timer stat is set last. With the default,
    /// fightTimer starts at 120.
    /// </summary>
    public virtual void InitBattle(float pDuration = 120)
    {
        Init();

        if (Player.IsDefending == false)
        {
            // Taken only when the local player attacks: the main camera is turned 180 degrees
            // about its z axis.
            Camera.main.transform.localRotation = Quaternion.Euler(0, 0, 180); //rotate the camera because the player is defensing
        }

        Player.Init();
        Opponent.Init();

        initDefenseLine();

        SetBaseStat("fightTimer", pDuration);
    }

    protected virtual void initDefenseLine()
    {
        // Views come from the defending side's map entities, whichever player that is.
        BoomizFightingPlayer defender = Player.IsDefending ? Player : Opponent;
        CreateEntitiesViews(defender.GetPlayerData().defenseMapData.entitiesOnMap);
    }

    public virtual void CheckForReadyToStart()
    {
        State = FightState.ReadyToStart;
    }

    /// <summary>
    /// Only ends a fight that is Running; in any other state, a defeated defense is ignored here.
    /// </summary>
    public virtual void CheckForGameOver()
    {
        if (State == FightState.Running && isDefenseDefeated())
        {
            SetFightOver();
        }
    }

    /// <summary>
    /// After the cinema mod finished for a fight with screenshake, call fight over
    /// </summary>
    public virtual void CinemaModActive()
    {
        // Same end test as CheckForGameOver, but only from the Cinematic state.
        if (State == FightState.Cinematic && isDefenseDefeated())
        {
            SetFightOver();
        }
    }

    public virtual void SetFightOver()
    {
        // State is set to Over before the player data is reset, missions are updated and listeners
        // are notified.
        State = FightState.Over;
        Player.GetPlayerData().ResetAfterFight();

        Debug.Log("Update achievments once the fight is over");
        BrareLix.Controller.GameController.Instance.NetworkController.UpdateMissions();

        // Read after the reset so the event reports the buildings' final state. Example: a
        // defending player whose bunkers all reached zero hitpoints gets HasPlayerWin false, while
        // an attacker facing the same board wins.
        bool defenseDefeated = isDefenseDefeated();

        if (onFightEnd_Internal != null)
        {
            onFightEnd_Internal(new FightEndArgs
            {
                HasPlayerWin = Player.IsDefending ? defenseDefeated == false : defenseDefeated,
                IsPlayerDefending = Player.IsDefending,
                EquippedMissileIds = Player.IsDefending ? Player.GetPlayerData().MissileData.Defenses : Player.GetPlayerData().MissileData.Attacks
            });
        }
    }
    #endregion

    #region Power implementation methods
    /// <summary>
    /// Apply the modification to stats following targetted elements. If elements is not present it will find it. If multiples targets and multiples groups are
    /// present it applies to every of them
    /// </summary>
    /// <param name="pOwner"></param>
    /// <param name="pRestrictedTargets"></param>
    /// <returns></returns>
    public bool ActivatePower(PowerDefinition pPowerDefinition, List<StatsHandler> pRestrictedTargets, BoomizFightingPlayer pOwner, float pCreationTime = -1)
    {
        // For each modifier of the owner's current power level, targets are gathered and passed to
        // the abstract Apply methods or invocations are spawned. Energy is then deducted once by
        // the power's cost. The method returns true on every path that does not throw.
        Debug.Log("Activating Power " + pPowerDefinition.id);
        if (pRestrictedTargets == null)
        {
            pRestrictedTargets = new List<StatsHandler>();
        }

        // Levels are 1-based: level 1 reads index 0. A level below 1, or above the number of
        // entries in ModifierPerLevel, makes this index out of range.
        ModifierPerLevel pModfierPerLevel = pPowerDefinition.ModifierPerLevel[pOwner.GetFightEntityLevel(pPowerDefinition.id) - 1];

        for (int i = 0; i < pModfierPerLevel.modifiers.Count; i++)
        {
            // Rebuilt for each modifier, so targets found for one modifier never leak into the
            // next.
            List<StatsHandler> targetedGroups = new List<StatsHandler>();
            targetedGroups.AddRange(pRestrictedTargets);    //the restricted targets have priority on the other targets
            ModifierDefinition modifierDefinition = pModfierPerLevel.modifiers[i];
            switch (modifierDefinition.Category)
            {
                case ModifierCategory.Buff:
                    // Scene-wide search only happens without restricted targets; when the caller
                    // gave any, only those are affected.
                    if (targetedGroups.Count <= 0)    //else : the restricted has priority
                    {
                        if ((modifierDefinition.AppliesOn & TargetType.Boomiz) != 0)
                        {
                            foreach (FightActor actor in SingletonMonoBehaviour<FightView>.Instance.AllLiveMissiles)
                            {
                                // AppliesBelonging is a flag set: mine picks actors owned by
                                // pOwner, opponents picks every other actor, and both flags
                                // together pick all non-null live missiles.
                                if ((actor != null && actor.Owner == pOwner && (modifierDefinition.AppliesBelonging & TargetedUnitBelonging.mine) != 0)
                                    || (actor != null && actor.Owner != pOwner && (modifierDefinition.AppliesBelonging & TargetedUnitBelonging.opponents) != 0))
                                {
                                    targetedGroups.Add(actor);
                                }
                            }
                        }

                        if ((modifierDefinition.AppliesOn & TargetType.Buildings) != 0)
                        {
                            foreach (FightActor building in SingletonMonoBehaviour<FightView>.Instance.GetAliveBuilding())
                            {
                                if ((building != null && building.Owner == pOwner && ((modifierDefinition.AppliesBelonging & TargetedUnitBelonging.mine) != 0))
                                    || (building != null && building.Owner != pOwner && (modifierDefinition.AppliesBelonging & TargetedUnitBelonging.opponents) != 0))
                                {
                                    targetedGroups.Add(building);
                                }
                            }
                        }
                    }

                    // Apply modification - generic
                    ApplyModifierGeneric(targetedGroups, pPowerDefinition.id, pOwner.GetFightEntityLevel(pPowerDefinition.id), i);

                    // Apply modification - player
                    if ((modifierDefinition.AppliesOn & TargetType.Player) != 0)
                    {
                        // Player targets are separate from targetedGroups, so a Player-type
                        // modifier still reaches the owner or the opposing player even when
                        // restricted targets were given.
                        if ((modifierDefinition.AppliesBelonging & TargetedUnitBelonging.mine) != 0)
                        {
                            ApplyModifierPlayer(pOwner, pPowerDefinition.id, pOwner.GetFightEntityLevel(pPowerDefinition.id), i);
                        }
                        if ((modifierDefinition.AppliesBelonging & TargetedUnitBelonging.opponents) != 0)
                        {
                            // The opposing player is chosen by locality: a local owner hits
                            // Opponent, and any non-local owner hits Player.
                            ApplyModifierPlayer(pOwner.IsLocalPlayer ? Opponent : Player, pPowerDefinition.id, pOwner.GetFightEntityLevel(pPowerDefinition.id), i);
                        }
                    }

                    // Apply modification - context (fight)
                    if ((modifierDefinition.AppliesOn & TargetType.Fight) != 0)
                    {
                        ApplyModifierContext(pPowerDefinition.id, pOwner.GetFightEntityLevel(pPowerDefinition.id), i);
                    }
                    break;
                // Gathers targets and applies modifiers exactly as the Buff path does; any
                // difference comes from the modifier data the Apply methods read by index.
                case ModifierCategory.Debuff:
                    if (targetedGroups.Count <= 0)    //else : the restricted has priority
                    {
                        if ((modifierDefinition.AppliesOn & TargetType.Boomiz) != 0)
                        {
                            foreach (FightActor actor in SingletonMonoBehaviour<FightView>.Instance.AllLiveMissiles)
                            {
                                if ((actor != null && actor.Owner == pOwner && (modifierDefinition.AppliesBelonging & TargetedUnitBelonging.mine) != 0)
                                    || (actor != null && actor.Owner != pOwner && (modifierDefinition.AppliesBelonging & TargetedUnitBelonging.opponents) != 0))
                                {
                                    targetedGroups.Add(actor);
                                }
                            }
                        }

                        if ((modifierDefinition.AppliesOn & TargetType.Buildings) != 0)
                        {
                            foreach (FightActor building in SingletonMonoBehaviour<FightView>.Instance.GetAliveBuilding())
                            {
                                if ((building != null && building.Owner == pOwner && (modifierDefinition.AppliesBelonging & TargetedUnitBelonging.mine) != 0)
                                    || (building != null && building.Owner != pOwner && (modifierDefinition.AppliesBelonging & TargetedUnitBelonging.opponents) != 0))
                                {
                                    targetedGroups.Add(building);
                                }
                            }
                        }
                    }

                    // Apply modification - generic
                    ApplyModifierGeneric(targetedGroups, pPowerDefinition.id, pOwner.GetFightEntityLevel(pPowerDefinition.id), i);

                    // Apply modification - player
                    if ((modifierDefinition.AppliesOn & TargetType.Player) != 0)
                    {
                        if ((modifierDefinition.AppliesBelonging & TargetedUnitBelonging.mine) != 0)
                        {
                            ApplyModifierPlayer(pOwner, pPowerDefinition.id, pOwner.GetFightEntityLevel(pPowerDefinition.id), i);
                        }
                        if ((modifierDefinition.AppliesBelonging & TargetedUnitBelonging.opponents) != 0)
                        {
                            ApplyModifierPlayer(pOwner.IsLocalPlayer ? Opponent : Player, pPowerDefinition.id, pOwner.GetFightEntityLevel(pPowerDefinition.id), i);
                        }
                    }

                    // Apply modification - context (fight)
                    if ((modifierDefinition.AppliesOn & TargetType.Fight) != 0)
                    {
                        ApplyModifierContext(pPowerDefinition.id, pOwner.GetFightEntityLevel(pPowerDefinition.id), i);
                    }

                    break;
                case ModifierCategory.Invocation:
                    // Spawns one invocation per restricted target, so with an empty or null target
                    // list nothing is spawned for this modifier.
                    foreach (FightActor targetedFightActor in pRestrictedTargets)
                    {
                        // Only x follows the target; y and z are fixed for the shield.
                        Vector3 targetedFightActorPosition = new Vector3(targetedFightActor.transform.localPosition.x, -58, -1.05f); //the value on z depends of the unity version, so i put it only when i give the position

                        switch (modifierDefinition.InvocationInfo.InvocationPrefabName)
                        {
                            case "shield":
                                InstantiateShield(pOwner.GetFightEntityLevel(pPowerDefinition.id), targetedFightActorPosition, pOwner); //the shield is spawned for a specific position, not only instantiated
                                break;
                            // The EMP likewise takes only the target's x, with its own fixed y and
                            // z.
                            case "EMP":
                                InstantiateEMP(new Vector3(targetedFightActor.transform.localPosition.x, 10, 0));
                                break;
                            case "loco":
                                Vector3 spawnPosition = targetedFightActor.transform.position;
                                FightSide spawnSide;

                                // A defender launches from the missile launcher nearest the
                                // target, moved by the bunker spawn offset. An attacker keeps the
                                // target's x and z but starts at a fixed height.
                                if (pOwner.IsDefending)
                                {
                                    spawnSide = FightSide.Defense;
                                    spawnPosition = SingletonMonoBehaviour<FightView>.Instance.GetMissilesLauncherAround(spawnPosition).transform.position;
                                    spawnPosition += (Vector3)HumanPlayerDefense.MISSILE_SPAWN_OFFSET_FROM_BUNKER;
                                }
                                else
                                {
                                    spawnSide = FightSide.Attack;
                                    spawnPosition.y = 130f;
                                }

                                // A two-point straight path from the spawn point to the target's
                                // current world position.
                                List<Vector2> locoTrajectory = new List<Vector2>(2);
                                locoTrajectory.Add(spawnPosition);
                                locoTrajectory.Add(targetedFightActor.transform.position);

                                GameObject locoGameObject = InstantiateMissile("loco",
                                                                               spawnPosition, //the offset is get with the sprite's height in MissileView
                                                                               Quaternion.identity,
                                                                               pOwner.GetFightEntityLevel(pPowerDefinition.id),
                                                                               locoTrajectory,
                                                                               spawnSide,
                                                                               TrajectoryType.Straight,
                                                                               pOwner
                                                                               );
                                // Tell the locomotive to aim upon reach trajectory
                                MissileViewLoco loco = locoGameObject.GetComponent<MissileViewLoco>();
                                // The subclass's InstantiateMissile must return an object carrying
                                // MissileViewLoco for the loco invocation to get its kill target.
                                loco.AssignTargetToKill(targetedFightActor);
                                break;
                            default:
                                break;
                        }
                    }
                    break;

                default:
                    break;
            }
        }

        // Deducted once per activation, whatever number of modifiers or targets were processed.
        pOwner.SetCurrentEnergy(pPowerDefinition.id, pOwner.GetCurrentEnergy(pPowerDefinition.id) - pPowerDefinition.EnergyCost);
        return true;
    }

    /// <summary>
    /// some effect aren't usable frequently
    /// Instance limits to change with contexts
    /// </summary>
    /// <param name="pMissileEffectName"></param>
    /// <returns></returns>
    protected bool missileEffectInstanceSpecific(string pMissileEffectName)
    {
        // Returns false for three named effects and true for any other name.
        if (pMissileEffectName == "NinjaEffect")
        {
            return false;
        }
        if (pMissileEffectName == GRENADEPARTY_PREFAB_NAME)
        {
            return false;
        }
        if (pMissileEffectName == "BlackHoleEffect")
        {
            return false;
        }
        return true;
    }
    #endregion

    #region Utils for Fightcontext
    /// <summary>
    /// Compute the rewards of the winner, apply the bonuses and credit them
    /// </summary>
    protected virtual List<CostAndReward> giveWinnerReward(int PlayerLevel, PlayerData pPlayerData)
    {
        // Each amount comes from the reward calculator for the given level; zero or negative
        // amounts are left out of the list.
        int rbAmount = _calculateFightReward.GiveFightReward(PlayerLevel, "RB");
        int nsAmount = _calculateFightReward.GiveFightReward(PlayerLevel, "NS");
        int bfAmount = _calculateFightReward.GiveFightReward(PlayerLevel, "BF");

        List<CostAndReward> rewards = new List<CostAndReward>();
        if (rbAmount > 0)
        {
            rewards.Add(new CostAndReward { type = CostAndRewardType.RedBar, amount = rbAmount });
        }
        if (nsAmount > 0)
        {
            rewards.Add(new CostAndReward { type = CostAndRewardType.NukeNSoda, amount = nsAmount });
        }
        if (bfAmount > 0)
        {
            rewards.Add(new CostAndReward { type = CostAndRewardType.BlueFizz, amount = bfAmount });
        }

        // Bonuses are applied to the list before crediting; the player data credits them and its
        // result is sent through the network controller. The bonus-adjusted list is returned.
        rewards = pPlayerData.Bonuses.CalculateFightCostAndRewardWithBonus(rewards);
        networkController.CreditRewards(pPlayerData.CreditRewards(rewards));
        return rewards;
    }

    protected string getExplosionSoundName(string pMissileID)
    {
        // For example, missile id "loco" gives "explosion_loco".
        string soundName = "explosion_" + pMissileID;
        return soundName;
    }

    virtual protected bool isFightOver()
    {
        return isDefenseDefeated();
    }

    virtual protected bool isDefenseDefeated()
    {
        // The defense is still standing while any building with the bunker definition id has
        // hitpoints above zero. Other buildings do not count, and an empty list counts as
        // defeated.
        List<BuildingView> defenseBuildings = Player.IsDefending ? Player.GetDefenseBuildings() : Opponent.GetDefenseBuildings();

        foreach (BuildingView building in defenseBuildings)
        {
            if (building.BuildingEntity.gameDefinitionId == "bunker" && building.GetCurrentStat("hitpoint") > 0)
            {
                return false;
            }
        }
        return true;
    }

    public BuildingView GetBuildingAt(int2 coord)
    {
        // Each building covers a square footprint centred on its coordinates. With size 3, indent
        // and indent2 are both 1, so a building at (5,5) matches i and j from 4 to 6. The first
        // building in list order that matches wins, and null means none.
        int size = 3;
        List<BuildingView> defenseBuildings = Player.IsDefending ? Player.GetDefenseBuildings() : Opponent.GetDefenseBuildings();

        foreach (BuildingView building in defenseBuildings)
        {
            int indent = size / 2;
            int indent2 = size - indent - 1;
            int2 coords = building.BuildingEntity.coordonates;
            if (coords.i - indent <= coord.i && coord.i <= coords.i + indent2 && coords.j - indent <= coord.j && coord.j <= coords.j + indent2)
            {
                return building;
            }
        }
        return null;
    }

    /// <summary>
    /// Go to fight scene, without the transition
    /// </summary>
    public void LoadFightScene(bool pIsWaittingAllowcation = false)
    {
        // Sets Initializing as soon as loading starts. When activation is held back, the scene
        // stays unactivated until SetLoadSceneOperation(true) is called.
        LoadSceneOperation = SceneManager.LoadSceneAsync("Fight");
        State = FightState.Initializing;

        if (pIsWaittingAllowcation)
        {
            LoadSceneOperation.allowSceneActivation = false;
        }
    }

    /// <summary>
    /// Go to map scene, fork for the transition and destroy the game object who is killing the fight.
    /// </summary>
    public void SyncAndLoadMapScene()
    {
        // The handler unsubscribes itself when it runs, so each call leaves the scene at most
        // once, after the network sync raises OnSynch.
        LoadSceneOperation = null;
        networkController.OnSynch += LoadMapScene_internal;
        networkController.Sync();
    }

    private void LoadMapScene_internal()
    {
        networkController.OnSynch -= LoadMapScene_internal;
        LoadMapScene();
    }

    public void LoadMapScene()
    {
        NewFightTransitionScreen.NextDestination = NewFightTransitionScreen.TransitionDestination.CityMap;
        // Goes through the screen manager's door transition toward the city map, then destroys
        // this context and its player components.
        GameController.Instance.ScreenManager.Goto(BrareLix.Controller.ScreenManager.LayerName.DOORS, "FightEntryDoors");
        Destroy(gameObject);
    }

    /// <summary>
    /// Go to map scene, without the transition; the context stays for what follows or is destroyed
    /// </summary>
    public void LoadMapScene(bool pKeepContext)
    {
        // Loads the map directly; with pKeepContext true, this object stays alive for later use.
        LoadSceneOperation = SceneManager.LoadSceneAsync("Map");

        if (!pKeepContext)
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Tell the fight if he can really leave the map scene to the fight scene
    /// </summary>
    public void SetLoadSceneOperation(bool pAllowScene)
    {
        // Throws if no load operation is stored, for example after SyncAndLoadMapScene cleared it.
        LoadSceneOperation.allowSceneActivation = pAllowScene;
    }

    public void LoadBoomizTutorialFightScene()
    {
        // Like LoadFightScene but for the tutorial scene, with no option to hold back activation.
        LoadSceneOperation = SceneManager.LoadSceneAsync("BoomizFight");
        State = FightState.Initializing;
    }

    protected void playMissileSound(string pMissileId)
    {
        // For example, missile id "loco" plays "missile_loco" on the Fx channel.
        string soundName = "missile_" + pMissileId;

        SingletonMonoBehaviour<SoundController>.Instance.Play(soundName, "Fx");
    }

    protected void onFightOverCmdDone(object pResult)
    {
        //Nothing to do
    }

    public void SetBoomizTutorialMissile(PlayerMissile pMissile)
    {
        BoomizTutorialMissile = pMissile;
    }

    public void SetBoomizTutorialPower(PlayerPower pPower)
    {
        BoomizTutorialPower = pPower;
    }

    public PlayerMissile GetBoomizTutorialMissile()
    {
        return BoomizTutorialMissile;
    }

    public PlayerPower GetBoomizTutorialPower()
    {
        return BoomizTutorialPower;
    }

    public void SetBoomizTutorialIAMissile(PlayerMissile pMissile)
    {
        BoomizTutorialIAMissile = pMissile;
    }

    public PlayerMissile GetBoomizTutorialIAMissile()
    {
        return BoomizTutorialIAMissile;
    }

    public void SetBoomizTutorialIAPower(PlayerPower pPower)
    {
        BoomizTutorialIAPower = pPower;
    }

    public PlayerPower GetBoomizTutorialIAPower()
    {
        return BoomizTutorialIAPower;
    }
    #endregion

    #region Abstract methods
    /*
     * All of the new fighting methode need to use the fight manager to call Fight methods without a unnecessary dependency. New methodes needs to be generic as possible. Thats strenght :)
     * Exemple, to instance a missile you just need :
     * - The id who compose the missile name (Fight manager will search name missile or interpolate name of missiles designation)
     * - Creator of missile to know owner team (Attack or defense)
     * - The position of spawn ;)
     */
    public abstract bool IsMasterOfGame();
    public abstract void NotifyGameOver();
    /// <summary>
    /// pPowerLevel is the owner's 1-based level and pModifierIndex is the position in that level's
    /// modifiers list, as ActivatePower passes them.
    /// </summary>
    public abstract void ApplyModifierGeneric(List<StatsHandler> pStatsHandlers, string pPowerId, int pPowerLevel, int pModifierIndex);
    public abstract void ApplyModifierPlayer(BoomizFightingPlayer pPlayer, string pPowerId, int pPowerLevel, int pModifierIndex);
    public abstract void ApplyModifierContext(string pPowerId, int pPowerLevel, int pModifierIndex);

    /// <summary>
    /// ActivatePower passes the spawn side and owner here and reads components from the returned
    /// object, so implementations must return the spawned instance.
    /// </summary>
    public abstract GameObject InstantiateMissile(string pMissileId, Vector3 pPosition, Quaternion pQuaternion, int pLevel, List<Vector2> pTrajectory, FightSide pMissileType, TrajectoryType pTrajectoryType, BoomizFightingPlayer pOwner);
    public abstract GameObject InstantiateMissileEffect(GameObject pMissileObject, BoomizFightingPlayer pOwner);
    public abstract void InstantiateExplosion(string pMissileId, Vector3 pPosition, FightSide pMissileOrigine, BoomizFightingPlayer pOwner);
    public abstract GameObject InstantiateKnightMight(GameObject pMissileObject, BoomizFightingPlayer pOwner);
    public abstract void InstantiateEMP(Vector3 pPosition);
    /// <summary>
    /// Receives the position built in ActivatePower, where only x comes from the target.
    /// </summary>
    public abstract void InstantiateShield(int pShieldLevel, Vector3 pPosition, BoomizFightingPlayer Owner);
    public abstract void InstantiateSmoke(string pMissileId, int pMissileLevel, Vector3 pPosition, BoomizFightingPlayer pOwner);
    public abstract void InstantiateGrenadeParty(double angle, string pMissileId, Vector3 pPosition, Vector3 pMissileOrigine, float speed, bool movingGrenade, BoomizFightingPlayer Owner, Vector2 GrenadeRotationSpeedRandomRange);
    public abstract void InstantiateSmokeOnTheFire(Vector3 pPosition, Quaternion pRotation, bool isMissileDefense);
    public abstract bool InstanciateMenuStartFight();
    public abstract void CreateEntitiesViews(List<PlayerEntity> pEntity);
    public abstract string GetOpponentName();
    public abstract string GetFirstPlayerMissile(bool isDefender, bool isIA);
    public abstract List<string> GetPlayerMissileData(bool isDefender); //isDefender : true if the player wants the data about his own selected missiles, false if he wants the IA missiles
    public abstract List<string> GetPlayerPowerData(bool isDefender);
    public abstract void UpdateCurrentMissileForPlayer(string pPlayerMissile, string pIAMissile);
    public abstract void ShowEmote(string pEmoteSpriteName, bool pIsSenderDefending);
    #endregion
}
