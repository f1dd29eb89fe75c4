/*
 * Confirms an instant upgrade paid in hard currency. SetCosts must run before OnButtonRush,
 * because the stored _costs are what get charged. OnButtonRush starts the upgrade on the context
 * entity, completes it at once, and then closes. If the player cannot pay, it sends the player to
 * the shop instead.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using BrareLix.Controller;
using BrareLix.Core;
using BrareLix.Model;

public class ValidateInstantUpgrade : MonoBehaviour
{
    public Button buttonRush;

    public ResourcesCartouche CostButton;

    List<CostAndReward> _costs;

    public GameObject PromoGlobes; //Holder d'icone
    public Text GlobeCost; 

    public void SetCosts(List<CostAndReward> pCosts)
    {
        // A null or empty list leaves the earlier costs and display unchanged.
        if (pCosts == null || pCosts.Count == 0)
            return;

        _costs = pCosts;
        CostAndReward hc = _costs.Find(c => c.type == CostAndRewardType.HardCurrency);

        // Only the hard-currency entry is shown, and it is flagged by whether the player can
        // afford it.
        CostButton.SetValue(hc.type, hc.amount, GameController.Instance.PlayerData.HasCost(hc), hc.id);

        BonusDisplay();
		
	}

    public void BonusDisplay()
    {
        // An active timed bonus with this id shows the promo marker and turns the cost text green.
        if (GameController.Instance.PlayerData.Bonuses.GetTimedBonusWithId("BonusHCReduced") != null) //Si le joueur à un bonus
        {
            PromoGlobes.SetActive(true);
            GlobeCost.color = Color.green;
        }
        else
        {
            PromoGlobes.SetActive(false);
            GlobeCost.color = Color.white;
        }
    }
	
    public void Close()
    {
        gameObject.GetComponent<BaseScreenScript>().
                       CloseScreen(ScreenManager.LayerName.SCREENS, ScreenManager.LayerName.SUBSCREENS);
    }

    //on the ok button
    public void OnButtonRush()
    {
        if (KaboomScene.Context == null)
        {
            CustomDebug.LogError("[Confirm Instant Payment] Failed because KaboomScene.ContextPlayerEntity is null");
            return;
        }

        ActionResult result = GameController.Instance.MapController.UpgradeEntity(KaboomScene.Context, TimeProvider.GetServersNow().Ticks, _costs);

        if (result == ActionResult.ok)
        {
            // Completion is passed only CostAndReward.Free, because the real costs went to
            // UpgradeEntity.
            GameController.Instance.MapController.FinishUpgrade(
                KaboomScene.Context, TimeProvider.GetServersNow().Ticks, new List<CostAndReward>() { CostAndReward.Free });

            SingletonMonoBehaviour<SoundController>.Instance.Play(KaboomScene.Context.GetUpgradeOverSound(), "Notification");

            AnalyticsUtils.SendHCUsedEvent(_costs, 
                                           "action", "instant_upgrade", 
                                           "entity", AnalyticsUtils.GetEntitySelectedAnalyticsID());

            Close();
        }
        else if (result == ActionResult.cannot_pay_for_action)
        {
            // Any other result leaves the dialog open.
            Close();
            GameController.Instance.ScreenManager.Goto(ScreenManager.LayerName.SCREENS, "Shop", false);
        }
    }
}
