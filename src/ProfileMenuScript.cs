/*
 * Profile screen: each time it is enabled it refreshes the current and best rank cartouches from
 * player stats. Two tab buttons swap between the achievement panel and the quest panel, toggling
 * the matching active and inactive tab graphics, and a settings button opens the settings screen.
 */
using UnityEngine;
using UnityEngine.UI;
using BrareLix.Model;
using BrareLix.Error;
using BrareLix.Controller;

public class ProfileMenuScript : MonoBehaviour {
	public GameObject AchievementTabActive;
	public GameObject AchievementTabDesactive;
	public GameObject StandingTabActive;
	public GameObject StandingTabDesactive;
    public GameObject AchievementPanel;
	public GameObject QuestPanel;

	public RankCartouche Rank;
	public RankCartouche BestRank;


	/// <summary>
	/// Runs on each enable rather than once, so the ranks are reread every time the menu is shown.
	/// </summary>
	private void OnEnable () {
		SetRankProfile();
		SetBestRankProfile();
	}

	private void SetBestRankProfile() {
		int bestRank = GameController.Instance.PlayerData.PlayerStats.BEST_RANK;
		BestRank.SetRank(bestRank);
	}

	private void SetRankProfile() {
		int rank = GameController.Instance.PlayerData.PlayerStats.RANK;
		Rank.SetRank(rank);
	}

	public void OnAchievementButtonPressed(){
		// SWAP button
		AchievementTabActive.SetActive(true);
		AchievementTabDesactive.SetActive(false);

		// SWAP panel
		AchievementPanel.SetActive(true);
		// The standing tab is paired with QuestPanel, so choosing achievements hides the quests
		// and shows the standing tab as inactive.
		StandingTabActive.SetActive(false);
		StandingTabDesactive.SetActive(true);

		QuestPanel.SetActive(false);
	}

	public void OnStandingButtonPressed(){
		// SWAP button
		AchievementTabActive.SetActive(false);
		AchievementTabDesactive.SetActive(true);

		// SWAP panel
		AchievementPanel.SetActive(false);
		StandingTabActive.SetActive(true);
		StandingTabDesactive.SetActive(false);

		QuestPanel.SetActive(true);
	}

	public void OnSettingsButtonPressed(){
		GameController.Instance.ScreenManager.Goto(ScreenManager.LayerName.SCREENS, "SettingsMenu");
	}
}
