/*
 * Shows match rewards behind a chest. SetRewards stores the list. The first chest click spawns one
 * cartouche per reward that slides from the chest to a placeholder in RewardLayout, each starting
 * TimeBetweenEachReward after the previous one, and reveals the exit button. Disabling destroys
 * everything that was spawned.
 */
using System.Collections.Generic;
using BrareLix.Model;
using BrareLix.Controller;
using UnityEngine;
using UnityEngine.UI;
using BrareLix.Lang;

public class RewardScreenScript : MonoBehaviour
{
	public Image Chest;
	public Animator Animator;
	public RectTransform RewardLayout;
	public float TimeBetweenEachReward = 0.3f;
	public GameObject ExitButton;
	private List<CostAndReward> _rewards;
	private List<GameObject> _rewardsGameobject;
	/// <summary>
	/// Guards OnChestClick so rewards spawn only once per enable.
	/// </summary>
	private bool _isOpen;

	void Start ()
	{
		_rewardsGameobject = new List<GameObject>();
	}

	void OnEnable ()
	{
		if(ExitButton != null)
		{
			ExitButton.SetActive(false);
		}
		_isOpen = false;
	}

	void OnDisable ()
	{
		Dispose();
	}

	public void Dispose ()
	{
		_rewards = null;
		// Destroys both the reward cartouches and their layout placeholders.
		while(_rewardsGameobject.Count > 0)
		{
			GameObject go = _rewardsGameobject[0];
			_rewardsGameobject.RemoveAt(0);
			Destroy(go);
		}
	}

	public void SetRewards (List<CostAndReward> pRewards)
	{
		_rewards = pRewards;
	}

	public void OnChestClick ()
	{
		if(!_isOpen)
		{
			displayRewards();
			if(ExitButton != null)
			{
				ExitButton.SetActive(true);
			}
			_isOpen = true;
			Animator.SetTrigger("OnClick");
		}
	}

	private void displayRewards ()
	{
		if(_rewards != null)
		{
			float delay = 0;
			foreach(CostAndReward car in _rewards)
			{
				bool isBonus = car.type == CostAndRewardType.Bonus;
				GameObject reward = Instantiate(GameController.Instance.AssetBundleController.GetAssetInBundle<GameObject>("screens", isBonus ? "Cartouche_Reward_Bonus" : "Cartouche_Reward"));
				ResourcesCartouche rc = reward.GetComponent<ResourcesCartouche>();
				rc.SetValue(car.type, car.amount, true, car.id);

				if ( isBonus )
				{
					// Bonus text is the localized description, with the formatted amount inserted
					// as format argument {0}.
					rc.ResourceAmount.text = string.Format (
						LocalizationManager.ToLocalized (
							GameController.Instance.EntityDefinitionController.GetBonusDefinition ( car.id ).description_key ), rc.ResourceAmount.text ) ;
				}

				reward.GetComponent<Animator>().SetFloat("WaitDuration", delay);
				// A placeholder sized like the reward reserves its slot in RewardLayout; the
				// reward starts at the chest and slides to it.
				GameObject go = new GameObject();
				LayoutElement le = go.AddComponent<LayoutElement>();
				le.minHeight = (reward.transform as RectTransform).rect.height;
				le.minWidth = (reward.transform as RectTransform).rect.width;
				reward.transform.SetParent(Animator.transform, false);
				reward.transform.position = Chest.transform.position;
				reward.GetComponent<SmoothUILayoutElement>().Target = go.transform as RectTransform;
				reward.GetComponent<SmoothUILayoutElement>().RefreshPosition(false, delay);
				go.transform.SetParent(RewardLayout, false);
				_rewardsGameobject.Add(reward);
				_rewardsGameobject.Add(go);
				// With 0.3 s spacing, the third reward waits 0.6 s.
				delay += TimeBetweenEachReward;
			}
		}
	}
}
