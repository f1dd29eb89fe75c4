/*
 * Animates a rank badge's star row after a match. SetRank must run first: it sets TotalStar,
 * ActiveStar and MaxStar from DataController and hides unused slots. DisplayStars and HideStars
 * store how many star animations are pending and trigger each star with a delay that grows with
 * its index. OnStarFinishedAnimation counts that number down and fires StarsDisplayed on the panel
 * once it reaches zero. TriggerStarsAnimation primes stars with appear or disappear triggers.
 */
using UnityEngine;
using UnityEngine.UI;
using BrareLix.Model;
using BrareLix.Controller;

public class RankAnimationScript : MonoBehaviour
{
	public GameObject[] StarBackgrounds;
	public GameObject[] Stars;
	public Animator PanelRankAnimator;
	public Text RankOverMax;
	public Image Icon;
	public Text TextRank;
	public float DurationBetweenEachStars = 0.3f; // in seconds
	public int ActiveStar { get; private set; }
	public int MaxStar { get; private set; }
	public int TotalStar { get; private set; }
	/// <summary>
	/// Pending star animations; StarsDisplayed fires when this drops to zero or below.
	/// </summary>
	private int _nbStarsToAnimate = 0;

	public void DisplayStars (int pStarIndex, int pNbStarsToDisplay)
	{
		_nbStarsToAnimate = pNbStarsToDisplay;
		// With nothing to animate, the countdown finishes at once so the panel still receives
		// StarsDisplayed.
		if(_nbStarsToAnimate <= 0)
		{
			OnStarFinishedAnimation();
		}
		for(int i = pStarIndex; i < MaxStar; i++)
		{
			// With pStarIndex 2, count 2 and MaxStar 5, stars 2 and 3 animate with waits of 0.6 s
			// and 0.9 s, and star 4 is hidden.
			bool shouldDeploy = i < pNbStarsToDisplay + pStarIndex;
			Stars[i].SetActive(shouldDeploy);
            if (!shouldDeploy)
            {
                continue;
            }
			Animator animStar = Stars[i].GetComponent<Animator>();
			animStar.SetTrigger("PlayAnim");
			animStar.SetFloat("WaitDuration", (float)i * DurationBetweenEachStars);
		}
	}

	public void HideStars (int pStarIndex, int pNbStarsToHide)
	{
		_nbStarsToAnimate = pNbStarsToHide;
		if(_nbStarsToAnimate <= 0)
		{
			OnStarFinishedAnimation();
		}
		// With MaxStar 5, pStarIndex 3 and count 2, i runs 4, 3, 2: star 4 is hidden, and stars 3
		// and 2 animate.
		for(int i = MaxStar - 1; i > pStarIndex - pNbStarsToHide; i--)
		{
			bool shouldDeploy = i <= pStarIndex;
			Stars[i].SetActive(shouldDeploy);
			if (!shouldDeploy)
			{
				continue;
			}
			Animator animStar = Stars[i].GetComponent<Animator>();
			animStar.SetTrigger("PlayAnim");
			animStar.SetFloat("WaitDuration", (float)i * DurationBetweenEachStars);
		}
	}

	public void DeactivateStarsFrom(int pIndex)
	{
		for (int i = pIndex; i < Stars.Length; i++)
		{
			Stars[i].SetActive(false);
		}
	}
	
	public void OnStarFinishedAnimation()
	{
		_nbStarsToAnimate --;
		if(_nbStarsToAnimate <= 0)
		{
			PanelRankAnimator.SetTrigger("StarsDisplayed");
		}
	}

	public void SetRank (int pStar)
	{
		TotalStar = pStar;

		DataController dataController = GameController.Instance.DataController;
		RankedDataModel rankData = dataController.GetDataRankFromStars(TotalStar);
		ActiveStar = dataController.GetStarActive(TotalStar);
		MaxStar = rankData.Stars;
		// Past MaxRank, only the surplus is shown: 103 stars against MaxRank 100 shows "3", and
		// the loop below hides every slot from 0.
		if(pStar > dataController.MaxRank)
		{
			RankOverMax.transform.parent.gameObject.SetActive(true);
			RankOverMax.text = (pStar - dataController.MaxRank).ToString();
		}
		else
		{
			RankOverMax.transform.parent.gameObject.SetActive(false);
		}
		for(int i = pStar > dataController.MaxRank ? 0 : MaxStar; i < StarBackgrounds.Length; i++)
		{
			StarBackgrounds[i].SetActive(false);
			Stars[i].SetActive(false);
		}
		// Slots within MaxStar but beyond ActiveStar start hidden.
		DeactivateStarsFrom(ActiveStar);
		Icon.sprite = GameController.Instance.AssetBundleController.GetAssetInBundle<Sprite>("hud", rankData.Icon);
		if(TextRank != null)
		{
			TextRank.text = rankData.Rank.ToString();
		}
	}

	public void TriggerStarsAnimation (int pIndex, int pNbStarsToTrigger)
	{
		bool isAppear = pNbStarsToTrigger > 0;
		if(isAppear)
		{
			for(int i = pIndex; i < pIndex + pNbStarsToTrigger; i++)
			{
				Stars[i].GetComponent<Animator>().SetTrigger("IsAppear");
			}
		}
		else
		{
			// A negative count means disappearing from pIndex downward: pIndex 4 with -2
			// reactivates stars 4 and 3 and triggers IsDisappear on both.
			pNbStarsToTrigger *= -1;
			for(int i = pIndex; i > pIndex - pNbStarsToTrigger; i--)
			{
				Stars[i].SetActive(true);
				Stars[i].GetComponent<Animator>().SetTrigger("IsDisappear");
			}
		}
	}
}
