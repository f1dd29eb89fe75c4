/*
 * Scripts the defending side of a tutorial fight. While the fight is Running a timer counts up.
 * Past five seconds it asks ChooseMissile for a missile and whichMissileLauncherWillFire for a
 * launcher. It then plots a path from just above that launcher to the missile and fires a
 * "cruzader" missile with tutorial stats.
 */
using BrareLix.Core;
using BrareLix.Controller;
using BrareLix.Model;

using System.Collections.Generic;
using UnityEngine;

public class DefenseTutorial : IAPlayerDefense
{
    protected BuildingView TutorialTarget;
    public Vector3 TargetMissilePos;
    protected GameObject targetMissile;

    public bool isTutorialIAPlayer = true;

    public BuildingView GetTutorialTarget()
    {
        return TutorialTarget;
    }

    void Awake()
    {
        IsDefending = true;
    }

    protected override void Update()
    {
        if (!SingletonMonoBehaviour<FightView>.IsInstantiated)
            return;

        if (SingletonMonoBehaviour<FightView>.Instance.Context.State != FightState.Running)
        {
            return;
        }

        FightView _fightView = SingletonMonoBehaviour<FightView>.Instance;
        FightContext _context = _fightView.Context;
        createMissileTimer += TimedGameObject.GetDeltaTime();
        if (createMissileTimer > 5f)
        {
            MissileDefinition _missileDefinition = BrareLix.Controller.GameController.Instance.FightEntityController.GetFightEntityDefinition<MissileDefinition>("cruzader");

            _targetMissile = ChooseMissile();
            // With no missile or no launcher the timer is not reset, so the check repeats every
            // frame until both exist.
            if (_targetMissile == null)
                return;

            BuildingView _launcher = whichMissileLauncherWillFire(_targetMissile);
            if (_launcher == null)
                return;


            Vector3 launcherPos = _launcher.transform.position;
            // The start point is 25 units above the launcher's world position, and the path ends
            // at the chosen missile's current world position.
            Vector2 startPointPos = SetStartPoint(launcherPos.x, launcherPos.y + 25);


            List<Vector2> missilePath = SetTrajectory(startPointPos, null, (Vector2)_targetMissile.transform.position);

            TutorialTarget = _launcher;
            GameObject _missile = CreateMissile(_missileDefinition, missilePath, FightSide.Defense, _context.Opponent);

            if (_missile != null)
            {
                // The timer and cooldown reset only when a missile was actually created; a failed
                // creation retries on the next frame.
                createMissileTimer = 0;
                RestartFightEntityCooldown(_missileDefinition.id);

                SingletonMonoBehaviour<TutorialManager>.Instance.SetMissileStatsForTutorial(_missile.GetComponent<MissileView>(), 1, 21);
            }
        }
    }
}
