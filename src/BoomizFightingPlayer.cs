/*
 * Tracks, for one side of a fight, the missiles and powers a player owns, with their energy,
 * cooldowns and the current selection, on top of inherited stat handling. SetPlayerData must come
 * before Init, which fills the entity and cooldown dictionaries for the side chosen by IsDefending
 * and then seeds energy and modifier stats. Selecting a definition through
 * UpdateCurrentFightEntity either fires an untargeted power at once or shows the activation
 * prompt. createPower checks energy, cooldown and the tapped building or missile, asks the
 * FightView context to activate the power, and restarts its cooldown on success.
 * UpdateFightEntityCooldownProgressList counts cooldowns down by elapsed time and clears their
 * flags, while other helpers pick a defending missile launcher, find buildings on the defense
 * grid, and build, smooth and spawn missile trajectories.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using BrareLix.Error;
using BrareLix.Model;
using BrareLix.Controller;
using System.Linq;

public abstract class BoomizFightingPlayer : StatsHandler
{
	// Here need to be a list of defense
    public List<BuildingView> DefenseBuildings { get; private set; }

    public delegate bool BoomizFightingPlayerDelegate(List<Vector2> pTrajectory);

	/// <summary>
	/// Exposes the protected OnEnergyChange_internal delegate as an event, so subclasses can raise
	/// it directly while outside code can only subscribe; SetCurrentEnergy raises it with the power
	/// id and its current energy.
	/// </summary>
	public event Action<string, float> OnEnergyChange
    {
        add { OnEnergyChange_internal += value; }
        remove { OnEnergyChange_internal -= value; }
    }

    /// <summary>
    /// Same pattern for trajectory handlers: subscriptions go to OnTrajectoryChosen_internal, which
    /// only this class and its subclasses can invoke.
    /// </summary>
    public event BoomizFightingPlayerDelegate OnTrajectoryChoosen
    {
        add { OnTrajectoryChosen_internal += value; }
        remove { OnTrajectoryChosen_internal -= value; }
    }

	public bool CanSelectFightEntityCartouche = true;
    /// <summary>
    /// Per entity id, true while that entity is cooling down and false when it can fire; its keys
    /// match PlayerFightEntities, and InitFightEntityCooldownProgressList rebuilds both.
    /// </summary>
    public Dictionary<string,bool> FightEntityCooldownProgress;
    public Dictionary<string,PlayerFightEntity> PlayerFightEntities;

    protected PlayerData playerData;

    /// <summary>
    /// Missile or power currently chosen; createPower, the readiness check and
    /// GetCurrentFightEntityName all read it.
    /// </summary>
    protected FightEntityDefinition selectedDefinition;

    [HideInInspector] 
	public Vector3 FirstPosition;
	[HideInInspector]
	public Vector3? LastPosition;
    /// <summary>
    /// Last missile and building the player tapped; createPower uses them as targets for Boomiz and
    /// Building powers and sets them to null when they are not valid targets.
    /// </summary>
    protected MissileView boomizClickedOn;
    protected BuildingView powerBuildingClickedOn;

    public const float BEHIND_ATTACK_LINE_Y_OFFSET = 130;

    public const float BEHIND_DEFENSE_LINE_Y_OFFSET = - 120;

    protected Action<string, float> OnEnergyChange_internal;

    protected BoomizFightingPlayerDelegate OnTrajectoryChosen_internal;

    /// <summary>
    /// Only RemoveMissileFromBlackHatList touches this list here; MissileOnBlackHatList reads
    /// activePowers instead.
    /// </summary>
    public List<string> BlackHatBlackList = new List<string>();

    /// <summary>
    /// Maps a power id to its energy stat name, "energy_" plus the id; the energy getter and setter
    /// fill it on first use.
    /// </summary>
    public Dictionary<string, string> powerStatsIds = new Dictionary<string, string>();

    public bool IsLocalPlayer;

    public bool IsDefending;
    
    public float GetCurrentEnergy(string pPowerId)
    { 
        if (!powerStatsIds.ContainsKey(pPowerId))
            powerStatsIds.Add(pPowerId, "energy_" + pPowerId);    
        return GetCurrentStat(powerStatsIds[pPowerId]);
    }


	public void SetCurrentEnergy( string pPowerId , float pValue )
    {
        if (!powerStatsIds.ContainsKey(pPowerId))
            powerStatsIds.Add(pPowerId, "energy_" + pPowerId);

        // Energy is capped at the power's cost: with cost 50, setting 70 stores 50. Ids that are
        // not powers have cost 0, so their energy is capped at 0.
        SetBaseStat(powerStatsIds[pPowerId], Mathf.Min(pValue, GetPowerCost(pPowerId)) );
        
        // Listeners get the value read back through GetCurrentStat, not the raw pValue.
        if( OnEnergyChange_internal != null )
			OnEnergyChange_internal(pPowerId, GetCurrentStat( powerStatsIds[pPowerId] ) );
	}

	protected virtual void Start()
	{
	}


	/// <summary>
	/// Needs SetPlayerData first, since it reads playerData. The cooldown list is built before the
	/// energy loop because SetCurrentEnergy caps energy through GetPowerCost, which looks entities
	/// up in PlayerFightEntities and would fail before that dictionary exists.
	/// </summary>
	public virtual void Init()
    {
		if( this.DefenseBuildings == null )
		{
			this.DefenseBuildings = new List<BuildingView>();
		}

        InitFightEntityCooldownProgressList();

        // Only powers of the side this player plays get an energy stat, and each starts at 0.
        List<string> listPower = ( this.IsDefending ) ? this.playerData.PowerData.Defenses : this.playerData.PowerData.Attacks;

        foreach( var pId in listPower )
        {
            SetCurrentEnergy(pId, 0);
        }

        // Neutral cooldown modifiers: a factor of 1 leaves elapsed time unchanged and a flat value
        // of 0 adds nothing to the maximum cooldown. Global energy starts at 0 out of 100.
        SetBaseStat("cooldownMissileFactor", 1);
        SetBaseStat("cooldownMissileFlat", 0);
        SetBaseStat("cooldownPowerFactor", 1);
        SetBaseStat("cooldownPowerFlat", 0);
        SetBaseStat("global_energy", 0);
        SetBaseStat("global_maxEnergy", 100);
        SetBaseStat("blackHatCooldownDelay", 0);
    }

    public void SetPlayerData(PlayerData pPlayerData)
    {
        this.playerData = pPlayerData;
        CustomDebug.Log("[BoomizFightingPlayer] ligne 50 : Finish to load defending player.");
    }


    /// <summary>
    /// Called when the player picks a missile or power; null clears the selection after the
    /// activation message is hidden. Untargeted powers fire right away, while other power types
    /// only show the activation prompt and wait for a target.
    /// </summary>
    public void UpdateCurrentFightEntity( FightEntityDefinition pDefinition )
    {
		this.selectedDefinition = pDefinition;

        if (SingletonMonoBehaviour<FightView>.Instance.PowerActivationMessage != null)
            SingletonMonoBehaviour<FightView>.Instance.PowerActivationMessage.Hide();

        if (this.selectedDefinition == null)
		{
			return;
		}

		// The voice clip is keyed by "voix_" plus the entity id and plays only while the fight is
		// running.
		if(SingletonMonoBehaviour<FightView>.Instance.Context.State == FightState.Running)
			SingletonMonoBehaviour<SoundController>.Instance.Play("voix_" + this.selectedDefinition.id, "Voice");


		if( this.selectedDefinition.Type == FightEntityType.Power )
		{
			PowerDefinition _pdef = this.selectedDefinition as PowerDefinition;

			switch(_pdef.TargetingSystem)
			{
				//uses same tactic as for point targeting
				case PowerTargetingSystem.None:                    

                    // This energy check repeats the one in createPower but always shows the
                    // warning. createPower is then called with pIsTapped true, so its own warnings
                    // also show.
                    if (SingletonMonoBehaviour<FightView>.Instance.Context.State == FightState.Running)
                    {
						if(this.GetCurrentEnergy( _pdef.id ) < _pdef.EnergyCost)
						{
							if(SingletonMonoBehaviour<FightView>.Instance.FightWarningMessage != null )
							{
								SingletonMonoBehaviour<FightView>.Instance.FightWarningMessage.NotEnoughEnergy();
							}

							return;
						}
						// A successful fire returns before the activation message is shown;
						// otherwise the code falls through and shows it.
						if (this.createPower(pIsTapped:true))
							return;
					}

					break;

				case PowerTargetingSystem.Point:
					break;

				case PowerTargetingSystem.Area:
					break;

				case PowerTargetingSystem.Building:
					break;
			}

            // Reached for Point, Area and Building powers and for an untargeted power that did not
            // fire; only the local player sees the prompt.
            if (SingletonMonoBehaviour<FightView>.Instance.PowerActivationMessage != null && this.IsLocalPlayer)
                SingletonMonoBehaviour<FightView>.Instance.PowerActivationMessage.Show();
		}
    }

	// returns true if power was fired correctly, false if there was some problem (not enough energy, not enough suitable targets, ...)
	// pIsTapped means this function was triggered by user tapping on the screen directly
    protected virtual bool createPower(bool pIsTapped)
    {
        // Checks run in order: fight running, selection is a power, enough energy, cooldown over.
        // Each failure returns false, and the energy and cooldown warnings show only when
        // pIsTapped is true.
        if (SingletonMonoBehaviour<FightView>.Instance.Context.State != FightState.Running)
            return false;

		PowerDefinition _powerDef = this.selectedDefinition as PowerDefinition;

		if(_powerDef == null)
			return false;

		//the player doesn't have enough energy -> info msg
		if(this.GetCurrentEnergy( _powerDef.id ) < _powerDef.EnergyCost)
		{
			if(SingletonMonoBehaviour<FightView>.Instance.FightWarningMessage != null && pIsTapped)
			{
				SingletonMonoBehaviour<FightView>.Instance.FightWarningMessage.NotEnoughEnergy();
			}

			return false;
		}

        //the power didn't cool down yet -> info msg
        if (!this.isTheFightEntityReadyToFire(_powerDef.id))
        {
            if (SingletonMonoBehaviour<FightView>.Instance.FightWarningMessage != null && pIsTapped)
            {
                SingletonMonoBehaviour<FightView>.Instance.FightWarningMessage.OnCooldownPower();
            }

            return false;
        }

		bool _powerWasFired = false; //set to true if the function ActivatePower succeded

		switch(_powerDef.TargetingSystem)
		{
			case PowerTargetingSystem.None:
                // Untargeted and point powers are both activated with an empty target list and -1
                // as the last argument.
                _powerWasFired = SingletonMonoBehaviour<FightView>.Instance.Context.ActivatePower(_powerDef, new List<StatsHandler>(), this, -1);
				break;

			case PowerTargetingSystem.Point:
                _powerWasFired = SingletonMonoBehaviour<FightView>.Instance.Context.ActivatePower(_powerDef, new List<StatsHandler>(), this, -1);
				break;
				
			// For Area, nothing is activated and the method returns false without a warning.
			case PowerTargetingSystem.Area:
				break;

			case PowerTargetingSystem.Building: //power target can be building

				List<StatsHandler> _targetedUnits = new List<StatsHandler>();

				if(this.powerBuildingClickedOn != null)
                    Debug.Log("Clicked on " + this.powerBuildingClickedOn.BuildingEntity.gameDefinitionId);

				//the unit is targetable if it's either ours and this power can target our units or it's opponents and this power can target opponents'
				bool _isTargetable = this.powerBuildingClickedOn != null && 
					_powerDef.ObjectTargetSettings.TargetabledUnitIds.Contains(this.powerBuildingClickedOn.BuildingEntity.gameDefinitionId) &&
					( ( this.powerBuildingClickedOn.Owner == this && (_powerDef.ObjectTargetSettings.TargetedUnitBelonging & TargetedUnitBelonging.mine) != 0) ||
					( this.powerBuildingClickedOn.Owner != this && (_powerDef.ObjectTargetSettings.TargetedUnitBelonging & TargetedUnitBelonging.opponents) != 0) );

				// Clearing the stored building means the next attempt needs a new tap on a valid
				// target.
				if(!_isTargetable)
				{
					this.powerBuildingClickedOn = null;

					if(SingletonMonoBehaviour<FightView>.Instance.FightWarningMessage != null && pIsTapped )
					{
						SingletonMonoBehaviour<FightView>.Instance.FightWarningMessage.NoSuitableTarget();
					}

					return false;
				}

				//we cannot use destroyed power buildings
				if(this.powerBuildingClickedOn.GetCurrentStat("hitpoint") <= 0)
				{
					// This warning shows even when pIsTapped is false.
					if(SingletonMonoBehaviour<FightView>.Instance.FightWarningMessage != null )
					{
	                    SingletonMonoBehaviour<FightView>.Instance.FightWarningMessage.ShowPowerBuildingDestroyedMessage();
					}
					
					return false;
				}
				
				_targetedUnits.Add(this.powerBuildingClickedOn);
				
				_powerWasFired = SingletonMonoBehaviour<FightView>.Instance.Context.ActivatePower(_powerDef, _targetedUnits, this, -1);

				break;

			case PowerTargetingSystem.Boomiz:

				List<StatsHandler> targetedUnits = new List<StatsHandler>();

				// A missile is a valid target when both its definition id and its ownership
				// relative to this player pass the power's target settings. Unlike the building
				// case, the warning below does not depend on pIsTapped.
				if(this.boomizClickedOn != null && _powerDef.ObjectTargetSettings.IsUnitIdTargetable(this.boomizClickedOn.MissileDefinition.id) && _powerDef.ObjectTargetSettings.IsUnitOwnerTargetable(this.boomizClickedOn.Owner == this))
				{
					targetedUnits.Add(this.boomizClickedOn);
				}
				else
				{
					this.boomizClickedOn = null;

					if(SingletonMonoBehaviour<FightView>.Instance.FightWarningMessage != null )
					{
						SingletonMonoBehaviour<FightView>.Instance.FightWarningMessage.NoSuitableTarget();
					}

					return false;
				}

                _powerWasFired = SingletonMonoBehaviour<FightView>.Instance.Context.ActivatePower(_powerDef, targetedUnits, this, -1);
				break;

			default:
			{
				throw new NotImplementedException( _powerDef.TargetingSystem.ToString() );
			}
		}

		// Only a fired power restarts its cooldown and notifies the context; this method does not
		// change energy.
		if(_powerWasFired)
		{
			this.RestartFightEntityCooldown(_powerDef.id);

			if (SingletonMonoBehaviour<FightView>.Instance.PowerActivationMessage != null && pIsTapped)
                SingletonMonoBehaviour<FightView>.Instance.PowerActivationMessage.Hide();

            SingletonMonoBehaviour<FightView>.Instance.Context.InvokePlayerUsedPower(_powerDef);
            
		}

        return _powerWasFired;
	}

    public string GetCurrentFightEntityName()
    {
        if (this.selectedDefinition == null)
            return string.Empty;

        return this.selectedDefinition.id;
    }

    public PlayerData GetPlayerData()
    {
        return this.playerData;
    }
    
	/// <summary>
	/// Returns false when the player data has no entry for the type; otherwise checks the defense
	/// or attack list that matches IsDefending.
	/// </summary>
	public bool HasThePlayerThisFightEntity( FightEntityType pFightEntityType, string pId) 
	{
        if (!playerData.FightEntityData.ContainsKey(pFightEntityType))
            return false;

        return ((IsDefending) ? this.playerData.FightEntityData[pFightEntityType].Defenses.Contains(pId) : this.playerData.FightEntityData[pFightEntityType].Attacks.Contains(pId));
    }
   
	public List<BuildingView> GetDefenseBuildings()
	{
		return this.DefenseBuildings;
	}

	/// <summary>
	/// Each defense building is treated as a 3 by 3 footprint centered on its coordinate: for a
	/// building at (5,5), offsets 1 and 1 cover cells 4 to 6 on both axes. The first building in
	/// list order that covers coord is returned, or null if none does.
	/// </summary>
	public BuildingView GetBuildingAt(int2 coord)
	{
		int usedMapSize = 3;
		foreach (BuildingView _buildView in this.GetDefenseBuildings())
		{
			int offsetNumberCell = usedMapSize / 2;
			int remainingOffsetCell = usedMapSize - offsetNumberCell - 1;

			int2 buildingCoord = _buildView.BuildingEntity.coordonates;
			if (buildingCoord.i - offsetNumberCell <= coord.i && coord.i <= buildingCoord.i + remainingOffsetCell &&
				buildingCoord.j - offsetNumberCell <= coord.j && coord.j <= buildingCoord.j + remainingOffsetCell)
			{
				return _buildView;
			}
		}
		return null;


	}

    /// <summary>
    /// Among living buildings with definition id missile_launcher, picks the one with the smallest
    /// dot product between the launcher-to-missile direction and the missile's up vector, meaning
    /// the launcher the missile is heading most directly toward. A missile moving up (0,1) with a
    /// launcher straight above it gives direction (0,-1) and a dot product of -1, the lowest
    /// possible value. Returns null when the list is null or no launcher qualifies.
    /// </summary>
    protected BuildingView whichMissileLauncherWillFire(MissileView target)
    {
        Vector2 sourceTargetVector;
        BuildingView missileLauncher = null;
        float dotProduct = 1f;
        if (this.DefenseBuildings == null)
        {
            return missileLauncher;
        }

        foreach (BuildingView b in this.DefenseBuildings)
        {
            if (b.BuildingEntity.gameDefinitionId == "missile_launcher" && b.GetCurrentStat( "hitpoint" ) > 0)
            {
                sourceTargetVector = this.sourceTargetVector(b);

                Vector2 missileLauncherToTargetVector = (Vector2)target.transform.position - sourceTargetVector;
                Vector2 missileLauncherToTargetDirection = missileLauncherToTargetVector.normalized;
                float dotProductCalc = Vector2.Dot(missileLauncherToTargetDirection, target.transform.up);

                // The null test makes the first qualifying launcher replace the starting value of
                // 1.
                if (missileLauncher == null || dotProductCalc < dotProduct)
                {
                    dotProduct = dotProductCalc;
                    missileLauncher = b;
                }
            }
        }
        
        return missileLauncher;
    }

    /// <summary>
    /// Returns the defense-map local position of the building's cell raised by 25 on y, or the zero
    /// vector for a null building.
    /// </summary>
    Vector2 sourceTargetVector(BuildingView building)
    {
        Vector2 sourceTargetVector = new Vector2();
        if (building != null)
        {
            Vector3 missileLauncherPosition = SingletonMonoBehaviour<FightView>.Instance.DefenseMap.MapCoordToLocalPosition(building.BuildingEntity.coordonates);
            sourceTargetVector.y = missileLauncherPosition.y + 25f;
            sourceTargetVector.x = missileLauncherPosition.x;
        }
        return sourceTargetVector;
    }

	/// <summary>
	/// Ready means the id is known and its cooldown flag is false; null or unknown ids count as not
	/// ready.
	/// </summary>
	protected bool isTheFightEntityReadyToFire( string pFightEntityName )
	{
		if( pFightEntityName == null )
		{
            return false;
		}

		if(this.FightEntityCooldownProgress.ContainsKey(pFightEntityName))
		{
			return ! this.FightEntityCooldownProgress[pFightEntityName];
		}

		return false;
	}

	public bool IsSelectedFightEntityReadyToFire()
	{
		if(this.selectedDefinition == null)
		{
            return false;
		}

		return this.isTheFightEntityReadyToFire(this.selectedDefinition.id);
	}

    /// <summary>
    /// Rebuilds both dictionaries from scratch, so running cooldowns are lost. Missile and power
    /// ids of the current side are merged. An id unknown to the definitions throws, entities of
    /// other types are skipped with no cooldown entry, and Add throws if an id appears twice.
    /// </summary>
    public void InitFightEntityCooldownProgressList()
    {
        this.FightEntityCooldownProgress = new Dictionary<string, bool>();
		this.PlayerFightEntities = new Dictionary<string,PlayerFightEntity>();

        List<string> allFightEntitiesNames = new List<string>();
        if (this.IsDefending)
        {
            allFightEntitiesNames.AddRange(this.playerData.MissileData.Defenses);
            allFightEntitiesNames.AddRange(this.playerData.PowerData.Defenses);
        }
        else
        {
            allFightEntitiesNames.AddRange(this.playerData.MissileData.Attacks);
            allFightEntitiesNames.AddRange(this.playerData.PowerData.Attacks);
        }

        FightEntityController controller = Singleton<GameController>.Instance.FightEntityController;
        
        foreach (string name in allFightEntitiesNames)
        {
            FightEntityDefinition fightEntityDefinition = controller.GetFightEntityDefinition<FightEntityDefinition>(name);
			if(fightEntityDefinition != null)
			{
				PlayerFightEntity fightEntity = null;

				if(fightEntityDefinition.Type == FightEntityType.Missile)
				{
					// A missile's current stats are rebuilt from the base stats of its upgrade
					// level, with level 1 at index 0.
					fightEntity = controller.GetPlayerFightEntity<PlayerMissile>(playerData, FightEntityType.Missile, name);

					(fightEntity as PlayerMissile).CurrentStats = new Stats((fightEntityDefinition as MissileDefinition).BaseStatsPerLevel[GetFightEntityLevel (fightEntityDefinition) - 1]);
				} else 
				if(fightEntityDefinition.Type == FightEntityType.Power)
				{
					fightEntity = controller.GetPlayerFightEntity<PlayerPower>(playerData, FightEntityType.Power, name);
				}
				else
				{
					continue;
				}
				this.FightEntityCooldownProgress.Add( name , false);
				this.PlayerFightEntities.Add( name , fightEntity );
			}
            else
            {
				throw new BoomizGameLogicException( "'" + name + "' not found in definitions" );
            }
        }
    }

    /// <summary>
    /// Does nothing unless the id is in both dictionaries. Missiles restart at
    /// GetFightEntityMaxCooldown, which includes the flat and black-hat additions, and powers at
    /// their base cooldown plus the flat power modifier.
    /// </summary>
    public void RestartFightEntityCooldown(string pId)
    {
		if(this.FightEntityCooldownProgress.ContainsKey(pId) && this.PlayerFightEntities.ContainsKey(pId))
		{
			PlayerFightEntity playerEntity = this.PlayerFightEntities[pId];

			if( playerEntity.Definition.Type == FightEntityType.Missile )
			{
                float maxCooldown = this.GetFightEntityMaxCooldown(pId);

				( playerEntity as PlayerMissile ).CurrentStats.SetStat( "cooldown" , maxCooldown );
			}
			else
			if( playerEntity.Definition.Type == FightEntityType.Power )
			{
				PlayerPower playerPower = playerEntity as PlayerPower;

                playerPower.Cooldown = playerPower.Power.Cooldown + this.GetCurrentStat("cooldownPowerFlat");
			}

			this.FightEntityCooldownProgress[pId] = true;
		}
    }

    /// <summary>
    /// Called with elapsed time. Keys are copied first because EndFightEntityCooldown writes to the
    /// dictionary during the loop. A cooldown that reaches 0 or below is ended only on the
    /// following call.
    /// </summary>
    public void UpdateFightEntityCooldownProgressList(float pTimeAmount)
    {
        List<string> keys = this.FightEntityCooldownProgress.Keys.ToList();

        foreach(string key in keys)
        {
            if (this.IsFightEntityInCooldown(key))
            {
				PlayerFightEntity playerEntity = this.PlayerFightEntities[key];
                float currentCoolDown = this.GetFightEntityCurrentCooldown(key);
                if (currentCoolDown > 0)
                {
                    if (playerEntity.Definition.Type == FightEntityType.Missile)
                    {
                        // Missile cooldowns divide elapsed time by the factor, so a factor of 2
                        // slows them down: 0.1 s removes 0.05. Power cooldowns multiply by it, so
                        // the same factor of 2 removes 0.2 and speeds them up.
                        float factor = this.GetCurrentStat("cooldownMissileFactor");
                        (playerEntity as PlayerMissile).CurrentStats.SetStat("cooldown", currentCoolDown - (pTimeAmount / factor)  );
                    }
                    else
                    if (playerEntity.Definition.Type == FightEntityType.Power)
                    {
                        (playerEntity as PlayerPower).Cooldown -= pTimeAmount * this.GetCurrentStat("cooldownPowerFactor");
                    }
                }
                else
                {
                    this.EndFightEntityCooldown(key);
                }
            }
        }
    }

    /// <summary>
    /// Returns 0 for a null, empty or unknown id; otherwise returns the level from the definition
    /// overload.
    /// </summary>
    public int GetFightEntityLevel(string pId)
    {
        int lvl = 0;

        if (string.IsNullOrEmpty(pId) || !this.PlayerFightEntities.ContainsKey(pId))
        {
            return lvl;
        }

        lvl = this.GetFightEntityLevel( this.PlayerFightEntities[pId].Definition );

        return lvl;
    }

    /// <summary>
    /// Gets the fight entity level
    /// </summary>
    /// <returns>Fight entity level OR 0 if an error occur</returns>
    /// <param name="pFightEntityDefinition">Fight entity definition.</param>
    public int GetFightEntityLevel(FightEntityDefinition pFightEntityDefinition)
    {
        int lvl = 0;

        if (this.playerData == null)
        {
            return lvl;
        }

        lvl = this.playerData.FightEntityData[pFightEntityDefinition.Type].GetFightEntityUpgradeLvl(pFightEntityDefinition.id);

        // Negative levels from the lookup are reported as 0.
        if (lvl < 0)
            lvl = 0;

        return lvl;
    }

    /// <summary>
    /// Unknown ids count as not cooling down.
    /// </summary>
    public bool IsFightEntityInCooldown(string missileName)
    {
        if (this.FightEntityCooldownProgress.ContainsKey(missileName))
        {
            return this.FightEntityCooldownProgress[missileName];
        }

        return false;
    }

    /// <summary>
    /// True only for a known id whose energy has reached the energy cost of its power; the entity
    /// is cast to PlayerPower.
    /// </summary>
    public bool HasEnergyCost(string pId)
    {
        if (this.PlayerFightEntities.ContainsKey(pId) && this.GetCurrentEnergy(pId) >= ((PlayerPower) this.PlayerFightEntities[pId]).Power.EnergyCost)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Remaining cooldown: the cooldown stat for missiles, the Cooldown field for powers, and 0 for
    /// unknown ids.
    /// </summary>
    public float GetFightEntityCurrentCooldown(string pId)
    {
        float cooldown = 0;

        if (this.FightEntityCooldownProgress.ContainsKey(pId))
        {
			PlayerFightEntity playerEntity = this.PlayerFightEntities[pId];

			if(playerEntity.Definition.Type == FightEntityType.Missile)
			{
				cooldown = this.PlayerFightEntities[pId].CurrentStats.GetStat( "cooldown" );
			}
			else
			if(playerEntity.Definition.Type == FightEntityType.Power)
			{
				cooldown = (playerEntity as PlayerPower).Cooldown;
			}
        }
        return cooldown;
    }


    /// <summary>
    /// For missiles, the base cooldown at the current level plus the flat missile modifier, plus
    /// the black-hat delay while that effect is active: base 10, flat 2 and delay 5 give 17. For
    /// powers, the power's cooldown plus the flat power modifier. Unknown ids give 0.
    /// </summary>
    public float GetFightEntityMaxCooldown(string pId)
    {
        float max = 0;

        if (this.PlayerFightEntities.ContainsKey(pId))
        {
			PlayerFightEntity playerEntity = this.PlayerFightEntities[pId];

			if(playerEntity.Definition.Type == FightEntityType.Missile)
			{
                max = (playerEntity as PlayerMissile).Missile.BaseStatsPerLevel[this.GetFightEntityLevel(pId) - 1].GetStat("cooldown")
                    + this.GetCurrentStat("cooldownMissileFlat") + (this.MissileOnBlackHatList(pId) ? (this.GetCurrentStat("blackHatCooldownDelay")) : 0);
            }
			else
			if(playerEntity.Definition.Type == FightEntityType.Power)
			{
                max = (playerEntity as PlayerPower).Power.Cooldown + this.GetCurrentStat("cooldownPowerFlat");
            }
        }
        return max;
    }

    public bool RemoveMissileFromBlackHatList(string pMissileId)
    {
        return this.BlackHatBlackList.Remove(pMissileId);
    }
    
    /// <summary>
    /// Tests the activePowers entry keyed by blackHat_ plus the id; a missing entry or a value of 0
    /// or less means the effect is not active.
    /// </summary>
    public bool MissileOnBlackHatList(string pMissileId)
    {
        if (activePowers.ContainsKey("blackHat_" + pMissileId))
            return (activePowers["blackHat_" + pMissileId] > 0);
        return false;
    }

    /// <summary>
    /// Extends the cooldown by pSeconds and flags the entity as cooling, so
    /// UpdateFightEntityCooldownProgressList counts it down even if it was ready.
    /// </summary>
    public void AddFlatCooldownToBoomiz(string pMissileId, float pSeconds)
    {
        if (PlayerFightEntities.ContainsKey(pMissileId))
        {
            PlayerFightEntities[pMissileId].CurrentStats.SetStat("cooldown", PlayerFightEntities[pMissileId].CurrentStats.GetStat("cooldown") + pSeconds);
            this.FightEntityCooldownProgress[pMissileId] = true;
        }
    }

    /// <summary>
    /// Zeroes the remaining cooldown and clears the flag so the entity can fire again; ids missing
    /// from either dictionary are ignored.
    /// </summary>
    public void EndFightEntityCooldown(string pId)
    {
		if(this.FightEntityCooldownProgress.ContainsKey(pId) && this.PlayerFightEntities.ContainsKey(pId))
		{
			PlayerFightEntity playerEntity = this.PlayerFightEntities[pId];

			if( playerEntity.Definition.Type == FightEntityType.Missile )
			{
                playerEntity.CurrentStats.SetStat( "cooldown" , 0 );
			}
			else
			if( playerEntity.Definition.Type == FightEntityType.Power )
			{
                ( this.PlayerFightEntities[pId] as PlayerPower ).Cooldown = 0;
			}

            this.FightEntityCooldownProgress[pId] = false;
        }
    }

	public virtual FightEntityDefinition GetSelectedDefinition()
	{
		return this.selectedDefinition;
	}
    public void SetSelectedDefinition(FightEntityDefinition pFightEntityDefinition)
    {
        this.selectedDefinition = pFightEntityDefinition;
    }

    /// <summary>
    /// Energy cost of a power; returns 0 for unknown ids and for entities that are not a
    /// PlayerPower.
    /// </summary>
    public float GetPowerCost(string powerName)
    {
        float cost = 0;
        if (this.PlayerFightEntities.ContainsKey(powerName))
        {
            PlayerPower power = this.PlayerFightEntities[powerName] as PlayerPower;
            if (power == null)
            {
                return cost;
            }
            cost = power.Power.EnergyCost;
        }
        return cost;
    }

    /// <summary>
    /// Keeps the first and last points and replaces each three-point window around an odd index
    /// with a 1-2-1 weighted average, roughly halving the count. For (0,0), (2,4), (4,0) the middle
    /// point becomes (1,0) + (1,2) = (2,2). Needs at least one point; a single point is returned
    /// twice.
    /// </summary>
    protected static List<Vector2> smoothPoints(List<Vector2> points)
    {
        List<Vector2> smoothedPoints = new List<Vector2>();
        smoothedPoints.Add(points[0]);
        for (int i = 1; i < points.Count - 1; i = i + 2)
        {
            Vector2 p1 = points[i - 1];
            Vector2 p2 = points[i];
            Vector2 p3 = points[i + 1];
            Vector2 newPoint = (p1 + p3) / 4f + p2 / 2f;
            smoothedPoints.Add(newPoint);
        }
        smoothedPoints.Add(points[points.Count - 1]);

        return smoothedPoints;
    }

    /// <summary>
    /// Spawns at the first trajectory point at z -5, or at the origin for an empty trajectory,
    /// using this player's upgrade level for the missile. A missile fired by the local player also
    /// closes the tutorial dialog.
    /// </summary>
    public GameObject CreateMissile(MissileDefinition pMissileDefinition, List<Vector2> pTrajectory, FightSide pType, BoomizFightingPlayer pOwner = null)
    {
        Vector3 spawnPosition = Vector3.zero;
        if (pTrajectory.Count > 0)
        {
            spawnPosition = new Vector3(
                                        pTrajectory[0].x,
                                        pTrajectory[0].y,
                                        -5f);
        }

        GameObject going = SingletonMonoBehaviour<FightView>.Instance.Context.InstantiateMissile(
                            pMissileDefinition.id,
                            spawnPosition,
                            Quaternion.identity,
                            this.playerData.MissileData.GetFightEntityUpgradeLvl(pMissileDefinition.id),
                            pTrajectory,
                            pType,
                            pMissileDefinition.trajectoryType,
							pOwner);
		if (pOwner != null && pOwner.IsLocalPlayer)
		{
			SingletonMonoBehaviour<FightView>.Instance.DeactivateDialogTuto();
		}
		return going;
    }

    

    /// <summary>
    /// Create a trajectory according to a start point and the points coordonates of the trajectory
    /// </summary>
    /// <returns>List of trajectory coordonates containing the start point</returns>
    /// <param name="pStartPoint">Start point coordonates. Can be 
    /// Vector2(5.0f, 10.0f)
    /// </param>
    /// <param name="pPointsCoordonate">Points of the trajectory, the first one is replaced by the start point</param>
    /// <param name="pLastPosition">If set, added as the finish point of the trajectory</param>
    public List<Vector2> SetTrajectory(Vector2 pStartPoint , List<Vector2> pPointsCoordonate, Vector2? pLastPosition = null)
    {
        List<Vector2> trajectoryCoord = new List<Vector2>();

        //Add the start point to the trajectory          
		trajectoryCoord.Add(pStartPoint);

        // =============================================================================
        //
        //      Créer la trajectoire avec les points fournient dans la Database
        //
        // =============================================================================
        if (pPointsCoordonate != null && pPointsCoordonate.Count > 0)
        {
            
            // Starts at index 1 because pStartPoint replaces the given first point; a null or
            // empty list yields only the start point and the optional last point.
            for (int i = 1; i < pPointsCoordonate.Count; i++)
            {
                trajectoryCoord.Add(pPointsCoordonate[i]);
            }
        }

		if(pLastPosition != null)
		{
        	trajectoryCoord.Add(pLastPosition.Value);
		}

		return trajectoryCoord;
    }

    /// <summary>
    /// Prepends points on the x of the first point, starting at yStart and stepping down by pStep,
    /// one for each whole step between yStart and the first point's y. With yStart 100, a first y
    /// of 40 and a step of 20, 60 / 20 gives 3 points at y 100, 80 and 60 before the originals.
    /// </summary>
    public List<Vector2> CustomAssistedTrajectoryOnStart(List<Vector2> points, int pStep, float yStart)
    {
        //insert custom points according to Y axis

        List<Vector2> _newPoints = new List<Vector2>();
        for (int i = 0; i < (int)(Math.Abs(yStart - points[0].y) / pStep); i++)
        {
            //insert before the point untouched
            _newPoints.Add(new Vector2(points[0].x, yStart - i * pStep));
        }
      
        foreach (Vector2 point in points)
            _newPoints.Add(point);
        
        return _newPoints;
    }

	public Vector2 SetStartPoint(float pPositionX , float pPositionY)
    {
        return new Vector2( pPositionX , pPositionY );
    }
}
