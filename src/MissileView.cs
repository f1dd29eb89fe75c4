/*
 * Drives one networked missile through a fight. InitMissile, a network call, loads the definition
 * and per-level stats and builds a hidden HP bar, but leaves the object inactive.
 * InitTrajectoryMissile then supplies the path, orients the missile, registers it with the
 * FightView and activates it. Each Update moves the missile along its trajectory, toward a target
 * actor, or straight ahead when magnetized. Update also drops trail smoke on a fixed cadence,
 * checks straight defensive shots for passing their end point, and refreshes the HP bar and speed
 * effect. Other actors change its state through TookDamage, MagnetEffect, VoidEffect, Flee, Eaten
 * and BlackHatEffect, and explosions and trail smoke are spawned only when the context reports
 * this client as master of the game.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using BrareLix.Core;
using BrareLix.Controller;
using BrareLix.Model;
using BrareLix.Error;

public class MissileView : FightActor{
    /// <summary>
    /// Interval in seconds between trail smoke spawns; GluttonIncreaseSize also uses it as its
    /// per-call scale step.
    /// </summary>
    private const float SMOKE_POP_DELAY = 0.3f;

	public bool DoInstantiateEffectWithMissile = true;
	public FightSide MissileOrigin = FightSide.Attack;

	public TrajectoryType MissileTrajectoryType = TrajectoryType.Custom;
	/// <summary>
	/// Waypoints the missile follows, filled from a flat array in InitTrajectoryMissile or replaced
	/// by SetTrajectory, and set to null when a target actor takes over steering.
	/// </summary>
	public List<Vector2> trajectory;
    public MissileDefinition MissileDefinition { get; protected set; }
	public HashSet<string> TrailsAffect;
	/// <summary>
	/// Sum of the segment lengths, recomputed in SetTrajectory.
	/// </summary>
	protected float _trajectoryLength;
	/// <summary>
	/// Distance travelled along trajectory so far; MoveMissile adds speed times delta time each
	/// frame and SetTrajectory resets it to zero.
	/// </summary>
	protected float currentDist;
	/// <summary>
	/// Point the missile eases toward; MoveMissile moves the transform only 5% of the way there per
	/// frame.
	/// </summary>
	protected Vector2 targetPoint;
	protected Vector2 currentDirection;

	public string MissileEffectName;
	protected bool _isInitialized = false;

	/// <summary>
	/// Launch boost multiplier applied by GetSpeed; Update drops it to 1 once TimeBoost runs out,
	/// so by default the first 0.1 s runs at eight times speed.
	/// </summary>
	public float BoostPercentage = 8;
	/// <summary>
	/// Remaining boost time in seconds, counted down in Update and used by GetNextPositionInTime
	/// for its two-phase prediction.
	/// </summary>
	public float TimeBoost = 0.1f;
	public FightActor TargetObject;

	public GameObject BodyMissile;
	public GameObject FlameMissile;
	/// <summary>
	/// End point of the trajectory; straight defensive shots explode once their distance to it
	/// starts growing.
	/// </summary>
	protected Vector2 _lastPosition;
	/// <summary>
	/// Accumulates frame time for PopSmoke.
	/// </summary>
	private float _smokepop;
	/// <summary>
	/// Smallest distance to _lastPosition seen so far; it starts at float.MaxValue so the first
	/// frame always records.
	/// </summary>
	private float _oldDistance;

	protected float _spriteDefSize;
	protected float _spriteDefSizeTrail;

	protected int _gluttonIncreaseTime;

	/// <summary>
	/// Used for black hole gameplay and Button Mash minigame
	/// </summary>
	protected bool _isMagnetized = false;

	public GameObject HpBar;

	private ModifierDefinition blackHatModifier;

	protected GameObject speedFeedbackGO;

	private Vector3 _targetExplosionPoint;
	/// <summary>
	/// Depth from the z-index manager, reapplied in MoveMissile because assigning a Vector2 to the
	/// position sets z to zero.
	/// </summary>
	private float _actualZOffset;
	
    protected virtual void Start()
    {
        // Template modifier that sets the owner's blackHatCooldownDelay stat to 0; BlackHatEffect
        // overwrites its Duration before applying it.
        blackHatModifier = new ModifierDefinition() { 
            Category = ModifierCategory.Buff, 
            Type = ModifierType.Debuffable, 
            AppliesOn = TargetType.Player,
            AppliesBelonging = TargetedUnitBelonging.mine,
            Duration = 30, 
            ApplicationRule = ApplicationPolicy.Instant, 
            ApplicationRuleTime = 0, 
            Buff = new ModifierOperation() { 
                StatName = BrareLix.Model.StatType.blackHatCooldownDelay.ToString(),
                Value = 0,
                Operand = Operand.Equals,
                IsPercent = false
            } 
        };
        
	    // Starting the eased target at the current position makes MoveMissile's easing begin from
	    // where the missile is.
	    targetPoint = transform.position;
		currentDirection = (Vector2) transform.up;
		_oldDistance = float.MaxValue ;
		TrailsAffect = new HashSet<string>();
		if(BodyMissile)
			_spriteDefSize = BodyMissile.GetComponent<BaseAnimTexture>().spriteWidth;
		if(FlameMissile)
			_spriteDefSizeTrail = FlameMissile.GetComponent<BaseAnimTexture>().spriteWidth;
		_gluttonIncreaseTime = 0;

		if (HpBar != null)
		{
			HpBar.SetActive(false);
		}
	}

	protected override void Update()
	{
		// Nothing moves until both InitMissile and InitTrajectoryMissile have run.
		if( !_isInitialized || MissileDefinition == null )
			return;

		// Missile powerPad effect
		if(TimeBoost > 0) {
			TimeBoost -= TimedGameObject.GetDeltaTime();
			// Once the boost expires the multiplier returns to 1, and TimeBoost stays at the zero
			// or slightly negative value it reached.
			if(TimeBoost <= 0)
				BoostPercentage = 1;
		}

		MoveMissile();
		
		// Smoke timer
		_smokepop += TimedGameObject.GetDeltaTime();
		if(_smokepop > SMOKE_POP_DELAY) {
			PopSmoke();
			// Subtracting rather than zeroing keeps a steady 0.3 s cadence; a 0.5 s total leaves
			// 0.2 carried into the next frame.
			_smokepop -= SMOKE_POP_DELAY;
		}

		// If the missile has to collide
		if(!_isMagnetized){
			// The missile has passed its end point once the distance stops shrinking; for example,
			// distances of 12, 5, 1 and then 3 trigger Explode on the last frame.
			float pdis = Vector3.Distance( transform.position, _lastPosition );
			if(MissileTrajectoryType == TrajectoryType.Straight && MissileOrigin == FightSide.Defense) {
				if(pdis > _oldDistance) {
					Explode();
				}
				else {
					_oldDistance = pdis;
				}
			}
		}

		if (HpBar != null)
		{
			// Counter-rotates the bar against the missile's z rotation so it stays level.
			float rotation = -transform.localEulerAngles.z;
			//if the owner is the attack, IE defender missile => need to reverse HP bar 
			if (!fightView.Context.Player.IsDefending)
			{
				rotation += 180;
			}
			HpBar.transform.localRotation = Quaternion.Euler(0f, 0f, rotation);
		}

		handleSpeedFeedback();

		base.Update();
	}

    /// <summary>
    /// Smoke appears only on the game master, only for a trail id other than None, and only when
    /// TrailData has at least as many entries as the owner's upgrade level for this missile.
    /// </summary>
    private void PopSmoke()
    {
        // No trails
        if (Owner == null || string.IsNullOrEmpty(MissileDefinition.trailID) || MissileDefinition.trailID == "None")
        {
            return;
        }

        int pLvl = Owner.GetPlayerData().MissileData.GetFightEntityUpgradeLvl(MissileDefinition.id);
        
        if (fightView.Context.IsMasterOfGame() && MissileDefinition.TrailData.Count >= pLvl)
        {
            fightView.Context.InstantiateSmoke(MissileDefinition.id, pLvl, transform.position, Owner);
        }
    }

	/// <summary>
	/// Ignored outside the Running and Cinematic states or before a definition is loaded; the
	/// master spawns the explosion at the missile's position before the base Explode runs.
	/// </summary>
	public override void Explode()
	{
		if(fightView.Context.State != FightState.Running && fightView.Context.State != FightState.Cinematic ) {
			return;
		}

		if(MissileDefinition == null)
			return;

		if(fightView.Context.IsMasterOfGame())
		{
			fightView.Context.InstantiateExplosion(MissileDefinition.id, transform.position, MissileOrigin, Owner);
		}

		base.Explode();
	}

	/// <summary>
	/// Adds 0.3 to each scale axis per call, so three calls take a unit scale to 1.9.
	/// </summary>
	public void GluttonIncreaseSize()
	{
		transform.localScale += new Vector3(SMOKE_POP_DELAY, SMOKE_POP_DELAY, SMOKE_POP_DELAY);
	}

	/// <summary>
	/// Spawns elemNb grenades evenly on a circle of radius distanceFromMissile around the missile.
	/// </summary>
	public void MaxGrenadeParty(int elemNb, float distanceFromMissile, float speed, bool movingGrenade, Vector2 GrenadeRotationSpeedRandomRange)
	{
	    for (int i = 0; i < elemNb; ++i)
	    {
	        // The angle is the step in radians: for 3 grenades it is 2π/3, which places them at 0,
	        // 120 and 240 degrees, and this step is what InstantiateGrenadeParty receives. With
	        // elemNb of 0 the loop body never runs.
	        double angle = ((360.0 / elemNb) * Math.PI) / 180;
	        float x = distanceFromMissile * (float)Math.Cos(angle * i); // calcul de x
	        float y = distanceFromMissile * (float)Math.Sin(angle * i); // calcul de y

		    Vector3 elemPosition = transform.position + new Vector3(x, y,0);
		    fightView.Context.InstantiateGrenadeParty(angle, MissileDefinition.id, elemPosition, transform.position, speed, movingGrenade, Owner, GrenadeRotationSpeedRandomRange);
	    }
	}

	/// <summary>
	/// Damages the other actor first, then reports the interaction to the context; both are skipped
	/// outside the Running and Cinematic states.
	/// </summary>
	protected override void DoInteractionOn(FightActor fightActor)
	{
		if(fightView.Context.State != FightState.Running && fightView.Context.State != FightState.Cinematic ) {
			return;
		}

		fightActor.TookDamage(this);
 
		fightView.Context.InvokeFightActorDoesActionOnFightActor(this, fightActor);
    }

	public override void TookDamage (FightActor pOther)
	{
		// The firefighter missile ignores damage from explosions and from arsonist trails.
		if(MissileDefinition.id == "firefighter") {
			if (
				pOther is ExplosionsView
				|| pOther is TrailsView && ((TrailsView) pOther).GetMissileId() == "arsonist"
			) {
				return;
			}
		}

		// Hit points before this hit, so the HP bar is touched only when the hit changed them.
		float _life = GetCurrentStat(StatType.hitpoint.ToString());

		// Damage is the other actor's damageVsMissile stat, taken off the base hitpoint stat;
		// Destroyer records the actor that brought current hit points to zero or below.
		SetBaseStat(StatType.hitpoint.ToString(), GetBaseStat(StatType.hitpoint.ToString()) - pOther.GetCurrentStat(StatType.damageVsMissile.ToString()));
		if(GetCurrentStat(StatType.hitpoint.ToString()) <= 0) {
			Destroyer = pOther;
		}

		if (HpBar != null && _life != GetCurrentStat(StatType.hitpoint.ToString()))
		{	//if currentStat is negative, we don't want to display HP bar;
			HpBar.SetActive(GetCurrentStat(StatType.hitpoint.ToString()) > 0);
			// Child 1 of the bar holds the fill image; for example, 30 hit points left of a 60
			// maximum gives a fill of 0.5.
			HpBar.transform.GetChild(1).
				GetComponent<UnityEngine.UI.Image>().fillAmount = GetCurrentStat(StatType.hitpoint.ToString()) / MaxStats.GetStat(StatType.hitpoint.ToString());
		}
	}

	/// <summary>
	/// The object is deactivated here and only InitTrajectoryMissile activates it again.
	/// </summary>
	[PunRPC]
	public void InitMissile(string pMissileId, int pUpgradeLevel, string pType, bool pOwnerIsDefending)
	{
		gameObject.SetActive(false);
        setOwner(pOwnerIsDefending);

        MissileDefinition = GameController.Instance.FightEntityController.GetFightEntityDefinition<MissileDefinition>(pMissileId);
        // Upgrade level 1 maps to index 0; lower levels clamp to 0, and levels past the table use
        // its last entry, so level 5 with three entries uses index 2.
        int _statsIndex = Mathf.Clamp(pUpgradeLevel - 1, 0, MissileDefinition.BaseStatsPerLevel.Count() - 1);
        int _explosionIndex = Mathf.Clamp(pUpgradeLevel - 1, 0, MissileDefinition.ExplosionData.Count() - 1);
        MaxStats = new Stats(MissileDefinition.BaseStatsPerLevel[_statsIndex]);
        CurrentStats = new Stats(MissileDefinition.BaseStatsPerLevel[_statsIndex]);

        ExplosionStats = new Stats(MissileDefinition.ExplosionData[_explosionIndex].stats);

		// Enum.Parse throws if pType names no TrajectoryType member.
		MissileTrajectoryType = (TrajectoryType)Enum.Parse(typeof(TrajectoryType), pType);

        _actualZOffset = SingletonMonoBehaviour<FightActorZIndexManager>.Instance.GetRelativeZIndex(ZIndex);
        
        transform.position = new Vector3(transform.position.x, transform.position.y, _actualZOffset);

        //Create Health Bar
        HpBar = Instantiate(GameController.Instance.AssetBundleController.GetAssetInBundle<GameObject>("hud", "BoomizHpBar"));
		HpBar.transform.SetParent(transform, false);
		HpBar.SetActive(false);
		var upTxt = HpBar.GetComponentInChildren<UnityEngine.UI.Text>();
		if (upTxt != null)
		{
			// The bar's label shows the upgrade level.
			upTxt.text = pUpgradeLevel.ToString();
		}
		//Hack to display HP bar beneath platform
		if (HpBar != null)
		{
			// Sets the bar's z to 0.0001 below the missile's depth offset.
			Vector3 pos = HpBar.transform.position;
			//We need to know the platform depth level
			pos.z = _actualZOffset - .0001f;
			HpBar.transform.position = pos;
		}
	}

	/// <summary>
	/// Predicts a straight line along currentDirection, capped at the lifetime stat, using the
	/// unboosted speed stat and splitting time into the remaining boost and normal speed. With
	/// speed 10, BoostPercentage 8, TimeBoost 0.1 and one second, the missile moves 8 units and
	/// then 9 more. Once the boost has expired, TimeBoost is zero or slightly negative, and the two
	/// phases cancel back to speed times time.
	/// </summary>
	public override Vector2 GetNextPositionInTime(float pSeconds, List<FightActor> pPotentialObstacles = null)
	{
		Vector2 _pos = transform.position;

		float _speed = GetCurrentStat(StatType.speed.ToString());

		if(GetCurrentStat(StatType.lifeTime.ToString()) < pSeconds) {
			pSeconds = GetCurrentStat(StatType.lifeTime.ToString());
		}

		Vector2 _newPos = _pos;
		Vector2 _midPos = _pos;
		List<Vector2> _trajectory = trajectory;
		
		if(pSeconds >= TimeBoost) {
			float _box1Range = _speed * BoostPercentage * TimeBoost;
			_midPos = _pos + (currentDirection * _box1Range);

			float _box2Range = _speed * (pSeconds - TimeBoost);

			_newPos = _midPos + (currentDirection * _box2Range);
		}	
		else {
			float _box1Range = _speed * BoostPercentage * pSeconds;
			_newPos = _pos + (currentDirection * _box1Range);
		}

		//For Defenders, this fixes predictions overreaching into blue area
		if(Owner.IsDefending){
			// A defender's prediction that passes the y of the trajectory's last point returns
			// that point instead.
			Vector3 _explosionPoint = _trajectory[_trajectory.Count-1];
			if(_newPos.y > _explosionPoint.y) {
				return _trajectory.Last();
			}
		}

		return _newPos;
	}

    /// <summary>
    /// Network call carrying the path as a flat x,y array; for example, [0,0,5,10] gives the points
    /// (0,0) and (5,10). A trailing unpaired x is dropped, and points are appended to any existing
    /// list.
    /// </summary>
    [PunRPC]
    public void InitTrajectoryMissile(float[] pTrajectory, string pMissileType, double emitTimestamp)
    {
		if (pTrajectory == null)
			return;

		if (trajectory == null)
            trajectory = new List<Vector2>();

		//the network instantiation overrides the z position so we force it again
		gameObject.transform.position = new Vector3(gameObject.transform.position.x, gameObject.transform.position.y, _actualZOffset);

		float vx = 0;
		for (int i = 0; i < pTrajectory.Length; i++)
		{
			if (i % 2 == 0) {
				vx = pTrajectory[i];
			}
			else
			{
				trajectory.Add(new Vector2(vx, pTrajectory[i]));
			}
		}

		// With fewer than two points the method returns before activation, so Update keeps
		// skipping the missile.
		if (trajectory.Count < 2)
			return;

		// Custom paths get one extra point past the end, along the last segment and GetSpeed()
		// times 10 away, so the missile keeps flying. Update has not yet consumed the boost, so
		// with speed 5 and the default boost of 8 this point is 400 units out.
		if (MissileTrajectoryType == TrajectoryType.Custom) {
			int _count = trajectory.Count - 1;
			currentDirection = trajectory[_count] - trajectory[_count - 1];
			currentDirection.Normalize();
			
			trajectory.Add(trajectory[_count] + currentDirection * GetSpeed() * 10);
		}
		else if(MissileTrajectoryType == TrajectoryType.Straight_NoDragInAttack)
		{
			// Straight_NoDragInAttack stores the last point, at the missile's current z, as the
			// spot where MoveMissile snaps the missile and explodes it.
			_targetExplosionPoint = trajectory[trajectory.Count - 1];
			_targetExplosionPoint.z = base.transform.position.z;
		}

        if (pMissileType == FightSide.Attack.ToString())
        {
            MissileOrigin = FightSide.Attack;
            // Attack missiles start rotated 180 degrees around z.
            gameObject.transform.localRotation = Quaternion.Euler(0.0f, 0.0f, 180.0f);
        }
        else
        {
            MissileOrigin = FightSide.Defense;
        }


        // For custom paths this is the appended extension point.
        _lastPosition = trajectory[trajectory.Count - 1];
    
        // OnDestroy undoes this registration.
        SingletonMonoBehaviour<FightView>.Instance.AllLiveMissiles.Add(this);
		SingletonMonoBehaviour<FightView>.Instance.Context.InstantiateSmokeOnTheFire(gameObject.transform.localPosition,
                                                gameObject.transform.localRotation, pMissileType == FightSide.Attack.ToString() ? false: true);
		// InitOrientation must come after the trajectory is filled, because it reads the first two
		// points and shows the body and flame objects.
		InitOrientation();
		gameObject.SetActive(true);
        _isInitialized = true;
    }

	private void InitOrientation(){
		currentDirection = trajectory [1] - trajectory [0];
		currentDirection.Normalize();
		transform.up = currentDirection.normalized;
		BodyMissile.SetActive(true);
		FlameMissile.SetActive(true);
	}

	/// <summary>
	/// Picks one steering mode per frame: chase TargetObject, follow the trajectory, or fly along
	/// transform.up when magnetized with neither. Each mode only moves targetPoint; the transform
	/// then eases 5% toward it and turns 10% toward currentDirection each frame, so both smoothings
	/// depend on frame rate.
	/// </summary>
	virtual protected void MoveMissile()
	{
		if(TargetObject != null) {
			currentDirection = TargetObject.transform.position - transform.position;
			currentDirection.Normalize();
			targetPoint += (GetSpeed() * TimedGameObject.GetDeltaTime() * currentDirection);
		}
		else if (trajectory != null){
			currentDist += (GetSpeed() * TimedGameObject.GetDeltaTime());

			// Walks the segments from the start each frame to find the one containing currentDist.
			// With points (0,0), (0,10), (10,10) and currentDist 15, the first segment's 10 is
			// consumed and 5 remains in the second, so t is 0.5 and the target becomes (5,10).
			int _currentPointIndex = 0;
			float _currentDist = 0;
			float vec = (trajectory[_currentPointIndex + 1] - trajectory[_currentPointIndex]).magnitude;
			while(currentDist - _currentDist > vec) {
				_currentDist += vec;

				Debug.DrawLine(trajectory[_currentPointIndex + 1], trajectory[_currentPointIndex], Color.red);

				_currentPointIndex++;
				if(_currentPointIndex+1 < trajectory.Count) {
					vec = (trajectory[_currentPointIndex + 1] - trajectory[_currentPointIndex]).magnitude;
				}
				else {
					break;
				}
			}

			if(_currentPointIndex < trajectory.Count - 1) {
				float t = (currentDist - _currentDist) / (trajectory[_currentPointIndex + 1] - trajectory[_currentPointIndex]).magnitude;
				targetPoint = Vector2.Lerp(trajectory[_currentPointIndex], trajectory[_currentPointIndex + 1], t);
				
				currentDirection = trajectory[_currentPointIndex + 1] - trajectory[_currentPointIndex];
				currentDirection.Normalize();
			}
			else {
				// Past the last point, the target keeps extending along the final segment's
				// direction at current speed.
				int _count = trajectory.Count - 1;
				currentDirection = trajectory[_count] - trajectory[_count - 1];
				currentDirection.Normalize();
				targetPoint += (GetSpeed() * TimedGameObject.GetDeltaTime() * currentDirection);
			}
		}
		else if (_isMagnetized){
			currentDirection = transform.up;
			currentDirection.Normalize();
			targetPoint += (GetSpeed() * TimedGameObject.GetDeltaTime() * currentDirection);
		}
		else {
			return;
		}

		transform.position = Vector2.Lerp((Vector2)transform.position, targetPoint, 0.05f);
		transform.position = new Vector3(transform.position.x, transform.position.y, _actualZOffset);
		transform.up = Vector2.Lerp ((Vector2)transform.up, currentDirection.normalized, 0.1f);

		// A rotation of (1,0,0,0) is a 180 degree flip around x. It is replaced by a pure z
		// rotation: 180 degrees for attack missiles, and for the others Euler of the quaternion's
		// z component, which is 0 here.
		if(transform.localRotation == new Quaternion(1, 0, 0, 0)) {
			if(MissileOrigin != FightSide.Attack) {
				transform.localRotation = Quaternion.Euler(0.0f, 0.0f, transform.localRotation.z);
			}
			else {
				transform.localRotation = Quaternion.Euler(0.0f, 0.0f, 180.0f);
			}
		}

		if(MissileTrajectoryType == TrajectoryType.Straight_NoDragInAttack)
		{
			// Explodes at the stored point once it is crossed: a defending owner's missile when
			// its y reaches the target y, an attacking owner's when its y drops below it.
			if(Owner.IsDefending != transform.position.y < _targetExplosionPoint.y)
			{
				transform.position = _targetExplosionPoint;	
				Explode();
			}
		}
	}

	/// <summary>
	/// Clearing the trajectory hands steering to MoveMissile's target branch, and the flag turns
	/// off Update's straight-shot pass check.
	/// </summary>
	virtual public void MagnetEffect(FightActor pTarget)
	{
		TargetObject = pTarget;
		_isMagnetized = true;
		trajectory = null;
	}

	virtual public void VoidEffect(FightActor pTarget)
	{
		MagnetEffect(pTarget);
		// The coroutine is started by its name string, so it must match the method name.
		StartCoroutine("voiding_Coroutine");
	}

	/// <summary>
	/// Shrinks the missile as it nears the target; Mathf.Lerp clamps, so the missile is full size
	/// beyond radius plus 1 and reaches scale 0 at distance 1. For example, radius 2, initial scale
	/// 1 and distance 2 give 0.5.
	/// </summary>
	IEnumerator voiding_Coroutine()
	{
		CircleCollider2D circleCollider2D = TargetObject.GetComponent<CircleCollider2D>();
		// Without a CircleCollider2D on the target the coroutine ends at once, and the magnet
		// effect stays.
		if(circleCollider2D == null) {
			yield break;
		}
		float colliderRadius = circleCollider2D.radius;
		
		float distance = ((Vector2)transform.position - (Vector2)TargetObject.transform.position).magnitude;
		float initialScaleFactor = transform.localScale.x;
		float newScaleFactor = Mathf.Lerp(0, initialScaleFactor, (distance-1)/colliderRadius);

		while(TargetObject != null) {
			distance = ((Vector2)transform.position - (Vector2)TargetObject.transform.position).magnitude;
			newScaleFactor = Mathf.Lerp(0, initialScaleFactor, (distance-1)/colliderRadius);
			
			transform.localScale = new Vector3(newScaleFactor, newScaleFactor, 1);
			
			if( distance <= 1f ) {
				if( (fightView.Context.State != FightState.Running && fightView.Context.State != FightState.Cinematic)
					|| MissileDefinition == null) {
					yield break;
				}
				
				// This calls FightActor's Explode directly, so the explosion spawn in
				// MissileView.Explode does not happen.
				Destroyer = TargetObject;
				base.Explode();
				yield break;
			}

			yield return null;
		}

		// Reached only if the target disappears, which restores the original scale.
		transform.localScale = new Vector3(initialScaleFactor, initialScaleFactor, 1);
	}

	/// <summary>
	/// Does nothing if the missile already points away from the actor. Otherwise it mirrors the
	/// reversed heading across the actor-to-missile line as 2·proj(v,n) − v. It then replaces the
	/// trajectory with the current position and the actor's position plus 100 times that mirrored
	/// vector.
	/// </summary>
	virtual public void Flee(FightActor pActorToFlee)
	{
		Vector3 _vecWolfMissile = (transform.position - pActorToFlee.transform.position).normalized;

		if(Vector3.Dot(_vecWolfMissile, currentDirection) > 0) {
			return;
		}

		Vector3 _vecIn = -currentDirection;
		Vector2 _newTarget = pActorToFlee.transform.position;
		
		_newTarget += 100 * (Vector2) (2 * Vector3.Project(_vecIn, _vecWolfMissile) - _vecIn);
		
		trajectory.Clear();
		trajectory.Add(transform.position);
		trajectory.Add(_newTarget);
	}

	/// <summary>
	/// Only the owner's client, or any client when the context is not a PhotonFight, records the
	/// eater as Destroyer and destroys the object over the network.
	/// </summary>
	public virtual void Eaten(FightActor pOther)
	{
		if(Owner.IsLocalPlayer || !(SingletonMonoBehaviour<FightView>.Instance.Context is PhotonFight)) {
			Destroyer = pOther;
			PhotonNetwork.Destroy(gameObject);
		}
	}

	/// <summary>
	/// Adds this missile's id to the owner's black hat list once. It then reads the blackHat_effect
	/// cooldown at the other actor's owner's level for this missile minus 1, and applies that value
	/// as the modifier's duration and as a flat cooldown on this missile.
	/// </summary>
	virtual public void BlackHatEffect(FightActor pOther)
	{
		if (Owner.BlackHatBlackList == null)
			Owner.BlackHatBlackList = new List<string>();
		if (!Owner.BlackHatBlackList .Contains(MissileDefinition.id))
			Owner.BlackHatBlackList.Add(MissileDefinition.id);
		//black hat cooldown
		var bH = GameController.Instance.FightEntityController.GetFightEntityDefinition<MissileDefinition>("blackHat_effect");
		var level = pOther.Owner.GetFightEntityLevel(MissileDefinition.id) - 1;
		blackHatModifier.Duration = bH.BaseStatsPerLevel[level].GetStat(StatType.cooldown.ToString());
		UnityEngine.Debug.Log("BlackHat effect level = " + level);
		Owner.AddModifierFromDefinition("blackHat_" + MissileDefinition.id, blackHatModifier);
		Owner.AddFlatCooldownToBoomiz(MissileDefinition.id, bH.BaseStatsPerLevel[level].GetStat(StatType.cooldown.ToString()));
	}

	/// <summary>
	/// Current speed times the boost multiplier, or a flat 100 when there is no speed stat.
	/// </summary>
	private float GetSpeed()
	{
		if (HasStat(StatType.speed.ToString())) 
		{
			return GetCurrentStat(StatType.speed.ToString()) * BoostPercentage;
		}
		return 100;
	}

	/// <summary>
	/// Photon RPC
	/// </summary>
	/// <param name="pTrajectory"></param>
	[PunRPC]
	public void SetTrajectory(List<Vector2> pTrajectory)
	{
		// Paths with fewer than two points are ignored, which keeps the current path.
		if(pTrajectory == null || pTrajectory.Count < 2) {
			return;
		}
		// A defensive missile takes the old path's end point as its pass-check reference.
		if(MissileOrigin == FightSide.Defense && trajectory != null && trajectory.Count > 0) {
			_lastPosition = trajectory[trajectory.Count-1];
		}
		trajectory = pTrajectory;
		_trajectoryLength = 0;
		// Sums the segment lengths; for example, (0,0), (3,4), (3,10) gives 5 + 6 = 11.
		for (int _j = 0; _j + 1 < trajectory.Count; _j++)
		{
			float _distancePartLine = (trajectory[_j + 1] - trajectory[_j]).magnitude;
			_trajectoryLength += _distancePartLine;
		}
        // Restarting at zero makes MoveMissile follow the new path from its first point.
        currentDist = 0;
	}

	/// <summary>
	/// Display a feedback effect when the speed of the missile in Running state is not base speed 
	/// </summary>
	protected virtual void handleSpeedFeedback()
	{
		// A ratio of current to base speed of 1 removes any effect; below 1 shows the slow effect,
		// and above 1 shows the speed-up effect.
		float _speedDelta = GetCurrentStat(StatType.speed.ToString()) / GetBaseStat(StatType.speed.ToString());
		
		if(Mathf.Approximately(_speedDelta, 1)) {
			if(speedFeedbackGO != null) {
				Destroy(speedFeedbackGO);
			}
			return;
		}

		GameObject _fxRes = null;
		if( _speedDelta < 1 ) {
			_fxRes = GameController.Instance.AssetBundleController.GetAssetInBundle<GameObject>("missiles", "SlowEffect");
		}
		else {
			_fxRes = GameController.Instance.AssetBundleController.GetAssetInBundle<GameObject>("missiles", "SpeedUpEffect");
		}

		if(_fxRes != null) {
			if(speedFeedbackGO != null) {
				// Instantiated copies carry a (Clone) suffix, so stripping it shows whether the
				// current effect already matches; a matching effect is kept rather than recreated
				// every frame.
				if(speedFeedbackGO.name.Replace("(Clone)", string.Empty) == _fxRes.name) {
					return;
				}

				Destroy(speedFeedbackGO);
			}
			
			speedFeedbackGO = GameObject.Instantiate(_fxRes);
			speedFeedbackGO.transform.SetParent(transform);
			// Centres the effect on the missile while keeping the prefab's own z offset.
			speedFeedbackGO.transform.localPosition = new Vector3(0, 0, _fxRes.transform.localPosition.z);
		}
	}

	void OnDestroy() {
		// Skips the list removal when FightView is no longer instantiated.
		if(SingletonMonoBehaviour<FightView>.IsInstantiated) {
			SingletonMonoBehaviour<FightView>.Instance.AllLiveMissiles.Remove(this);
		}
		if (HpBar != null)
		{
			Destroy(HpBar);
		}

	}

    public override string GameDefinitionId
    {
        get
        {
            // Empty until InitMissile has loaded a definition.
            if(MissileDefinition != null ){
                return MissileDefinition.id;
            }
            return string.Empty;
        }
    }
}
