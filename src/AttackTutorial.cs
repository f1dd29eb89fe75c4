/*
 * Scripts the attacking side of a tutorial fight. While the fight view exists and its state is
 * Running, Update builds up a launch timer. Once the timer passes five seconds, DefStartPoint
 * picks the next start point and target from MissileNumber and advances it. Update then plots a
 * path to the target's map position and launches a "cruzader" missile with tutorial stats. The two
 * methods share startPoint, _target, MissileNumber and createMissileTimer, and launch four is a
 * three-missile volley fired inside DefStartPoint itself.
 */
using BrareLix.Core;
using BrareLix.Controller;
using BrareLix.Model;

using System.Collections.Generic;
using UnityEngine;

public class AttackTutorial : BoomizFightingPlayer
{
    /// <summary>
    /// Building the latest shot is aimed at; DefStartPoint sets it and GetTutorialTarget exposes
    /// it.
    /// </summary>
    protected BuildingView TutorialTarget;
    public Vector3 TargetMissilePos;

    public bool isTutorialIAPlayer = true;

    protected GameObject targetMissile;
    
    BuildingView _target;
    public int MissileNumber;

    Vector2 startPoint;
    protected float createMissileTimer = 0;

    public BuildingView GetTutorialTarget()
    {
        return TutorialTarget;
    }

    void Awake()
    {
        IsDefending = false;
    }
    
    protected override void Update()
    {
        base.Update();

        if (!SingletonMonoBehaviour<FightView>.IsInstantiated)
            return;

        if (SingletonMonoBehaviour<FightView>.Instance.Context.State != FightState.Running)
        {
            return;
        }
        
        if(targetMissile != null)
            TargetMissilePos = targetMissile.transform.localPosition;
        

        createMissileTimer += TimedGameObject.GetDeltaTime();
        // Before the first launch the timer also gains one per frame, so that shot goes out on
        // about the fifth running frame instead of after five seconds.
        if (this.MissileNumber == 0)
            createMissileTimer++;
        if (createMissileTimer > 5f)
        {
            
            MissileDefinition _missileDefinition = BrareLix.Controller.GameController.Instance.FightEntityController.GetFightEntityDefinition<MissileDefinition>("cruzader");
            List<Vector2> missilePath = new List<Vector2>();
            // A false result means the volley has already fired; the timer is left at three, so
            // the next launch comes about two seconds later.
            if (!DefStartPoint())
                return;
            // No building was found. MissileNumber has already advanced, so this shot is skipped
            // and the next one waits a full five seconds.
            if (_target == null)
            {
                createMissileTimer = 0;
                return;
            }
            

            missilePath = SetTrajectory(startPoint, null, (Vector2)SingletonMonoBehaviour<FightView>.Instance.DefenseMap.MapCoordToLocalPosition(_target.BuildingEntity.coordonates));

            FightContext _context = SingletonMonoBehaviour<FightView>.Instance.Context;
            GameObject _missile = CreateMissile(_missileDefinition, missilePath, FightSide.Attack, _context.Opponent);

            if (_missile != null)
            {
                targetMissile = _missile;
                createMissileTimer = 0;
                SingletonMonoBehaviour<TutorialManager>.Instance.SetMissileStatsForTutorial(_missile.GetComponent<MissileView>(), 1, 21);

                // MissileNumber was already incremented in DefStartPoint, so this holds for
                // launches 0 to 3: launch 0 checks with 1 and launch 3 with 4.
                if (MissileNumber < 5)
                    _missile.AddComponent<AnimationFightText>();
            }
        }
    }
    /// <summary>
    /// Sets startPoint and _target for launch number MissileNumber, then increments it. Returns
    /// false only for launch four, which fires its own missiles.
    /// </summary>
    bool DefStartPoint()
    {
        if (MissileNumber == 0)
        {
            startPoint = new Vector2(0, 123);
            _target = SingletonMonoBehaviour<FightView>.Instance.GetMissilesLauncherAround(new Vector3(42, -100, -1.02f));
        }
        else if (this.MissileNumber == 1)
        {
            startPoint = new Vector2(0, 123);
            _target = SingletonMonoBehaviour<FightView>.Instance.GetBuildingAround(new Vector3(-145, -109, -1.01f));
        }
        else if (this.MissileNumber == 2)
        {
            startPoint = new Vector2(-146, 123);
            _target = SingletonMonoBehaviour<FightView>.Instance.GetBuildingAround(new Vector3(42, -100, -1.02f));
        }
        else if (MissileNumber == 3)
        {
            startPoint = new Vector2(0, 123);
            _target = SingletonMonoBehaviour<FightView>.Instance.GetBuildingAround(new Vector3(-145, -109, -1f));
        }
        else if (MissileNumber == 4)
        {
            _target = SingletonMonoBehaviour<FightView>.Instance.GetBuildingAround(new Vector3(107, -100, -1.03f));
            MissileDefinition _missileDefinition = BrareLix.Controller.GameController.Instance.FightEntityController.GetFightEntityDefinition<MissileDefinition>("cruzader");
            for (byte i = 0; i < 3; i++)
            {
                startPoint = new Vector2(90 + i * 25, 123);
                List<Vector2> missilePath = SetTrajectory(startPoint, null, (Vector2)SingletonMonoBehaviour<FightView>.Instance.DefenseMap.MapCoordToLocalPosition(_target.BuildingEntity.coordonates));
                FightContext _context = SingletonMonoBehaviour<FightView>.Instance.Context;
                GameObject _missile = CreateMissile(_missileDefinition, missilePath, FightSide.Attack, _context.Opponent);

                if (_missile != null)
                {
                    SingletonMonoBehaviour<TutorialManager>.Instance.SetMissileStatsForTutorial(_missile.GetComponent<MissileView>(), 1, 21);
                }
            }

            this.createMissileTimer = 3f;
            this.TutorialTarget = _target;
            MissileNumber++;
            return false;
        }
        else if (MissileNumber == 5)
        {
            _target = SingletonMonoBehaviour<FightView>.Instance.GetBuildingAround(new Vector3(107, -100, -1.03f));
            startPoint = new Vector2(100, 130);
        }
        else if (MissileNumber == 6)
        {
            startPoint = new Vector2(70, 123);
            _target = SingletonMonoBehaviour<FightView>.Instance.GetBuildingAround(new Vector3(107, -100, -1.03f));
        }
        else
        {
            // After launch six the start x is 0, 30 or 60, negated on a coin flip, giving -60 to
            // 60 in steps of 30. _target is not reassigned, so the previous target stays.
            float xPos = 30 * UnityEngine.Random.Range(0, 3);
            if (UnityEngine.Random.Range(0, 2) % 2 == 0)
                xPos = xPos * -1;
            startPoint = SetStartPoint(xPos, 123);
        }

        TutorialTarget = _target;
        MissileNumber++;
        return true;
    }

    
}
