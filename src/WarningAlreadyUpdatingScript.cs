/*
 * Prices and performs an instant finish of the timed action the context entity is running: a
 * missile upgrade, a power upgrade, or otherwise a building's own timed action. Each time the
 * popup is enabled, setEntity turns the remaining server time into a hard currency price after
 * bonuses, shows it on the rush button, and binds the matching rush method to a delegate.
 * OnButtonRush later calls that delegate with the stored cost; on success it sends analytics,
 * plays a sound and closes, otherwise it opens the shop.
 */
using System;
using UnityEngine;
using BrareLix.Controller;
using BrareLix.Model;
using BrareLix.Tools;
using BrareLix.Core;

public class WarningAlreadyUpdatingScript : MonoBehaviour {

	private DoRushDelegate doRush;
	public ResourcesCartouche buttonRush;
	private PlayerEntity _playerEntity;
	private ConvertLinearEquation _ConvertResource;
	private CostAndReward _cost;
	private BaseScreenScript _screenScript;

	public GameObject PromoGlobes;

	public UnityEngine.UI.Text GlobeCost;

	void Awake()
	{
		// Close and the shop redirect both rely on this component, so a missing one fails at load
		// instead of on the first button press.
		_screenScript = gameObject.GetComponent<BaseScreenScript>();

		if( _screenScript == null )
		{
			throw new System.Exception("[WarningAlreadyUpdatingScript] This object is supposed to have a BaseScreenScript attached");
		}

		// Unity runs Awake before the first OnEnable, so the conversion data is loaded before
		// setEntity first prices a rush.
		_ConvertResource = Singleton<GameController>.Instance.ConvertLinearResource;
		_ConvertResource.LoadConversionRessources();
	}
	
	void OnEnable(){
		// Pricing again on every enable keeps the cost current, because the remaining time keeps
		// shrinking while the popup is hidden.
		setEntity( (PlayerEntity)KaboomScene.Context );
	}
	
	private void setEntity( PlayerEntity pPlayerEntity )
	{
		_playerEntity = pPlayerEntity;

		if( pPlayerEntity == null ) return;
		
		EntityDefinitionModel entityDefinition = Singleton<GameController>.Instance.EntityDefinitionController.GetGameDefinition(_playerEntity.gameDefinitionId);;
		EntityDefinitionNode node = entityDefinition.FindNodeOrEntry( (n) => (n.Id == _playerEntity.currentNode) );
		EntityAction currentTimeAction = node.GetTimeAction();
		if( currentTimeAction == null ) return;

		int HC = 0;

		PlayerData data = Singleton<GameController>.Instance.PlayerData;

		// For a missile upgrade the duration comes from the upgrade data of the missile being
		// upgraded, not from the node's own delay.
		if( currentTimeAction.actionType == ActionType.DynamicTime && currentTimeAction.actionId == "UPGRADING_BOOMY")
		{
			Debug.Log("UPGRADING BOOMY");
			MissileDefinition missileDef = Singleton<GameController>.Instance.FightEntityController.GetFightEntityDefinition<MissileDefinition>(data.MissileData.Upgrading);
			UpgradeData upgradeData = Singleton<GameController>.Instance.FightEntityController.GetFightEntityUpgradeDataForCurrentLevel(data, missileDef);
			long delay = upgradeData.UpgradeTimeSec * TimeSpan.TicksPerSecond;
			
			// Remaining ticks are the full duration minus the ticks elapsed since the entity's
			// timestamp; a 3600 s upgrade started 1200 s ago leaves 2400 s to price.
			long timeLeft = delay - ( TimeProvider.GetServersNow().Ticks - _playerEntity.timestamp );
			
			// Ticks are divided back to whole seconds before conversion, and the bonus adjustment
			// is applied to the converted amount.
			HC = Singleton<GameController>.Instance.PlayerData.Bonuses.CalculateHCWithBonus(_ConvertResource.ConvertResource( (int)(timeLeft/TimeSpan.TicksPerSecond), "HC to time", "Buildings"));
		}
		else if( currentTimeAction.actionType == ActionType.DynamicTime && currentTimeAction.actionId == "UPGRADING_POWER")
		{
			Debug.Log("UPGRADING POWER");
			PowerDefinition powerDef = Singleton<GameController>.Instance.FightEntityController.GetFightEntityDefinition<PowerDefinition>(data.PowerData.Upgrading);
			UpgradeData upgradeData = Singleton<GameController>.Instance.FightEntityController.GetFightEntityUpgradeDataForCurrentLevel(data, powerDef);
			
			long delay = upgradeData.UpgradeTimeSec;

			long timeLeft = delay * TimeSpan.TicksPerSecond - ( TimeProvider.GetServersNow().Ticks - _playerEntity.timestamp );

			HC = Singleton<GameController>.Instance.PlayerData.Bonuses.CalculateHCWithBonus(_ConvertResource.ConvertResource( (int)(timeLeft/TimeSpan.TicksPerSecond), "HC to time", "Buildings"));
		}
		else
		{	
			Debug.Log("UPGRADING BUILDING");
			EntityDefinitionModel entityDef = Singleton<GameController>.Instance.EntityDefinitionController.GetGameDefinition(_playerEntity.gameDefinitionId);;
			EntityDefinitionNode nodeFound = entityDef.FindNodeOrEntry( (n) => (n.Id == _playerEntity.currentNode) );
			EntityAction deliverytimeAction = nodeFound.GetTimeAction();
			// With no timed action nothing is priced, so the popup keeps whatever cost and
			// delegate it already held.
			if( deliverytimeAction == null ) {
				return;
			}
	
			long delay = deliverytimeAction.delay * TimeSpan.TicksPerSecond;
			long timeLeft = delay - ( TimeProvider.GetServersNow().Ticks - _playerEntity.timestamp );
	
			HC = Singleton<GameController>.Instance.PlayerData.Bonuses.CalculateHCWithBonus(_ConvertResource.ConvertResource( (int)(timeLeft/TimeSpan.TicksPerSecond), "HC to time", "Buildings"));
		}
		
		_cost = new CostAndReward();
		_cost.amount = HC;
		_cost.type = CostAndRewardType.HardCurrency;
		
		bool hasCost = data.HasCost(_cost);
		
		buttonRush.SetValue( _cost.type, _cost.amount, hasCost, _cost.id);
		
		//Reinit the delegate
		doRush = null;
		
		// The delegate is cleared just above because this method runs on every enable; adding with
		// += onto the old value would chain several rushes into one call.
		if( currentTimeAction.actionType == ActionType.DynamicTime && currentTimeAction.actionId == "UPGRADING_BOOMY")
		{
			doRush += rushBoomyUpgrade;
		}
		else if( currentTimeAction.actionType == ActionType.DynamicTime && currentTimeAction.actionId == "UPGRADING_POWER")
		{
			doRush += rushPowerUpgrade;
		}
		else
		{
			doRush += rushBuilding;
		}

		BonusDisplay();
	}

	/// <summary>
	/// While the BonusHCReduced timed bonus exists, the promo badge is shown and the price turns
	/// green; otherwise both are reset.
	/// </summary>
	public void BonusDisplay()
	{
		if(Singleton<GameController>.Instance.PlayerData.Bonuses.GetTimedBonusWithId("BonusHCReduced") != null)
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
		_screenScript.CloseScreen();
	}

	public void OnButtonRush()
	{
		ActionResult result = doRush();

		// Only a completed finish is sent to analytics; any other result leads to the shop
		// instead.
		if( result == ActionResult.ok )
		{
			
			AnalyticsUtils.SendHCUsedEvent(new System.Collections.Generic.List<CostAndReward>() {_cost}, new string[]{"action","accelerate_time","entity",AnalyticsUtils.GetEntitySelectedAnalyticsID() } );

			SingletonMonoBehaviour<SoundController>.Instance.Play ("building_upgrade_over", "Notification");
			Close();
		}
		else
		{
			//Open the shop menu - Ajoute du hard currency
			//Close the popup
			if( _screenScript.CurrentLayer != ScreenManager.LayerName.POPUP ) {
				// The popup is closed only when it is not on the POPUP layer, and the shop screen
				// is opened either way.
				Close();
			}
			
			Singleton<GameController>.Instance.ScreenManager.Goto(ScreenManager.LayerName.SCREENS, "Shop");
		}
	}
	
	private ActionResult rushPowerUpgrade()
	{
		FightEntityController fightController = Singleton<GameController>.Instance.FightEntityController;
		PlayerData data = Singleton<GameController>.Instance.PlayerData;
		
		// The power being upgraded is looked up from player data and finished at the current
		// server time with the stored cost.
		IUpgradable powerInventoryItem = fightController.GetPlayerPower(data, data.PowerData.Upgrading);
		
		return Singleton<GameController>.Instance.MapController.FinishUpgrade(powerInventoryItem, TimeProvider.GetServersNow().Ticks, _cost.ToList());
	}
	
	private ActionResult rushBoomyUpgrade()
	{
		FightEntityController fightController = Singleton<GameController>.Instance.FightEntityController;
		PlayerData data = Singleton<GameController>.Instance.PlayerData;
		
		IUpgradable missileInventoryItem = fightController.GetPlayerMissile(data, data.MissileData.Upgrading);
		
		return Singleton<GameController>.Instance.MapController.FinishUpgrade(missileInventoryItem, TimeProvider.GetServersNow().Ticks, _cost.ToList());
	}
	
	private ActionResult rushBuilding()
	{
		return Singleton<GameController>.Instance.MapController.FinishUpgrade(_playerEntity, TimeProvider.GetServersNow().Ticks, _cost.ToList());
	}
	
	private delegate ActionResult DoRushDelegate();
}
