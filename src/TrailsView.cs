/*
 * A trail left behind by a missile: it applies its trail modifier to other missiles that pass
 * through it, and it animates while its lifetime runs down. SetSmoke, sent as an RPC, fills in the
 * modifier, stats, sprite, collider radius and trail type from the missile definition at the
 * owner's missile level. Update calls isInitiated each frame until SetSmoke has set the missile
 * id. After that, a freeze trail spins and fades, and an arsonist trail swaps to a flame sprite
 * sized by its remaining lifetime fraction. Hits are resolved only on the game master, and inside
 * a Photon room they are replayed to every client through TriggerRPC.
 */
using UnityEngine;
using BrareLix.Controller;
using BrareLix.Core;
using BrareLix.Model;

public class TrailsView : FightActor
{
    public enum MissileParentType
    {
        Freeze,
        Arsonist,

        Count
    }
    private enum arsonistTrailState
    {
        oil,
        onFire,
        ash,
        count
    }

    public MissileParentType Type { get; private set; }
    private ModifierDefinition _modifier;
    private string _missileId;
    Vector3 rotationSpeed;
    protected bool isInit;
    /// <summary>
    /// Seconds, counted in _time from the moment isInitiated completes, before an arsonist trail
    /// starts showing its flame sprite.
    /// </summary>
    private float _onFireTime =0.9f;
	private bool ArsonistEvent = false;
	/// <summary>
	/// Stays false until isInitiated sees a missile id; while false, Update does nothing but retry
	/// isInitiated.
	/// </summary>
	private bool isInit2;
	float _time =0;
	private SpriteDefinition _sd;
	private BaseAnimTexture _baseAnimTexture;

    protected override void Awake()
    {
        isInit2 = false;
        base.Awake();
    }

    void Start()
    {
        // Type defaults to Freeze, its first enum value, so this branch also runs for a trail
        // whose type SetSmoke has not set yet.
        if (Type == MissileParentType.Freeze)
        {
            transform.localEulerAngles = Random.Range(-180, 180) * Vector3.forward;
            rotationSpeed = Random.Range(-45, 45) * Vector3.forward;
        }
    }

    protected override void OnTriggerEnter2D(Collider2D pOther)
    {
        MissileView missileView = pOther.GetComponent<MissileView>();
        // Only the game master decides hits, and only once SetSmoke has given the trail a
        // modifier. A missile with the same id as the one that laid this trail is ignored.
        if (missileView != null && missileView.MissileDefinition!=null&&missileView.MissileDefinition.id!=_missileId && SingletonMonoBehaviour<FightView>.Instance.Context.IsMasterOfGame() && _modifier!=null)
        {
            bool isMine = Owner == missileView.Owner;
            // AppliesBelonging is a flag set, so a modifier can target both sides. The opponents
            // branch is tested first, and the mine branch runs only when the missile has the same
            // owner as this trail.
            if ((_modifier.AppliesBelonging & TargetedUnitBelonging.opponents) != TargetedUnitBelonging.none && !isMine)
            {
                if (PhotonNetwork.inRoom)
                {
                    // In a room, the hit is not applied here; it goes through the server to every
                    // client as TriggerRPC, carrying the entering missile's view id.
                    PhotonNetwork.RPC(GetComponent<PhotonView>(), "TriggerRPC", PhotonTargets.AllViaServer, true, new object[] { pOther.GetComponent<PhotonView>().viewID });
                }
                else
                {
                    DoInteractionOn(missileView);
                }
            }
            else if ((_modifier.AppliesBelonging & TargetedUnitBelonging.mine) != TargetedUnitBelonging.none && isMine)
            {
                if (PhotonNetwork.inRoom)
                {
                    PhotonNetwork.RPC(GetComponent<PhotonView>(), "TriggerRPC", PhotonTargets.AllViaServer, true, new object[] { pOther.GetComponent<PhotonView>().viewID });
                }
                else
                {
                    DoInteractionOn(missileView);
                }
            }
        }
    }

    protected override void DoInteractionOn(FightActor pFightActor)
    {
        if (pFightActor is MissileView)
        {
            ApplyEffect(pFightActor as MissileView);
            fightView.Context.InvokeFightActorDoesActionOnFightActor(this, pFightActor);
        }
    }

    private void ApplyEffect(MissileView pFightActor)
    {
        // The effect runs only when Add reports a new entry, so a missile already marked with this
        // trail id gets no second modifier or damage call.
        if (pFightActor.TrailsAffect.Add(_missileId))
        {
			if(_modifier!=null)
            	pFightActor.AddModifierFromDefinition(_missileId, _modifier);
            pFightActor.TookDamage(this);
        }
    }

    [PunRPC]
    public void SetSmoke(string pMissileId, int pMissileLevel, bool pDefenderIsOwner)
    {
        setOwner(pDefenderIsOwner);
        MissileDefinition missileDefinition = GameController.Instance.FightEntityController.GetFightEntityDefinition<MissileDefinition>(pMissileId);
        PlayerData playerData = Owner.GetPlayerData();
        PlayerMissile playerMissile = GameController.Instance.FightEntityController.GetPlayerMissile(playerData, pMissileId);
        // Trail data is indexed by the owner's missile level minus one, so level 1 reads
        // TrailData[0].
        TrailData trailData = missileDefinition.TrailData[playerMissile.FightEntity.Lvl - 1];
        _modifier = trailData.Modifier;
        // Hitpoints are forced to 1 in the trail stats before those stats seed both the current
        // and max stats.
        trailData.trailStats.SetStat(Stats.HITPOINT, 1);
        CurrentStats = new Stats(trailData.trailStats);
        MaxStats = new Stats(trailData.trailStats);

        EntityDefinitionController entityDefinitionController = GameController.Instance.EntityDefinitionController;
        BaseAnimTexture baseAnimTexture = GetComponent<BaseAnimTexture>();
        SpriteDefinition spriteDefinition = entityDefinitionController.GetSpriteDefinition(missileDefinition.trailID);
        baseAnimTexture.SetSpriteDefinition(spriteDefinition, trailData.trailStats.GetStat((Stats.SPRITE_WIDTH)), true);

        GetComponent<CircleCollider2D>().radius = trailData.trailStats.GetStat(Stats.RADIUS);
        _missileId = pMissileId;
		// Only the ids "freeze" and "arsonist" set a type, and any other id leaves Type as it was.
		// The arsonist branch also caches the anim texture and flame sprite that FlameInstance
		// relies on.
		if(_missileId == "freeze")
		{
			Type = MissileParentType.Freeze;
		}
		if(_missileId == "arsonist")
		{
			Type = MissileParentType.Arsonist;
			_baseAnimTexture = GetComponent<BaseAnimTexture>();
			entityDefinitionController = GameController.Instance.EntityDefinitionController;
			_sd = entityDefinitionController.GetSpriteDefinition("S_Trail_Arsonist_Flame");
		}
		isInit = true;
        transform.position = new Vector3(transform.position.x, transform.position.y, SingletonMonoBehaviour<FightActorZIndexManager>.Instance.GetRelativeZIndex(ZIndex));
    }

    /// <summary>
    /// Empty, so damage dealt to a trail changes nothing on it.
    /// </summary>
    public override void TookDamage(FightActor pOther)
    {
    }

    public string GetMissileId()
    {
        return _missileId;
    }
    void isInitiated()
    {
			switch (Type)
			{
			case MissileParentType.Freeze:
					transform.localEulerAngles = Random.Range(-180, 180) * Vector3.forward;
					rotationSpeed = Random.Range(-45, 45) * Vector3.forward;
				break;
			case MissileParentType.Arsonist:
				break;
			default:
				break;
			}
			// Initialization finishes only after SetSmoke has set the missile id; it restarts the
			// on-fire timer and clears the arsonist flag.
			if(_missileId != null)
			{
				_time = 0;
				ArsonistEvent = false;
        		isInit2 = true;
			}
    }
    protected override void Update()
    {
       if (!isInit2)
       {
          isInitiated();
          return;
        }
        if (Type == MissileParentType.Freeze)
        {
            transform.localEulerAngles = transform.localEulerAngles + rotationSpeed * TimedGameObject.GetDeltaTime();
        }
        float state = 0;
        if (HasStat((Stats.LIFETIME)))
        {
           
            // state is the remaining lifetime fraction, read before base.Update runs; for example,
            // 8 of 10 seconds left gives 0.8.
            state = GetCurrentStat(Stats.LIFETIME) / MaxStats.GetStat(Stats.LIFETIME);
            _time += TimedGameObject.GetDeltaTime(); ;
            if(_time > _onFireTime && Type == MissileParentType.Arsonist)
            {
                ArsonistEvent = true;
            }
            // Between 0.75 and 0.85 the flame width is scaled by 1 - (0.8 - state): state 0.84
            // gives 1.04 times the width stat, and 0.76 gives 0.96. Exactly 0.85 falls to the oil
            // branch, and exactly 0.75 falls to the ash branch.
            if (ArsonistEvent && state > 0.75 && state < 0.85)
            {
                FlameInstance(0.8f - state,arsonistTrailState.onFire);
            }
            else if (ArsonistEvent && state >= 0.85)
            {
                FlameInstance(1,arsonistTrailState.oil);
            }
            else if (ArsonistEvent && state <= 0.75)
            {
                FlameInstance(1, arsonistTrailState.ash);
            }
        }
            base.Update();
        // A freeze trail fades over its last tenth of lifetime, with alpha set to state * 10, so
        // state 0.05 gives alpha 0.5.
        if (HasStat((Stats.LIFETIME)) &&  state < 0.1f && Type==MissileParentType.Freeze)
        {
            GetComponent<MeshRenderer>().material.SetColor("_TintColor", new Color(0.5f, 0.5f, 0.5f, state * 10));
        }
    }
    void FlameInstance(float percentageHeight,arsonistTrailState pState)
    {
        switch(pState)
        {
				case arsonistTrailState.onFire:

					_baseAnimTexture.SetSpriteDefinition(_sd, GetCurrentStat(Stats.SPRITE_WIDTH) * 1 * (1-percentageHeight), false);

				break;
				case arsonistTrailState.ash:
					// In the ash stage, the flame sprite is set again when another sprite is
					// showing or when its width has dropped below 30% of the width stat.
					// Random.Range(1.1f, 1f) gives a factor between 1 and 1.1.
					if(_baseAnimTexture.currentSpriteDef != _sd || _baseAnimTexture.spriteWidth < GetCurrentStat(Stats.SPRITE_WIDTH) * 0.3f)
					{
						_baseAnimTexture.SetSpriteDefinition(_sd, GetCurrentStat(Stats.SPRITE_WIDTH) * Random.Range (1.1f,1f), false);
					
					}
				break;
				default:
					// In the oil stage, the flame sprite is set at the full width stat, but only
					// when it is not already the current sprite.
					if(_baseAnimTexture.currentSpriteDef != _sd)
					{
						_baseAnimTexture.SetSpriteDefinition(_sd, GetCurrentStat(Stats.SPRITE_WIDTH) , false);
					}
					
				break;
        }
    }
}
