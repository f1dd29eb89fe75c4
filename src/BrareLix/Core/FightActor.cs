/*
 * Base behaviour for every unit on the battlefield: it loses hitpoints when hit, counts down an
 * optional lifetime, and destroys itself once it is flagged to explode. Collisions are detected
 * locally, but only the master of the game resolves them. In a Photon room the master broadcasts
 * an RPC so that every client runs the same DoInteractionOn; offline, it calls DoInteractionOn
 * directly. Explode sets a flag and notifies the fight context, and the next Update removes the
 * object, so destruction comes one frame after the notification. Awake must find the FightView
 * singleton, because Explode and setOwner depend on it.
 */
namespace BrareLix.Core
{
    using Error;
    using System.Collections.Generic;
    using UnityEngine;

    public abstract class FightActor : StatsHandler
    {
        /// <summary>
        /// Set by Explode and read by the next Update, which then destroys the object.
        /// </summary>
        protected bool _shouldExplode = false;
        protected FightView fightView;
        /// <summary>
        /// Stops Explode from running again on each frame while hitpoint or lifetime stays at or
        /// below zero.
        /// </summary>
        protected bool hasExploded;

        public FightActor Destroyer = null;
        public FightActorZIndex ZIndex;
        public BoomizFightingPlayer Owner { get; set; }

        public virtual string GameDefinitionId
        {
            get { return string.Empty; }
        }

        public virtual void Explode()
        {
            this._shouldExplode = true;
            fightView.Context.InvokeFightActorExplodes(this);
        }

        public virtual void TookDamage(FightActor pOther)
        {
            // Subtracts the other actor's damageToBuilding from the base hitpoint; the base value
            // can go below zero, and Update reacts once the current value is at most zero.
            SetBaseStat("hitpoint", GetBaseStat("hitpoint") - pOther.GetCurrentStat("damageToBuilding"));
        }

        public virtual Vector2 GetNextPositionInTime(float pSeconds, List<FightActor> pPotentialObstacles = null)
        {
            return transform.position;
        }

        protected virtual void OnTriggerEnter2D(Collider2D pOther)
        {
            FightActor lOther = pOther.GetComponent<FightActor>();

            // Only the master of the game resolves hits, so a collision is not handled separately
            // on every client.
            if (lOther != null && SingletonMonoBehaviour<FightView>.Instance.Context.IsMasterOfGame())
            {
                // Hits between actors with the same Owner are ignored unless a subclass turns on
                // friendly fire.
                if (Owner != lOther.Owner || IsFriendlyFire())
                {
                    if (PhotonNetwork.inRoom)
                    {
                        // The RPC is sent via the server to all clients, including this one, so
                        // the master also handles the hit through TriggerRPC rather than directly;
                        // the other actor is identified by its view id.
                        PhotonNetwork.RPC(GetComponent<PhotonView>(), "TriggerRPC", PhotonTargets.AllViaServer, true
                            , new object[] { pOther.GetComponent<PhotonView>().viewID}
                        );
                    }
                    else
                    {
                        DoInteractionOn(lOther);
                    }
                }
            }
        }

        [PunRPC]
        public void TriggerRPC(int pPhotonViewId)
        {
            // The other actor may already be destroyed on this client when the RPC arrives, so a
            // missing view only logs a warning.
            PhotonView lPhotonView = PhotonView.Find(pPhotonViewId);
            if (lPhotonView == null)
            {
                CustomDebug.LogWarningFormat("[Fight] Couldn't find the Photon view with id {0}, it might be harmless", pPhotonViewId);
                return;
            }

            FightActor lOther = lPhotonView.GetComponent<FightActor>();
            if (lOther != null)
            {
                DoInteractionOn(lOther);
            }

            Debug.Log("OnTrigger RPC Photon time " + PhotonNetwork.time); 
        }

        protected virtual void Awake()
        {
            if (SingletonMonoBehaviour<FightView>.IsInstantiated)
            {
                fightView = SingletonMonoBehaviour<FightView>.Instance;
            }
            else
            {
                // Fails at once rather than leaving fightView null for Explode and setOwner.
                throw new BoomizGameLogicException("[FightActor] fightView not instantiated " + transform.gameObject.name);
            }
        }

        protected override void Update()
        {
            base.Update();


            // Destroys the actor on the frame after Explode was called; any AnimationFightText on
            // it is first started at the actor's position.
            if (this._shouldExplode)
            {
                AnimationFightText lAnimationFightText = gameObject.GetComponent<AnimationFightText>();
                if (lAnimationFightText != null)
                {
                    lAnimationFightText.SetAnim(gameObject.transform.position);
                }

                Destroy(gameObject);
                return;
            }

            if (HasStat("lifeTime"))
            {
                // The lifetime counts down by the delta time taken from TimedGameObject.
                SetBaseStat("lifeTime", GetBaseStat("lifeTime") - TimedGameObject.GetDeltaTime());
            }

            // With hitpoint 10 and a hit of damageToBuilding 12, the base value drops to -2 and
            // this check fires on the next frame; a lifeTime that counts past zero fires it the
            // same way.
            if ((HasStat("hitpoint") && GetCurrentStat("hitpoint") <= 0.0f) || (HasStat("lifeTime") && GetCurrentLifeTime() <= 0.0f))
            {
                if (!hasExploded)
                {
                    Explode();
                }
                hasExploded = true;
            }
        }

        /// <summary>
        /// Virtual so that subclasses can change which value the expiry check compares against
        /// zero.
        /// </summary>
        protected virtual float GetCurrentLifeTime()
        {
            return GetCurrentStat("lifeTime");
        }

        protected abstract void DoInteractionOn(FightActor fightActor);

        protected virtual bool IsFriendlyFire()
        {
            return false;
        }

        /// <summary>
        /// Maps a side to a player: if pDefenderIsOwner matches whether the local player is
        /// defending, the local player owns the actor, otherwise the opponent does. For example,
        /// when the local player is attacking, true gives the opponent.
        /// </summary>
        protected void setOwner(bool pDefenderIsOwner)
        {
            Owner = pDefenderIsOwner == fightView.Context.Player.IsDefending ? fightView.Context.Player : fightView.Context.Opponent;
        }
    }
}
