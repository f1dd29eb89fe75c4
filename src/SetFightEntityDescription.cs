/*
 * Fills a description panel for one player fight entity. Assigning FightEntity triggers a refresh
 * that localizes the title and description from keys built on the entity's id and level, loads a
 * thumbnail from the "thumbnails" bundle, and rebuilds the stat list under StatPanel from prefabs
 * in the "screens" bundle. Spawned rows are tracked so each refresh destroys the previous ones
 * first. A button handler also starts a tutorial fight for the shown entity, deferring to a
 * cancel-duel dialog while a friendly duel is pending.
 */
using BrareLix.Lang;
using UnityEngine.Events;
using BrareLix.Controller;
using BrareLix.Model;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;

public class SetFightEntityDescription : MonoBehaviour
{
	public Text Title;
	public RawImage Thumbnails;
	public RectTransform StatPanel;
	public Text Description;

	private PlayerFightEntity _fightEntity;

	/// <summary>
	/// Holds every stat row and special-effect row spawned by the last rebuild, so the next rebuild
	/// can destroy them.
	/// </summary>
	private List<GameObject> _statsText = new List<GameObject>();

	public PlayerFightEntity FightEntity
	{
		get
		{
			return _fightEntity;
		}
		set
		{
			// Reassigning the same entity skips the rebuild, so SetParamDescription must be called
			// directly to refresh after the entity's own data changes.
			if (_fightEntity == value)
			{
				return;
			}
			_fightEntity = value;
			SetParamDescription();
		}
	}

	public void SetParamDescription()
	{
		if (FightEntity == null)
			return;

		int displayedLvl = FightEntity.FightEntity.Lvl;
		// For an id "x" at level 3 the string is "$x_name - $lvl 3", passed whole to the localizer
		// before upper-casing.
		Title.text = LocalizationManager.ToLocalized(string.Format("${0}_name - $lvl {1}", FightEntity.GetId(), displayedLvl)).ToUpper();
		generateStatToDisplay();

		Description.text = LocalizationManager.ToLocalized(string.Format("${0}_description", FightEntity.GetId()));

		Thumbnails.texture = Singleton<GameController>.Instance.AssetBundleController.GetAssetInBundle<Texture>("thumbnails", FightEntity.GetId() + "_Description");
	}

	private void generateStatToDisplay()
	{
		// Old rows go first; without this each refresh would append another full set of rows to
		// StatPanel.
		_statsText.ForEach(go => Destroy(go));
		_statsText.Clear();

		GameObject statElementPrefab = Singleton<GameController>.Instance.AssetBundleController.GetAssetInBundle<GameObject>("screens", "StatBuildingElement");
		// A missing stat prefab leaves the panel empty and skips the special-effect row too.
		if (statElementPrefab == null)
			return;

		FightEntityController controller = Singleton<GameController>.Instance.FightEntityController;
		List<UpgradeInfo> results = FightEntity.GetInfos(controller);
		foreach (UpgradeInfo stat in results)
		{
			GameObject statElement = Instantiate(statElementPrefab);
			// Passing false keeps the prefab's local layout values instead of preserving its world
			// position under the panel.
			statElement.transform.SetParent(StatPanel, false);
			statElement.GetComponent<BuildinStatElement>().SetValue(stat);
			_statsText.Add(statElement);
		}

		GameObject specialElementPrefab = Singleton<GameController>.Instance.AssetBundleController.GetAssetInBundle<GameObject>("screens", "SpecialEffectElement");
		if (specialElementPrefab == null)
			return;

		GameObject specialEffect = Instantiate(specialElementPrefab);
		specialEffect.transform.SetParent(StatPanel, false);
		// The element hides itself when the description key has no translation.
		specialEffect.GetComponent<SpecialEffectElement>().SetValueWithKey("$special_effect", "$special_effect_" + FightEntity.GetId());
		_statsText.Add(specialEffect);
	}

	public void OnBoomizTutorialButtonPressed()
	{
		if (FriendlyDuelManager.IsInstantiated && FriendlyDuelManager.Instance.IsWaitingForDuel())
		{
			// Passes this method as the retry callback, so confirming the cancel re-enters it with
			// no duel waiting.
			FriendlyDuelManager.Instance.ShowCancelDuelConfirmationDialog(OnBoomizTutorialButtonPressed, this);
			return;
		}

		// The cast yields null when the entity is not a PlayerMissile, and that null is passed on
		// as is.
		CreateFightContext.CreateBoomizTutoContext(FightEntity as PlayerMissile);
		NewFightTransitionScreen.NextDestination = NewFightTransitionScreen.TransitionDestination.Fight;
		Singleton<GameController>.Instance.ScreenManager.Goto(ScreenManager.LayerName.DOORS, "FightEntryDoors", false, ScreenManager.LayerName.SCREENS, ScreenManager.LayerName.SUBSCREENS);
	}
}
