/*
 * Shows one countdown bar per timed bonus of the player and a description dialog when a bar is
 * clicked. Setup waits for the player data to be initialized, then creates one hidden dialog,
 * listens for new timed bonuses and builds bars for those already present. Clicking a bar toggles
 * the dialog beside it; Dispose, run from OnDestroy, drops both event subscriptions.
 */
using System;

using BrareLix.Controller;
using BrareLix.Lang;
using BrareLix.Tools;

using UnityEngine;
using UnityEngine.UI;

public class BonusPanelScript : MonoBehaviour, IDisposable
{
	private DialogScript _dialogDesc;

	private GameObject _currentDescribedBonus;

	void Start()
	{
		if(!GameController.Instance.PlayerData.IsInit)
		{
			// init unsubscribes itself once it runs.
			GameController.Instance.PlayerData.OnAllPlayerDataInitialized += init;
		}
		else
		{
			init();
		}
	}

	private void init()
	{
		// Creating dialog
		_dialogDesc = DialogScript.CreateDialogScript();
		_dialogDesc.SpaceBetweenTargetAndDialog = Vector2.zero;
		
		_dialogDesc.transform.SetParent(transform, false);
		_dialogDesc.gameObject.SetActive(false);
		// ignoreLayout keeps the dialog out of any layout group on this panel, so it takes no
		// place among the bars.
		_dialogDesc.gameObject.AddComponent<LayoutElement>().ignoreLayout = true;

		// End creation dialog

		GameController.Instance.PlayerData.OnAllPlayerDataInitialized -= init;

		GameController.Instance.PlayerData.Bonuses.OnTimedBonusAdded += createNewBonusView;
		foreach(PlayerTimedBonusModel tb in GameController.Instance.PlayerData.Bonuses.TimedBonuses)
		{
			createNewBonusView(tb);
		}
	}

	private void createNewBonusView(PlayerTimedBonusModel pBonus)
	{
		BonusDefinition bonusDef = GameController.Instance.EntityDefinitionController.GetBonusDefinition(pBonus.ID);
		if(bonusDef == null)
			return;

		// The end is the start timestamp plus the duration in ticks; 3600 seconds add
		// 36,000,000,000 ticks.
		long endTick = pBonus.Timestamp + TimeSpan.FromSeconds(bonusDef.durationInSeconds).Ticks;

		TimeLeftBarScript view = TimeLeftBarScript.Create(pBonus.Timestamp, endTick, "hud", pBonus.ID + "ViewBar");

		view.transform.SetParent(transform, false);

		// The click handler captures a copy holding only the id, description key and duration.
		BonusDefinition def = new BonusDefinition(){ description_key = bonusDef.description_key, durationInSeconds = bonusDef.durationInSeconds, id = bonusDef.id};

		view.GetComponent<Button>().onClick.AddListener(() => onBonusClicked(view.gameObject, def));
	}

	private void onBonusClicked(GameObject pBonus, BonusDefinition pModel)
	{
		// A click on the bar already described closes the open dialog.
		if(_dialogDesc.gameObject.activeSelf && pBonus == _currentDescribedBonus)
		{
			_dialogDesc.Close();
			return;
		}
		
		_currentDescribedBonus = pBonus;

		RectTransform target = (RectTransform)pBonus.transform;
		
		// The live bonus is looked up by id so the description is formatted with its current
		// Value; if none is found, the dialog does not open.
		PlayerTimedBonusModel model = GameController.Instance.PlayerData.Bonuses.GetTimedBonusWithId(pModel.id);
		if(model == null)
			return;

		Vector2  sizeBonus =  Utils.GetSizeOnScreen(target);
		_dialogDesc.Open();
		// The anchor is the bar's position moved right by half its on-screen width, with the
		// dialog pointing Left.
		_dialogDesc.SetData(target, (Vector2)target.position + Vector2.right * (sizeBonus.x / 2), DialogPointingPosition.Left, string.Format (LocalizationManager.ToLocalized(pModel.description_key), model.Value));
	}

	void OnDestroy()
	{
		Dispose();
	}

	#region IDisposable implementation

	public void Dispose ()
	{
		GameController.Instance.PlayerData.OnAllPlayerDataInitialized -= init;
		GameController.Instance.PlayerData.Bonuses.OnTimedBonusAdded -= createNewBonusView;	
	}

	#endregion
}
