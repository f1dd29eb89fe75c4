/*
 * Exposes an AI player's fight decisions as behaviour-tree actions. Composition actions turn
 * entity names into definition lists. Selector actions pick a missile, a power, a building name, a
 * target or a trajectory, and the launch and power actions consume those picks. Most actions do
 * their work through the BTAIPlayer stored under SELF. Results pass between actions as context
 * entries keyed by the constants below. The usual order is composition, then selection of missile,
 * target and trajectory, then launch; SetupAndFireBoomiz runs trajectory, selection and launch in
 * one call. Failure means nothing suitable was found; Error means a required entry was missing or
 * a building name is unknown.
 */
using System;
using BrareLix.BehaviorTree;
using BrareLix.Core;
using BrareLix.Model;
using UnityEngine;
using System.Collections.Generic;

namespace BrareLix.BehaviorTree {
    /// <summary>
    /// The constants are the context keys the actions share. A value one action writes under a key
    /// is read by a later action through the same constant. The stored strings do not always match
    /// the constant names, so lookups must go through the constants.
    /// </summary>
    public class BoomizActions : ActionLibrary {
        // ============================================================ CONTEXT STRINGS
        public const string FIGHT_TIME = "FIGHT_TIME";                  // Duration of the fight
        public const string FIGHT_TIME_LEFT = "FIGHT_TIME_LEFT";        // Time left for the fight

        public const string OPPONENT = "OPPONENT_REF";           // Ref on Opponent in Behaviour Tree 
        public const string OPPONENT_BOOMIZ = "OPPONENT_BOOMIZ";                // Boomiz of Opponent
        public const string OPPONENT_BUILDINGS = "OPPONENT_BUILDINGS";          // Buildings of Opponent

        public const string OPPONENT_LIVING_BUILDINGS = "OPPONENT_LIVING_BUILDINGS";        // Buildings alive of Opponent


        /// <summary>
        /// The actions read this entry, cast it to BoomizFightingPlayer and then apply an as-cast
        /// to BTAIPlayer. If the entry is not a BTAIPlayer, the as-cast yields null and the
        /// following call throws.
        /// </summary>
        public const string SELF = "IA_PLAYER_REF";          // Ref on Player (self) in Behaviour Tree 
        public const string SELF_BUILDINGS = "SELF_BUILDINGS";          // Buildings of Player 


        public const string FIGHT_TYPE = "FIGHT_TYPE";
        public const string BOOMIZ_COMPOSITION = "BOOMIZ_COMPOSITION";
        public const string BUILDING_COMPOSITION = "BUILDING_COMPOSITION";
        public const string POWER_COMPOSITION = "POWER_COMPOSITION";
        public const string SELECTED_BOOMIZ = "SELECTED_BOOMIZ";
        public const string SELECTED_POWER = "SELECTED_POWER";
        public const string SELECTED_TARGET = "SELECTED_TARGET";
        public const string SELECTED_TRAJECTORY = "SELECTED_TRAJECTORY";
        public const string SELECTED_BUILDING = "SELECTED_BUILDING";

        // Human Comparison
        public const string HUMAN_RANK = "HUMAN_RANK";
        public const string HUMAN_MAX_LEVEL_MISSILE = "HUMAN_MAX_LEVEL_MISSILE";
        public const string HUMAN_MIN_LEVEL_MISSILE = "HUMAN_MIN_LEVEL_MISSILE";
        public const string HUMAN_NB_BUILDING = "HUMAN_NB_BUILDING";
        public const string HUMAN_NB_MISSILE = "HUMAN_NB_MISSILE";

        // Set Boomiz Composition 
        [Action, Outputs(BOOMIZ_COMPOSITION, typeof(EntitiesDescription))]        
        public ActionLibrary.Status SetBoomizComposition(EntitiesDescription pBoomizNames)
        {
            // The previous composition is cleared first, so a Failure on empty input leaves no
            // stale list for later actions to read.
            context.Unset(BOOMIZ_COMPOSITION);
            // A null description, or one with zero entries, fails without calling the player.
            if (pBoomizNames != null && pBoomizNames.Entities.Count > 0)
            {
                List<MissileDefinition> missileGroup = new List<MissileDefinition>();
                // The player resolves the names into definitions. Its list replaces the empty list
                // created on the line above.
                missileGroup = ((BoomizFightingPlayer)context.Get(SELF) as BTAIPlayer).SetBoomizComposition(pBoomizNames.Entities);
                context.Set<List<MissileDefinition>>(BOOMIZ_COMPOSITION, missileGroup);
                return ActionLibrary.Status.Success;
            }
            else return ActionLibrary.Status.Failure;
        }

        // Set Buildings Composition 
        [Action, Outputs(BUILDING_COMPOSITION, typeof(EntitiesDescription))]        
        public ActionLibrary.Status SetBuildingComposition(EntitiesDescription pBuildingNames)
        {
            // Clearing works the same way as for the missile composition: a failed call leaves
            // BUILDING_COMPOSITION unset.
            context.Unset(BUILDING_COMPOSITION);
            if (pBuildingNames != null && pBuildingNames.Entities.Count > 0)
            {
                List<EntityDefinitionModel> entityGroup = new List<EntityDefinitionModel>();
                entityGroup = ((BoomizFightingPlayer)context.Get(SELF) as BTAIPlayer).SetBuildingComposition(pBuildingNames.Entities);
                context.Set<List<EntityDefinitionModel>>(BUILDING_COMPOSITION, entityGroup);
                return ActionLibrary.Status.Success;
            }
            else return ActionLibrary.Status.Failure;
        }

        // Set Powers Composition 
        [Action, Outputs(POWER_COMPOSITION, typeof(EntitiesDescription))]        
        public ActionLibrary.Status SetPowerComposition(EntitiesDescription pPowerNames)
        {
            // Clearing works the same way as for the missile composition: a failed call leaves
            // POWER_COMPOSITION unset.
            context.Unset(POWER_COMPOSITION);
            if (pPowerNames != null && pPowerNames.Entities.Count > 0)
            {
                List<PowerDefinition> powerGroup = new List<PowerDefinition>();
                powerGroup = ((BoomizFightingPlayer)context.Get(SELF) as BTAIPlayer).SetPowerComposition(pPowerNames.Entities);
                context.Set<List<PowerDefinition>>(POWER_COMPOSITION, powerGroup);
                return ActionLibrary.Status.Success;
            }
            else return ActionLibrary.Status.Failure;
        }

        // Select Boomiz
        [Action, Expects(BOOMIZ_COMPOSITION, typeof(List<MissileDefinition>)), Outputs(SELECTED_BOOMIZ, typeof(MissileDefinition))]
        public ActionLibrary.Status SelectBoomiz(BoomizSelector pSelector, BoomizNames pBoomizName, FightActorComparisonOperator pComparison
                                                 , StatsNames pStats, float pValue, bool pDoCheckCooldown)
        {
            // The player applies the selector and compares pStats against pValue with pComparison,
            // and returns null when nothing matches. Unlike the composition actions,
            // SELECTED_BOOMIZ is not cleared first, so on Failure the earlier selection stays in
            // the context for LaunchBoomiz.
            MissileDefinition newBoomiz = ((BoomizFightingPlayer)context.Get(SELF) as BTAIPlayer).SetSelectedMissile(pSelector
                                                                                                                   , pBoomizName
                                                                                                                   , pComparison
                                                                                                                   , pStats
                                                                                                                   , pValue
                                                                                                                   , pDoCheckCooldown);
            if (newBoomiz != null)
            {
                context.Set<MissileDefinition>(SELECTED_BOOMIZ, newBoomiz);
                return ActionLibrary.Status.Success;
            }
            else return ActionLibrary.Status.Failure;            
        }

        // Select Power
        [Action, Expects(POWER_COMPOSITION, typeof(List<PowerDefinition>)), Outputs(SELECTED_POWER, typeof(PowerDefinition))]
        public ActionLibrary.Status SelectPower(PowerNames pPowerName)
        {
            // A null result gives Failure and keeps any earlier SELECTED_POWER, which UsePower
            // would still act on.
            PowerDefinition newPower = ((BoomizFightingPlayer)context.Get(SELF) as BTAIPlayer).SetSelectedPower(pPowerName);
            if (newPower != null)
            {
                context.Set<PowerDefinition>(SELECTED_POWER, newPower);
                return ActionLibrary.Status.Success;
            }
            else return ActionLibrary.Status.Failure;
        }


        // Select Building
        private static Dictionary<int, string> BuildingNamesString = new Dictionary<int, string>()
        {
            {(int)BuildingNames.Any, "Any"},
            { (int)BuildingNames.Bunker, "Bunker" },
            { (int)BuildingNames.Missile_launcher, "Missile_launcher" },
            { (int)BuildingNames.Emp_tower, "Emp_tower" },
            { (int)BuildingNames.Local_shield, "Local_shield" },
            { (int)BuildingNames.Freeze_mine, "Freeze_mine" }
        };

        /// <summary>
        /// Looks BuildingName up in BuildingNamesString and stores the text; for example,
        /// BuildingNames.Bunker becomes "Bunker". An enum value missing from the table returns
        /// Error and leaves SELECTED_BUILDING as it was.
        /// </summary>
        [Action, Outputs(SELECTED_BUILDING, typeof(int))]
        public ActionLibrary.Status SelectBuilding(BuildingSelector Selector, BuildingNames BuildingName, FightActorComparisonOperator Comparison
                                                   , StatsNames Stats, float Value)
        {
            if (BuildingNamesString.ContainsKey((int)BuildingName))
            {
                context.Set(SELECTED_BUILDING, BuildingNamesString[(int)BuildingName]);
                return ActionLibrary.Status.Success;
            }
            else return ActionLibrary.Status.Error;
        }

        // Set trajectory
        [Action, Outputs(SELECTED_TRAJECTORY, typeof(string))]
        public ActionLibrary.Status SetBoomizTrajectory(PresetTrajectoriesNames pPresetTrajectoryName, string pCustomTraj)
        {
            // randomStraight builds a two-point path from a random launcher position to a random
            // attack point. custom looks up a named path in a config asset. Any other preset sets
            // nothing and still returns Success.
            if(pPresetTrajectoryName == PresetTrajectoriesNames.randomStraight)
            {
                List<Vector2> pTrajectory = new List<Vector2>
                {
                    ((BoomizFightingPlayer)context.Get(SELF) as BTAIPlayer).GetRandomLauncherPosition(),
                    ((BoomizFightingPlayer)context.Get(SELF) as BTAIPlayer).GetRandomAttackPoint()
                };
                context.Set<List<Vector2>>(SELECTED_TRAJECTORY, pTrajectory);
            }
            else if(pPresetTrajectoryName == PresetTrajectoriesNames.custom)
            {
                if (_trajectoryConfig == null)
                {
                    // The asset is loaded from Resources on the first custom request and kept on
                    // this instance for later calls.
                    _trajectoryConfig = Resources.Load<CustomTrajectoryConfig>("CustomTrajectoryConfig");
                }
                // Takes the first trajectory whose Name equals pCustomTraj exactly. No match
                // returns Failure without touching SELECTED_TRAJECTORY.
                Trajectory traj = _trajectoryConfig.Trajectories.Find(delegate (Trajectory t) { return t.Name == pCustomTraj; });
                if (traj == null)
                    return ActionLibrary.Status.Failure;
                context.Set<List<Vector2>>(SELECTED_TRAJECTORY, traj.Points);
            }
            return ActionLibrary.Status.Success;;
        }

        private CustomTrajectoryConfig _trajectoryConfig;

        // LAUNCH BOOMIZ
        [Action, Expects(SELECTED_BOOMIZ, typeof(MissileDefinition))
             , Expects(SELECTED_TARGET, typeof(string))
             , Expects(SELECTED_TRAJECTORY, typeof(List<Vector2>))]
        public ActionLibrary.Status LaunchBoomiz(bool pDoCheckCooldown)
        {
            // If SelectedBoomiz OK
            if (context.ContainsKey(SELECTED_BOOMIZ))
            {
                // If SelectedTrajection configure
                if (context.ContainsKey(SELECTED_TRAJECTORY))
                    return (ActionLibrary.Status)((BoomizFightingPlayer)context.Get(SELF) as BTAIPlayer).LaunchSelectedMissile(pDoCheckCooldown, (List<Vector2>)context.Get(SELECTED_TRAJECTORY));
                else if (context.ContainsKey(SELECTED_TARGET))
                    return (ActionLibrary.Status)((BoomizFightingPlayer)context.Get(SELF) as BTAIPlayer).LaunchSelectedMissile(pDoCheckCooldown, null);
            }
            // Reached when no missile is selected, or when the context holds neither a trajectory
            // nor a target. A stored trajectory takes precedence over a target; with only a
            // target, the player gets a null trajectory. The player's launch result is cast
            // directly to Status, so its values must line up with Status.
            return ActionLibrary.Status.Error;
        }

        // USE POWER
        [Action, Expects(SELECTED_POWER, typeof(PowerDefinition))]
        public ActionLibrary.Status UsePower()
        {
            // Error when no power has been selected. Otherwise the player's result is cast
            // directly to Status.
            if (context.ContainsKey(SELECTED_POWER))
                return (ActionLibrary.Status)((BoomizFightingPlayer)context.Get(SELF) as BTAIPlayer).UseSelectedPower();
            else return ActionLibrary.Status.Error;
        }

        // SELECT TARGET
        [Action, Outputs(SELECTED_TARGET, typeof(MissileDefinition))]
        public ActionLibrary.Status SelectTarget(TargetSelection TargetType, BoomizComparisonData ComparisonData)
        {
            // For a field comparison, the threshold is the float stored under FieldName at tick
            // time. It replaces Value before the player compares candidate targets.
            if (ComparisonData.Comparison.IsFieldComparison())
                ComparisonData.Value = context.GetFloat(ComparisonData.FieldName);

            // The player picks the target. A null result means none matched and gives Failure,
            // leaving any earlier SELECTED_TARGET in place.
            FightActor target = ((BoomizFightingPlayer)context.Get(SELF) as BTAIPlayer).SetTarget(TargetType, ComparisonData);
            if (target != null)
            {
                context.Set<FightActor>(SELECTED_TARGET, target);
                return ActionLibrary.Status.Success;
            }
            else
            {
                return ActionLibrary.Status.Failure;
            }
        }

        // FIGHTING BOOMIZ
        [Action]        
        public ActionLibrary.Status EvaluateSituation()
        {
            ((BoomizFightingPlayer)context.Get(SELF) as BTAIPlayer).AutomatedKillingMachine();
            // Always returns Success, whatever the player's evaluation did.
            return ActionLibrary.Status.Success;
        }

        /// <summary>
        /// Runs trajectory setup, missile selection and launch in that order, and returns the first
        /// status that is not Success. Selection always runs with the cooldown check off; only the
        /// launch honours pDoCheckCooldown.
        /// </summary>
        [Action]
        public ActionLibrary.Status SetupAndFireBoomiz(PresetTrajectoriesNames pPresetTrajectoryName, string pCustomTraj, BoomizSelector pSelector, BoomizNames pBoomizName
                                                       , FightActorComparisonOperator pComparison , StatsNames pStats, float pValue, bool pDoCheckCooldown)
        {
            // If trajectory setup fails, abort
            ActionLibrary.Status trajectoryStatus = SetBoomizTrajectory(pPresetTrajectoryName, pCustomTraj);
            if (trajectoryStatus != ActionLibrary.Status.Success)
                return trajectoryStatus;

            // If boomiz selection fails, abort
            ActionLibrary.Status selectedstatus = SelectBoomiz(pSelector, pBoomizName, pComparison, pStats, pValue, false);
            if (selectedstatus != ActionLibrary.Status.Success)
                return selectedstatus;

            ActionLibrary.Status status = LaunchBoomiz(pDoCheckCooldown);
            return status;
        }

        #region private variable
        /// <summary>
        /// -1 marks that no wait is in progress. The field belongs to the instance, so every use of
        /// WaitUsingTimedGameObject on this library shares one counter.
        /// </summary>
        float _elapsedTime = -1f;
        #endregion

        #region OBSOLETE
        /// <summary>
        /// Accumulates TimedGameObject delta time only while it is playing, so paused time does not
        /// count.
        /// </summary>
        [Action]
        public ActionLibrary.Status WaitUsingTimedGameObject(float pSeconds)
        {
            if (_elapsedTime == -1f)
            {
                _elapsedTime = 0;
            }
            if (!TimedGameObject.GetIsPlaying())
                return ActionLibrary.Status.Running;
            _elapsedTime += TimedGameObject.GetDeltaTime();

            // With pSeconds 3 and a delta of 0.5 per playing tick, the total reaches 3 on the
            // sixth playing tick. The action then returns Success and resets to -1 so the next
            // call starts a new wait.
            if (_elapsedTime >= pSeconds)
            {
                _elapsedTime = -1f;
                return ActionLibrary.Status.Success;
            }
            return ActionLibrary.Status.Running;

        }
        #endregion
    }
}
