/*
 * Fight actor for a shield that destroys missiles it touches and shows HP and remaining-lifetime
 * bars. SetShield, invoked as a Photon RPC, assigns the owner, loads stats for the given level,
 * sizes the sprite and collider from the spriteWidth stat and builds the HUD. Update only drives
 * the bars once that setup has run.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using BrareLix.Controller;
using BrareLix.Core;
using BrareLix.Model;

public class ShieldView : FightActor
{
	private Image _shieldHPBar;
	private Image _shieldTimeBar;
	private bool _isSet;

	protected override void DoInteractionOn( FightActor fightActor )
	{
		// Only missiles interact: the shield is set as their destroyer before they explode, and
		// the action is then reported through the fight context.
		if (fightActor is MissileView)
		{
			fightActor.Destroyer = this;
			fightActor.Explode();
			fightView.Context.InvokeFightActorDoesActionOnFightActor(this, fightActor);
		}
	}

	protected override void Update()
	{
		base.Update();
		// Before SetShield runs, MaxStats is not loaded, so the fill ratios cannot be computed.
		if (!_isSet)
		{
			return;
		}
		
		if (_shieldHPBar != null)
		{
			// Fill is the current-to-max ratio, e.g. 30 of 120 hit points gives 0.25.
			_shieldHPBar.fillAmount = GetCurrentStat("hitpoint") / MaxStats.GetStat("hitpoint");
		}
		if (_shieldTimeBar != null)
		{
			_shieldTimeBar.fillAmount = GetCurrentStat("lifeTime") / MaxStats.GetStat("lifeTime");
		}
	}

	[PunRPC]
	public void SetShield(int pShieldLevel, Vector3 pPosition)
	{
		// The shield belongs to whichever side of the context is defending.
		Owner = fightView.Context.Player.IsDefending ? fightView.Context.Player : fightView.Context.Opponent;

		// Shield levels are 1-based while ShieldDataPerLevel is indexed from 0, so level 1 reads
		// entry 0.
		int res = pShieldLevel - 1;
		// Two separate Stats objects are built from the same level data, so current values can
		// drop while the maxima stay fixed for the bar ratios.
		CurrentStats = new Stats(Singleton<GameController>.Instance.DataController.ShieldDataPerLevel[res]);
		MaxStats = new Stats(Singleton<GameController>.Instance.DataController.ShieldDataPerLevel[res]);
		BaseAnimTexture anim = GetComponent<BaseAnimTexture>();

		transform.localPosition = new Vector3(pPosition.x, pPosition.y, -1.5f);

		SpriteDefinition sp = Singleton<GameController>.Instance.EntityDefinitionController.GetSpriteDefinition("S_Explosion_Shield_02");

		anim.SetSpriteDefinition(sp, GetCurrentStat("spriteWidth"), false);
		// Any required stat under 1 is only logged; setup carries on with those values.
		if (GetCurrentStat("lifeTime") < 1f
			|| GetCurrentStat("spriteWidth") < 1f
			|| GetCurrentStat("radius") < 1f
			|| GetCurrentStat("hitpoint") < 1f)
		{
			CustomDebug.LogError("The local_shield stats haven't been set");
		}

		anim.spriteWidth = GetCurrentStat("spriteWidth");
		// The collider's diameter equals the sprite width and its centre sits a quarter of that
		// width below the pivot, e.g. width 4 gives radius 2 and offset -1.
		GetComponent<CircleCollider2D>().radius = GetCurrentStat("spriteWidth") / 2f;

		GetComponent<CircleCollider2D>().offset = new Vector2(0, -1f * GetCurrentStat("spriteWidth") / 4f);

		transform.SetParent(FightView.Instance.transform);
		// After reparenting under the fight view, the world z is replaced by the base depth for
		// this actor's ZIndex, overriding the -1.5 local z set above.
		transform.position = new Vector3(transform.position.x, transform.position.y, FightActorZIndexManager.Instance.GetBaseZIndex(ZIndex));

		createHUD(pShieldLevel);

		_isSet = true;
	}

	private void createHUD(int pShieldLevel)
	{
		GameObject HUDPrefab = Singleton<GameController>.Instance.AssetBundleController.GetAssetInBundle<GameObject>("hud", "shieldHUD");
		if (HUDPrefab == null)
		{
			return;
		}

		GameObject instantiatedHUD = Instantiate(HUDPrefab);
		instantiatedHUD.transform.SetParent(transform, false);

		Image[] images = instantiatedHUD.transform.GetComponentsInChildren<Image>();
		// Bars are found among filled Images by a case-insensitive name containing "hp" or "time";
		// a missing one stays null and Update skips it.
		_shieldHPBar = images.FirstOrDefault(child => child.type == Image.Type.Filled && child.name.ToLower().Contains("hp"));
		_shieldTimeBar = images.FirstOrDefault(child => child.type == Image.Type.Filled && child.name.ToLower().Contains("time"));

		Text txtLevel = instantiatedHUD.transform.GetComponentsInChildren<Text>().FirstOrDefault(child => child.name.ToLower().Contains("level"));
		if (txtLevel != null)
		{
			txtLevel.text = pShieldLevel.ToString();
		}
	}
}
