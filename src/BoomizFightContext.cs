/*
 * Spawns the fight's visuals, builds building views for the defense map, applies power modifiers,
 * and supplies the tutorial's missiles, powers and player data. Most spawn methods follow one
 * pattern: they load a prefab by name from the "missiles" bundle, instantiate it, place it, and
 * pass fight data to its view component, often with the owner's IsDefending flag. Shared state
 * comes from the base context: the asset bundle controller, Player and Opponent, named stats and
 * State. InitBattle sets the "fightTimer" base stat that InstanciateMenuStartFight later reads, so
 * it has to run first. Game-over and defeat checks here do nothing or return false.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using BrareLix.Model;
using BrareLix.Controller;
using BrareLix.Tools;
using BrareLix.Error;
using BrareLix.Core;

public class BoomizFightContext : FightContext{

    public BoomizFightContext()
    {
    }


    public override GameObject InstantiateMissile(string pMissileId, Vector3 pPosition, Quaternion pQuaternion, int pLevel, List<Vector2> pTrajectory, FightSide pMissileType, TrajectoryType pTrajectoryType, BoomizFightingPlayer owner)
    {
        // The trajectory is flattened into a float array because InitTrajectoryMissile takes
        // floats rather than Vector2 points.
        float[] trajectory = Utils.ToFloatArray(pTrajectory);
        
        // The launch sound plays before the prefab lookup, so it is heard even when the lookup
        // below throws.
        playMissileSound(pMissileId);

        // Missile creation
        GameObject missilePrefab = _assetBundleController.GetAssetInBundle<GameObject>("missiles", pMissileId);
        // A missing prefab throws AssetNotFoundException with the bundle and id, so no GameObject
        // is returned and the instantiation event never fires.
        if (missilePrefab == null)
        {
            throw new AssetNotFoundException("missiles", pMissileId);
        }
        GameObject missileGameObject = GameObject.Instantiate(missilePrefab) as GameObject;
        // Only x and y are copied, so z becomes 0: a position of (3, 5, -2) places the missile at
        // (3, 5, 0).
        missileGameObject.transform.position = new Vector3(pPosition.x, pPosition.y);
        missileGameObject.transform.rotation = pQuaternion;
        MissileView currentMissileView = missileGameObject.GetComponent<MissileView>();
        // The trajectory type and the fight side are passed as their enum names, not as enum
        // values.
        currentMissileView.InitMissile(pMissileId, pLevel, pTrajectoryType.ToString(), owner.IsDefending);
        // Time.time is passed as the launch time of the trajectory.
        currentMissileView.InitTrajectoryMissile(trajectory, pMissileType.ToString(), Time.time);

        // An effect is spawned alongside the missile only when the view asks for one, names one,
        // and missileEffectInstanceSpecific accepts that name. Unlike InstantiateMissileEffect,
        // this path links the view and owner but does not call InitMissileEffect.
        if (currentMissileView.DoInstantiateEffectWithMissile && !string.IsNullOrEmpty(currentMissileView.MissileEffectName) && missileEffectInstanceSpecific(currentMissileView.MissileEffectName))
        {
            GameObject missilEffectPrefab = GameObject.Instantiate(_assetBundleController.GetAssetInBundle<GameObject>("missiles", currentMissileView.MissileEffectName));
            missilEffectPrefab.transform.position = currentMissileView.transform.position;
            MissileEffect missileEffect = missilEffectPrefab.GetComponent<MissileEffect>();
            missileEffect.MissileViewComponent = currentMissileView;
            missileEffect.Owner = owner;
        }

        // The event is raised only when it has subscribers. It carries the unmodified pPosition, z
        // included, rather than the flattened transform position.
        if (onMissileInstantiated_Internal != null)
        {
            onMissileInstantiated_Internal.Invoke(new MissileInstantiatedArgs()
            {
                MissileId = pMissileId,
                Position = pPosition,
                InstantiatedMissileGO = missileGameObject,
                Owner = owner,
            });
        }

        return missileGameObject;
    }

    /// <summary>
    /// Spawns the effect named by an existing missile's MissileView at that missile's position,
    /// links it to the view and owner, and initialises it with the missile's PhotonView id.
    /// </summary>
    public override GameObject InstantiateMissileEffect(GameObject MissileObject, BoomizFightingPlayer owner)
    {
        if (MissileObject == null)
        {
            CustomDebug.LogError("No Missile effect"); 
        }

        GameObject MissileEffectObject;
        MissileView viewMissileInstantiated = MissileObject.GetComponent<MissileView>();

        if (String.IsNullOrEmpty(viewMissileInstantiated.MissileEffectName))
        {
            CustomDebug.LogError("No Missile effect");
        }

        MissileEffectObject = GameObject.Instantiate(_assetBundleController.GetAssetInBundle<GameObject>("missiles", viewMissileInstantiated.MissileEffectName));
        MissileEffectObject.transform.position = viewMissileInstantiated.transform.position;
        MissileEffect missileEffectInstantiated = MissileEffectObject.GetComponent<MissileEffect>();
        missileEffectInstantiated.MissileViewComponent = viewMissileInstantiated;
        missileEffectInstantiated.Owner = owner;

        PhotonView missilePV = MissileObject.GetComponent<PhotonView>();
        // The effect is keyed to its missile through the missile's PhotonView viewID, so
        // MissileObject must carry a PhotonView as well as a MissileView.
        missileEffectInstantiated.InitMissileEffect(missilePV.viewID, owner.IsDefending);

        return MissileEffectObject;
    }

    public override GameObject InstantiateKnightMight(GameObject MissileObject, BoomizFightingPlayer pOwner)
    {

        if (MissileObject == null)
        {
            CustomDebug.LogError("No Missile effect");
        }

        GameObject knightMightObject = GameObject.Instantiate(_assetBundleController.GetAssetInBundle<GameObject>("missiles", "KnightMight"));

        // Parenting to MissileObject makes the KnightMight follow it. Position and rotation are
        // then copied in world space, so the child starts exactly on its parent.
        knightMightObject.transform.SetParent(MissileObject.transform);

        knightMightObject.transform.position = MissileObject.transform.position;
        knightMightObject.transform.rotation = MissileObject.transform.rotation;

        // MissileObject must carry a MissileEffect here, not a MissileView; the missile id is
        // reached through the effect's linked view.
        string missileId = MissileObject.GetComponent<MissileEffect>().MissileViewComponent.MissileDefinition.id;
        // The level comes from the owner's stored upgrade level for that missile, not from any
        // level passed in at spawn time.
        int missileLvl = pOwner.GetPlayerData().MissileData.GetFightEntityUpgradeLvl(missileId);

        MissileKnightMight missileKnightMightInstantiated = knightMightObject.GetComponent<MissileKnightMight>();
        missileKnightMightInstantiated.SetKnightMight(missileId, missileLvl, pOwner.IsDefending, 0);

        return knightMightObject;
    }

    public override bool IsMasterOfGame()
    {
        return true;
    }

    #region missiles effect

    public override void InstantiateExplosion(string pMissileId, Vector3 pPosition, FightSide pMissileOrigine, BoomizFightingPlayer pOwner)
    {
        // The prefab name is built from the missile id, so "bill" looks up "explosion_bill". When
        // that asset is absent, the DEFAULT_NAME_EXPLOSION prefab is used instead.
        string prefabName = "explosion_" + pMissileId;

        GameObject explosionPrefab = _assetBundleController.GetAssetInBundle<GameObject>("missiles", prefabName);
        if (explosionPrefab == null) {
          explosionPrefab = _assetBundleController.GetAssetInBundle<GameObject>("missiles", DEFAULT_NAME_EXPLOSION);
        }

        GameObject explosionGameObject = GameObject.Instantiate(explosionPrefab) as GameObject;

        if (explosionGameObject != null)
        {
            ExplosionsView explosionView = explosionGameObject.GetComponent<ExplosionsView>();
            // The position goes to SetExplosion rather than onto the transform, so the view is
            // responsible for placing itself.
            explosionView.SetExplosion(pPosition, pMissileOrigine.ToString(), pMissileId, pOwner.IsDefending, Time.time);
        }
        else
        {
            CustomDebug.LogWarning("Error [FightView] ligne 424 : Impossible ton Instantiate explosion with model ( " + pMissileId + ").");
        }

        // The explosion sound is looked up per missile id. A null name only logs a warning before
        // Play is called with it.
        string explosionSoundName = getExplosionSoundName(pMissileId);
        if (explosionSoundName == null)
        {
            CustomDebug.LogWarning("Can't find explosion sound linked to " + pMissileId);
        }

        // Play Sound
        SoundController.Instance.Play(explosionSoundName, "Fx");
    }

    public override void InstantiateEMP(Vector3 pPosition)
    {
        // Every EMP uses the fixed "explosion_EMP" prefab, and its position is handed to the
        // view's SetEMPBlast.
        GameObject EMPPrefab = _assetBundleController.GetAssetInBundle<GameObject>("missiles", "explosion_EMP");
        GameObject EMPGameObject = GameObject.Instantiate(EMPPrefab) as GameObject;
        EMPView EMPview = EMPGameObject.GetComponent<EMPView>();
        EMPview.SetEMPBlast(pPosition);

        // Play Sound
        SoundController.Instance.Play("emp_tower_shoots", "Fx");
    }

    public override void InstantiateShield(int pShieldLevel, Vector3 pPosition, BoomizFightingPlayer Owner)
    {

        GameObject ShieldPrefab = _assetBundleController.GetAssetInBundle<GameObject>("missiles", "explosion_shield");
        GameObject ShieldGameObject = GameObject.Instantiate(ShieldPrefab) as GameObject;

        if (ShieldGameObject != null)
        {
            // The object has no parent yet, so setting localPosition here places it at pPosition
            // in world space. The same position is also passed to SetShield.
            ShieldGameObject.transform.localPosition = pPosition;
            ShieldView ShieldView = ShieldGameObject.GetComponent<ShieldView>();
            ShieldView.SetShield(pShieldLevel, pPosition);

            // Unity's implicit bool conversion skips the owner assignment when the prefab has no
            // ShieldView.
            if (ShieldView)
            {
                ShieldView.Owner = Owner;
            }
        }

        // Play Sound
        SoundController.Instance.Play("shield_active", "Fx");
    }

    public override void InstantiateSmoke(string pMissileId, int pMissileLevel, Vector3 pPosition, BoomizFightingPlayer pOwner)
    {
		// The trail prefab is fetched through GameController's controller rather than the
		// _assetBundleController field used elsewhere.
		GameObject gameObjectTrail = GameController.Instance.AssetBundleController.GetAssetInBundle<GameObject>("missiles", TRAIL_PREFAB_NAME);
		if (gameObjectTrail == null)
		{
			throw new AssetNotFoundException("missiles", TRAIL_PREFAB_NAME);
		}

        GameObject trailGameObject = GameObject.Instantiate(gameObjectTrail) as GameObject;
		// Smoke always sits at z = -1.2 whatever z is passed in.
		trailGameObject.transform.position = new Vector3(pPosition.x, pPosition.y, -1.2f);

		TrailsView trail = trailGameObject.GetComponent<TrailsView>();
        trail.SetSmoke(pMissileId, pMissileLevel, pOwner.IsDefending);
    }

    public override void InstantiateGrenadeParty(double angle, string pMissileId, Vector3 pPosition, Vector3 pMissileOrigine, float speed, bool movingGrenade, BoomizFightingPlayer pOwner, Vector2 GrenadeRotationSpeedRandomRange) {

        GameObject pGrenadePartyPrefab = _assetBundleController.GetAssetInBundle<GameObject>("missiles",GRENADEPARTY_PREFAB_NAME);

        // A missing grenade prefab is skipped without a log or an exception, unlike
        // InstantiateMissile.
        if (pGrenadePartyPrefab != null)
        {
            GameObject explosionGameObject = GameObject.Instantiate(pGrenadePartyPrefab) as GameObject;

            if (explosionGameObject != null)
            {
                GrenadePartyView grenadeView = explosionGameObject.GetComponent<GrenadePartyView>();
				grenadeView.SetGrenadeParty(pPosition, pMissileOrigine, pMissileId, speed, movingGrenade, GrenadeRotationSpeedRandomRange, pOwner.IsDefending);
            }
            else
            {
                CustomDebug.LogWarning("Error [FightView] ligne 424 : Impossible ton Instantiate explosion with model ( " + pMissileId + ").");
            }
        }
    }

    #endregion

    #region defense

    /// <summary>
    /// Every entity gets the same generic building prefab. Its name combines the definition id and
    /// entity id, giving for example "Building_bunker(60)", and SetBuilding receives only the id
    /// and the map sizes.
    /// </summary>
    public void CreateEntityView(PlayerEntity pEntity, Vector3 pLocalPosition, float pHorizontalSize, float pVerticalSize)
    {
        AssetBundleController abController = GameController.Instance.AssetBundleController;
        GameObject buildingPrefabGameObject = Instantiate(abController.GetAssetInBundle<GameObject>("entities", BUILDING_PREFAB_NAME)) as GameObject;
        buildingPrefabGameObject.name = "Building_" + pEntity.gameDefinitionId + "(" + pEntity.id + ")";
        buildingPrefabGameObject.transform.localPosition = pLocalPosition;
        // SetParent keeps world position by default. Because localPosition was set before any
        // parent existed, the map position acts as a world coordinate under FightView.
        buildingPrefabGameObject.transform.SetParent(FightView.Instance.transform);

        BuildingView newBuildingView = buildingPrefabGameObject.GetComponent<BuildingView>();
        newBuildingView.SetBuilding(pEntity.id, pHorizontalSize, pVerticalSize);
    }

    public override void CreateEntitiesViews(List<PlayerEntity> pEntity)
    {
        MapBoundaries playerMapBoundaries = FightView.Instance.DefenseMap;

        foreach (PlayerEntity entity in pEntity)
        {
            // When FightView's context is a BoomizFightContext, the second test is true, so every
            // entity gets a view whether or not it is an active defense entity.
            if (entity.IsActiveDefenseEntity || FightView.Instance.Context is BoomizFightContext)
                this.CreateEntityView(entity, playerMapBoundaries.MapCoordToLocalPosition(entity.coordonates), playerMapBoundaries.HorizontalSize, playerMapBoundaries.VerticalSize);
        }
    }
    #endregion

    #region cinema

    public override void ApplyModifierGeneric(List<StatsHandler> pActors, string pPowerId, int pPowerLevel, int pModifierIndex)
    {
        // The activation is played once per call, before any modifier is applied.
        FightView.Instance.PlayPowerActivation(pPowerId);

        // The foreach casts each StatsHandler to FightActor, so an element of another type throws
        // InvalidCastException.
        foreach (FightActor actor in pActors)
        {
            actor.AddModifier(pPowerId, pPowerLevel, pModifierIndex);
        }
    }

    public override void ApplyModifierPlayer(BoomizFightingPlayer pPlayer, string pPowerId, int pPowerLevel, int pModifierIndex)
    {
        FightView.Instance.PlayPowerActivation(pPowerId);
        pPlayer.AddModifier(pPowerId, pPowerLevel, pModifierIndex);
    }
    public override void ApplyModifierContext(string pPowerId, int pPowerLevel, int pModifierIndex)
    {
        FightView.Instance.PlayPowerActivation(pPowerId);
        // The modifier is added to the context itself rather than to a player or an actor.
        this.AddModifier(pPowerId, pPowerLevel, pModifierIndex);
    }

    #endregion

    public override bool InstanciateMenuStartFight() 
    {
        BoomizTimer timer = FightView.Instance.Timer;

        // The timer is set only when FightView has one. StartFight runs either way, and the method
        // always returns true.
        if (timer != null)
        {
            timer.SetTimer(this.GetCurrentStat("fightTimer"));
        }

        FightView.Instance.StartFight();

        return true;
    }

    public override void InstantiateSmokeOnTheFire(Vector3 pPosition, Quaternion pRotation, bool isMissileDefense)
    {
        // Play Sound
        SoundController.Instance.Play("emp_tower_shoots", "Fx");

        // This plays the same sound as InstantiateEMP, before the prefab lookup can throw.
        GameObject SmokeOnTheFire = _assetBundleController.GetAssetInBundle<GameObject>("missiles", "Smoke_On_Fire");

        Vector3 spwanVector = new Vector3();
        BuildingView missilelauncher = FightView.Instance.GetMissilesLauncherAround(pPosition);

        // For attack missiles only y is replaced with 118, while x and z are kept. Defense
        // missiles keep pPosition unchanged until it is overridden below.
        if (!isMissileDefense)
        {
            spwanVector = new Vector3(pPosition.x, 118, pPosition.z);
        }
        else
        {
            spwanVector = pPosition;
        }

        if (SmokeOnTheFire == null) 
        {
            throw new AssetNotFoundException("missiles", "Smoke_On_Fire");
        }

        GameObject SmokeOnTheFireGO = GameObject.Instantiate(SmokeOnTheFire);
        SmokeOnTheFireGO.transform.localScale = new Vector3(4, 4, 4);
        SmokeOnTheFireGO.transform.position = spwanVector;
        // The smoke is parented to the launcher that FightView finds near pPosition, and SetParent
        // keeps the world position set just above.
        SmokeOnTheFireGO.transform.SetParent(missilelauncher.transform);

        if(isMissileDefense) 
        {
            // For defense missiles the world placement is discarded, and the smoke sits at (4.3,
            // 11.5, 0) relative to the launcher.
            SmokeOnTheFireGO.transform.localPosition = new Vector3(4.3f, 11.5f);
        }
        SmokeFireScript Smoke = SmokeOnTheFireGO.GetComponent<SmokeFireScript>();
        Smoke.SetSmokeFire();
    }

    public override string GetOpponentName()
    {
        string[] opponentsNames = { "Kevin", "Fred", "Arlette", "Edwin", "Bill", "Ludo", "Marianne", "Albert" };

        // Random.Range with int arguments excludes its maximum, so the index runs from 0 to Length
        // - 1 and the suffix from 0 to 998. Index 2 with roll 41 gives the third name followed by
        // "41".
        return opponentsNames[UnityEngine.Random.Range(0,opponentsNames.Length)] + UnityEngine.Random.Range(0,999);
    }

    public override void CheckForReadyToStart() {
        // Readiness is declared immediately, with no check of either player.
        State = FightState.ReadyToStart;
    }

    public override void NotifyGameOver() {}

    public override string GetFirstPlayerMissile(bool isDefender, bool isIA)
    {

        // The choice depends only on isIA. The AI gets the tutorial AI missile and everyone else
        // gets the tutorial player missile.
        if(isIA) {
            return GetBoomizTutorialIAMissile().Definition.id;
        }
        else {
            return GetBoomizTutorialMissile().Definition.id;
        }
    }

    public override void UpdateCurrentMissileForPlayer(string pPlayerMissile, string pIAMissile)
    {
        // The first id goes to Player and the second to Opponent.
        MissileDefinition missileDef = GameController.Instance.FightEntityController.GetFightEntityDefinition<MissileDefinition>(pPlayerMissile);
        MissileDefinition iaMissileDef = GameController.Instance.FightEntityController.GetFightEntityDefinition<MissileDefinition>(pIAMissile);

        this.Player.SetSelectedDefinition(missileDef);
        this.Opponent.SetSelectedDefinition(iaMissileDef);
    }

    public override List<string> GetPlayerMissileData(bool isDefender)
    {

        // A defender gets a one-element list with the tutorial player missile and an attacker gets
        // the tutorial AI missile. The list is empty when that missile is null.
        if(isDefender) {
            PlayerMissile playerMissile = GetBoomizTutorialMissile();

            if (playerMissile != null ) {
                return new List<string>() {  playerMissile.Definition.id };
            }
            else {
                return new List<string>();
            }
        }
        else {
            PlayerMissile pAIMissile = GetBoomizTutorialIAMissile();

            if (pAIMissile != null) {
                return new List<string>() { pAIMissile.Definition.id };
            }
            else {
                return new List<string>();
            }
        }
    }

    public override List<string> GetPlayerPowerData(bool isDefender) 
    {
        // This mirrors GetPlayerMissileData, using the tutorial powers instead of the missiles.
        if(isDefender) {
            PlayerPower playerPower = GetBoomizTutorialPower();

            if (playerPower != null) {
                return new List<string>() { playerPower.Definition.id };
            }
            else {
                return new List<string>();
            }
        }
        else {
            PlayerPower pIAPower = GetBoomizTutorialIAPower();

            if (pIAPower != null) {
                return new List<string>() { pIAPower.Definition.id };
            }
            else {
                return new List<string>();
            }
        }
    }

    public override void ShowEmote(string pEmoteSpriteName, bool pIsSenderDefending)
    {
        // The flag is true when the sender is on the same side as the local Player, so the emote
        // shows on the local player's side.
        FightView.Instance.FightEmote.ShowEmote(pEmoteSpriteName, pIsSenderDefending == Player.IsDefending);
    }

    /// <summary>
    /// Builds tutorial data with two defense entities at fixed grid cells and "bill" at level 1 as
    /// the only missile for both attack and defense.
    /// </summary>
    public PlayerData GenerateBoomizTutorialPlayerData(PlayerMissile pMissile)
    {

        PlayerData playerData = new PlayerData();
        PlayerMapModel defMap = new PlayerMapModel();

        PlayerEntity buildingTuto = PlayerEntityOnIsland(PlayerEntityTutorial.Bunker, new int2 {i = 8, j = 20}) ;
        PlayerEntity missileLauncherTuto = PlayerEntityOnIsland(PlayerEntityTutorial.Missile_launcher, new int2 {i = 7, j = 27});

        // Entities are keyed by their id. The bunker (60) and the launcher (46) have distinct
        // keys.
        defMap.Add(buildingTuto, buildingTuto.id);
        defMap.Add(missileLauncherTuto, missileLauncherTuto.id);
        playerData.defenseMapData = defMap;

        playerData.MissileData.Infos = new List<FightEntityInfo>() { new FightEntityInfo() { Id = "bill", Lvl = 1 } };
        playerData.MissileData.Attacks = new List<string>() { "bill" };
        playerData.MissileData.Defenses = new List<string>() { "bill" };

        return playerData;
    }

    private PlayerEntity PlayerEntityOnIsland(PlayerEntityTutorial pType, int2 pPosition)
    {
        // Each tutorial type maps to a fixed id, definition id and node. Unlisted types fall back
        // to a missile launcher with id 51. Coordinates are set after the switch.
        PlayerEntity pNew = new PlayerEntity();

        switch (pType)
        {
            case PlayerEntityTutorial.Missile_launcher:
                pNew.id = 46;
                pNew.gameDefinitionId = "missile_launcher";
                pNew.currentNode = "242617d28e9fc";
            break;
            case PlayerEntityTutorial.Target:
                pNew.id = 46;
                pNew.gameDefinitionId = "target";
                pNew.currentNode = "242617d28e9fc";
            break;
            case PlayerEntityTutorial.Emp_tower:
                pNew.id = 50;
                pNew.gameDefinitionId = "emp_tower";
                pNew.currentNode = "242617d2832c5";
            break;
            case PlayerEntityTutorial.Bunker:
                pNew.id = 60;
                pNew.gameDefinitionId = "bunker";
                pNew.currentNode = "242617d28e9fc";
            break;
            case PlayerEntityTutorial.Local_shield:
                pNew.id = 58;
                pNew.gameDefinitionId = "local_shield";
                pNew.currentNode = "242617d2832c5";
            break;
            case PlayerEntityTutorial.Rock:
                pNew.id = 45;
                pNew.gameDefinitionId = "rock_5";
                pNew.currentNode = "2426b9112d265";
            break;
            default:
                pNew.id = 51;
                pNew.gameDefinitionId = "missile_launcher";
                pNew.currentNode = "242617d28e9fc";
            break;
        }

        pNew.coordonates = pPosition;

        return pNew;
    }

    public override void InitBattle(float pDuration = 120)
    {
        // For an attacking player the camera is rotated 180 degrees about z.
        if (!Player.IsDefending)
        {
            Camera.main.transform.localRotation = Quaternion.Euler(0f, 0f, 180f);
        }

        // Both players are initialised before initDefenseLine, and fightTimer is set last. It
        // defaults to 120 when no duration is passed.
        Player.Init();
        Opponent.Init();

        initDefenseLine();
        SetBaseStat("fightTimer", pDuration);

    }

    public override void CheckForGameOver() {}

    public override void CinemaModActive()
    {
    }

    protected override bool isDefenseDefeated() 
    { 
        // Always false, so this context never reports the defense as defeated.
        return false;
    }
}
