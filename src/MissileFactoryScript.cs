/*
 * Factory variant of the missile menu. Its equipped row shows the production queue from the
 * player's missile data. Clicking an available missile queues one for production, clicking a
 * queued stack removes one, and a rush button pays to finish production. Every queue change is
 * followed by starting or rescheduling the local notification keyed by the factory's id and
 * current node, and then by a Refresh(true) that rebuilds the row. When the player cannot pay, the
 * missile name is kept in _currentMissileName, and the conversion screen calls onConvert back to
 * retry with the converted payment.
 */
using BrareLix.Controller;
using BrareLix.Model;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MissileFactoryScript : MissileMenuScript
{
	/// <summary>
	/// Shows the rush cost; its amount is set on each Refresh.
	/// </summary>
	public AmountNotifictionDisplay RushProdButton;
	public Text RemainingTime;

	protected GameObject _missileConstructObject = null;
	/// <summary>
	/// Read by the rush button, so a Refresh must have run before that button can be pressed.
	/// </summary>
	private CostAndReward _resourceCost = null;

	/// <summary>
	/// Missile waiting for a payment conversion. It is set just before the conversion screen opens
	/// and read back by onConvert.
	/// </summary>
	private string _currentMissileName = "";

	public void OnButtonAcceleredMissileCreationPressed()
	{
		// An amount of 0 means there is nothing to rush. When the queue is empty, Refresh stores a
		// new CostAndReward here.
		if (_resourceCost.amount == 0)
		{
			return;
		}

		if (_missileController.RushProduction(_resourceCost))
		{
			AnalyticsUtils.SendHCUsedEvent(new List<CostAndReward>(){_resourceCost}, "action", "accelerate_time", "entity", AnalyticsUtils.GetEntitySelectedAnalyticsID());
			Refresh(true);
			// The rushed production is finished, so the pending completion notification is
			// cancelled. Its id, factory id + "_" + current node, is read after the rush.
			string notificationID = _missileController.MissileFactory.id + "_" + _missileController.MissileFactory.currentNode;
			Singleton<GameController>.Instance.NotificationController.CancelNotification(notificationID);
		}
		else
		{
			Singleton<GameController>.Instance.ScreenManager.GotoScreen("Shop", true);
		}
	}

	protected override void Refresh(bool pShouldRecreateList)
	{
		// The rush cost is computed only when something is queued. A head entry whose count has
		// reached 0 is dropped, and this forces the row to be rebuilt even if the caller asked
		// only for an update.
		List<MissileInProgress> missileList = GetListOfEquippedMissile();
		if (missileList.Count != 0)
		{
			_resourceCost = _missileController.GetRushProductionCost();
			if (missileList[0].number == 0)
			{
				missileList.RemoveAt(0);
				pShouldRecreateList = true;
			}
		}
		else 
		{
			_resourceCost = new CostAndReward();
		}

		RushProdButton.SetAmount(_resourceCost.amount);
		base.Refresh(pShouldRecreateList);
	}

	protected override void ResizeSelectionView(int xPos, int yPos)
	{
		// The base resizes vertically with the absolute value of yPos. The factory queue grows
		// horizontally instead, so only xPos is used here.
		SelectionViewEquipped.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, xPos);
	}

	protected override GameObject CreateMissileCartouche(string pName)
	{
		GameObject newCartouche = base.CreateMissileCartouche(pName);
		if (newCartouche != null)
		{
			// Switches the new cartouche to production data. The click handler that queues the
			// missile is added by the base.
			newCartouche.GetComponent<BoomizCartouche>().DisplayProductionData();
		}
		return newCartouche;
	}

	protected override void RefreshMissilesInfos()
	{
		base.RefreshMissilesInfos();
		// Runs after the base RefreshInfo, so the production data replaces the generic info on
		// every available cartouche.
		this._availableMissiles.ForEach(delegate(GameObject go)
		{
			var cartouche = go.GetComponent<BoomizCartouche>();
			cartouche.DisplayProductionData();
		});
	}

	protected override void ClearEquippedMissileDisplay()
	{
		// This CreateEquippedMissileDisplay creates no background slots or padlock dialog, so only
		// the cartouches need to be destroyed.
		foreach (var missile in _selectedMissiles)
		{
			Destroy(missile);
		}
		_selectedMissiles.Clear();
	}

	protected override void OnRemoveMissilePressed(int pIndex)
	{
		// Removal is blocked while a tutorial overlay is on screen.
		if (Singleton<GameController>.Instance.ScreenManager.onScreenTutorial_internal != null)
		{
			return;
		}

		// pIndex is the cartouche's position in the displayed row, captured when the row was
		// built.
		ActionResult actionResult = _missileController.DecrementStackProductionAt(pIndex);
		if (actionResult == ActionResult.success)
		{
			Refresh(true);
		}
		else
		{
			// The failure key is the result name prefixed with "$". The last flag is true only for
			// unknown_entity.
			ScreenManager.ShowSimpleDialog("$cannot_do_action", "$" + actionResult, actionResult == ActionResult.unknown_entity);
		}

		// Sadly the factory building updates don't work with a simple refresh since they do more than 
		// update the value, the production restart (notification rescheduling and prestige refund since already payed)
		modifMissileFactoryNotification();
	}

	protected override void OnAddMissilePressed(string pName)
	{
		// An optional selection hook can veto the click by returning false.
		if (OnBoomizSelection_Internal != null && !OnBoomizSelection_Internal(pName))
		{
			return;
		}

		// The second argument is false here and true in onConvert, after a payment conversion.
		ActionResult actionResult = _missileController.IncrementStackProductionOf(pName, false);
		if (actionResult == ActionResult.success)
		{
			/*
			 * PROD BUG WORKAROUND: start the production if it has no started already
			 */ 
			// Get the building production details
			EntityDefinitionModel entityDef = Singleton<GameController>.Instance.EntityDefinitionController.GetGameDefinition(_missileController.MissileFactory.gameDefinitionId);
			// Finds the factory's current definition node and its outgoing edge whose action is
			// PRODUCE, if there is one.
			EntityDefinitionNode production_InProgressNode = entityDef.FindNodeOrEntry(n => n.Id == _missileController.MissileFactory.currentNode);
			EntityDefinitionEdge countdownEdge = production_InProgressNode.Edges.Find(e => e.Value.actionId == "PRODUCE");
			// We only need to call the produce action if nothing is produced right now. Calling it in parallel would restart the production from scratches
			if (countdownEdge != null)
			{
				// Starts production and schedules its notification. The id is built after the
				// action, so it uses the node reached by PRODUCE.
				Singleton<GameController>.Instance.MapController.DoActionOnEntity(_missileController.MissileFactory, "PRODUCE");
				scheduleMissileFactoryNotification();
			}
			else
			{
				// Production is already running, but the queue length changed, so the notification
				// is cancelled and rescheduled from the new duration.
				modifMissileFactoryNotification();
			}
			/*
			 * END WORKAROUND
			 */ 

			Refresh(true);
		}
		else if (actionResult == ActionResult.cannot_store_resources)
		{
			// Each known failure gets its own response; any result not listed here falls through
			// with no feedback.
			ScreenManager.ShowSimpleDialog("$no_more_room_title", "$no_more_room_description", false);
		}
		else if (actionResult == ActionResult.cannot_pay_for_action)
		{
			// Opens the conversion screen with the missile's full build cost. When the player
			// accepts, onConvert runs with the name stored here.
			GameObject subScreen = Singleton<GameController>.Instance.ScreenManager.GotoScreen("GlobeConversion", true);
			PayToSaveTimeConvert converter = subScreen.GetComponent<PayToSaveTimeConvert>();
			List<CostAndReward> allCost = _missileController.GetMissileCostToBuild(pName);
			_currentMissileName = pName;
			converter.SetCostToConvert(allCost, onConvert);
		}
		else if (actionResult == ActionResult.unknown_entity)
		{
			ScreenManager.ShowSimpleDialog("$cannot_do_action", "$" + actionResult, true);
		}
	}

	private ActionResult onConvert(List<CostAndReward> pAlternativeCosts)
	{
		// Returns to the factory screen first, then retries queueing with the conversion flag set.
		// The same production start logic as in OnAddMissilePressed follows.
		Singleton<GameController>.Instance.ScreenManager.GotoScreen("BoomizMenuFactory", false);
		ActionResult result = _missileController.IncrementStackProductionOf(_currentMissileName, true);

		if (result == ActionResult.success)
		{
			/*
			 * PROD BUG WORKAROUND: start the production if it has no started already
			 */
			// Get the building production details
			EntityDefinitionModel entityDef = Singleton<GameController>.Instance.EntityDefinitionController.GetGameDefinition(_missileController.MissileFactory.gameDefinitionId);
			EntityDefinitionNode production_InProgressNode = entityDef.FindNodeOrEntry(n => n.Id == _missileController.MissileFactory.currentNode);
			EntityDefinitionEdge countdownEdge = production_InProgressNode.Edges.Find(e => e.Value.actionId == "PRODUCE");
			// We only need to call the produce action if nothing is produced right now. Calling it in parallel would restart the production from scratches
			if (countdownEdge != null)
			{
				Singleton<GameController>.Instance.MapController.DoActionOnEntity(_missileController.MissileFactory, "PRODUCE");
				scheduleMissileFactoryNotification();
			}
			else
			{
				modifMissileFactoryNotification();
			}
			/*
			 * END WORKAROUND
			 */ 

			Refresh(true);
		}

		// The result is handed back to the conversion screen on failure as well as on success.
		return result;
	}

	private void scheduleMissileFactoryNotification()
	{
		// Schedules without cancelling first, so it is only called right after PRODUCE has started
		// a new production.
		long productionTime = _missileController.GetProductionDuration(); // time till next missile is completed
		string notificationID = _missileController.MissileFactory.id + "_" + _missileController.MissileFactory.currentNode;
		Singleton<GameController>.Instance.NotificationController.ScheduleLocalNotification(notificationID, "$notification_missile_production_done".ToLocalized(), productionTime);
	}

	private void modifMissileFactoryNotification()
	{
		long productionTime = _missileController.GetProductionDuration(); // time till next missile is completed
		// Uses the same id format as the rush and schedule paths, so all three address one
		// notification per factory and node.
		string notificationID = _missileController.MissileFactory.id + "_" + _missileController.MissileFactory.currentNode;
		Singleton<GameController>.Instance.NotificationController.CancelNotification(notificationID);// cancel the older notifcation (if exist)

		// prevent the double missile production but allow cancel notif for long time productions
		if (productionTime > 0)
		{
			// add a notification
			Singleton<GameController>.Instance.NotificationController.ScheduleLocalNotification(notificationID, "$notification_missile_production_done".ToLocalized(), productionTime);
		}
	}

	/// <summary>
	/// Returns the player's production queue. Only its first entry gets a completion time in
	/// CreateEquippedMissileDisplay.
	/// </summary>
	protected override List<MissileInProgress> GetListOfEquippedMissile()
	{
		return Singleton<GameController>.Instance.PlayerData.MissileData.Production.Missiles;
	}

	/// <summary>
	/// Production timestamp in ticks; it is the base for the first stack's completion time.
	/// </summary>
	protected override long GetTimestamp()
	{
		return Singleton<GameController>.Instance.PlayerData.MissileData.Production.TimeStamp;
	}

	protected override void CreateEquippedMissileDisplay()
	{
		// Builds only the cartouches, with no empty or locked slots behind them.
		List<MissileInProgress> missileList = GetListOfEquippedMissile();

		foreach (MissileInProgress data in missileList)
		{
			GameObject missile = CreateEquipedMissile(data.name);
			if (missile != null)
			{
				// index counts the cartouches already shown, so it equals the queue position only
				// while every earlier entry found its thumbnail. It is a fresh local on each
				// iteration, so each click handler keeps its own value.
				int index = _selectedMissiles.Count;
				MissileDefinition def = _missileController.GetMissileDefinition(data.name);

				if (index == 0)
				{
					int missileLevel = Singleton<GameController>.Instance.PlayerData.MissileData.GetMissileUpgradeLvl(data.name);
					// Completion time of the whole first stack: timestamp + count × build seconds
					// at the missile's level × ticks per second, where level 1 reads entry 0. For
					// example, 3 missiles at 60 s each give the timestamp plus 180 seconds' worth
					// of ticks.
					long finalTimeStamp = GetTimestamp() + (data.number * (def.MissileProductionData[missileLevel - 1].BuildTimeSec * GameConstants.NbOfTicksInOneSecond));
					BoomizStack stack = missile.GetComponent<BoomizStack>();
					if (stack != null)
					{
						stack.SetMissileDefinition(def, finalTimeStamp, data.number);
					}
				}
				else
				{
					// Later stacks get no completion time, only their count.
					missile.GetComponent<BoomizStack>().SetMissileDefinition(def, 0, data.number);
				}

				missile.GetComponent<Button>().onClick.AddListener(() =>
				{
					OnRemoveMissilePressed(index);
				});
				_selectedMissiles.Add(missile);
			}
		}
	}

	protected override string getLockedStringInfo()
	{
		// The factory shows no text in the padlock dialog.
		return string.Empty;
	}
}
