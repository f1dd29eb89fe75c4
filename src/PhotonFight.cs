/*
 * Runs a two-player fight over Photon, with the master client coordinating the start and the end.
 * Before the fight, a Ping/Pong exchange confirms both clients are connected. The master then
 * broadcasts a shared Photon start time, and each client initialises its defense line once that
 * time passes. Missiles, effects, explosions and buildings are spawned with
 * PhotonNetwork.Instantiate from prefabs that PreInit loads into the Photon prefab cache. Buffered
 * RPCs then set them up on every client. At the end, the master pings the other client, waits for
 * a pong or a timeout, reports the result to the server and broadcasts the gameOver RPC that shows
 * the result screen.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using BrareLix.Model;
using BrareLix.Error;
using BrareLix.Controller;
using BrareLix.Tools;
using BrareLix.Lang;

public class PhotonFight : FightContext
{

    /// <summary>
    /// Set when the Ping RPC runs on this client. Ping targets all clients, so the master sets it
    /// too.
    /// </summary>
    bool _pingDone;
	/// <summary>
	/// Set when the Pong RPC runs on this client. The non-master keeps sending Pong each frame
	/// until this becomes true.
	/// </summary>
	bool _pongReceived;
	/// <summary>
	/// Set by the master when it broadcasts SyncStartFight, and by SyncStartFight on every client.
	/// Once it is true, Update stops running the ping timeout.
	/// </summary>
	bool _isStartTimeSet;
    /// <summary>
    /// Set by SetAsAlone. It makes Update show the left-the-game dialog before the fight, makes
    /// CheckForGameOver end the fight, and counts as a win.
    /// </summary>
    protected bool isPlayerAlone;

    /// <summary>
    /// Photon time at which the fight starts. SyncStartFight sets it first, and StartFight later
    /// overwrites it with the actual start time.
    /// </summary>
    double _photonStartTime;
	/// <summary>
	/// Seconds the master has waited since its first Ping. It is compared against
	/// MaxPingResponseTime.
	/// </summary>
	float _pingTimer;

    /// <summary>
    /// Photon time at which the fight timer runs out. It is set in StartFight and recomputed when a
    /// buff changes the fight timer stat.
    /// </summary>
    double _photonEndTime;

    /// <summary>
    /// True once the master has a GameOverPong or its wait has timed out. Only then does
    /// NotifyGameOver report the result.
    /// </summary>
    protected bool gameOverPongOK = false;
    protected bool gameOverPingSent = false;
    protected float gameOverPingTimer = 0f;
    /// <summary>
    /// Set on the client that answered a GameOverPing. That client then neither reports to the
    /// server nor sends its own ping.
    /// </summary>
    protected bool hasAnsweredPing = false;

    private bool _hasDefenseLineInitializationBeenSet = false;
    
    /// <summary>
    /// Reused buffer of PhotonView ids. CreateEntitiesViews and ApplyModifierGeneric both clear it
    /// before filling it.
    /// </summary>
    List<int> _ids = new List<int>();

    /// <summary>
    /// Set by CheckForReadyToStart. Until then, Update sends neither Ping nor Pong.
    /// </summary>
    private bool checkForReadyToStart = false;

    private bool _firstPingSent = false;

    /// <summary>
    /// Resets the handshake and game-over flags for a new fight. _pingTimer and _firstPingSent are
    /// not reset here.
    /// </summary>
    public void Start () {
		_pingDone = false;
		_pongReceived = false;
		_isStartTimeSet = false;

        this.isPlayerAlone = false;

        this.gameOverPongOK = false;
        this.gameOverPingSent = false;
        this.hasAnsweredPing = false;
    }
    
    protected override void Update()
    {
        // A client left alone before the fight is under way gets a dialog that returns to the map,
        // and the fight is exited. This happens only once FightView exists.
        if(this.isPlayerAlone && this.State <= FightState.MenuStartFight && FightView.IsInstantiated == true)
        {
            GameController.Instance.ScreenManager.ShowSimpleDialog(LocalizationManager.ToLocalized("$fight_other_player_left_the_game_title"),
                LocalizationManager.ToLocalized("$fight_other_player_left_the_game_message"), this.LoadMapScene);
            
            this.State = FightState.Exit;
            return;
        }
        
        if(this._isStartTimeSet == true)
        {
            // Runs once, on the first frame where Photon time reaches the synced start. For
            // example, with a start of 1005.0, nothing happens at 1004.9 and initDefenseLine runs
            // at 1005.0.
            if(this._photonStartTime <= PhotonNetwork.time && this._hasDefenseLineInitializationBeenSet == false)
            {
                this.initDefenseLine();
                this._hasDefenseLineInitializationBeenSet = true;
            }
        }
        else if(this.State < FightState.ReadyToStart && this.IsMasterOfGame() == true && this._firstPingSent == true)
        {
            this._pingTimer += Time.deltaTime;
            if (this._pingTimer > GameController.CustomConfig.MaxPingResponseTime)
            {
                Debug.Log("PING TIMER EXPIRED");
			    GameController.Instance.ScreenManager.ShowSimpleDialog(LocalizationManager.ToLocalized("$fight_cannot_sync_with_player_title"),
							LocalizationManager.ToLocalized("$fight_cannot_sync_with_player_message"), this.LoadMapScene);
                this.State = FightState.Exit;
            }
        }

        // The master waits for GameOverPong in this state. If the pong does not come in time, it
        // proceeds as if it had, so NotifyGameOver can still finish the fight.
        if(this.State == FightState.WaitingForResponse)
        {
            this.gameOverPingTimer += Time.deltaTime;
            if(this.gameOverPingTimer > GameController.CustomConfig.MaxTimeoutResponseTime)
            {
                // Setting gameOverPongOK lets the next NotifyGameOver take the reporting branch.
                this.gameOverPongOK = true;
                this.State = FightState.Over;
                if (this.onFightEnd_Internal != null)
                {
                    this.onFightEnd_Internal(new FightEndArgs()
                    {
                        IsPlayerDefending = this.Player.IsDefending,
                        EquippedMissileIds = this.Player.IsDefending == true ? this.Player.GetPlayerData().MissileData.Defenses : this.Player.GetPlayerData().MissileData.Attacks,
                    });
                }
            }
        }

        if (this.checkForReadyToStart == true)
        {
            // The master sends Ping only once. The non-master answers with Pong every frame after
            // Ping arrived, until its own Pong RPC has run here and set _pongReceived.
            if (this.IsMasterOfGame() == true)
            {
                if (this._firstPingSent == false)
                {
                    PhotonNetwork.RPC(GetComponent<PhotonView>(), "Ping", PhotonTargets.All, true);
                    this._firstPingSent = true;
                }
            }
            else if (this._pingDone == true && this._pongReceived == false)
            {
                PhotonNetwork.RPC(GetComponent<PhotonView>(), "Pong", PhotonTargets.All, true);
            }
        }
    }

    /// <summary>
    /// Fills the Photon prefab cache for both players' missiles and the shared effects. Instantiate
    /// calls and the cache lookups in InstantiateExplosion, InstantiateEMP and similar methods
    /// depend on these entries.
    /// </summary>
    public override void PreInit()
    {
        this.loadMissileAndEffectInCache(this.Player.GetPlayerData());
        this.loadMissileAndEffectInCache(this.Opponent.GetPlayerData());
        
        this.photonCacheAddIfExist("explosion_EMP", "missiles");
        this.photonCacheAddIfExist("explosion_shield", "missiles");
        this.photonCacheAddIfExist(BUILDING_PREFAB_NAME, "entities");
    }

    /// <summary>
    /// Set up the players and the fight timer stat; pDuration defaults to 120.
    /// </summary>
    public override void InitBattle(float pDuration = 120)
    {
        this.Init();

        if (this.Player.IsDefending == false)
        {
            // The attacker's camera is rotated 180 degrees around z, so each player sees their own
            // side from the same angle.
            Camera.main.transform.localRotation = Quaternion.Euler(0, 0, 180);
        }

        this.Player.Init();
        this.Opponent.Init();

        SetBaseStat(StatType.fightTimer.ToString(), pDuration);

        // The rank is recorded before the fight so it can be compared after the result.
        this.RankBeforeBattle = this.Player.GetPlayerData().PlayerStats.RANK;
        Debug.Log("RANK BEFORE BATTLE = " + this.RankBeforeBattle);
    }

    public void ResetPhotonCache()
    {
        PhotonNetwork.PrefabCache.Clear();
    }

    /// <summary>
    /// Loads each attack and defense missile, its effect and its explosion into the Photon prefab
    /// cache. For id m it tries "m", then the MissileEffectName of m's prefab, then "explosion_m".
    /// It does nothing when there is no asset bundle controller.
    /// </summary>
    protected void loadMissileAndEffectInCache(PlayerData pData)
    {
        if (this._assetBundleController == null)
        {
            return;
        }

        foreach(var id in pData.MissileData.Attacks.Concat(pData.MissileData.Defenses))
        {
            // A prefab comes back only when it was newly added, so the effect of a missile that
            // was already cached, such as a duplicate id, is not looked up again.
            GameObject missilePrefab = this.photonCacheAddIfExist(id, "missiles");
            if(missilePrefab != null)
            {
                var missileView = missilePrefab.GetComponent<MissileView>();
                if (String.IsNullOrEmpty(missileView.MissileEffectName) == false)
                {
                    photonCacheAddIfExist(missileView.MissileEffectName, "missiles");
                }
            }
            this.photonCacheAddIfExist("explosion_"+id, "missiles");
        }
        
        this.photonCacheAddIfExist("explosion_max_effect", "missiles");
        this.photonCacheAddIfExist(TRAIL_PREFAB_NAME, "missiles");
        this.photonCacheAddIfExist(DEFAULT_NAME_EXPLOSION, "missiles");
        this.photonCacheAddIfExist("Smoke_On_Fire", "missiles");
        this.photonCacheAddIfExist("KnightMight", "missiles");
    }

    /// <summary>
    /// Adds a prefab from the given bundle path to PhotonNetwork.PrefabCache under its prefab name.
    /// It returns the prefab only when it was not cached before, which can be null if the bundle
    /// lacks it. It returns null when either argument is null or empty, or when the name is already
    /// cached.
    /// </summary>
    protected GameObject photonCacheAddIfExist(string pPrefabName, string pBundleAssetPath)
    {
        if(String.IsNullOrEmpty(pPrefabName) == true || String.IsNullOrEmpty(pBundleAssetPath) == true)
        {
            return null;
        }

        if(PhotonNetwork.PrefabCache.ContainsKey(pPrefabName) == false)
        {
            var prefabObject = this._assetBundleController.GetAssetInBundle<GameObject>(pBundleAssetPath, pPrefabName);
            if(prefabObject != null)
            {
                PhotonNetwork.PrefabCache.Add(pPrefabName, prefabObject);
            }
            
            return prefabObject;
        }

        return null;
    }
    
    //##############################################################################

    public override GameObject InstantiateMissile(string pMissileId, Vector3 pPosition, Quaternion pQuaternion, int pLevel, List<Vector2> pTrajectory, FightSide pMissileType, TrajectoryType pTrajectoryType, BoomizFightingPlayer pOwner)
    {
        // The trajectory is flattened to a float array so it can travel as an RPC argument.
        var trajectoryPath = Utils.ToFloatArray(pTrajectory);
        
        this.playMissileSound(pMissileId);
        
        // The z of the position is dropped, so the missile spawns at z = 0.
        var missile = PhotonNetwork.Instantiate(
            pMissileId,
            new Vector3(pPosition.x, pPosition.y),
            pQuaternion, 
            0
        );

        var missileView = missile.GetComponent<MissileView>();
        missileView.Owner = pOwner;
        
        var missilePhotonView = missile.GetComponent<PhotonView>();

        // Both init RPCs are buffered and routed through the server, so every client, including
        // late joiners, applies them in the same order. The second RPC carries the current Photon
        // time as the launch timestamp.
        PhotonNetwork.RPC(
            missilePhotonView,
            "InitMissile",
            PhotonTargets.AllViaServer,
            true,
            pMissileId,
            pLevel,
            pTrajectoryType.ToString(),
            pOwner.IsDefending
        );

        PhotonNetwork.RPC(
            missilePhotonView,
            "InitTrajectoryMissile",
            PhotonTargets.AllViaServer,
            true,
            trajectoryPath,
            pMissileType.ToString(),
            PhotonNetwork.time
        );

        // Effects for which isMissileEffectInstanceSpecific returns false are not spawned together
        // with the missile.
        if (missileView.DoInstantiateEffectWithMissile == true && String.IsNullOrEmpty(missileView.MissileEffectName) == false
            && this.isMissileEffectInstanceSpecific(missileView.MissileEffectName) == true)
        {
            var missileEffect = PhotonNetwork.Instantiate(
                missileView.MissileEffectName,
                missileView.transform.position,
                Quaternion.identity,
                0
            );

            PhotonNetwork.RPC(
                missileEffect.GetComponent<PhotonView>(),
                "InitMissileEffect",
                PhotonTargets.AllViaServer,
                true,
                missilePhotonView.viewID,
                pOwner.IsDefending
            );
            // The local effect component is linked to the missile view and owner directly. Other
            // clients get the link through the missile viewID sent in the RPC.
            var missileEffectComponent = missileEffect.GetComponent<MissileEffect>();
            missileEffectComponent.MissileViewComponent = missileView;
            missileEffectComponent.Owner = pOwner;
        }

        // The missile-instantiated event is raised only for the local player's missiles.
        if (pOwner == this.Player && this.onMissileInstantiated_Internal != null)
        {
            this.onMissileInstantiated_Internal(new MissileInstantiatedArgs()
            {
                MissileId = pMissileId,
                Position = pPosition,
                InstantiatedMissileGO = missile,
                Owner = pOwner,
            });
        }

        return missile;
    }

    /// <summary>
    /// Spawns the effect named by the missile's MissileEffectName at the missile's position. The
    /// RPC passes the missile's PhotonView id so each client can link the effect to its missile.
    /// </summary>
    public override GameObject InstantiateMissileEffect(GameObject MissileObject, BoomizFightingPlayer owner)
    {
        if (MissileObject == null)
        {
            CustomDebug.LogError("No Missile effect");
        }
        GameObject missileEffect;
        MissileView missile = MissileObject.GetComponent<MissileView>();
        if (String.IsNullOrEmpty(missile.MissileEffectName))
        {
            CustomDebug.LogError("No Missile effect");
        }
        
        missileEffect = PhotonNetwork.Instantiate(
            missile.MissileEffectName,
            missile.transform.position,
            Quaternion.identity,
            0
        );

        var missileView = MissileObject.GetComponent<PhotonView>();

        PhotonNetwork.RPC(
            missileEffect.GetComponent<PhotonView>(),
            "InitMissileEffect",
            PhotonTargets.AllViaServer,
            true,
            missileView.viewID,
            owner.IsDefending
        );

        var missileEffectComponent = missileEffect.GetComponent<MissileEffect>();
        missileEffectComponent.MissileViewComponent = missile;
        missileEffectComponent.Owner = owner;

        return missileEffect;
    }

    /// <summary>
    /// Spawns the KnightMight prefab on the given object and parents it there, so it follows that
    /// object. The object must carry a MissileEffect whose MissileViewComponent gives the missile
    /// id.
    /// </summary>
    public override GameObject InstantiateKnightMight(GameObject MissileObject, BoomizFightingPlayer pOwner)
    {
        if (MissileObject == null)
        {
            CustomDebug.LogError("No Missile effect");
        }

        GameObject missileEffect = PhotonNetwork.Instantiate(
            "KnightMight",
            MissileObject.transform.position,
            MissileObject.transform.rotation,
            0
        );

        missileEffect.transform.SetParent(MissileObject.transform);

        var missileView = MissileObject.GetComponent<PhotonView>();
        var knightMight = missileEffect.GetComponent<MissileKnightMight>();
        knightMight.Owner = pOwner;

        string missileId = MissileObject.GetComponent<MissileEffect>().MissileViewComponent.MissileDefinition.id;

        // The level sent to all clients comes from the owner's upgrade level for that missile id.
        var missileLevel = pOwner.GetPlayerData().MissileData.GetFightEntityUpgradeLvl(missileId);

        PhotonNetwork.RPC(
            missileEffect.GetComponent<PhotonView>(),
            "SetKnightMight",
            PhotonTargets.AllViaServer,
            true,
            missileId,
            missileLevel,
            pOwner.IsDefending,
            missileView.viewID
        );
        
        return missileEffect;
    }

    /// <summary>
    /// Returns false for two effect names and true for every other name. InstantiateMissile uses it
    /// to decide whether to spawn the effect together with the missile.
    /// </summary>
    protected bool isMissileEffectInstanceSpecific(string pMissileEffectName)
    {
        if (pMissileEffectName == "NinjaEffect")
        {
            return false;
        }

        if (pMissileEffectName == GRENADEPARTY_PREFAB_NAME)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Spawns the Smoke_On_Fire prefab only while in a room, but plays the sound and checks the
    /// asset first.
    /// </summary>
    public override void InstantiateSmokeOnTheFire(Vector3 pPosition, Quaternion pRotation, bool isMissileDefense)
    {
        SingletonMonoBehaviour<SoundController>.Instance.Play("emp_tower_shoots", "Fx");

        var smokeOnFire = this._assetBundleController.GetAssetInBundle<GameObject>("missiles", "Smoke_On_Fire");
        Vector3 position;
        if (isMissileDefense == false)
        {
            // For an attack-side origin, y is replaced by 118 while x and z are kept. For example,
            // (3, 40, 0) becomes (3, 118, 0).
            position = new Vector3(pPosition.x, 118f, pPosition.z);
        }
        else
        {
            position = pPosition;
        }

        if (smokeOnFire == null)
        {
            // A missing bundle asset throws even when not in a room, so no spawn is attempted.
            throw new AssetNotFoundException("missiles", "Smoke_On_Fire");
        }

        if (PhotonNetwork.inRoom == true)
        {
            var photonSmokeOnFire = PhotonNetwork.Instantiate(
                            "Smoke_On_Fire",
                            position,
                            pRotation,
                            0
                        );
            photonSmokeOnFire.transform.localScale = new Vector3(4, 4, 4);

            PhotonNetwork.RPC(
                photonSmokeOnFire.GetComponent<PhotonView>(),
                "SetSmokeFire",
                PhotonTargets.AllViaServer,
                true
            );

        }
    }

    /// <summary>
    /// Spawns the missile's own explosion when it is cached and the default explosion otherwise.
    /// For example, with id m, it uses "explosion_m" if loadMissileAndEffectInCache cached it, and
    /// DEFAULT_NAME_EXPLOSION if not.
    /// </summary>
    public override void InstantiateExplosion(string pMissileId, Vector3 pPosition, FightSide pMissileOrigine, BoomizFightingPlayer pOwner)
    {
        string explosionName = "explosion_"+pMissileId;

        if(PhotonNetwork.PrefabCache.ContainsKey(explosionName) == false)
        {
            explosionName = DEFAULT_NAME_EXPLOSION;
        }

        GameObject explosion = PhotonNetwork.Instantiate(explosionName, pPosition, Quaternion.identity, 0);
        PhotonNetwork.RPC(explosion.GetComponent<PhotonView>(), "SetExplosion", PhotonTargets.AllViaServer, true, pPosition, pMissileOrigine.ToString(), pMissileId, pOwner.IsDefending, PhotonNetwork.time);

        string explosionSoundName = this.getExplosionSoundName(pMissileId);
        if(explosionSoundName == null)
        {
            CustomDebug.LogWarning("Can't find explosion sound linked to " + pMissileId);
        }
        // The sound is played even when the lookup returned null, after the warning.
        SingletonMonoBehaviour<SoundController>.Instance.Play(explosionSoundName, "Fx");
    }

    /// <summary>
    /// The EMP visual spawns only when its prefab was cached in PreInit, but the sound always
    /// plays.
    /// </summary>
    public override void InstantiateEMP(Vector3 pPosition)
    {
        if(PhotonNetwork.PrefabCache.ContainsKey("explosion_EMP") == true)
        {
            GameObject EMView = PhotonNetwork.Instantiate("explosion_EMP", pPosition, Quaternion.identity, 0);
            PhotonNetwork.RPC(EMView.GetComponent<PhotonView>(), "SetEMPBlast", PhotonTargets.AllViaServer, true, pPosition);
        }

        SingletonMonoBehaviour<SoundController>.Instance.Play("emp_tower_shoots", "Fx");
    }

    public override void InstantiateShield(int pShieldLevel, Vector3 pPosition, BoomizFightingPlayer Owner)
    {
        if(PhotonNetwork.PrefabCache.ContainsKey("explosion_shield") == true)
        {
            GameObject ShieldView = PhotonNetwork.Instantiate("explosion_shield", pPosition, Quaternion.identity, 0);
            PhotonNetwork.RPC(ShieldView.GetComponent<PhotonView>(), "SetShield", PhotonTargets.AllViaServer, true, pShieldLevel, pPosition);
        }
        
        SingletonMonoBehaviour<SoundController>.Instance.Play("shield_active", "Fx");
    }

    /// <summary>
    /// The trail spawns at z = -1.2 and only when its prefab is cached. A spawned trail without a
    /// TrailsView throws.
    /// </summary>
    public override void InstantiateSmoke(string pMissileId, int pMissileLevel, Vector3 pPosition, BoomizFightingPlayer pOwner)
    {
        if(PhotonNetwork.PrefabCache.ContainsKey(TRAIL_PREFAB_NAME) == true)
        {
            GameObject Trail = PhotonNetwork.Instantiate(
                TRAIL_PREFAB_NAME,
                new Vector3(pPosition.x, pPosition.y, -1.2f),
                Quaternion.identity,
                0
            );

            PhotonNetwork.RPC(Trail.GetComponent<PhotonView>(), "SetSmoke", PhotonTargets.AllViaServer, true, pMissileId, pMissileLevel, pOwner.IsDefending);

            var trailsView = Trail.GetComponent<TrailsView>();
            if(trailsView == null)
            {
                throw new BoomizGameLogicException("[PhotonFight] Trail instanciation failed to get TrailsView component.");
            }
            trailsView.Owner = pOwner;
        }
    }

    public override void InstantiateGrenadeParty(double angle, string pMissileId, Vector3 pPosition, Vector3 pMissileOrigine, float speed, bool movingGrenade, BoomizFightingPlayer pOwner, Vector2 GrenadeRotationSpeedRandomRange)
    {
        // Only the master spawns grenade parties. Photon replicates the object, and the buffered
        // RPC sets it up on every client.
        if (PhotonNetwork.PrefabCache.ContainsKey(GRENADEPARTY_PREFAB_NAME) == true && this.IsMasterOfGame() == true)
        {
            GameObject Grenads = PhotonNetwork.Instantiate(GRENADEPARTY_PREFAB_NAME, pPosition, Quaternion.identity, 0);
            var grenadesView = Grenads.GetComponent<GrenadePartyView>();
            if(grenadesView)
            {
                grenadesView.Owner = pOwner;
            }
            PhotonNetwork.RPC(Grenads.GetComponent<PhotonView>(), "SetGrenadeParty", PhotonTargets.AllViaServer, true, pPosition, pMissileOrigine, pMissileId, speed, movingGrenade, GrenadeRotationSpeedRandomRange, pOwner.IsDefending);
        }
    }

    /// <summary>
    /// Spawns a building for each active defense entity, or for every entity when the fight context
    /// is a BoomizFightContext. It then sends one RPC with the building view ids and entity ids in
    /// matching order.
    /// </summary>
    public override void CreateEntitiesViews(List<PlayerEntity> pEntities)
    {
        var entitiesId = new List<int>();
        this._ids.Clear();
        var defenseMap = FightView.Instance.DefenseMap;
        foreach (var entity in pEntities)
        {
            if (entity.IsActiveDefenseEntity == true || FightView.Instance.Context is BoomizFightContext)
            {
                GameObject building = PhotonNetwork.Instantiate(BUILDING_PREFAB_NAME, defenseMap.MapCoordToLocalPosition(entity.coordonates), Quaternion.identity, 0);
                building.name = "Building_" + entity.gameDefinitionId + "(" + entity.id + ")";

                building.transform.SetParent(FightView.Instance.transform);

                this._ids.Add(building.GetComponent<PhotonView>().viewID);
                entitiesId.Add(entity.id);
            }
        }

        // With no buildings, no RPC is sent, so this path does not move the state to ReadyToStart.
        if (this._ids.Count > 0)
        {
            PhotonNetwork.RPC(this.photonView, "SetBuildingsRPC", PhotonTargets.All, true, this._ids.ToArray(), entitiesId.ToArray(), defenseMap.HorizontalSize, defenseMap.VerticalSize);
        }
    }
    /// <summary>
    /// Links each building view to its entity id by index. For example, pBuildingPhotonId[2] gets
    /// pBuildingIds[2]. It then moves this client to ReadyToStart.
    /// </summary>
    [PunRPC]
    public void SetBuildingsRPC(int[] pBuildingPhotonId, int[] pBuildingIds, float pHorizontalSize, float pVerticalSize)
    {
        for (int index = 0; index < pBuildingPhotonId.Length; ++index)
        {
            var pv = PhotonView.Find(pBuildingPhotonId[index]);
            if(pv == null)
            {
                CustomDebug.LogWarningFormat("[Fight] Couldn't find the Photon view with id {0}, it might be harmless", pBuildingPhotonId[index]);
                continue;
            }
            var buildingView = pv.GetComponent<BuildingView>();
            if (buildingView != null)
            {
                buildingView.SetBuilding(pBuildingIds[index], pHorizontalSize, pVerticalSize);
            }
        }
        this.State = FightState.ReadyToStart;
    }
    /// <summary>
    /// Sends the PhotonView ids of every non-null actor, so each client can find the same actors
    /// and add the modifier.
    /// </summary>
    public override void ApplyModifierGeneric(List<StatsHandler> pActors, string pPowerId, int pPowerLevel, int pModifierIndex)
    {
        _ids.Clear();
        foreach (var player in pActors)
        {
            if (player != null)
            {
                _ids.Add(player.photonView.viewID);
            }
        }
        if (_ids.Count > 0)
        {
            PhotonNetwork.RPC(this.photonView, "AddModifierRPC", PhotonTargets.AllViaServer, true, _ids.ToArray(), pPowerId, pPowerLevel, pModifierIndex);
        }
    }
    public override void ApplyModifierPlayer(BoomizFightingPlayer pFightActor, string pPowerId, int pPowerLevel, int pModifierIndex)
    {
        if(pFightActor != null)
        {
            // Converts "local player or opponent" into "master's player or not", because sides are
            // swapped on the receiving client. For example, if the master targets its own player,
            // isMaster is true. If the non-master targets the opponent, isMaster is !false, which
            // is also true.
            var isMaster = pFightActor.IsLocalPlayer ? this.IsMasterOfGame() : !this.IsMasterOfGame();
            PhotonNetwork.RPC(this.photonView, "ApplyModifierPlayerRPC", PhotonTargets.AllViaServer, true, isMaster, pPowerId, pPowerLevel, pModifierIndex);
        }
    }
    public override void ApplyModifierContext(string pPowerId, int pPowerLevel, int pModifierIndex)
    {
        PhotonNetwork.RPC(this.photonView, "ApplyModifierContextRPC", PhotonTargets.AllViaServer, true, pPowerId, pPowerLevel, pModifierIndex);
    }
    [PunRPC]
    public void AddModifierRPC(int[] pIds, string pPowerId, int pPowerLevel, int pModifierIndex)
    {
        FightView.Instance.PlayPowerActivation(pPowerId);
        foreach (int id in pIds)
        {
            var pv = PhotonView.Find(id);
            if(pv == null)
            {
                CustomDebug.LogWarningFormat("[Fight] Couldn't find the Photon view with id {0}, it might be harmless", id);
                continue;
            }
            StatsHandler component = pv.GetComponent<StatsHandler>();
            if (component != null)
            {
                component.AddModifier(pPowerId, pPowerLevel, pModifierIndex);
            }
        }
    }
    [PunRPC]
    public void ApplyModifierPlayerRPC(bool TargetMaster, string pPowerId, int pPowerLevel, int pModifierIndex)
    {
        FightView.Instance.PlayPowerActivation(pPowerId);
        // Maps the master flag back to this client's view. When TargetMaster differs from this
        // client's master status, the target is this client's Opponent. For example, with
        // TargetMaster true, the non-master applies it to Opponent and the master applies it to
        // Player.
        if ((TargetMaster == true && this.IsMasterOfGame() == false) || (TargetMaster == false && this.IsMasterOfGame() == true))
        {
            this.Opponent.AddModifier(pPowerId, pPowerLevel, pModifierIndex);
        }
        else
        {
            this.Player.AddModifier(pPowerId, pPowerLevel, pModifierIndex);
        }
    }
    [PunRPC]
    public void ApplyModifierContextRPC(string pPowerId, int pPowerLevel, int pModifierIndex)
    {
        FightView.Instance.PlayPowerActivation(pPowerId);
        this.AddModifier(pPowerId, pPowerLevel, pModifierIndex);
    }
    /// <summary>
    /// Only the defending client builds the defense line.
    /// </summary>
    protected override void initDefenseLine()
    {
        if (this.Player.IsDefending == true)
        {
            base.initDefenseLine();
        }
    }

    /// <summary>
    /// True only while in a room and acting as master client.
    /// </summary>
    public override bool IsMasterOfGame()
    {
        return PhotonNetwork.inRoom == true && PhotonNetwork.isMasterClient;
    }
    
    public override string GetOpponentName()
    {
        return this.Opponent.GetPlayerData().PlayerName;
    }

    /// <summary>
    /// Once both Ping and Pong have been seen, the master broadcasts a start time 5 seconds of
    /// Photon time ahead, once. It also sets the flag that starts the Ping/Pong sending in Update.
    /// </summary>
    public override void CheckForReadyToStart()
    {
        if (this._pingDone && this._pongReceived && this._isStartTimeSet == false && PhotonNetwork.isMasterClient)
        {
            _isStartTimeSet = true;
            PhotonNetwork.RPC(GetComponent<PhotonView>(), "SyncStartFight", PhotonTargets.AllViaServer, true, PhotonNetwork.time + 5);
        }

        this.checkForReadyToStart = true;
    }

    /// <summary>
    /// Sets the view timer to the current fight timer stat and opens MenuStartFight with both
    /// players' names and ranks.
    /// </summary>
    public override bool InstanciateMenuStartFight()
    {
        var fightView = FightView.Instance;
        BoomizTimer boomizTimer = fightView.Timer;
        if (boomizTimer != null)
        {
            boomizTimer.SetTimer(GetCurrentStat(StatType.fightTimer.ToString()));
        }

        var screen = GameController.Instance.ScreenManager.Goto(ScreenManager.LayerName.SCREENS, "MenuStartFight", false);
        var fightScreen = screen.GetComponent<MenuStartFight>();
        fightScreen.SetOpponentInfo(this.GetOpponentName(), this.Opponent.GetPlayerData().PlayerStats.RANK);
        fightScreen.SetPlayerInfo(this.Player.GetPlayerData().PlayerName, this.Player.GetPlayerData().PlayerStats.RANK);

        return true;
    }
    
    [PunRPC]
    protected void Pong()
    {
        _pongReceived = true;
    }

    [PunRPC]
    protected void Ping()
    {
        _pingDone = true;
    }

    [PunRPC]
    protected void SyncStartFight(double pPhotonTime)
    {
        _photonStartTime = pPhotonTime;
        _isStartTimeSet = true;

        Debug.Log(" Will Start at  : " + _photonStartTime);
    }

    /// <summary>
    /// The fight ends when the player is alone or when Photon time passes _photonEndTime. The base
    /// check then runs in either case.
    /// </summary>
    public override void CheckForGameOver()
    {
        if(this.isPlayerAlone == true)
        {
            this.SetFightOver();
        }

        if(PhotonNetwork.time > this._photonEndTime)
        {
            this.SetFightOver();
        }

        base.CheckForGameOver();
    }

    /// <summary>
    /// When a buff changes the fight timer stat, the end time is recomputed from the start time.
    /// The view timer is then given old end minus new end. For example, an end time going from 1120
    /// to 1130 passes -10 to Add.
    /// </summary>
    public override void ApplyBuffModifier(ModifierHandler pModifier)
    {
        base.ApplyBuffModifier(pModifier);

        if(pModifier.StatName == StatType.fightTimer.ToString())
        {
            var oldEndTime = this._photonEndTime;
            this._photonEndTime = this._photonStartTime + this.GetCurrentStat(StatType.fightTimer.ToString());

            var boomizTimer = FightView.Instance.Timer;
            if(boomizTimer != null)
            {
                var diffTimes = oldEndTime - this._photonEndTime;
                boomizTimer.Add((float)diffTimes);
            }
        }
    }

    /// <summary>
    /// A departure after the Fight state is ignored, so the fight result is not changed then.
    /// </summary>
    public void SetAsAlone()
    {
        if(this.State <= FightState.Fight)
        {
            this.isPlayerAlone = true;
        }
    }

    /// <summary>
    /// This works in two phases on the master. On the first call, it sends GameOverPing and waits
    /// in WaitingForResponse. Once gameOverPongOK is set by the pong or the timeout, it reports the
    /// result to the server and broadcasts gameOver to all clients.
    /// </summary>
    public override void NotifyGameOver()
    {
        if(this.IsMasterOfGame() == true && this.gameOverPongOK == true)
        {
            bool isDefenseDefeated = this.isDefenseDefeated();

            if (this.hasAnsweredPing == false)
            {
                // The player wins if alone, or if their side did not suffer the outcome. For
                // example, a defender with isDefenseDefeated false gives true != false, a win, and
                // an attacker with isDefenseDefeated true also gives a win.
                bool playerWin = (this.isPlayerAlone == true || this.Player.IsDefending != isDefenseDefeated) ? true : false;
                // Without an opponent id, nothing is sent to the server, but the fight still exits
                // and gameOver is still broadcast.
                if(String.IsNullOrEmpty(this.OpponentPlayfabId) == false)
                {
                    Debug.LogFormat("Updating Server Info: opponent:{0}, haswon:{1}, isdefender:{2}", this.OpponentPlayfabId, playerWin, this.Player.IsDefending);
                    GameController.Instance.NetworkController.RunCommand("onFightOver",
                        this.onFightOverCmdDone,
                        new CmdParamFightOverEvent() { hasWon = playerWin, opponentID = this.OpponentPlayfabId, isDefender = this.Player.IsDefending },
                        NetworkCallPriority.Critical);
                }
            }

            this.State = FightState.Exit;

            PhotonNetwork.RPC(this.gameObject.GetComponent<PhotonView>(), "gameOver", PhotonTargets.All, true, isDefenseDefeated);
        }
        else if (IsMasterOfGame() == true && this.gameOverPingSent == false && this.hasAnsweredPing == false)
        {
            Debug.Log(" --> GameOverPing ");
            this.gameOverPingTimer = 0f;
            this.gameOverPingSent = true;
            this.State = FightState.WaitingForResponse;
            PhotonNetwork.RPC(this.gameObject.GetComponent<PhotonView>(), "GameOverPing", PhotonTargets.Others, true);
        }
    }

    /// <summary>
    /// Runs on the master when the other client answers. It fires the fight-end callback and
    /// unlocks the reporting branch of NotifyGameOver.
    /// </summary>
    [PunRPC]
    protected void GameOverPong()
    {
        Debug.Log(" <-- Received GameOverPong ");
        if (this.onFightEnd_Internal != null)
        {
            this.onFightEnd_Internal(new FightEndArgs()
            {
                IsPlayerDefending = this.Player.IsDefending,
                EquippedMissileIds = this.Player.IsDefending == true ? this.Player.GetPlayerData().MissileData.Defenses : this.Player.GetPlayerData().MissileData.Attacks,
            });
        }
        this.State = FightState.Over;
        this.gameOverPongOK = true;
    }

    [PunRPC]
    protected void GameOverPing()
    {
        Debug.Log(" <-- GameOverPing ");
        this.hasAnsweredPing = true;
        PhotonNetwork.RPC(this.gameObject.GetComponent<PhotonView>(), "GameOverPong", PhotonTargets.Others, true);
        Debug.Log(" --> GameOverPong ");
    }

    /// <summary>
    /// Runs on every client. It opens the result screen, fills it when the screen has a
    /// ResultMatchScript, and triggers ExplodeEverything.
    /// </summary>
    [PunRPC]
	protected void gameOver(bool pIsDefenseDefeated)
	{
		Debug.Log("Display Result Info");
		var screen = GameController.Instance.ScreenManager.Goto(ScreenManager.LayerName.SCREENS, "ResultMatch", false);
		var script = screen.GetComponent<ResultMatchScript>();
		if (script != null)
		{
			this.setResultMatchScreenData(pIsDefenseDefeated, script);
		}

        FightView.Instance.ExplodeEverything();
    }
    
    /// <summary>
    /// Uses the same win rule as NotifyGameOver, from this client's side. It gives rewards only on
    /// a win and passes an empty list otherwise.
    /// </summary>
    protected virtual void setResultMatchScreenData(bool pIsDefenseDefeated, ResultMatchScript pResultMatchScript)
    {
        var playerData = this.Player.GetPlayerData();

        var playerLevel = GameController.Instance.DataController.GetPlayerLevel(playerData);
        
        var rewards = new List<CostAndReward>();

        bool didPlayerWin = (this.isPlayerAlone == true || this.Player.IsDefending != pIsDefenseDefeated) ? true : false;
        if(didPlayerWin == true)
        {
            rewards = this.giveWinnerReward(playerLevel, playerData);
        }

        pResultMatchScript.SetAnimationData(didPlayerWin, rewards);
    }

    /// <summary>
    /// Closes the room to new players and starts the fight clock from the current Photon time. For
    /// example, a start at 1000.0 with a fight timer stat of 120 gives an end time of 1120.0.
    /// </summary>
    public override void StartFight()
	{
        Debug.Log("STARTING at " + PhotonNetwork.time);
        PhotonNetwork.room.open = false;

        this._photonStartTime = PhotonNetwork.time;        
        this._photonEndTime = this._photonStartTime + this.GetCurrentStat(StatType.fightTimer.ToString());

        base.StartFight();
	}

    /// <summary>
    /// Destroying this object leaves the lobby and the room and disconnects from Photon.
    /// </summary>
    protected void OnDestroy()
    {
        PhotonNetwork.LeaveLobby();
        PhotonNetwork.LeaveRoom();
        PhotonNetwork.Disconnect();
    }

    /// <summary>
    /// Reads the local PlayerData, not this.Player. It returns the first defense or attack missile,
    /// and an empty list throws on index 0. isIA is not used.
    /// </summary>
    public override string GetFirstPlayerMissile(bool isDefender, bool isIA)
    {
        var playerData = GameController.Instance.PlayerData;
        if(isDefender == true)
        {
            return playerData.MissileData.Defenses[0];
        }
        else
        {
            return playerData.MissileData.Attacks[0];
        }
    }

    public override void UpdateCurrentMissileForPlayer(string pPlayerMissile, string pIAMissile)
    {
        //Nothing for Multiplayer mode
    }

    /// <summary>
    /// Returns the live lists from the local PlayerData, not copies.
    /// </summary>
    public override List<string> GetPlayerMissileData(bool isDefender)
    {
        var playerData = GameController.Instance.PlayerData;
        if (isDefender == true)
        {
            return playerData.MissileData.Defenses;
        }
        else
        {
            return playerData.MissileData.Attacks;
        }
    }

    public override List<string> GetPlayerPowerData(bool isDefender)
    {
        var playerData = GameController.Instance.PlayerData;
        if(isDefender == true)
        {
            return playerData.PowerData.Defenses;
        }
        else
        {
            return playerData.PowerData.Attacks;
        }
    }

    /// <summary>
    /// The emote is routed through the server to all clients with the sender's side, so each client
    /// can tell whether it came from its own player.
    /// </summary>
    public override void ShowEmote(string pEmoteSpriteName, bool pIsSenderDefending)
    {
        PhotonNetwork.RPC(
            this.GetComponent<PhotonView>(), 
            "showEmoteSynchronized",
            PhotonTargets.AllViaServer,
            true,
            pEmoteSpriteName,
            pIsSenderDefending
        );
    }

    /// <summary>
    /// The comparison is true when the sender is on the same side as this client's player, meaning
    /// the local player sent the emote.
    /// </summary>
    [PunRPC]
    protected void showEmoteSynchronized(string pEmoteSpriteName, bool pIsSenderDefending)
    {
        FightView.Instance.FightEmote.ShowEmote(pEmoteSpriteName, pIsSenderDefending == this.Player.IsDefending);
    }
}
