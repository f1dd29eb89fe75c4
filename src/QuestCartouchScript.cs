/*
 * Shows one mission in progress: it looks up the mission by id in the quest controller and picks
 * the first objective that is neither in progress nor completed. That objective's name,
 * description, progress, reward and validation state go to whichever UI fields are assigned, and
 * earlier objectives light gold stars. The cancel and validate buttons hand the stored mission
 * back to the quest controller.
 */
using BrareLix.Controller;
using BrareLix.Core;
using BrareLix.Lang;
using BrareLix.Model;
using UnityEngine;
using UnityEngine.UI;

public class QuestCartouchScript : MonoBehaviour {
	public MissionInProgress MissionInProgress { get; private set; }
	public Text NameMission;
	public Text DescriptionMission; 
	public Text QuantityReward;
	public Text Progression;
	public Image RewardIcone;
	public Image ProgressBar;
	public Image CheckedImage;
	public Image[] StarDisplay;
	public Button ButtonValid;
	public Button ChangeQuest;

	private QuestsController _questController;
	private PlayerData _playerData;

	private void Awake() {
		_questController = GameController.Instance.QuestController;
		_playerData = GameController.Instance.PlayerData;
		//		Set value into corresonding text.
		ButtonValid.GetComponentInChildren<Text>().text = ButtonValid.GetComponentInChildren<Text>().text.ToLocalized();
	}
	
    public void SetMissionInProgress(MissionInProgress pMissionInProgress) {
        // A null or unknown mission leaves both the display and MissionInProgress unchanged.
        if (pMissionInProgress == null || !_questController.AllMissions.ContainsKey(pMissionInProgress.Id)) {
            return;
        }

        var _assetBundleController = GameController.Instance.AssetBundleController;

        MissionInProgress = pMissionInProgress;

		Mission mission = _questController.AllMissions[pMissionInProgress.Id];

		var i = 0;
		// Each objective before the first one in progress or completed gets a gold star, as far as
		// StarDisplay reaches: [Validated, Validated, InProgress] lights stars 0 and 1 and stops
		// with i at 2.
		for (i = 0; i < pMissionInProgress.objectives.Count; i++) {
			var objectiveProgress = pMissionInProgress.objectives[i];
			if (objectiveProgress.Status == MissionProgressStatus.InProgress || objectiveProgress.Status == MissionProgressStatus.Completed) { break; }

			if (i < StarDisplay.Length) {
				StarDisplay[i].sprite = _assetBundleController.GetAssetInBundle<Sprite>("hud", "Star_Gold");
			}
		}
		// If no objective stopped the loop, i equals the count and steps back to show the last
		// objective.
		if (i == pMissionInProgress.objectives.Count) {
			i--;
		}
		
		ObjectiveInProgress objectiveInProgress = pMissionInProgress.objectives[i];
		// The same index reads the mission's objectives and rewards, so they are kept in the same
		// order as the progress objectives.
		Objective objective = mission.Objectives[i];
		CostAndReward reward = mission.rewards[i];

		// The quest change button shows in god mode or when the last cancel day is before the
		// current server day, allowing one cancel per server day.
		if (ChangeQuest != null) { ChangeQuest.gameObject.SetActive(PlayerData.IsGodMode || _playerData.DayCancelQuest < TimeProvider.GetServerDay()); }
		if (NameMission != null) { NameMission.text = ("$" + mission.Name).ToLocalized(); }
		if (DescriptionMission != null) { DescriptionMission.text = ("$" + mission.ObjectiveToLocalize).ToLocalized(); }
		// The amounts are cast to float, so 3 of 10 gives 0.3 rather than an integer 0.
		if (ProgressBar != null) { ProgressBar.fillAmount = (float)objectiveInProgress.Amount / (float)objective.Amount; }
		if (Progression != null) { Progression.text = string.Format("{0} / {1}", objectiveInProgress.Amount.ToString("N0", LocalizationManager.CultureInfo), objective.Amount.ToString("N0", LocalizationManager.CultureInfo)); }

		if (RewardIcone != null) { 
			RewardIcone.sprite =_assetBundleController.GetAssetInBundle<Sprite>("hud", 
                "Currency_Icon_" + CostAndReward.GetVirtualCurrencyCode(reward)); 
			// Reward icon and quantity hide once the objective is validated; the validate button
			// shows only when completed, and the check mark only when validated.
			RewardIcone.gameObject.SetActive(!(objectiveInProgress.Status == MissionProgressStatus.Validated)); 
		}
		if (QuantityReward != null) { QuantityReward.text = "x " + reward.amount; QuantityReward.gameObject.SetActive(!(objectiveInProgress.Status == MissionProgressStatus.Validated)); }

		if (ButtonValid != null) { ButtonValid.gameObject.SetActive(objectiveInProgress.Status == MissionProgressStatus.Completed); }
		if (CheckedImage != null) { CheckedImage.gameObject.SetActive(objectiveInProgress.Status == MissionProgressStatus.Validated); CheckedImage.rectTransform.anchoredPosition = new Vector2(CheckedImage.rectTransform.anchoredPosition.x, 0); }
	}

	public void OnCancelButton() {
		_questController.CancelMission(MissionInProgress);
	}

	public void OnValidateButton() {
		// This cartouche's position is passed through the main camera's ScreenToWorldPoint before
		// going to the quest controller.
		_questController.ValidateMission(MissionInProgress, Camera.main.ScreenToWorldPoint(transform.position));
	}
}
