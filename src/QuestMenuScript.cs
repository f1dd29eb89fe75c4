/*
 * Keeps a panel of quest cartouches in step with either the player's missions in progress or the
 * player's achievements, depending on showAchievements. refresh runs on enable and on each quest
 * or achievement change event. It diffs the shown cartouches against the list by Id, retires
 * cartouches whose mission is gone and spawns new ones from a bundle prefab, then refreshAll
 * updates every cartouche's data and position. A countdown to the next day boundary of the server
 * clock is shown while fewer than three entries are listed.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;
using BrareLix.Model;
using BrareLix.Core;
using BrareLix.Controller;

public class QuestMenuScript : MonoBehaviour
{
	private QuestsController _questController;
	private AssetBundleController _assetBundleController;
	/// <summary>
	/// Shown cartouches, matched to missions by MissionInProgress.Id; entries turn null once Unity
	/// destroys their objects, and refreshAll prunes them.
	/// </summary>
	private List<QuestCartouchScript> _questCartouches;
	/// <summary>
	/// Optional; when set and showAchievements is false, each cartouche gets an invisible twin here
	/// that holds its layout slot.
	/// </summary>
	public RectTransform LayoutPanel;
	public RectTransform Panel;
	public string BundleOfModel;
	public string PrefabNameOfModel;
	public bool showAchievements;
	public bool shouldAlternateBackground;
	public TimerCartouche TimerToNext;
    public Transform TimerOnLayout;

	void Awake ()
	{
		_assetBundleController = GameController.Instance.AssetBundleController;
		_questController = GameController.Instance.QuestController;
		// Subscriptions last from Awake to OnDestroy, so refresh also runs while disabled;
		// OnEnable refreshes again when shown.
		_questController.OnQuestsChanged += refresh;
		_questController.OnAchievementsChanged += refresh;
		_questCartouches = new List<QuestCartouchScript>();
	}

	void OnDestroy ()
	{
		_questController.OnQuestsChanged -= refresh;
		_questController.OnAchievementsChanged -= refresh;
	}

	void OnEnable ()
	{
		refresh();
	}

	private void refresh ()
	{
		List<MissionInProgress> dailyMission = showAchievements ? _questController.GetPlayerAchievement() : _questController.GetPlayerMissionsInProgress();
        if (TimerToNext != null)
        {
            // The timer is active only while the list has fewer than three entries.
            TimerToNext.gameObject.SetActive(dailyMission.Count < 3);
        }
        if (TimerOnLayout != null)
        {
            TimerOnLayout.gameObject.SetActive(dailyMission.Count < 3);
        }
		// Diff by Id, skipping destroyed cartouches: shown {1,2} against list {2,3} deletes the
		// cartouche for 1 and creates one for 3.
		List<QuestCartouchScript> questCartouchToDelete = _questCartouches.FindAll(q => q != null && dailyMission.Find(dm => dm.Id == q.MissionInProgress.Id) == null);
		List<MissionInProgress> questToCreate = dailyMission.FindAll(dm => _questCartouches.Find(q => q != null && q.MissionInProgress.Id == dm.Id) == null);

		foreach (QuestCartouchScript qcs in questCartouchToDelete)
		{
			Animator animator = qcs.GetComponent<Animator>();
			SmoothUILayoutElement suile = qcs.GetComponent<SmoothUILayoutElement>();
			// The layout twin goes first so the layout closes the gap; the cartouche then plays
			// its exit animation, or is destroyed at once if it has no Animator.
			if (suile.Target != null)
			{
				Destroy(suile.Target.gameObject);
				suile.Target = null;
			}
			if (animator != null)
			{
				animator.SetBool("IsOnScreen", false);
			}
			else
			{
				Destroy(qcs.gameObject);
			}
		}

		foreach (MissionInProgress mp in questToCreate)
		{
			GameObject prefab = _assetBundleController.GetAssetInBundle<GameObject>(BundleOfModel, PrefabNameOfModel);
			GameObject gameObject = Instantiate<GameObject>(prefab);
			gameObject.transform.SetParent(Panel, false);
			if (LayoutPanel != null && !showAchievements)
			{
				// The twin takes the layout slot while the visible copy is removed from layout,
				// starts at the twin's position, follows it through SmoothUILayoutElement.Target,
				// and sets IsOnScreen when the move ends.
				GameObject layoutCartouche = Instantiate<GameObject>(prefab);
				layoutCartouche.transform.SetParent(LayoutPanel, false);
				layoutCartouche.transform.SetAsLastSibling();
				gameObject.transform.SetAsLastSibling();
                // Keeps the timer after every cartouche in the layout.
                if (TimerOnLayout != null) TimerOnLayout.transform.SetAsLastSibling();
				gameObject.transform.localPosition = layoutCartouche.transform.localPosition;
				LayoutElement layoutElement = gameObject.GetComponent<LayoutElement>();
				if (layoutElement != null)
				{
					layoutElement.enabled = false;
				}
				gameObject.GetComponent<SmoothUILayoutElement>().Target = layoutCartouche.transform as RectTransform;
				gameObject.GetComponent<SmoothUILayoutElement>().OnEndTranslate += delegate() {
					gameObject.GetComponent<Animator>().SetBool("IsOnScreen", true);
				};
			}
			QuestCartouchScript qcs = gameObject.GetComponent<QuestCartouchScript>();
			_questCartouches.Add(qcs);
			qcs.SetMissionInProgress(mp);
		}
		refreshAll();
	}

	private void refreshAll ()
	{
		_questCartouches.RemoveAll(qc => qc == null);
		// Alternates per entry: in achievement mode, entries 0, 2, 4 keep their background Image
		// and entries 1, 3, 5 lose it.
		bool shouldDisplay = false;
		foreach (QuestCartouchScript qcs in _questCartouches)
		{
			List<MissionInProgress> dailyMission = showAchievements ? _questController.GetPlayerAchievement() : _questController.GetPlayerMissionsInProgress();
			// A cartouche still playing its exit animation no longer has a listed mission, so Find
			// gives it null.
			qcs.SetMissionInProgress(dailyMission.Find(m => m.Id == qcs.MissionInProgress.Id));
			if(!showAchievements)
			{
				qcs.GetComponent<SmoothUILayoutElement>().RefreshPosition(false, 0f);
			}
			else
			{
				qcs.GetComponent<Image>().enabled = !shouldDisplay;
			}
			shouldDisplay = !shouldDisplay;
		}
		if(!showAchievements)
		{
			if (TimerToNext != null && TimerToNext.gameObject.GetActive() && TimerOnLayout != null)
			{
				// Removing before adding leaves exactly one onTimerEndTranslate handler however
				// often refreshAll runs.
				TimerToNext.GetComponent<SmoothUILayoutElement>().OnEndTranslate -= onTimerEndTranslate;
				TimerToNext.GetComponent<SmoothUILayoutElement>().OnEndTranslate += onTimerEndTranslate;
				TimerToNext.GetComponent<SmoothUILayoutElement>().RefreshPosition(false, 0f);
			}
		}
	}

	private void onTimerEndTranslate ()
	{
		TimerToNext.GetComponent<Animator>().SetBool("IsOnScreen", true);
	}

    void Update ()
    {
        if (TimerToNext != null && TimerToNext.gameObject.GetActive())
        {
            long currentTime = TimeProvider.GetServersNow().Ticks;
            // Integer division floors to whole days. If now is 18:00, then days+1 lands on the
            // next midnight, leaving 6 h, which is 21600 seconds after the division below.
            long ticksToNextQuest = (((currentTime / TimeSpan.TicksPerDay) + 1) * TimeSpan.TicksPerDay) - currentTime;
            TimerToNext.SetTimer(ticksToNextQuest / TimeSpan.TicksPerSecond);
        }
    }
}
