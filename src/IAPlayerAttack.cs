/*
 * Drives a computer-controlled attacker. Each frame while the fight is running, it advances a
 * timer and picks a missile definition. Once the timer passes both half a second and that
 * missile's longest cooldown, or before the first shot, it fires at a still-alive bunker from a
 * random point above the map. The timer and first-shot flag are reset only after CreateMissile
 * returns an object, so a frame with no bunker leaves them untouched and the shot is retried on
 * the next frame.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using BrareLix.Model;
using BrareLix.Core;
using BrareLix.Controller;

public class IAPlayerAttack : BoomizFightingPlayer
{
    private BuildingView _target = null;
	protected float createMissileTimer = 0;
    private bool _isFirstMissile = true;


	void Awake()
	{
		this.IsDefending = false;
	}

    protected override void Update()
    {
		base.Update ();

        if(SingletonMonoBehaviour<FightView>.IsInstantiated == false)
        {
            return;
        }

        if(SingletonMonoBehaviour<FightView>.Instance.Context.State != FightState.Running)
		{
            return;
        }

        FightView _view = FightView.Instance;
		FightContext _context = _view.Context;

		this.createMissileTimer += TimedGameObject.GetDeltaTime();

        MissileDefinition _definition = this.GetSelectedDefinition() as MissileDefinition;
        if (_definition == null)
        {
            return;
        }


        if ((this.createMissileTimer > 0.5f && this.createMissileTimer > this.GetFightEntityMaxCooldown(_definition.id)) || _isFirstMissile)
		{
            this._target = _view.GetBunkerStillAlive();

            if (this._target == null)
            {
                return;
            }

            GameObject _newMissile = null;

            // Calcul du point de départ X aléatoire.
            float x = 30 * UnityEngine.Random.Range(0, 3);
            if (UnityEngine.Random.Range(0, 2) % 2 == 0)
            {
                x *= -1.0f;
            }



            // Calcul des trajectoires.
            Vector2 _startPointTrajectory = this.SetStartPoint(x, 123);
            // The end point is the bunker's map coordinates, converted to a local position on the
            // defense map.
            List<Vector2> trajectories = this.SetTrajectory(_startPointTrajectory, null, SingletonMonoBehaviour<FightView>.Instance.DefenseMap.MapCoordToLocalPosition(_target.BuildingEntity.coordonates));

            // Création du Missile.
            _newMissile = this.CreateMissile(_definition, trajectories, FightSide.Attack, _context.Opponent);

            if (_newMissile != null)
            {
                _isFirstMissile = false;
                this.createMissileTimer = 0.0f;
                this.RemoveMissileFromBlackHatList(_definition.id);
            }
        }
    }


    public override FightEntityDefinition GetSelectedDefinition()
	{
        string missileID = SingletonMonoBehaviour<FightView>.Instance.Context.GetFirstPlayerMissile(false, true);
        if (missileID != null)
        {
            return GameController.Instance.FightEntityController.GetFightEntityDefinition<MissileDefinition>(missileID);
        }
        return null;
    }
}
