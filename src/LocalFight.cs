/*
 * Runs a fight entirely on the local device. It always reports itself as game master, becomes
 * ready to start at once, and ends the fight on its own clock as well as through the base checks.
 * Visuals for missiles, explosions, EMP blasts, shields, smoke, grenades and buildings come from
 * asset bundles and are handed to their view components. Rank is lowered in InitBattle and changed
 * again in NotifyGameOver from the value saved before the battle. StartFight must run before
 * CheckForGameOver, because the end time it sets is what the timer check compares against.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using BrareLix;
using BrareLix.Model;
using BrareLix.Controller;
using BrareLix.Tools;
using BrareLix.Error;

using Controller = BrareLix.Controller;

public class LocalFight : FightContext
{
  /// <summary>
  /// Absolute Time.time at which the fight ends. StartFight sets it and ApplyBuffModifier
  /// recomputes it. Until StartFight runs it is 0, so any positive Time.time already counts as past
  /// it.
  /// </summary>
  private float _endTime;
  /// <summary>
  /// Time.time captured when the fight started. Every end-time recomputation is measured from this
  /// value.
  /// </summary>
  private float _startTime;

  public LocalFight()
  {
  }

  /// <summary>
  /// Saves the rank first so the start menu and the win multiplier see the pre-fight value. A rank
  /// above 10 is cut by one before the fight and pushed to the server at once. For example, rank 15
  /// is saved as 15 and stored and sent as 14; rank 10 stays 10.
  /// </summary>
  public override void InitBattle(float pDuration = 120)
  {
    base.InitBattle(pDuration);
    
    this.RankBeforeBattle = Player.GetPlayerData().PlayerStats.RANK;
    if (Player.GetPlayerData().PlayerStats.RANK > 10)
    {
      Player.GetPlayerData().PlayerStats.RANK--;
    }
    this.networkController.UpdateUserStatistics("Rank", Player.GetPlayerData().PlayerStats.RANK);
  }

  /// <summary>
  /// Throws AssetNotFoundException when the missile prefab is absent, before anything is
  /// instantiated. The two-argument Vector3 puts the missile at z 0. The instantiated callback
  /// still receives the original pPosition, z included.
  /// </summary>
  public override GameObject InstantiateMissile(string pMissileId, Vector3 pPosition, Quaternion pQuaternion, int pLevel, List<Vector2> pTrajectory, FightSide pMissileType, TrajectoryType pTrajectoryType, BoomizFightingPlayer owner)
  {
    float[] trajectoryPath = pTrajectory.ToFloatArray();
    playMissileSound(pMissileId);
    
    GameObject MissileAsset = _assetBundleController.GetAssetInBundle<GameObject>("missiles", pMissileId);
    
    if (MissileAsset == null)
    {
      throw new AssetNotFoundException("missiles", pMissileId);
    }

    GameObject Missile = GameObject.Instantiate(MissileAsset);
    Missile.transform.position = new Vector3(pPosition.x, pPosition.y);
    Missile.transform.rotation = pQuaternion;
    
    MissileView Mview = Missile.GetComponent<MissileView>();
    Mview.InitMissile(pMissileId, pLevel, pTrajectoryType.ToString(), owner.IsDefending);
    Mview.InitTrajectoryMissile(trajectoryPath, pMissileType.ToString(), Time.time);

    // A companion effect is spawned only when the view asks for one, names one, and
    // missileEffectInstanceSpecific approves that name. It is placed on the missile and linked
    // back to the missile view and its owner.
    if (Mview.DoInstantiateEffectWithMissile && !String.IsNullOrEmpty(Mview.MissileEffectName))
    {
      if (missileEffectInstanceSpecific (Mview.MissileEffectName)) {
        GameObject instantiatedMissileEffect = GameObject.Instantiate(_assetBundleController.GetAssetInBundle<GameObject>("missiles", Mview.MissileEffectName));
        instantiatedMissileEffect.transform.position = Mview.transform.position;
        MissileEffect MEffect = instantiatedMissileEffect.GetComponent<MissileEffect>();
        MEffect.MissileViewComponent = Mview;
        MEffect.Owner = owner;
      }
    }
    
    if (this.onMissileInstantiated_Internal != null)
    {
      this.onMissileInstantiated_Internal(new MissileInstantiatedArgs() { MissileId = pMissileId, Position = pPosition, InstantiatedMissileGO = Missile, Owner = owner});
    }
    
    return Missile;
  }

  /// <summary>
  /// A null missile or an empty effect name is only logged; execution carries on to the lookups
  /// below. The missile object must carry a PhotonView, whose viewID is passed to the effect along
  /// with whether the owner is the local player.
  /// </summary>
  public override GameObject InstantiateMissileEffect(GameObject MissileObject, BoomizFightingPlayer owner)
  {
	if(MissileObject == null) { CustomDebug.LogError("No Missile effect"); }
	GameObject InstantiatedMissileEffect;
    MissileView MissileViewComp = MissileObject.GetComponent<MissileView>();
    if(String.IsNullOrEmpty(MissileViewComp.MissileEffectName)) { CustomDebug.LogError("No Missile effect"); }
    InstantiatedMissileEffect = GameObject.Instantiate(_assetBundleController.GetAssetInBundle<GameObject>("missiles", MissileViewComp.MissileEffectName));
    InstantiatedMissileEffect.transform.position = MissileViewComp.transform.position;
    MissileEffect MEffect = InstantiatedMissileEffect.GetComponent<MissileEffect>();
    MEffect.MissileViewComponent = MissileViewComp;
    MEffect.Owner = owner;
    
    PhotonView MissiveGoPhotonView = MissileObject.GetComponent<PhotonView>();
    MEffect.InitMissileEffect(MissiveGoPhotonView.viewID, owner.IsLocalPlayer);

    return InstantiatedMissileEffect;
  }

  /// <summary>
  /// Parents the KnightMight prefab to the missile object and copies its position and rotation. The
  /// missile id is read through the MissileEffect component on that object, so the object passed in
  /// must be an effect and not a bare missile. The level is the owner's upgrade level for that id.
  /// </summary>
  public override GameObject InstantiateKnightMight(GameObject MissileObject, BoomizFightingPlayer pOwner)
  {
    if (MissileObject == null)
    {
      CustomDebug.LogError("No Missile effect");
    }

    GameObject InstantiatedMissileEffect;
    InstantiatedMissileEffect = GameObject.Instantiate(_assetBundleController.GetAssetInBundle<GameObject>("missiles", "KnightMight"));
    InstantiatedMissileEffect.transform.SetParent(MissileObject.transform);
    InstantiatedMissileEffect.transform.position = MissileObject.transform.position;
    InstantiatedMissileEffect.transform.rotation = MissileObject.transform.rotation;

    String pMissileId = MissileObject.GetComponent<MissileEffect>().MissileViewComponent.MissileDefinition.id;
    int pKnightMightLevel = pOwner.GetPlayerData().MissileData.GetFightEntityUpgradeLvl(pMissileId);

    MissileKnightMight MEffect = InstantiatedMissileEffect.GetComponent<MissileKnightMight>();
    MEffect.SetKnightMight(pMissileId, pKnightMightLevel, pOwner.IsDefending);
    return InstantiatedMissileEffect;
  }
  
  /// <summary>
  /// With no remote peer in this context, the local side always acts as master.
  /// </summary>
  public override bool IsMasterOfGame ()
  {
    return true;
  }

  /// <summary>
  /// Looks for a missile-specific prefab named "explosion_" plus the id, such as "explosion_Rocket"
  /// for id "Rocket", and falls back to DEFAULT_NAME_EXPLOSION when it is absent.
  /// </summary>
  public override void InstantiateExplosion(string pMissileId, Vector3 pPosition, FightSide pMissileOrigine, BoomizFightingPlayer pOwner)
  {
    string name = "explosion_" + pMissileId;

    GameObject explosionChoice = _assetBundleController.GetAssetInBundle<GameObject>("missiles", name);
    if (explosionChoice == null)
    {
      explosionChoice = _assetBundleController.GetAssetInBundle<GameObject>("missiles", DEFAULT_NAME_EXPLOSION);
    }

    GameObject obj = GameObject.Instantiate(explosionChoice);
    if (obj != null)
    {
      ExplosionsView ev = obj.GetComponent<ExplosionsView>();
      ev.SetExplosion(pPosition, pMissileOrigine.ToString(), pMissileId, pOwner.IsDefending, Time.time);
    }
    else
    {
      CustomDebug.LogWarning("Error [FightView] ligne 424 : Impossible to Instantiate explosion with model ( " + pMissileId + ").");
    }

    // The sound lookup is independent of which explosion prefab was chosen. Play is reached even
    // when the warning above is logged.
    string explosionSoundName = getExplosionSoundName(pMissileId);
    if (explosionSoundName == null)
    {
      CustomDebug.LogWarning("Can't find explosion sound linked to " + pMissileId);
    }
    SoundController.Instance.Play(explosionSoundName, "Fx");
  }

  public override void InstantiateEMP(Vector3 pPosition)
  {
    GameObject EMPchoice = _assetBundleController.GetAssetInBundle<GameObject>("missiles", "explosion_EMP");

    GameObject EMPobj = GameObject.Instantiate(EMPchoice);

    EMPView empview = EMPobj.GetComponent<EMPView>();
    empview.SetEMPBlast(pPosition);

    SoundController.Instance.Play("emp_tower_shoots", "Fx");
  }

  /// <summary>
  /// The shield has no parent, so the localPosition assigned here is its world position. Owner is
  /// assigned only when a ShieldView component is found.
  /// </summary>
  public override void InstantiateShield(int pShieldLevel, Vector3 pPosition, BoomizFightingPlayer Owner)
  {
    GameObject ShieldChoice = _assetBundleController.GetAssetInBundle<GameObject>("missiles", "explosion_shield");

    GameObject ShieldObj = GameObject.Instantiate(ShieldChoice);

    if (ShieldObj != null)
    {
      ShieldObj.transform.localPosition = pPosition;
      ShieldView shieldview = ShieldObj.GetComponent<ShieldView>();
      shieldview.SetShield(pShieldLevel, pPosition);
      if (shieldview)
      {
        shieldview.Owner = Owner;
      }
    }

    SoundController.Instance.Play("shield_active", "Fx");
  }

  /// <summary>
  /// Takes the prefab from the GameController singleton's bundle controller and throws if it is
  /// missing. The smoke is drawn at a fixed depth of -1.2 on z.
  /// </summary>
  public override void InstantiateSmoke(string pMissileId, int pMissileLevel, Vector3 pPosition, BoomizFightingPlayer pOwner)
  {
    GameObject SmokePrefab = Controller.Singleton<GameController>.Instance.AssetBundleController.GetAssetInBundle<GameObject>("missiles", TRAIL_PREFAB_NAME);

    if (SmokePrefab == null)
    {
      throw new AssetNotFoundException("missiles", TRAIL_PREFAB_NAME);
    }

    GameObject obj = GameObject.Instantiate(SmokePrefab);
    obj.transform.position = new Vector3(pPosition.x, pPosition.y, -1.2f);

    TrailsView emitter = obj.GetComponent<TrailsView>();
    emitter.SetSmoke(pMissileId, pMissileLevel, pOwner.IsDefending);
  }

  /// <summary>
  /// Does nothing at all when the grenade prefab is missing; no warning is logged in that case.
  /// </summary>
  public override void InstantiateGrenadeParty(double angle, string pMissileId, Vector3 pPosition, Vector3 pMissileOrigine, float speed, bool movingGrenade, BoomizFightingPlayer pOwner, Vector2 GrenadeRotationSpeedRandomRange)
  {

    GameObject GrenadePrefab = _assetBundleController.GetAssetInBundle<GameObject>("missiles", GRENADEPARTY_PREFAB_NAME);
    if (GrenadePrefab != null)
    {
      GameObject obj = GameObject.Instantiate(GrenadePrefab);
      if (obj != null)
      {
        GrenadePartyView gp = obj.GetComponent<GrenadePartyView>();
        gp.SetGrenadeParty(pPosition, pMissileOrigine, pMissileId, speed, movingGrenade, GrenadeRotationSpeedRandomRange, pOwner.IsDefending);
      }
      else
      {
        CustomDebug.LogWarning("Error [FightView] ligne 424 : Impossible ton Instantiate explosion with model ( " + pMissileId + ").");
      }
    }
  }

  /// <summary>
  /// Names the object "Building_" followed by the definition id and the entity id in brackets.
  /// localPosition is assigned before SetParent, and SetParent keeps world position by default. The
  /// given value therefore acts as a world position that is preserved under the FightView.
  /// </summary>
  public void CreateEntityView(PlayerEntity pEntity, Vector3 pLocalPosition, float pHorizontalSize, float pVerticalSize)
  {
    // Creating the prefab
    AssetBundleController bdc = Controller.Singleton<GameController>.Instance.AssetBundleController;

    GameObject EntityObject = GameObject.Instantiate(bdc.GetAssetInBundle<GameObject>("entities", BUILDING_PREFAB_NAME));

    EntityObject.name = "Building_" + pEntity.gameDefinitionId + "(" + pEntity.id + ")";
    EntityObject.transform.localPosition = pLocalPosition;
    EntityObject.transform.SetParent(SingletonMonoBehaviour<FightView>.Instance.transform);

    BuildingView BuildingViewComp = EntityObject.GetComponent<BuildingView>();
    BuildingViewComp.SetBuilding(pEntity.id, pHorizontalSize, pVerticalSize);
    return;
  }

  /// <summary>
  /// Each entity is positioned by converting its map coordinates through the FightView defense map.
  /// Only active defense entities get a view, unless the FightView context is a BoomizFightContext,
  /// in which case every entity does.
  /// </summary>
  public override void CreateEntitiesViews(List<PlayerEntity> pEntity)
  {
    MapBoundaries map =  SingletonMonoBehaviour<FightView>.Instance.DefenseMap;
    foreach (PlayerEntity e in pEntity)
    {
      if ((e.IsActiveDefenseEntity) || (SingletonMonoBehaviour<FightView>.Instance.Context is BoomizFightContext))
      {
        CreateEntityView(e, map.MapCoordToLocalPosition(e.coordonates), map.HorizontalSize, map.VerticalSize);
      }
    }
  }

  /// <summary>
  /// Each ApplyModifier variant plays the power's activation on FightView first, then adds the
  /// modifier to its target: here each actor, then the player, then this context.
  /// </summary>
  public override void ApplyModifierGeneric(List<StatsHandler> pActors, string pPowerId, int pPowerLevel, int pModifierIndex)
  {
    SingletonMonoBehaviour<FightView>.Instance.PlayPowerActivation(pPowerId);
    
    foreach (StatsHandler s in pActors)
    {
      s.AddModifier(pPowerId, pPowerLevel, pModifierIndex);
    }
  }

  public override void ApplyModifierPlayer(BoomizFightingPlayer pPlayer, string pPowerId, int pPowerLevel, int pModifierIndex)
  {
    SingletonMonoBehaviour<FightView>.Instance.PlayPowerActivation(pPowerId);
    
    pPlayer.AddModifier(pPowerId, pPowerLevel, pModifierIndex);
  }

  public override void ApplyModifierContext (string pPowerId, int pPowerLevel, int pModifierIndex)
  {
    SingletonMonoBehaviour<FightView>.Instance.PlayPowerActivation(pPowerId);
    
    this.AddModifier(pPowerId, pPowerLevel, pModifierIndex);
  }

  /// <summary>
  /// Sets the on-screen timer to the current fightTimer stat when a timer exists. Both menu entries
  /// show RankBeforeBattle, so the opponent is displayed at the player's own pre-fight rank.
  /// </summary>
  public override bool InstanciateMenuStartFight()
  {
    BoomizTimer timer = SingletonMonoBehaviour<FightView>.Instance.Timer;
    if (timer != null)
    {
      timer.SetTimer(GetCurrentStat(StatType.fightTimer.ToString()));
    }

    BaseScreenScript screen = Controller.Singleton<GameController>.Instance.ScreenManager.Goto(Controller.ScreenManager.LayerName.SCREENS, "MenuStartFight");
    MenuStartFight menu = screen.GetComponent<MenuStartFight>();
    menu.SetOpponentInfo(GetOpponentName(), RankBeforeBattle);
    menu.SetPlayerInfo(Player.GetPlayerData().PlayerName, RankBeforeBattle);
    
    return true;
  }

  /// <summary>
  /// Example: starting at Time.time 30 with a fightTimer stat of 120 gives _endTime 150. Both
  /// fields are set before base.StartFight runs.
  /// </summary>
  public override void StartFight()
  {
    this._startTime = Time.time;
    this._endTime = this._startTime + GetCurrentStat(StatType.fightTimer.ToString());
    
    base.StartFight();
  }

  /// <summary>
  /// The sound plays before the asset check, so it is heard even when the throw below happens. The
  /// launcher lookup also runs before that check.
  /// </summary>
  public override void InstantiateSmokeOnTheFire(Vector3 pPosition, Quaternion pRotation, bool isMissileDefense)
  {
    SoundController.Instance.Play("emp_tower_shoots", "Fx");
    
    GameObject SmokeOnTheFire = _assetBundleController.GetAssetInBundle<GameObject>("missiles", "Smoke_On_Fire");
    
    
    Vector3 SmokeInstantiationPosition;
    
    BuildingView BuildingViewTransformTarget = SingletonMonoBehaviour<FightView>.Instance.GetMissilesLauncherAround(pPosition);
    
    // Defense missiles smoke at the given position. Any other missile keeps its x and z but has y
    // forced to 118.
    if(isMissileDefense)
      SmokeInstantiationPosition = pPosition;
    else
      SmokeInstantiationPosition = new Vector3(pPosition.x, 118f, pPosition.z);
    
    if (SmokeOnTheFire == null)
    {
      throw new AssetNotFoundException("missiles", "Smoke_On_Fire");
    }
    
    // The smoke is scaled by 6 on every axis and parented to the launcher found near the position,
    // keeping its world placement.
    GameObject obj = GameObject.Instantiate(SmokeOnTheFire);
    obj.transform.localScale = new Vector3(6, 6, 6);
    obj.transform.position = SmokeInstantiationPosition;
    
    obj.transform.SetParent(BuildingViewTransformTarget.transform);
    
    SmokeFireScript emitter = obj.GetComponent<SmokeFireScript>();
    
    emitter.SetSmokeFire();
  }

  /// <summary>
  /// Returns a random name with a number from 0 to 998 appended, since the int Range upper bound is
  /// exclusive. An example result is "Fred42".
  /// </summary>
  public override string GetOpponentName()
  {
    string[] names = new string[] { "Kevin", "Fred", "Arlette", "Edwin", "Bill", "Ludo", "Marianne", "Albert" };
    return names[UnityEngine.Random.Range(0, names.Length)] + UnityEngine.Random.Range(0, 999).ToString();
  }

  /// <summary>
  /// No other side has to report readiness, so the state is set directly.
  /// </summary>
  public override void CheckForReadyToStart()
  {
    State = FightState.ReadyToStart;
  }

  /// <summary>
  /// The base checks run first. The fight is also ended once Time.time passes the end time set in
  /// StartFight.
  /// </summary>
  public override void CheckForGameOver()
  {
    base.CheckForGameOver();

    if (Time.time > this._endTime)
    {
      Debug.Log("Internal Timer Has Expired");
      SetFightOver();
    }
  }

  /// <summary>
  /// When the buff changes fightTimer, the end time is rebuilt from the unchanged start time. The
  /// on-screen timer is then adjusted by old end minus new end.
  /// </summary>
  public override void ApplyBuffModifier(ModifierHandler pModifier)
  {
    base.ApplyBuffModifier(pModifier);

    if (pModifier.StatName == StatType.fightTimer.ToString())
    {
      float diff = this._endTime;

      this._endTime = this._startTime + GetCurrentStat(StatType.fightTimer.ToString());
      
      BoomizTimer timer = SingletonMonoBehaviour<FightView>.Instance.Timer;
      if (timer != null)
      {
        // Trace: start 30 with timer 120 gives an old end of 150. If the stat becomes 140, the new
        // end is 170 and d is 150 - 170 = -20, which is passed to timer.Add.
        float d = diff - this._endTime;
        timer.Add(d);
      }
    }
  }

  public override void NotifyGameOver()
  {
    // Check if player won
    PlayerData playerData = Player.GetPlayerData();
	
    int playerLevel = Controller.Singleton<GameController>.Instance.DataController.GetPlayerLevel (playerData);
    List<CostAndReward> reward = new List<CostAndReward>();
    
	// A defeated defense means the attacker won. The local player wins when defending an
	// undefeated defense or attacking a defeated one.
	bool winStatus = isDefenseDefeated();
	bool bPlayerWin = ((Player.IsDefending && !winStatus) || (!Player.IsDefending && winStatus));   
    
	if (bPlayerWin)
    {
      // The multiplier uses the pre-battle rank but is added to the possibly lowered current rank.
      // A player at 15 was cut to 14 and ends at 16 after a win; a player at 10 ends at 11.
      int multiplier = this.RankBeforeBattle > 10 ? 2 : 1;
      playerData.PlayerStats.RANK += multiplier;

      reward = giveWinnerReward (playerLevel, playerData);
      
      // Handling Winning Player Victory Streak
      playerData.PlayerStats.WIN_STREAK++;
      playerData.PlayerStats.TOTAL_WIN++;
      playerData.PlayerStats.DEFEAT_STREAK = 0;
      // A win adds 1000 score, plus another 250 once the win streak reaches 5.
      playerData.PlayerStats.SCORE += 1000;
      if (playerData.PlayerStats.WIN_STREAK >= 5)
      {
        playerData.PlayerStats.SCORE += 250;
      }
    }
    else
    {
      // Handling Loser Player Defeat Streak
      playerData.PlayerStats.WIN_STREAK = 0;
      playerData.PlayerStats.DEFEAT_STREAK++;
      // A loss removes 250, or 500 once the defeat streak reaches 5, and the result is floored at
      // 0. For example, score 300 on a fifth straight loss gives -200, which is raised to 0.
      playerData.PlayerStats.SCORE -= 250;
      if (playerData.PlayerStats.DEFEAT_STREAK >= 5)
      {
        playerData.PlayerStats.SCORE -= 250;
      }
      if (playerData.PlayerStats.SCORE < 0)
      {
        playerData.PlayerStats.SCORE = 0;
      }
    }

    // All views are exploded before the statistics are uploaded and again once the screen has been
    // chosen.
    SingletonMonoBehaviour<FightView>.Instance.ExplodeEverything();

    Controller.Singleton<GameController>.Instance.NetworkController.UpdateUserStatistics();
    
    // Loading Result Screen
    BaseScreenScript gotoRes = Controller.Singleton<GameController>.Instance.ScreenManager.Goto (Controller.ScreenManager.LayerName.SCREENS, "ResultMatch");
    // If the result screen or its ResultMatchScript is missing, the ExitButton screen is shown
    // instead so the player can still leave.
    if(gotoRes != null)
    {
      ResultMatchScript gotoResResultMatchScript = gotoRes.GetComponent<ResultMatchScript> ();

      if (gotoResResultMatchScript != null)
      {
        gotoResResultMatchScript.SetAnimationData(bPlayerWin, reward);
      }
      else
      {
        Controller.Singleton<GameController>.Instance.ScreenManager.Goto(Controller.ScreenManager.LayerName.SCREENS, "ExitButton");
      }
    }
    else
    {
      Controller.Singleton<GameController>.Instance.ScreenManager.Goto(Controller.ScreenManager.LayerName.SCREENS, "ExitButton");
    }

    SingletonMonoBehaviour<FightView>.Instance.ExplodeEverything();
    State = FightState.Exit;
  }

  /// <summary>
  /// A defender with at least one defense gets the first defense. Every other case falls back to
  /// the first attack, including a defender with no defenses. Null is returned when that list is
  /// empty too.
  /// </summary>
  public override string GetFirstPlayerMissile(bool isDefender, bool isIA)
  { 
	  PlayerData pData = Controller.Singleton<GameController>.Instance.PlayerData;
	  if (isDefender && pData.MissileData.Defenses.Count > 0) {
        	return pData.MissileData.Defenses [0];
	  } else if (pData.MissileData.Attacks.Count > 0) {
        	return pData.MissileData.Attacks [0];
	  }
	  
	  return null;
  }
  
  public override void UpdateCurrentMissileForPlayer(string pPlayerMissile, string pIAMissile)
  {
  }

  public override List<string> GetPlayerMissileData(bool isDefender)
  {
	  PlayerData pData = Controller.Singleton<GameController>.Instance.PlayerData;
	  
	  if (isDefender) {
		  
              return pData.MissileData.Defenses;
	  }
	  
      	  return pData.MissileData.Attacks;
  }
  
  public override List<string> GetPlayerPowerData(bool isDefender)
  {
	  PlayerData pData = Controller.Singleton<GameController>.Instance.PlayerData;
	  
	  if (isDefender) {
		  
              return pData.PowerData.Defenses;
	  }
	  
      	  return pData.PowerData.Attacks;
  }
  
  /// <summary>
  /// The second argument is true when the emote's sender is on the same side as the local player.
  /// </summary>
  public override void ShowEmote(string pEmoteSpriteName, bool pIsSenderDefending)
  {
    SingletonMonoBehaviour<FightView>.Instance.FightEmote.ShowEmote(pEmoteSpriteName, pIsSenderDefending == Player.IsDefending);
  }
}
