/*
 * One row of the friend list, showing a player's name, level and rank icon, plus an action button
 * whose label and extra elements depend on the row's status. SetFriendStatus replaces any earlier
 * click handler with the given callback, so using a row again for another status does not stack
 * handlers. Showing and hiding the row are driven through Animator parameters. OnDestroy runs the
 * OnDestroyDelegate subscribers once and then clears them.
 */
using System;
using BrareLix.Controller;
using BrareLix.Model;
using BrareLix.Lang;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class FriendItemScript : MonoBehaviour
{
    public enum FriendStatus
    {
        SEARCHED,
        WAITING_FOR_RESPONSE,
        FRIEND,
        SOCIAL_NETWORK
    }

    public string PlayFabID;
	
    public Text Name;
	
    public Text Level;
	
    public Image Rank;

    public Button InteractBtn;

    public Button DeleteBtn;

	public Image BackgroundFriendRequest;

	public Animator Anim;

    public FriendStatus Status { get; private set; }

    /// <summary>
    /// Backing field for OnDestroyDelegate; its subscribers are run and then dropped when the row
    /// is destroyed.
    /// </summary>
    private Action _onDestroyDelegate_Internal;
    public event Action OnDestroyDelegate
    {
        add
        {
            this._onDestroyDelegate_Internal += value;
        }
        remove
        {
            this._onDestroyDelegate_Internal -= value;
        }
    }

	#region METHODS
	public void SetDescription(string pName, int pRank, int pLevel, FriendStatus pStatus, UnityAction pOnButtonClickedCallback)
	{
		this.SetDescription(pName, pRank, pLevel);
        this.SetFriendStatus(pStatus, pOnButtonClickedCallback);
	}
    public void SetDescription(string pName, int pRank, int pLevel)
	{
		this.Name.text = pName;
        this.Level.text = pLevel.ToString();

        // The star count is turned into a rank, which selects the rank data whose Icon names the
        // sprite in the hud bundle.
        int lRank = 0;
        lRank = Singleton<GameController>.Instance.DataController.GetRankFromStars(pRank);

        RankedDataModel lPlayerDataRank = Singleton<GameController>.Instance.DataController.GetCurrentDataRank(lRank);
        Sprite lAssetRank = Singleton<GameController>.Instance.AssetBundleController.GetAssetInBundle<Sprite>("hud", lPlayerDataRank.Icon);
        this.Rank.sprite = lAssetRank;
	}
    public void SetFriendStatus(FriendStatus pStatus, UnityAction pOnButtonClickedCallback)
    {
        switch(pStatus)
        {
            case FriendStatus.FRIEND:
                this.InteractBtn.GetComponentInChildren<Text>().text = "$fight_friend".ToLocalized() ;
				this.BackgroundFriendRequest.gameObject.SetActive(false);
				break;
			case FriendStatus.SEARCHED:
                this.InteractBtn.GetComponentInChildren<Text>().text = "$add_friend".ToLocalized() ;
				this.BackgroundFriendRequest.gameObject.SetActive(true);
				break;
			case FriendStatus.WAITING_FOR_RESPONSE:
                this.InteractBtn.GetComponentInChildren<Text>().text = "$waiting_friend_response".ToLocalized() ;
				this.BackgroundFriendRequest.gameObject.SetActive (true);
			break;
			// Social network rows hide level, rank and delete, and no other case here shows them
			// again, so a row reused after this status keeps them hidden.
			case FriendStatus.SOCIAL_NETWORK:
                this.InteractBtn.GetComponentInChildren<Text>().text = "$invite_friend".ToLocalized() ;
				this.BackgroundFriendRequest.gameObject.SetActive(false);
				this.Level.transform.parent.gameObject.SetActive(false);
				this.Rank.gameObject.SetActive(false);
				this.DeleteBtn.gameObject.SetActive(false);
				break;
			default:
				break;
        }

        this.Status = pStatus;
        // Clearing first means only the latest callback runs; a null callback leaves the button
        // with no listener.
        this.InteractBtn.onClick.RemoveAllListeners();
        if(pOnButtonClickedCallback != null)
            this.InteractBtn.onClick.AddListener(pOnButtonClickedCallback);
    }
	public void PopAnimation(float pTimeBeforePop)
	{
		// Starts the pop only when the row is not already on screen, so the delay from an earlier
		// call is kept.
		if (this.Anim != null && this.Anim.GetBool("IsOnScreen") == false)
		{
			this.Anim.SetFloat("DurationBeforeAppear", pTimeBeforePop);
			this.Anim.SetBool("IsOnScreen", true);
		}
	}
	public void HideAnimation()
	{
		if (this.Anim != null)
		{
			this.Anim.SetBool("IsOnScreen", false);
		}
	}
	#endregion

    #region UNITY_METHODS

    private void OnDestroy()
    {
        // Listeners are cleared after the call, so neither the event nor the button keeps
        // references once the row is gone.
        if (this._onDestroyDelegate_Internal != null)
        {
            this._onDestroyDelegate_Internal();
        }

        this._onDestroyDelegate_Internal = null;
        this.InteractBtn.onClick.RemoveAllListeners();
    }

    #endregion
}
