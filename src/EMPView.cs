/*
 * An EMP blast actor that makes missiles it touches explode. SetEMPBlast, marked as a Photon RPC,
 * loads the EMP stats, sprite, position, collider and owner. Each missile the blast meets then
 * explodes with this blast as its destroyer, and the action is reported to the fight context. The
 * blast itself ignores damage.
 */
using BrareLix.Core;
using BrareLix.Controller;
using BrareLix.Model;
using UnityEngine;

public class EMPView : FightActor
{
	public EMPView() : base() {
	}
	
	public override string GameDefinitionId {
		get {
			return base.GameDefinitionId;
		}
	}
	
	protected override bool IsFriendlyFire ()
	{
		return true;
	}
	
	public override void TookDamage (FightActor pOther)
	{
	}
	
	protected override void DoInteractionOn (FightActor fightActor)
	{
		if (fightActor is MissileView) {
			fightActor.Destroyer = this;
			fightActor.Explode();
			
			fightView.Context.InvokeFightActorDoesActionOnFightActor (this, fightActor);
		}
	}
	
	[PunRPC]
	public void SetEMPBlast (Vector3 pPosition)
	{
		// Current stats come from the shared EMP data, while MaxStats copies BaseStats.
		CurrentStats = new Stats (GameController.Instance.DataController.EmpData);
		MaxStats = new Stats (BaseStats);
		
		// An invalid lifetime is only logged, and setup continues.
		if (GetCurrentStat("lifeTime") <= 0) {
			Debug.LogErrorFormat("[EMPView]the lifetime is invalid : {0}", GetCurrentStat("lifeTime"));
		}
		
		// A negative current hitpoint is answered by raising the base hitpoint by one.
		if (GetCurrentStat("hitpoint") < 0) {
			SetBaseStat("hitpoint", GetBaseStat("hitpoint") + 1);
		}
		
		BaseAnimTexture _particleSprite = this.GetComponent<BaseAnimTexture> ();
		SpriteDefinition _empSpriteDef = GameController.Instance.EntityDefinitionController.GetSpriteDefinition ("S_Explosion_EMP");
		_particleSprite.SetSpriteDefinition (_empSpriteDef, GetCurrentStat("spriteWidth"), false);
		
		this.transform.localPosition = new Vector3 (pPosition.x, pPosition.y, -0.1f);
		
		CircleCollider2D _col = GetComponent<CircleCollider2D>();
		_col.radius = GetCurrentStat("radius");
		_col.offset = new Vector2( 0 , -26);
		this.transform.position = new Vector3( this.transform.position.x , this.transform.position.y , SingletonMonoBehaviour<FightActorZIndexManager>.Instance.GetBaseZIndex(ZIndex) );
		
		// The blast belongs to whichever participant is defending.
		Owner = fightView.Context.Player.IsDefending ? fightView.Context.Player : fightView.Context.Opponent;
	}
}
