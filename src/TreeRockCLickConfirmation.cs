/*
 * Confirmation screen for the CUT action on the entity held in KaboomScene.Context. Each time the
 * screen is enabled, DataDisplay looks up the entity's game definition and finds the CUT edge
 * leaving its current node. It then shows the action's localized label, any unmet conditions,
 * reward cartouches and the first cost. The break button performs the action when the player holds
 * the costs; otherwise it opens the GlobeConversion screen, whose callback onConvert performs the
 * action with the alternative costs it passes back.
 */
using System.Collections.Generic;
using BrareLix.Controller;
using BrareLix.Lang;
using UnityEngine;
using UnityEngine.UI;
using BrareLix.Model;
using BrareLix.Core;

public class TreeRockCLickConfirmation : MonoBehaviour {
	EntityDefinitionModel _model;
	EntityDefinitionNode _currentNode;
	PlayerData _playerData;
	List<CostAndReward> _costs;
    EntityDefinitionEdge _actionEdge;
	List<CostAndReward> _rewards;
	List<ResourcesCartouche> _displayedReward = new List<ResourcesCartouche>();
	public Button buttonToUpdate;
	public RectTransform RewardPanel;
	public Text ActionText;
	public Text ConditionText;
	public RawImage PriceImage;
	public Text PriceText;

	private void DataDisplay()
	{
		_playerData = GameController.Instance.PlayerData;
		PlayerEntity entity = (PlayerEntity)KaboomScene.Context;
		
		_model = GameController.Instance.EntityDefinitionController.GetGameDefinition(entity.gameDefinitionId);
		// With no definition, _actionEdge is cleared so the break button does nothing; the texts
		// and cartouches from an earlier display stay as they were.
		if(_model == null)
		{
			_actionEdge = null;
			return;
		}
		_currentNode = _model.FindNodeOrEntry((EntityDefinitionNode n) => n.Id == entity.currentNode);
		_actionEdge = _currentNode.Edges.Find((EntityDefinitionEdge e) => e.Value.actionId == GameConstants.CUT_ACTION_ID);
		if (_actionEdge == null)
		{
			return;
		}
		_costs = _actionEdge.Value.costs;
        _rewards = _actionEdge.Value.rewards;
	
		ActionText.text = LocalizationManager.ToLocalized(string.Format("${0}_{1}", GameConstants.CUT_ACTION_ID.ToLower(), entity.gameDefinitionId.ToLower()));
		ConditionText.text = string.Empty;
		bool condition = GameController.Instance.CheckConditions(_actionEdge.Value.conditions);
		buttonToUpdate.gameObject.SetActive(condition);
		ConditionText.gameObject.SetActive(!condition);
		// When conditions fail, the button is hidden, the condition text is shown instead, and
		// each failing condition gets its own line.
		if(!condition)
		{
			foreach(Condition c in _actionEdge.Value.conditions)
			{
				if(!GameController.Instance.CheckConditions(c))
				{
					ConditionText.text+= c.ToString("destruction")+"\n";
				}
			}
		}
        // Cartouches from the previous enable are destroyed first, so rewards do not pile up
        // across openings.
        foreach (ResourcesCartouche v in _displayedReward)
        {
            Destroy(v.gameObject);
        }
        _displayedReward.Clear();
		
        GameObject display = GameController.Instance.AssetBundleController.GetAssetInBundle<GameObject>(GameConstants.BUNDLE_SCREENS, "Cartouche_Resource");
		// Cartouches are laid out left to right, each placed the prefab width plus 20 units after
		// the previous one; with a 100-unit prefab they sit at x = 0, 120 and 240.
		int posBase = 0;
		int width = (int)((RectTransform)display.transform).rect.width;
		int spaceBetween = 20;
		foreach (CostAndReward r in _rewards)
		{
            GameObject temp = Instantiate(display);
			ResourcesCartouche cartouche = temp.GetComponent<ResourcesCartouche>();
			temp.transform.SetParent(RewardPanel,false);
			temp.transform.localScale = Vector3.one;
			temp.transform.localPosition = posBase * Vector3.right;
			posBase += width + spaceBetween;
			_displayedReward.Add(cartouche);
			cartouche.SetValue(r.type, r.amount,true, r.id);
		}
		// Only the first cost is shown as the price and currency icon, so the cost list must hold
		// at least one entry.
		PriceText.text = _costs[0].amount.ToString();
		PriceImage.texture = GameController.Instance.AssetBundleController.GetAssetInBundle<Texture>(GameConstants.BUNDLE_HUD,GameConstants.CURRENCY_ICON_STEM+CostAndReward.GetVirtualCurrencyCode(_costs[0]));
		
	}

	void OnEnable()
	{
		DataDisplay();
	}

	public void Close()
	{
		GetComponent<BaseScreenScript>().CloseScreen();
    }

    public void OnButtonTreeRockBreak()
    {
		// Conditions are checked again at press time instead of relying on what was shown when the
		// screen opened.
		if(_actionEdge != null && GameController.Instance.CheckConditions(_actionEdge.Value.conditions))
		{
	 	 	if (_playerData.HasCosts(_costs))
        	{
            	// The action is stamped with the server time in ticks, and null passes no
            	// alternative costs, unlike onConvert.
            	GameController.Instance.MapController.DoActionOnEntity((PlayerEntity)KaboomScene.Context, "CUT", TimeProvider.GetServersNow().Ticks, null);
            	Close();
        	}
        	else
        	{
            	// Without enough resources, the conversion screen receives the costs and onConvert
            	// as the callback that performs the cut with the costs it returns.
            	BaseScreenScript pConfirmation = GameController.Instance.ScreenManager.Goto(ScreenManager.LayerName.CONFIRMATION, "GlobeConversion");
            	PayToSaveTimeConvert globeConversionScript = pConfirmation.GetComponent<PayToSaveTimeConvert>();
            	globeConversionScript.SetCostToConvert(_costs, onConvert);
        	}
		}
    }
	
	ActionResult onConvert(List<CostAndReward> pAlternativeCosts)
	{
		ActionResult r = GameController.Instance.MapController.DoActionOnEntity((PlayerEntity)KaboomScene.Context, "CUT", TimeProvider.GetServersNow().Ticks, pAlternativeCosts);
		return r;
	}
}
