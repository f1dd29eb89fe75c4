/*
 * Drives a computer-controlled defender that shoots down the other side's missiles. Each frame
 * while the fight is running, it advances a timer. Once the timer passes half a second and the
 * selected missile's longest cooldown, or before the first shot, ChooseMissile picks an incoming
 * missile and whichMissileLauncherWillFire picks a launcher. An interceptor is then created 25
 * units above that launcher, aimed at the chosen missile's current position. The timer and
 * first-shot flag reset only when CreateMissile returns an object.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using BrareLix.Model;
using BrareLix.Core;
using BrareLix.Controller;

public class IAPlayerDefense : BoomizFightingPlayer
{
	protected BuildingView _target = null;
	protected MissileView _targetMissile = null;
	protected float createMissileTimer = 0;
	protected bool _isFirstMissile = true;

	void Awake()
	{
		this.IsDefending = true;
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
		
		
		if ((this.createMissileTimer > 0.5f && this.createMissileTimer > this.GetFightEntityMaxCooldown(_definition.id)) || _isFirstMissile){

			this._targetMissile = ChooseMissile();
			
			if (this._targetMissile == null)
			{
				return;
			}
						
			BuildingView missileLauncher = whichMissileLauncherWillFire(this._targetMissile); 
			
			if(missileLauncher == null)
			{
				return;
			}
			
			Vector3 missileLauncherPosition = missileLauncher.transform.position;
			
			
			Vector2 _startPointTrajectory = this.SetStartPoint(missileLauncherPosition.x, missileLauncherPosition.y + 25);
			List<Vector2> trajectories = this.SetTrajectory(_startPointTrajectory, null, (Vector2)this._targetMissile.transform.position);

			GameObject _newMissile = this.CreateMissile(_definition, trajectories, FightSide.Defense, _context.Opponent);
			if (_newMissile != null)
			{
				 _isFirstMissile = false;
				this.createMissileTimer = 0.0f;
				this.RemoveMissileFromBlackHatList(_definition.id);
			}
		}
	}
	
	/// <summary>
	/// Returns null when no missile launcher is alive or when no live missile has another owner.
	/// Otherwise it walks AllLiveMissiles, skipping null entries and this player's own missiles,
	/// and stops at the first one whose Y is more than 30 above the launcher. If no missile is that
	/// high, the last eligible missile in the list is returned. For example, with the launcher at Y
	/// 100, a missile at Y 140 stops the search because 125 is below 135.
	/// </summary>
	public MissileView ChooseMissile()
	{
		List< MissileView > missile = SingletonMonoBehaviour<FightView>.Instance.AllLiveMissiles;
		
		BuildingView missileLauncher = SingletonMonoBehaviour<FightView>.Instance.GetFirstMissileLauncherStillAlive(); 
		if (missileLauncher == null)
		{
			return null;
		}
		
		MissileView missileChoosed = null;

		if (missile != null && missile.Count>0)
		{
			foreach ( MissileView curMissile in missile)
			{
				if (curMissile == null) continue;
				//Pas le même owner 
				if (curMissile.Owner == this) continue;
				
				
				missileChoosed = curMissile;
				Vector3 missileLauncherPosition = missileLauncher.transform.position;
				
				
				Vector2 launcherType;
				int randomLauncher = UnityEngine.Random.Range(0, 100);
				launcherType.y = missileLauncherPosition.y + 25;
				launcherType.x = ( (randomLauncher%2 ==0 ) ? missileLauncherPosition.x + 7 : missileLauncherPosition.x - 7 );
				
				if (launcherType.y < (missileChoosed.transform.position.y - 5) ){
					break;
				}
			}
		}
		
		return missileChoosed;
	}
	
	public override FightEntityDefinition GetSelectedDefinition()
	{
		string missileID = SingletonMonoBehaviour<FightView>.Instance.Context.GetFirstPlayerMissile(true, true);
		
		if (missileID != null)
		{
			return GameController.Instance.FightEntityController.GetFightEntityDefinition<MissileDefinition>(missileID);
		}
		return null;
	}
}
