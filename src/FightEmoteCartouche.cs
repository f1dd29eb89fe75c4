/*
 * Button for one emote in the fight emote panel: Initialize keeps the owning panel script and
 * shows the sprite, and a click closes the panel and sends the emote by sprite name with the local
 * player's role.
 */
using UnityEngine;
using UnityEngine.UI;

public class FightEmoteCartouche : MonoBehaviour 
{
	public Image ImageEmote;

	private FightEmoteScript _fightEmoteScript;

	public void Initialize(FightEmoteScript pFightEmoteScript, Sprite pSprite)
	{
		_fightEmoteScript = pFightEmoteScript;
		setSprite(pSprite);
	}

	private void setSprite(Sprite pSprite) 
	{
		if (ImageEmote == null) { return; }
		ImageEmote.sprite = pSprite;
	}
	
	public void OnCartoucheClicked() 
	{
		_fightEmoteScript.DisplayEmotePanel(false);
		SingletonMonoBehaviour<FightView>.Instance.Context.ShowEmote(ImageEmote.sprite.name, SingletonMonoBehaviour<FightView>.Instance.Context.Player.IsDefending);
	}
}
