/*
 * Base for the friend menus: it keeps the cartouche list, builds cartouches from friend statistics
 * and lays them out. Each cartouche sits under PanelDisplay, while an invisible placeholder of the
 * same size sits under PanelLayout. The cartouche's SmoothUILayoutElement follows that
 * placeholder, so ordering and removal act on the placeholder. Subclasses override the button,
 * search and server-removal hooks, whose base versions do nothing. Awake runs Init once to set up
 * the controllers and the list.
 */
using BrareLix.Controller;
using BrareLix.Lang;
using PlayFab.ClientModels;
using PlayFab;
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections.Generic;
using System.Linq;

public class FriendMenuScript : MonoBehaviour
{
  #region ConstFields

  /// <summary>
  /// One cap serves two uses: the number of IDs joined into one stats request and the friend-limit
  /// check.
  /// </summary>
  public const int MAX_NUMBER_FRIEND = 20;

  #endregion
  #region PublicAttributes

  public RectTransform PanelLayout;
  public RectTransform PanelDisplay;

  public Text InputName;
  public float  WaitDurationBetweenEachItem = 0.05f;
  public ErrorTextScript ErrorText;

  public PopupScript PopupConfirm;

  public LoadingTextScript LoadingText;

  #endregion

  #region PrivateAttributes

  /// <summary>
  /// Prefab component loaded from the "hud" bundle on first use and cloned for every cartouche.
  /// </summary>
  FriendItemScript _modelFriend;
  /// <summary>
  /// Cartouches shown in the list, not counting the search result.
  /// </summary>
  protected List<FriendItemScript> _cartouches;
  protected FriendItemScript _friendSearchItem;
  protected BaseSocialController _socialController;
  protected NetworkController _networkController;
  protected string _lastSearch;
  protected bool isInit;
  /// <summary>
  /// FriendListLastRefresh value at the last rebuild; it starts at the DateTime default.
  /// </summary>
  protected DateTime _lastRefresh;

  #endregion

  #region MonoBehavior Methods

  protected virtual void Awake()
  {
    if (!isInit)
      Init();
  }
	
  #endregion

  #region CommonMethods

  private void Init()
  {
    // The guard keeps a second call from replacing _cartouches, which would lose track of the
    // items already shown.
    if (isInit)
      return;
    
    _socialController = BrareLix.Controller.Singleton<GameController>.Instance.MainSocialController;
    _networkController = BrareLix.Controller.Singleton<GameController>.Instance.NetworkController;

    _cartouches = new List<FriendItemScript> ();

    isInit = true;
  }

  protected void enableLoadingText(bool pEnable, bool pIsLoading, string pText = "")
  {
    // An empty pText keeps the current text, so callers can hide or show the label without
    // changing it.
    if (!string.IsNullOrEmpty (pText)) {
      LoadingText.Text.text = pText;
    }

    LoadingText.gameObject.SetActive (pEnable);
    LoadingText.IsLoading = pIsLoading;
  }

  public virtual void OnButtonRefresh()
  {
  }
    

  #endregion

  protected void initAnimation()
  {
    // Example: with 0.05 s spacing, the first three animated cartouches get delays 0, 0.05 and
    // 0.10; cartouches without an Animator are skipped and take no step.
    float buttonWaitDuration = 0f;

    foreach (FriendItemScript cartouche in _cartouches) {

      Animator animCartouche = cartouche.GetComponent<Animator> ();

      if (animCartouche == null)
        continue;
      
      animCartouche.SetFloat ("DurationBeforeAppear", buttonWaitDuration);
      animCartouche.SetBool ("IsOnScreen", true);
      buttonWaitDuration += WaitDurationBetweenEachItem;
    }
  }



  #region Cartoueche Methods

  /// Creates a cartouche and add it to the list.
  protected virtual FriendItemScript addFriendItem(StatsFriend pStats, FriendItemScript.FriendStatus pStatus, float pWaitDuration = 0f)
  {
    FriendItemScript item = createFriendItem(pStats, pStatus);

    // SEARCHED items stay out of _cartouches; callers track them separately.
    if (pStatus != FriendItemScript.FriendStatus.SEARCHED)
      _cartouches.Add(item);

    return item;
  }

  protected virtual FriendItemScript createFriendItem(StatsFriend pInfo, FriendItemScript.FriendStatus pStatus)
  {
    if (_modelFriend == null)
    {

      GameObject modelFriend = BrareLix.Controller.Singleton<GameController>.Instance.AssetBundleController.GetAssetInBundle<GameObject>("hud", "FriendItem");
      _modelFriend = modelFriend.GetComponent<FriendItemScript>();
    }

    FriendItemScript friend = Instantiate(_modelFriend);
    friend.PlayFabID = pInfo.PlayFabId;

    updateCartoucheDescription (friend, pInfo);

    // Both handlers close over this cartouche, so the virtual hooks receive the item that was
    // pressed.
    friend.SetFriendStatus(pStatus, () => onCartoucheButtonPressed(friend));
    friend.DeleteBtn.onClick.AddListener(() => onCartoucheCrossButtonPressed(friend));

    // Get the rectTransform attribute and Prepare a layout element for that cartouche
    GameObject item = createLayoutElementWithPreferedSize(friend.GetComponent<RectTransform>().sizeDelta);

    //Set the item as its target
    SmoothUILayoutElement sulg = friend.GetComponent<SmoothUILayoutElement>();
    sulg.Target = item.transform as RectTransform;

    //When the position of the item is reached, play the pop animation
    sulg.OnEndTranslateOnce += () =>
    {
      friend.PopAnimation (0f);
    };

    return friend;
  }

  protected void updateCartoucheDescription(FriendItemScript pCartouche, StatsFriend pStats)
  {
    // Statistics are looked up by name, and a missing "Rank" or "Xp" entry gives 0; a present Xp
    // value is passed through DataController.GetLevelFrom before use.
    List<StatFriendValue> statsList = new List<StatFriendValue> (pStats.Statistics);

    //Level
    StatFriendValue statLevel = statsList.Find (v => v.StatisticName == "Rank");
    int level = statLevel != null ? statLevel.Value : 0;

    //Xp
    StatFriendValue statXp = statsList.Find (v => v.StatisticName == "Xp");
    int xp = statXp != null ? BrareLix.Controller.Singleton<GameController>.Instance.DataController.GetLevelFrom (statXp.Value) : 0;

    string name = pStats.TitleDisplayName;

    pCartouche.SetDescription(name, level, xp);
  }

  protected void putCartoucheInView(FriendItemScript pFriend, int pIndex = -1)
  {
    // Sert a savoir si c'est la premiere recherche qui a échouée, enlever le text "Pas de résultat"
    enableLoadingText (false, false);

    // The placeholder is split from the cartouche: the visual goes under PanelDisplay and the
    // placeholder under PanelLayout, both with worldPositionStays false.
    RectTransform prepanelLayoutRT = pFriend.GetComponent<SmoothUILayoutElement> ().Target;

    pFriend.transform.SetParent (PanelDisplay, false);
    prepanelLayoutRT.SetParent (PanelLayout, false);


    //If pIndex is egal to -1, the index is automatically computed
    if (pIndex < 0) {

      FriendItemScript.FriendStatus tag = pFriend.Status;
      switch(tag)
      {
        case FriendItemScript.FriendStatus.SEARCHED:
          // A search result moves to the top; other statuses leave the placeholder as the last
          // child, where SetParent put it.
          prepanelLayoutRT.SetAsFirstSibling();
          break;
      }
    }
  }

  #endregion

  #region ButtonAction

  // Virtual parce que pas le même comportement pour demandes, amis et search
  protected virtual void onCartoucheButtonPressed(FriendItemScript pCartouche) { }
  protected virtual void onCartoucheCrossButtonPressed(FriendItemScript pCartouche) { }

  public virtual void OnSearchUserPressed()
  {
  }

  #endregion

  #region Deletion of a cartouche

  /// <summary>
  /// La partie qui supprime un player en ligne, si il a été supprimé.
  /// </summary>

  protected void AskForRemovingFriend(FriendItemScript pFriend)
  {
    PopupConfirm.gameObject.SetActive (true);
    // The confirm handler is replaced on each call, so only the cartouche asked about last is
    // removed, and that removal also goes to the server.
    PopupConfirm.OnConfirmButtonPressed = () => {
      RemoveCartouche (pFriend, true);
      PopupConfirm.gameObject.SetActive (false);
    };

    PopupConfirm.OnCancelButtonPressed = () => PopupConfirm.gameObject.SetActive (false);
  }

  public virtual void RemoveCartouche(FriendItemScript pFriend, bool pRemoveOnServer, bool pForceDestroy = false)
  {
    if (pRemoveOnServer) {
      // The server call runs before local cleanup, using the cartouche's PlayFabID.
      removeFromServer (pFriend.PlayFabID);
    }

    // Gérer suppression dans la liste de la cartouche en question
    if (_cartouches.Contains (pFriend))
      _cartouches.Remove (pFriend);

    // Déclencher la destruction du placeholder
    Destroy (pFriend.GetComponent<SmoothUILayoutElement> ().Target.gameObject);

    // Si pas destruction forcée, appeler
    if(pForceDestroy == false)
    {
      pFriend.HideAnimation();
    }
    else // Déclenchement manuel destruction élément
    {
      Destroy(pFriend.gameObject);
    }
    // Refaire l'affichage de la liste
    if(_cartouches.Count > 0)
    {
      refreshPosition(false);
    }
    else
    {
      enableLoadingText(true, false, LocalizationManager.ToLocalized("$nothing_to_display"));
    }

  }

  /// <summary>
  /// The base class removes nothing remotely; subclasses send the matching server call.
  /// </summary>
  protected virtual void removeFromServer(string pPlayfabID)
  {
    
  }

  #endregion

  /// <summary>
  /// Moves the search item and every cartouche toward their placeholders, either instantly or
  /// smoothly, then shows the empty text or replays the staggered appear animation.
  /// </summary>
  protected void refreshPosition(bool pIsInstant)
  {
    if (_friendSearchItem != null) {
      _friendSearchItem.GetComponent<SmoothUILayoutElement> ().RefreshPosition (pIsInstant);
    }

    foreach (FriendItemScript friend in _cartouches) {
      SmoothUILayoutElement prelayout = friend.GetComponent<SmoothUILayoutElement> ();
      prelayout.RefreshPosition (pIsInstant);
    }

    if (_cartouches.Count == 0) {
      enableLoadingText (true, false, LocalizationManager.ToLocalized ("$nothing_to_display"));
    } else {
      initAnimation ();
    }
  }

  protected void searchInCartouches(string pSubstring)
  {
    _lastSearch = pSubstring;
    // Case-sensitive substring match on the shown name; _lastSearch is stored even when nothing
    // matches.
    List<FriendItemScript> items = _cartouches.FindAll (c => c.Name.text.Contains (pSubstring) == true);
    
    // If nothing, display no result
    if (items.Count == 0) {
      ErrorText.ErrorText.text = LocalizationManager.ToLocalized ("$no_user_found");
      ErrorText.StartDisplay ();

      return;
    }

    // Sorted by where the match starts; example: searching "an" puts "Dan" (index 1) before
    // "Logan" (index 3).
    items.Sort (delegate (FriendItemScript a, FriendItemScript b) {
      return a.Name.text.IndexOf(pSubstring) - b.Name.text.IndexOf(pSubstring);
    });

    for (int it = 0; it < items.Count; ++it) {
      // Matching placeholders take sibling indexes 0 to n-1 and move to the top; non-matching ones
      // stay below in their earlier order.
      items [it].GetComponent<SmoothUILayoutElement>().Target.SetSiblingIndex (it);
    }

    refreshPosition (false);
  }

  #region LayoutElementStaticFunctions

  //Create a game object with a layout element that contains the preferred size
  private GameObject createLayoutElementWithPreferedSize(Vector2 pSize)
  {
    GameObject go = new GameObject();

    LayoutElement layout = go.AddComponent<LayoutElement>();

    layout.preferredWidth = pSize.x;
    layout.preferredHeight = pSize.y;

    return go;
  }

  #endregion
}
