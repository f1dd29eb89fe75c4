/*
 * An explosion actor that lasts one second and damages every actor it interacts with, reporting
 * each hit to the fight context. SetExplosion, marked as a Photon RPC, picks the explosion entry
 * for the owner's missile level, loads its stats and places the explosion. On destruction the
 * explosion sets that entry's hitpoint to 0 and reports itself.
 */
using BrareLix.Core;
using BrareLix.Controller;
using BrareLix.Model;
using UnityEngine;

public class ExplosionsView : FightActor
{
	private ExplosionData _explosionData;
	
	public MissileDefinition MissileDef { get; private set; }
	
	protected override float GetCurrentLifeTime ()
	{
		return 1f;
	}
	
	public override void TookDamage (FightActor pOther)
	{
	}
	
	protected override void DoInteractionOn (FightActor fightActor)
	{
		fightActor.TookDamage(this);
		fightView.Context.InvokeFightActorDoesActionOnFightActor (this, fightActor);
	}
	
	private void OnDestroy ()
	{
		_explosionData.stats.SetStat("hitpoint", 0);
		fightView.Context.InvokeFightActorExplodes(this);
	}
	
	[PunRPC]
	public void SetExplosion (Vector3 pPosition, string pMissileOrigine, string pMissileId, bool IsDefending, double emitTimestamp)
	{
		Animator _animator = this.GetComponent<Animator> ();
		Collider _collider = this.GetComponent<Collider> ();
		if (_collider != null) {
			_collider.enabled = true;
		}
		
		MissileDef = GameController.Instance.FightEntityController.GetFightEntityDefinition<MissileDefinition> (pMissileId);
		setOwner (IsDefending);
		
		PlayerData _playerData = Owner.GetPlayerData ();
		PlayerMissile _playerMissile = GameController.Instance.FightEntityController.GetPlayerMissile (_playerData, pMissileId);
		// Levels start at one, so a level 1 missile uses ExplosionData[0] and level 3 uses
		// ExplosionData[2].
		_explosionData = MissileDef.ExplosionData[_playerMissile.FightEntity.Lvl - 1];
		// The entry's hitpoint is set to 1 before its stats are copied, and OnDestroy sets it back
		// to 0.
		_explosionData.stats.SetStat("hitpoint", 1);
		
		CurrentStats = new Stats (_explosionData.stats);
		MaxStats = new Stats (_explosionData.stats);
		
		this.transform.position = new Vector3 (pPosition.x, pPosition.y, -1.58f);
		_animator.SetTrigger ("IsReady");
		this.transform.position = new Vector3( this.transform.position.x , this.transform.position.y , SingletonMonoBehaviour<FightActorZIndexManager>.Instance.GetRelativeZIndex(ZIndex) );
	}
}
