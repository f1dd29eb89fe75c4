/*
 * Drives the main map HUD: the gauges, the player name and XP bar, the notification counters, the
 * loading indicator and the menu buttons. Start looks up the HUD child panels, subscribes to
 * events from the game controllers and stays idle until player data is initialized. From then on,
 * events from those controllers update the gauges, counters and XP animation. Screen open and
 * close events from the ScreenManager decide which panels show through Display's UIMask flags, and
 * OnDestroy removes each subscription that Start made.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BrareLix.Controller;
using BrareLix.Model;
using UnityEngine;
using UnityEngine.UI;

public class MainUIScript : SingletonMonoBehaviour<MainUIScript>
{
	//Tableau des boutons de missions a enregistrer
	public List<Button> RegistredButtonForMission;
	
	private PlayerData _playerData;

	public Gauge NukeNSodaGauge;
	public Gauge HardCurrencyGauge;
	public Gauge RedBarGauge;
	public Gauge BlueFizzGauge;
	public GameObject LoadingFeedbackObject;

	public Button GodButton;

	private Transform _fightUI;
	private Transform _userUI;
	private Transform _resourceUI;
	private Transform _buildUI;
	private Transform _bonusesUI;

	public Text PlayerNameText;
	private Text _playerXpText;
	private GameObject _profileButton;

	private string _typeCurrency;
	/// <summary>
	/// Index of the resource panel whose info window is open, or -1 when none is open;
	/// OnRessourceButtonPressed uses it to toggle.
	/// </summary>
	private int _windowCurrencyActif = -1;
	public GameObject ProfileButton;
	public Image XpImage;
	private int _playerLevel;
	/// <summary>
	/// Set by onPlayerInitialized; until then Update does nothing, so the gauges are not read
	/// before player data exists.
	/// </summary>
	private bool _isDataReady = false;
	private float _xpPercent;
	private Image _xpBarImage;

	public MapPastille AchievementNotification;
	public MapPastille QuestNotification;
	public MapPastille BuildingNotification;
	public MapPastille FriendNotification;

	/// <summary>
	/// Holds the BlueFizz gauge's active state as of the last layout; Update compares it with the
	/// live state to detect a change.
	/// </summary>
	private bool _gaugeAreSet = false;
	/// <summary>
	/// Level-ups still waiting for their fill animation and LevelUp screen; UpdateXP uses one per
	/// run.
	/// </summary>
	private int _gainedLevel = 0;

	private ScreenManager _screenManager;
	private QuestsController _questController;
	private MapController _mapController;
	private NetworkCalls _networkCalls;
	public GameObject _cheatPanel;

	/// <summary>
	/// False when the map is entered behind the doors of a fight: the HUD then starts hidden and shows
	/// at the next screen change.
	/// </summary>
	public static bool IsNeedToDisplayUI = true;

	/// <summary>
	/// Child panels are looked up by name first, because Display and the pastille updates below
	/// rely on them.
	/// </summary>
	void Start()
	{
		_fightUI = transform.FindChild("Attack");
		_buildUI = transform.FindChild("Build");
		_userUI = transform.FindChild("User");
		_resourceUI = transform.FindChild("Currencies");
		_bonusesUI = transform.FindChild("BonusesPanel");

		_screenManager = GameController.Instance.ScreenManager;
		_screenManager.OnScreenOpened += onScreenOpened;
		_screenManager.OnScreenClosed += onScreenClosed;

		Transform profileButtonTransform = _userUI.FindChild("ProfileButton");
		_profileButton = profileButtonTransform.gameObject;
		var texts = _profileButton.GetComponentsInChildren<Text>();

		foreach(var item in texts)
		{
			if(item.gameObject.name == "playerName")
			{
				PlayerNameText = item;
			}
		    else if(item.gameObject.name == "xpText")
		    {
		        _playerXpText = item;
		    }
		}

		_playerData = GameController.Instance.PlayerData;
		_playerData.OnPlayerNameChanged += onPlayerNameChanged;
		_playerData.OnXpChanged += onPlayerXPChanged;
		_playerData.OnVirtualCurrencyChanged += OnVirtualCurrencyInitialized;

		_mapController = GameController.Instance.MapController;
		_mapController.OnEntityRecolt += OnRecolt;

		_questController = GameController.Instance.QuestController;
		_questController.OnQuestRecolt += PopResourcesFrom;

		_xpBarImage = XpImage;

		// If player data is not ready yet, setup finishes later through the
		// OnAllPlayerDataInitialized event; otherwise it runs now.
		if(!_playerData.IsInit)
		{
			Debug.Log("[UI] Waiting for player initialization");
			_playerData.OnAllPlayerDataInitialized += onPlayerInitialized;
		}
		else
		{
			Debug.Log("[UI] Player initialized");
			onPlayerInitialized();
		}

		if(GodButton != null)
		{
			Destroy(GodButton.gameObject);
			Destroy(_cheatPanel);
		}

		_networkCalls = GameController.Instance.NetworkController.NetworkCalls;
		_networkCalls.OnNetworkBusy += ShowLoadingFeedback;
		_networkCalls.OnNetworkIdle += HideLoadingFeedback;

		// Busy and idle events fire only on changes, so the indicator is set once here to match
		// the current network state.
		if(_networkCalls.IsBusy)
		{
			ShowLoadingFeedback();
		}
		else
		{
			HideLoadingFeedback();
		}

		SingletonMonoBehaviour<MapView>.Instance.OnMapRebuilt += updateBuildingPastille;
		GameController.Instance.MapController.OnEntityUpdate += onEntityUpdated;
		GameController.Instance.NotificationController.OnPushNotificationsUpdated += updateFriendPastille;
		_questController.OnQuestsChanged += onMissionChanged;
		_questController.OnAchievementsChanged += onAchievementChanged;

		updateQuestAndAchievementPastille();

		// Shows the panels that the screen already open wants; the check below can then hide them
		// all for a fight entry.
		BaseScreenScript currentScreen = Singleton<GameController>.Instance.ScreenManager.GetCurrent(ScreenManager.LayerName.SCREENS);
		if(currentScreen != null)
		{
			Display(currentScreen.uiToShow);
		}

		if(!IsNeedToDisplayUI)
		{
			Display(UIMask.Nothing);
			IsNeedToDisplayUI = true;
		}
	}

	/// <summary>
	/// Counts up while the player is not on the profile screen; the full recount in
	/// updateQuestAndAchievementPastille replaces this count later.
	/// </summary>
	void onAchievementChanged()
	{
		if(_screenManager.GetCurrentName(ScreenManager.LayerName.SCREENS) != "ProfilMenu")
		{
			AchievementNotification.Increment();
		}
	}

	void onMissionChanged()
	{
		if(_screenManager.GetCurrentName(ScreenManager.LayerName.SCREENS) != "Quest_Menu")
		{
			QuestNotification.Increment();
		}
	}

	void onEntityUpdated(EntityActionArgs pEntityActionArgs)
	{
		updateBuildingPastille();
	}

	/// <summary>
	/// Missions missing from AllMissions are skipped. An achievement adds one for each Completed
	/// objective: two Completed objectives and one of any other status add 2. A quest adds one when
	/// no objective is Unavailable, and TrueForAll returns true on an empty list, so a quest with
	/// no objectives counts too.
	/// </summary>
	private void updateQuestAndAchievementPastille()
	{
		int nbQuestAvailable = 0;
		int nbAchievementAvailable = 0;
		foreach(MissionInProgress missionInProgress in _playerData.MissionsInProgress.PlayerMissions)
		{
			if (!_questController.AllMissions.ContainsKey(missionInProgress.Id))
			{
				continue;
			}

			Mission mission = _questController.AllMissions[missionInProgress.Id];
			if(mission.IsAchievement)
			{
				nbAchievementAvailable += missionInProgress.objectives.Count(o=>o.Status == MissionProgressStatus.Completed);
			}
			else
			{
				if(missionInProgress.objectives.TrueForAll(o=>o.Status != MissionProgressStatus.Unavailable))
				{
					nbQuestAvailable++;
				}
			}
		}

		if (AchievementNotification != null)
		{
			AchievementNotification.SetValue(nbAchievementAvailable);
		}
		if (QuestNotification != null)
		{
			QuestNotification.SetValue(nbQuestAvailable);
		}
	}

	private void updateBuildingPastille()
	{
		BuildingNotification.SetValue(GameController.Instance.ShopController.CountBuildingAvailable());
	}

	private void updateFriendPastille()
	{
		FriendNotification.SetValue(GameController.Instance.NotificationController.GetPushNotificationRequests(NotificationType.friendship).Count);
	}

	/// <summary>
	/// If no screen remains, or the closed one is still current, the full HUD comes back with
	/// Bonuses; otherwise the remaining screen's mask applies. The name checks below use the screen
	/// that is current after the close.
	/// </summary>
	private void onScreenClosed(BaseScreenScript pScene)
	{
		BaseScreenScript currentScreen = _screenManager.GetCurrent(ScreenManager.LayerName.SCREENS);
		if(currentScreen == null || currentScreen == pScene)
		{
			Display(UIMask.Resources | UIMask.User | UIMask.Build | UIMask.Attack | UIMask.Bonuses);
		}
		else
		{
			Display(currentScreen.uiToShow);
		}

		if(_screenManager.GetCurrentName(ScreenManager.LayerName.SCREENS) == "BuildMenu")
		{
			updateBuildingPastille();
		}
		else if(_screenManager.GetCurrentName(ScreenManager.LayerName.SCREENS) == "ProfilMenu" || _screenManager.GetCurrentName(ScreenManager.LayerName.SCREENS) == "Quest_Menu")
		{
			updateQuestAndAchievementPastille();
		}
		else if(_screenManager.GetCurrentName(ScreenManager.LayerName.SCREENS) == "FriendMenu")
		{
			updateFriendPastille();
		}
	}

	private void onScreenOpened(BaseScreenScript pScene)
	{
		Display(pScene.uiToShow);
	}

	private void HideLoadingFeedback()
	{
		if (LoadingFeedbackObject != null)
		{
			LoadingFeedbackObject.SetActive(false);
		}
	}

	private void ShowLoadingFeedback()
	{
		if (LoadingFeedbackObject != null)
		{
			LoadingFeedbackObject.SetActive(true);
		}
	}

	/// <summary>
	/// XP fill is the XP earned within the current level over that level's total: 30 of 120 gives
	/// 0.25.
	/// </summary>
	private void onPlayerInitialized()
	{
		_playerLevel = GameController.Instance.DataController.GetPlayerLevel(_playerData);
		_xpPercent = (float) GameController.Instance.DataController.GetCurrentLevelXP(_playerData) / (float)GameController.Instance.DataController.GetXPOfLevel(_playerLevel);

		PlayerNameText.text = _playerData.PlayerName;
		_playerXpText.text = _playerLevel.ToString();
		_xpBarImage.fillAmount = _xpPercent;
		// Set to the opposite of the live state so that the first Update always runs GaugeActif
		// and lays out the gauges.
		_gaugeAreSet = !BlueFizzGauge.gameObject.activeSelf;
		_isDataReady = true;

		UpdateCurrencies();
	}

	/// <summary>
	/// The level difference is worked out before _playerLevel is overwritten; the level text is not
	/// changed here but in OnLevelUpScreenClosed, one level at a time.
	/// </summary>
	private void onPlayerXPChanged()
	{
		_gainedLevel = GameController.Instance.DataController.GetPlayerLevel(_playerData) - _playerLevel;
		_playerLevel = GameController.Instance.DataController.GetPlayerLevel(_playerData);
		_xpPercent = (float) GameController.Instance.DataController.GetCurrentLevelXP(_playerData) / (float) GameController.Instance.DataController.GetXPOfLevel(_playerLevel);

		StartCoroutine(UpdateXP());
	}

	void GaugeDisplay()
	{
		RedBarGauge.SetPosition(Vector3.zero, true);
		NukeNSodaGauge.SetPosition(Vector3.zero, true);
		BlueFizzGauge.SetPosition(Vector3.zero, true);
	}

	protected void Update()
	{
		if(!_isDataReady)
			return;

		// The gauges are laid out again when the live state differs from the last one handled.
		// SetActive below runs after this check, so the new layout follows one frame later.
		if (_gaugeAreSet != BlueFizzGauge.gameObject.activeSelf)
		{
			GaugeActif();
			_gaugeAreSet = BlueFizzGauge.gameObject.activeSelf;
		}

		// The BlueFizz gauge hides only when both its max and its current value are zero, and
		// shows when either is positive; with other values its state stays as it was.
		if(_playerData.GetMaxCurrency("BF")  == 0 && _playerData.GetCurrency("BF")  == 0)
		{
			BlueFizzGauge.gameObject.SetActive(false);
		}
		else if(_playerData.GetMaxCurrency("BF")  > 0 || _playerData.GetCurrency("BF")  > 0)
		{
			BlueFizzGauge.gameObject.SetActive(true);
		}

	}

	/// <summary>
	/// The bar is lerped over one second from its current fill. With a level still owed, it fills
	/// to 1, uses up one gained level and opens LevelUp. Going from 5 to 7 gives: fill to 1,
	/// LevelUp; on close the text reads 6 and it fills again, LevelUp; on close the text reads 7
	/// and it fills to the real percent.
	/// </summary>
	private IEnumerator UpdateXP()
	{
		float startFillAmount = _xpBarImage.fillAmount;
		float t = 0;
	    float duration = 1f;

	    bool shouldLevelUP = false;
	    float targetXP = _xpPercent;
	    if (_gainedLevel != 0)
	    {
	        shouldLevelUP = true;
	        targetXP = 1f;
	        _gainedLevel--;
	    }

		while (t < duration)
		{
			float fillAmountToSet = 0;

			fillAmountToSet = Mathf.Lerp(startFillAmount, targetXP, t / duration);
			_xpBarImage.fillAmount = fillAmountToSet;

			yield return new WaitForEndOfFrame();
			t += Time.deltaTime;
		}

		if (shouldLevelUP)
		{
		    _screenManager.Goto(ScreenManager.LayerName.SCREENS, "LevelUp");
            // Subscribed after Goto, so the chain of animations goes on from the next screen
            // close.
            _screenManager.OnScreenClosed += OnLevelUpScreenClosed;
			Singleton<GameController>.Instance.AnalyticsController.TrackCustomEvent("player_lvl_up", "current_lvl", _playerLevel);
		}
	}

	private void OnLevelUpScreenClosed(BaseScreenScript pScene)
	{
        // Unsubscribed first, so each close restarts the animation only once.
        _screenManager.OnScreenClosed -= OnLevelUpScreenClosed;

		_xpBarImage.fillAmount = 0f;
	    _playerXpText.text = (_playerLevel - _gainedLevel).ToString();
		StartCoroutine(UpdateXP());
	}

	/// <summary>
	/// Every gauge goes back to its default position first. When BlueFizz is hidden, RedBar moves
	/// into NukeNSoda's slot and NukeNSoda into BlueFizz's slot, using the local positions as they
	/// stand after that reset.
	/// </summary>
	void GaugeActif()
	{
		GaugeDisplay();
		if(!BlueFizzGauge.gameObject.activeSelf)
		{
			RedBarGauge.SetPosition(new Vector3(NukeNSodaGauge.gameObject.transform.localPosition.x, NukeNSodaGauge.gameObject.transform.localPosition.y, NukeNSodaGauge.gameObject.transform.localPosition.z), false);
			NukeNSodaGauge.SetPosition(new Vector3(BlueFizzGauge.gameObject.transform.localPosition.x, BlueFizzGauge.gameObject.transform.localPosition.y, BlueFizzGauge.gameObject.transform.localPosition.z), false);
		}
	}

	/// <summary>
	/// A FightContext in the scene means a fight is already running, so the press is ignored.
	/// </summary>
	public void OnFightButtonPressed()
	{
		FightContext fightContext = FindObjectOfType<FightContext>();

		if(fightContext != null)
		{
			// already fighting with monster
			return ;
		}

		if(SingletonMonoBehaviour<FriendlyDuelManager>.IsInstantiated &&
			SingletonMonoBehaviour<FriendlyDuelManager>.Instance.IsWaitingForDuel())
		{
			// Passes this method as the callback, so the fight check runs again once the pending
			// duel is dealt with.
			SingletonMonoBehaviour<FriendlyDuelManager>.Instance.ShowCancelDuelConfirmationDialog(OnFightButtonPressed, this);
		}
		else
		{
			// Results other than the three handled here do nothing.
			CanFightResult fightStatus =  GameController.Instance.PlayerData.CanFight();
			
			if(fightStatus == CanFightResult.Ok)
			{
				NewFightTransitionScreen.NextDestination = NewFightTransitionScreen.TransitionDestination.Fight;
				// play animation
				_screenManager.Goto(ScreenManager.LayerName.DOORS, "FightEntryDoors", false, ScreenManager.LayerName.SCREENS, ScreenManager.LayerName.SUBSCREENS);
			}
			else if(fightStatus == CanFightResult.AttackMissing)
			{
				_screenManager.Goto(ScreenManager.LayerName.SCREENS, "WarningNomissile");
			}
			else if(fightStatus == CanFightResult.DefenseMissing)
			{
				_screenManager.Goto(ScreenManager.LayerName.SCREENS, "WarningBunkerMissing");
			}
		}
	}

	public void OnBuildButtonPressed()
	{
		_screenManager.Goto(ScreenManager.LayerName.SCREENS, "BuildMenu");
	}

	public void OnProfileButtonPressed()
	{
		_screenManager.Goto(ScreenManager.LayerName.SCREENS, "ProfilMenu");
	}

	public void OnSocialButtonPressed()
	{
		_screenManager.Goto(ScreenManager.LayerName.SCREENS, "FriendMenu");
	}

	public void OnFederationButtonPressed()
	{
		
	}

	public void OnQuestButtonPressed()
	{
		_screenManager.Goto(ScreenManager.LayerName.SCREENS, "Quest_Menu");
	}

    public void OnMissileButtonPressed()
    {
        _screenManager.Goto(ScreenManager.LayerName.SCREENS, "ArsenalMenu");
    }

	public void OnGodmodButtonPressed()
	{
		_cheatPanel.SetActive(false);
		_screenManager.Goto(ScreenManager.LayerName.SCREENS, "_LogScreen", true);
	}

	public void OnCommandsButtonPressed()
	{
		_cheatPanel.SetActive(!_cheatPanel.GetActive() );
	}

	public void OnButtonAddMissionPressed()
	{
		GameController.Instance.QuestController.CreateRandomNewMissionCheat();
	}


	/// <summary>
	/// The same index pressed twice closes its info window. The window is child 3 of the resource
	/// entry; its child 2 shows the max amount and child 4 a label. Indices 0 to 2 pick the
	/// currency code, and any other index keeps the previous code.
	/// </summary>
	public void OnRessourceButtonPressed( int pIndexChild )
	{
		bool active = true;
		if(_windowCurrencyActif == pIndexChild)
		{
			_windowCurrencyActif = -1;
			active = false;
		}
		else
		{
			_windowCurrencyActif = pIndexChild;
		}
		Transform ressourceTransform = _resourceUI.GetChild(pIndexChild).GetChild(3);

		// When the window is already open and the index has changed, nothing is updated.
		if(!active)
		{
			ressourceTransform.gameObject.SetActive(false);
		}
		else if(!ressourceTransform.gameObject.activeSelf)
		{
			switch( pIndexChild )
			{
				case 0 :
					_typeCurrency = "RB";
					break;
				case 1 :
					_typeCurrency = "NS";
					break;
				case 2 :
					_typeCurrency = "BF";
					break;
				default :
					break;
			}
			ressourceTransform.gameObject.SetActive(active);
			ressourceTransform.GetChild(2).GetComponent<Text>().text = GameController.Instance.PlayerData.GetMaxCurrency(_typeCurrency).ToString();
			ressourceTransform.GetChild(4).GetComponent<Text>().text = "Production / h";
		}
	}

	public void OnGoldshopButtonPressed()
	{
		_screenManager.Goto(ScreenManager.LayerName.SCREENS, "Shop", true);
	}

	/// <summary>
	/// Only currency and experience rewards fly to the HUD, starting from the collected entity's
	/// position on the map.
	/// </summary>
	private void OnRecolt(PlayerEntity pEntity, List<CostAndReward> pReward)
	{
		foreach(CostAndReward reward in pReward)
		{
			if(reward.IsCurrency() || reward.type == CostAndRewardType.Experience)
			{
				PopResourcesFrom(reward.type, reward.amount, SingletonMonoBehaviour<MapView>.instance.GetEntityGameObject(pEntity).transform.position);
			}
		}
	}

	private void OnVirtualCurrencyInitialized()
	{
		UpdateCurrencies();
	}

	private void UpdateCurrencies()
	{
		NukeNSodaGauge.SetValuesForAnimation(_playerData.GetCurrency("NS"), _playerData.GetMaxCurrency("NS"));
		HardCurrencyGauge.SetValuesForAnimation(_playerData.GetCurrency("HC"), _playerData.GetMaxCurrency("HC"));
		RedBarGauge.SetValuesForAnimation(_playerData.GetCurrency("RB"), _playerData.GetMaxCurrency("RB"));
		BlueFizzGauge.SetValuesForAnimation(_playerData.GetCurrency("BF"), _playerData.GetMaxCurrency("BF"));
	}

	public void PopResourcesFrom(CostAndRewardType pType, int pAmount, Vector3 pWorldPosition)
	{
		StartCoroutine(AnimateResources(pType, pAmount, pWorldPosition));
	}

	/// <summary>
	/// The world position is converted into this canvas's local space. Then icons are spawned every
	/// 0.02 s toward the matching gauge's icon, or toward ProfileButton when no gauge matches. The
	/// gauges are refreshed 0.2 s after the last spawn.
	/// </summary>
	private IEnumerator AnimateResources(CostAndRewardType pType, int pAmount, Vector3 pWorldPosition)
	{
		if(CostAndReward.IsCurrency(pType))
		{
			SingletonMonoBehaviour<SoundController>.Instance.Play("collect_" + pType.ToString().ToLower(), "Fx");
		}
		
		CostAndReward model = new CostAndReward() {type = pType};
		Vector2 startPosition;
		RectTransformUtility.ScreenPointToLocalPointInRectangle(transform as RectTransform,
			UnityEngine.Camera.main.WorldToScreenPoint(pWorldPosition),
			null,
			out startPosition);

		string textureName = CostAndReward.IsCurrency(pType)? CostAndReward.GetVirtualCurrencyCode(model) : pType.ToString();
		Texture2D texture = GameController.Instance.AssetBundleController.GetAssetInBundle<Texture2D>("hud", "Currency_Icon_" + textureName);
		Gauge gauge = GetGauge(pType);
		Vector3 iconeposition = Vector3.zero;
		if(gauge == null)
		{
			if(pType == CostAndRewardType.Experience)
			{
				if(ProfileButton == null)
				{
					// Experience has no gauge, so without a profile button it has no target and
					// the animation stops.
					yield break;
				}
			}
		}
		else
		{
			Image[] images = gauge.GetComponentsInChildren<Image>();
			foreach(Image image in images)
			{
				if(image.name == "Image_Icon")
				{
					iconeposition = image.transform.localPosition;
				}
			}
		}

		Vector3 gaugePosition;
		if(gauge != null)
		{
			// The gauge's, its parent's and the icon's local offsets are added together without
			// rotation or scale, which aims at the icon from this object's space.
			gaugePosition = gauge.transform.localPosition + gauge.transform.parent.localPosition + iconeposition;
		}
		else
		{
			gaugePosition = ProfileButton.transform.localPosition + ProfileButton.transform.parent.localPosition;
		}

		// Icon count grows with the log of the amount: 1000 gives 9, 50 gives 5, anything up to 21
		// gives 3. For 0, Log10 returns negative infinity and the minimum of 3 applies.
		int count = (int)Mathf.Max(3, 3 * Mathf.Log10(pAmount));
		GameObject[] recolt = new GameObject[count];			
		for(int i=0; i<count; ++i)
		{
			recolt[i] = new GameObject(pType.ToString() + "_" + i, typeof(RectTransform), typeof(CanvasRenderer), typeof(RawImage),typeof(ResourcesMover));
			recolt[i].transform.SetParent(transform, false);
			if(gauge != null)
			{
				recolt[i].transform.localScale = new Vector3(0.75f, 0.75f, 0.75f);
			}
			((RectTransform)recolt[i].transform).localPosition = startPosition;
			recolt[i].GetComponent<RawImage>().texture = texture;
			// The sign of the third argument alternates between even and odd icons, with a random
			// size between 0.1 and 1.5.
			recolt[i].GetComponent<ResourcesMover>().SetAnimationData(startPosition, gaugePosition, (i % 2 == 0 ? -1 : 1) * Random.Range(0.1f, 1.5f), 3, 1f);

			yield return new WaitForSeconds(0.02f);
		}

		yield return new WaitForSeconds(0.2f);
		UpdateCurrencies();
	}

	private Gauge GetGauge(CostAndRewardType pType)
	{
		switch(pType)
		{
			case CostAndRewardType.BlueFizz:		return BlueFizzGauge;
			case CostAndRewardType.HardCurrency:			return HardCurrencyGauge;
			case CostAndRewardType.NukeNSoda:		return NukeNSodaGauge;
			case CostAndRewardType.RedBar:			return RedBarGauge;
			default:								return null;
		}
	}

	/// <summary>
	/// Each panel is active only when its flag is set, and missing panels are skipped. Showing
	/// Resources clears the shared Gauge.CurrentInfoDisplayed.
	/// </summary>
	public void Display(UIMask pFlag)
	{
		if(_fightUI != null)
		{
			_fightUI.gameObject.SetActive((pFlag & UIMask.Attack) != 0);
		}
		if(_userUI != null)
		{
			_userUI.gameObject.SetActive((pFlag & UIMask.User) != 0);
		}
		if(_resourceUI != null)
		{
			_resourceUI.gameObject.SetActive((pFlag & UIMask.Resources) != 0);
			if((pFlag & UIMask.Resources) != 0)
			{
				Gauge.CurrentInfoDisplayed = null;
			}
		}
		if(_buildUI != null)
		{
			_buildUI.gameObject.SetActive((pFlag & UIMask.Build) != 0);
		}
		if(_bonusesUI != null)
		{
			_bonusesUI.gameObject.SetActive((pFlag & UIMask.Bonuses) != 0);
		}

		// The counters are recounted only when Resources, User, Build and Attack are all shown;
		// Bonuses is not needed.
		if((pFlag & (UIMask.Resources | UIMask.User | UIMask.Build | UIMask.Attack)) == (UIMask.Resources | UIMask.User | UIMask.Build | UIMask.Attack))
		{
			updateBuildingPastille();
			updateQuestAndAchievementPastille();
		}
	}

	/// <summary>
	/// Removes each handler added in Start, with null checks for fields that were never set.
	/// </summary>
	void OnDestroy()
	{
		if(_mapController != null)
		{
			_mapController.OnEntityRecolt -= OnRecolt;
			_mapController.OnEntityUpdate -= onEntityUpdated;
		}
		if(_questController != null)
		{
			_questController.OnQuestRecolt -= PopResourcesFrom;
			_questController.OnQuestsChanged -= onMissionChanged;
			_questController.OnAchievementsChanged -= onAchievementChanged;
		}
		if(_screenManager != null)
		{
			_screenManager.OnScreenOpened -= onScreenOpened;
			_screenManager.OnScreenClosed -= onScreenClosed;
		}
		if(_networkCalls != null)
		{
			_networkCalls.OnNetworkBusy -= ShowLoadingFeedback;
			_networkCalls.OnNetworkIdle -= HideLoadingFeedback;
		}
		if(_playerData != null)
		{
			_playerData.OnXpChanged -= onPlayerXPChanged;
			_playerData.OnPlayerNameChanged -= onPlayerNameChanged;
			_playerData.OnVirtualCurrencyChanged -= OnVirtualCurrencyInitialized;
			_playerData.OnAllPlayerDataInitialized -= onPlayerInitialized;
		}
		if(SingletonMonoBehaviour<MapView>.IsInstantiated)
		{
			SingletonMonoBehaviour<MapView>.Instance.OnMapRebuilt -= updateBuildingPastille;
		}
		if(GameController.Instance.NotificationController != null)
		{
			GameController.Instance.NotificationController.OnPushNotificationsUpdated -= updateFriendPastille;
		}
	}

	private void onPlayerNameChanged()
	{
		PlayerNameText.text = _playerData.PlayerName;
	}
}
