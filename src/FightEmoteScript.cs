/*
 * Builds, toggles and plays the fight emotes. Once FightView is initialized, init places the open
 * button at the attack or defense anchor. It then fills the panel with one cartouche per numbered
 * sprite, sizes and positions the panel, and hides it. ShowEmote puts the named sprite on the ally
 * or enemy animator and, for the local player's own emote, disables the open button for
 * EmoteCooldown seconds.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using BrareLix.Model;

public class FightEmoteScript : MonoBehaviour {

	public RectTransform DisplayEmotePanelButton;
	public RectTransform AttackPosition;
	public RectTransform DefensePosition;
	public RectTransform FightEmotePanel;
	public RectTransform ExitBackGround;
	public Animator AllyEmote;
	public Animator EnemyEmote;

	[Range (-100f, 100f)] public float EmotePanelOffset = 20f;

	[Range(0, 10f)] public float EmoteCooldown = 1f;

	private BrareLix.Controller.AssetBundleController _assetBundleController;

	private void Start() 
	{
		if (SingletonMonoBehaviour<FightView>.Instance.IsInit) 
		{
			init();
		} 
		else 
		{
			SingletonMonoBehaviour<FightView>.Instance.OnFightInitDone += init;
		}
	}

	private void init() 
	{
		SingletonMonoBehaviour<FightView>.Instance.OnFightInitDone -= init;
		_assetBundleController = BrareLix.Controller.Singleton<BrareLix.Controller.GameController>.Instance.AssetBundleController;
		DisplayEmotePanelButton.position = SingletonMonoBehaviour<FightView>.Instance.Context.Player.IsDefending ? DefensePosition.position : AttackPosition.position;

		fillFightEmotePanel();
		DisplayEmotePanel(false);
	}

	private void fillFightEmotePanel() {
		var emotePanelGrid = FightEmotePanel.GetComponent<GridLayoutGroup>();
		if (emotePanelGrid == null) { return; }

		float panelHeight = 0f;

		// Sprites are loaded as FightEmote0, FightEmote1 and so on, stopping at the first missing
		// number.
		var cartoucheRessource = _assetBundleController.GetAssetInBundle<GameObject>("hud", "Cartouche_FightEmote");
		int spriteNumber = 0;
		var emoteSpriteRessource = _assetBundleController.GetAssetInBundle<Sprite>("hud", "FightEmote" + spriteNumber);

		while (emoteSpriteRessource != null) {
			var newCartouche = Instantiate(cartoucheRessource);
			newCartouche.transform.SetParent(FightEmotePanel, false);

			var cartoucheScript = newCartouche.GetComponent<FightEmoteCartouche>();
			cartoucheScript.Initialize(this, emoteSpriteRessource);
			// Each sprite adds one cell height plus spacing. For example, 3 sprites with a cell of
			// 80 and spacing of 10 give a height of 270.
			panelHeight += emotePanelGrid.spacing.y + emotePanelGrid.cellSize.y;
			emoteSpriteRessource = _assetBundleController.GetAssetInBundle<Sprite>("hud", "FightEmote" + ++spriteNumber);
		}

		FightEmotePanel.sizeDelta = new Vector2(FightEmotePanel.sizeDelta.x, panelHeight);

		//Position panel according to displayEmotePanelButton size
		var emotePanelPosition = DisplayEmotePanelButton.localPosition;
		// The panel sits to the right of the button by the button width plus the grid spacing. It
		// is raised by half the height difference plus EmotePanelOffset; for example, a 270 panel
		// and a 70 button give 100 + 20.
		emotePanelPosition.x += DisplayEmotePanelButton.rect.width + emotePanelGrid.spacing.x;
		emotePanelPosition.y += ((panelHeight - DisplayEmotePanelButton.rect.height) * 0.5f) + EmotePanelOffset;
		FightEmotePanel.localPosition = emotePanelPosition;
	}

	public void OnDisplayEmotePanelClicked() 
	{
		// Toggles the panel based on its current active state.
		DisplayEmotePanel(!FightEmotePanel.gameObject.activeSelf);
	}

	public void OnEmotePanelExitBackgroundClicked()
	{
		DisplayEmotePanel(false);
	}

	public void DisplayEmotePanel(bool pDoSetActive) 
	{
		FightEmotePanel.gameObject.SetActive(pDoSetActive);
		ExitBackGround.gameObject.SetActive(pDoSetActive);
	}

	public void ShowEmote(string pEmoteSpriteName, bool pIsSenderLocalPlayer) 
	{
		var emoteAnimator = pIsSenderLocalPlayer ? AllyEmote : EnemyEmote;
		var emoteSprites = emoteAnimator.GetComponentsInChildren<Image>();
		if (emoteSprites == null || emoteSprites.Length == 0) { return; }

		// Uses the last Image that GetComponentsInChildren returns under the chosen animator.
		var emoteImageToDisplay = emoteSprites[emoteSprites.Length - 1].GetComponent<Image>();
		if (emoteImageToDisplay == null) { return; }

		var emoteSprite = _assetBundleController.GetAssetInBundle<Sprite>("hud", pEmoteSpriteName);
		if (emoteSprite == null) { return; }

		emoteImageToDisplay.sprite = emoteSprite;
		emoteAnimator.SetTrigger("ShowEmote");
		if (pIsSenderLocalPlayer) {
			// Started by name, so each local emote starts a new cooldown run.
			StartCoroutine("emoteCooldown_Coroutine");
		}
	}

	private IEnumerator emoteCooldown_Coroutine() 
	{
		var displayEmotePanelButtonComponent = DisplayEmotePanelButton.GetComponent<Button>();
		displayEmotePanelButtonComponent.interactable = false;
		// WaitForSeconds uses scaled time, so a changed time scale stretches or shortens the
		// cooldown.
		yield return new WaitForSeconds(EmoteCooldown);
		displayEmotePanelButtonComponent.interactable = true;
	}
}
