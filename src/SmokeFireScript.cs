/*
 * Launcher smoke effect set up through a Photon RPC: SetSmokeFire starts a self-destroying sprite
 * animation, flips and offsets the object depending on whether the local player is defending, and
 * sets its depth. From then on Update counts LifeTime down and destroys the object once it drops
 * below zero.
 */
using UnityEngine;

public class SmokeFireScript : MonoBehaviour
{
	public FightActorZIndex ZIndex;
	public float YLocalOffsetInDefense;
	public float YLocalOffsetInAttack;
	/// <summary>
	/// Seconds the object lives after SetSmokeFire; before that call the countdown does not run.
	/// </summary>
	public float LifeTime = 1;

	bool _isSet;

	[PunRPC]
	public void SetSmokeFire()
	{
		_isSet = true;
		BaseAnimTexture anim = GetComponent<BaseAnimTexture>();
		if (anim != null)
		{
			string SpriteToUse = "S_Explosion_Launcher_Up";
			BrareLix.Model.SpriteDefinition sp = BrareLix.Controller.Singleton<BrareLix.Controller.GameController>.Instance.EntityDefinitionController.GetSpriteDefinition(SpriteToUse);
			anim.SetSpriteDefinition(sp, 16, true);
			anim.AutoDestroy = true;
			anim.enabled = true;
		}

		Vector3 currentPos = gameObject.transform.position;

		bool isMaster = FightView.Instance.Context.Player.IsDefending;
		if (isMaster)
		{
			// On the defending side the effect is turned 180 degrees about z and shifted by the
			// defense offset.
			transform.Rotate(Vector3.forward, 180f);
			currentPos.y += YLocalOffsetInDefense;
		}
		else
		{
			currentPos.y += YLocalOffsetInAttack;
		}
		// Only z comes from the depth manager; x is kept and y is the current position plus the
		// side's offset.
		currentPos.z = FightActorZIndexManager.Instance.GetRelativeZIndex(ZIndex);
		transform.position = currentPos;
	}

	void Update()
	{
		if (_isSet)
		{
			LifeTime -= Time.deltaTime;
			if (LifeTime < 0)
			{
				Destroy(gameObject);
			}
		}
	}
}
