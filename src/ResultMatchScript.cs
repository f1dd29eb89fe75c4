/*
 * Runs the end-of-match screen. SetAnimationData stores the rewards, updates the win streak,
 * computes star totals before and after, primes star triggers and sets animator parameters. The
 * next Update plays the win or lose jingle and starts the trophy animator. StartStarsAnimations
 * later plays the star change that matches the stored DeltaRank.
 */
using System.Collections.Generic;
using BrareLix.Controller;
using BrareLix.Model;
using UnityEngine;
using UnityEngine.UI;

public class ResultMatchScript : MonoBehaviour
{
	public RewardScreenScript RewardScreen;
	public RankAnimationScript RankBeforeAnimation;
	public RankAnimationScript RankAfterAnimation;
	public bool HasWon { get; set; }
	public bool IsFriendlyDuel { get; set; }
	public Animator TropheeAnimator;
	public Animator RankAnimator;
	public Animator ChestAnimator;
	/// <summary>
	/// Set by SetAnimationData and consumed by the next Update, so startAnimations runs once per
	/// call.
	/// </summary>
	private bool _isInitialized = false;
	
	void Update ()
	{
		if(_isInitialized)
		{
			startAnimations();
			_isInitialized = false;
		}
	}

	public void SetAnimationData (bool isWinner, List<CostAndReward> pRewards)
	{
		var context = SingletonMonoBehaviour<FightView>.Instance.Context;
		HasWon = isWinner;
		RewardScreen.SetRewards(pRewards);
		TropheeAnimator.SetBool("Won", isWinner);
		int rankBefore = context.RankBeforeBattle;
		// A win adds one star; a loss removes one only above 10. A loss at 11 gives 10, and a loss
		// at 10 stays at 10.
		int rankAfter = HasWon ? context.RankBeforeBattle + 1 : context.RankBeforeBattle > 10 ? context.RankBeforeBattle - 1 : context.RankBeforeBattle;
	
		if(HasWon)
		{
			GameController.Instance.PlayerData.PlayerStats.WIN_STREAK ++;
		}
		else
		{
			GameController.Instance.PlayerData.PlayerStats.WIN_STREAK = 0;
		}
		int maxRank = GameController.Instance.DataController.MaxRank;
		RankBeforeAnimation.SetRank(rankBefore);
		RankAfterAnimation.SetRank(rankAfter);
		// Totals past MaxRank count as rank 0 when computing the change.
		int afterRank = rankAfter > maxRank ? 0 : GameController.Instance.DataController.GetRankFromStars(RankAfterAnimation.TotalStar);
		int beforeRank = rankBefore > maxRank ? 0 : GameController.Instance.DataController.GetRankFromStars(RankBeforeAnimation.TotalStar);
		int deltaRank = afterRank - beforeRank;
		if (deltaRank == 0)
		{
			if(RankBeforeAnimation.TotalStar > RankAfterAnimation.TotalStar)
			{
				// Same rank with fewer stars, for example ActiveStar 3 before and 2 after:
				// TriggerStarsAnimation(2, -1) primes star 2 to disappear.
				RankAfterAnimation.TriggerStarsAnimation(RankBeforeAnimation.ActiveStar - 1, RankAfterAnimation.ActiveStar - RankBeforeAnimation.ActiveStar);
			}
			else if(RankBeforeAnimation.TotalStar < RankAfterAnimation.TotalStar)
			{
				RankAfterAnimation.TriggerStarsAnimation(RankBeforeAnimation.ActiveStar, RankAfterAnimation.ActiveStar - RankBeforeAnimation.ActiveStar);
			}
		}
		else if (deltaRank < 0)
		{
			RankAfterAnimation.TriggerStarsAnimation(0, RankAfterAnimation.ActiveStar);
		}
		else
		{
			// The negative count primes stars from MaxStar-1 downward to disappear.
			RankAfterAnimation.TriggerStarsAnimation(RankAfterAnimation.MaxStar - 1, RankAfterAnimation.ActiveStar - RankAfterAnimation.MaxStar);
		}
		RankAnimator.SetInteger("DeltaRank", deltaRank);
        // The chest is won only on a victory outside a friendly duel.
        ChestAnimator.SetBool("HasWon", isWinner && !IsFriendlyDuel);
        RankAnimator.SetBool("IsDuel", IsFriendlyDuel);
		_isInitialized = true;
	}

	private void startAnimations ()
	{
		SoundController soundController = SingletonMonoBehaviour<SoundController>.Instance;
		soundController.Stop("Music");
		if(HasWon)
		{
			soundController.Play("Boomiz Jingle Win", "Fx");
		}
		else
		{
			soundController.Play("Boomiz Jingle Lose", "Fx");
		}
		TropheeAnimator.SetTrigger("Ready");
	}

	public void StartStarsAnimations ()
	{
		// Read back from the animator, so SetAnimationData must have run first.
		int deltaRank = RankAnimator.GetInteger("DeltaRank");
		if(RankAfterAnimation.TotalStar > GameController.Instance.DataController.MaxRank)
		{
			// Past MaxRank there are no stars; counting down from zero fires StarsDisplayed at
			// once.
			RankAfterAnimation.OnStarFinishedAnimation();
		}
		else if (deltaRank == 0)
		{
			if (RankAfterAnimation.TotalStar < RankBeforeAnimation.TotalStar)
			{
				RankAfterAnimation.HideStars(RankBeforeAnimation.ActiveStar - 1, RankBeforeAnimation.ActiveStar - RankAfterAnimation.ActiveStar);
			}
			else if(RankAfterAnimation.TotalStar > RankBeforeAnimation.TotalStar)
			{
				RankAfterAnimation.DisplayStars(RankAfterAnimation.ActiveStar - 1, RankAfterAnimation.ActiveStar - RankBeforeAnimation.ActiveStar);
			}
			else
			{
				RankAfterAnimation.OnStarFinishedAnimation();
			}
		}
		else if (deltaRank < 0)
		{
			RankAfterAnimation.DisplayStars(0, RankAfterAnimation.ActiveStar);
		}
		else
		{
			RankAfterAnimation.HideStars(RankAfterAnimation.MaxStar - 1, RankAfterAnimation.MaxStar - RankAfterAnimation.ActiveStar);
		}
		
	}

    public void OnButtonExitFightPressed()
    {
        NewFightTransitionScreen.NextDestination = NewFightTransitionScreen.TransitionDestination.CityMap;
        GameController.Instance.ScreenManager.Goto(ScreenManager.LayerName.DOORS, "FightEntryDoors", false, new ScreenManager.LayerName[1]);
    }
}
