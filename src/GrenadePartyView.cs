/*
 * A missile spawned by a grenade party, set up over the network by SetGrenadeParty. Its stats come
 * from the "max_effect" definition with hitpoint forced to 1. While not magnetized, it drifts
 * along the direction from its origin and spins. When it explodes during a running fight, the
 * master client spawns a "max_effect" explosion.
 */
using UnityEngine;
using BrareLix.Model;
using BrareLix.Controller;
using BrareLix.Core;
using BrareLix.Tools;

	public class GrenadePartyView : MissileView
	{
		#region attribut

		private float speed;
		private bool movingGrenade;
		private Vector3 movingVector;
		private Vector3 rotationSpeed;

		#endregion

		#region base

		protected override void Update()
		{
			base.Update();
			if (!_isMagnetized)
			{
				GrenadeMvt();
			}
		}

		#endregion

		#region GrenadeParty
		private void GrenadeMvt()
		{
			if (!movingGrenade)
			{
				return;
			}
			// The target is recomputed each frame, so the grenade keeps moving speed * delta per
			// frame along movingVector. MoveTowards caps the step at that vector's length.
			Vector3 pEnd = transform.position + movingVector;
			float distCovered = speed * TimedGameObject.GetDeltaTime();
			transform.position = Vector3.MoveTowards(transform.position, pEnd, distCovered);
			transform.localEulerAngles+=rotationSpeed*TimedGameObject.GetDeltaTime();
		}

		protected override void DoInteractionOn(FightActor fightActor)
		{
			fightActor.TookDamage(this);
		}

		public override void TookDamage(FightActor pOther)
		{
			// With hitpoint set to 1 at setup, any damageVsMissile of 1 or more drops hitpoint to
			// 0 or below.
			SetBaseStat("hitpoint", GetBaseStat("hitpoint") - pOther.GetCurrentStat("damageVsMissile"));

		}

		
		
		public override void Explode()
		{
			if (SingletonMonoBehaviour<FightView>.Instance.Context.State != FightState.Running)
			{
				return;
			}
			// Only the master client instantiates the explosion, so it is not spawned once per
			// client.
			if (SingletonMonoBehaviour<FightView>.Instance.Context.IsMasterOfGame())
			{
				fightView.Context.InstantiateExplosion("max_effect", transform.position, FightSide.Attack, Owner);
			}
			base.Explode();
		}

		#endregion

		#region network

		/// <summary>
		/// Set the grenadeParty
		/// </summary>
		[PunRPC]
		public void SetGrenadeParty(Vector3 pPosition, Vector3 pMissileOrigin, string pMissileId, float pSpeed, bool pMovingGrenade, Vector2 GrenadeRotationSpeedRandomRange, bool pOwnerIsDefending)
		{

			MissileDefinition = GameController.Instance.FightEntityController.GetFightEntityDefinition<MissileDefinition>("max_effect");
			setOwner(pOwnerIsDefending);

			Stats stats = MissileDefinition.BaseStatsPerLevel[0];
			// One hitpoint, so a single hit is enough to remove the grenade. CurrentStats and
			// MaxStats are both built from these stats.
			stats.SetStat("hitpoint", 1);
			CurrentStats = new Stats(stats);
			MaxStats = new Stats(stats);

			EntityDefinitionController controller = GameController.Instance.EntityDefinitionController;
			BaseAnimTexture animTexture = GetComponent<BaseAnimTexture>();
			SpriteDefinition spriteDefinition = controller.GetSpriteDefinition("S_Max_Grenade");
			animTexture.SetSpriteDefinition(spriteDefinition, 8, true);

			transform.position = pPosition;
			speed = pSpeed;
			movingGrenade = pMovingGrenade;
			// Direction pointing from the missile origin to the spawn point, so the grenade drifts
			// away from where it came from.
			movingVector = new Vector3(pPosition.x - pMissileOrigin.x, pPosition.y - pMissileOrigin.y, pPosition.z - pMissileOrigin.z);
			trajectory = null;

			CircleCollider2D collider = GetComponent<CircleCollider2D>();
			collider.radius = 3;
			collider.offset = new Vector2();

			// A random spin around the z axis, chosen between the x and y bounds of the given
			// range.
			rotationSpeed = UnityEngine.Random.Range(GrenadeRotationSpeedRandomRange.x, GrenadeRotationSpeedRandomRange.y) * Vector3.forward;

			_isInitialized = true;

			// z comes from the z-index manager rather than from pPosition, so the grenade is
			// layered with the other fight actors.
			transform.position = new Vector3(transform.position.x, transform.position.y, FightActorZIndexManager.Instance.GetRelativeZIndex(ZIndex));

		}

		#endregion
	}
