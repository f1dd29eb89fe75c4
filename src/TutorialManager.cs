/*
 * Drives a scripted tutorial as a queue of missions loaded from a CSV asset, run one at a time
 * from Update. A null _current means the step is done, so the next Update pops the queue head,
 * lets the avoid* helpers skip steps the player has already completed, and dispatches on the first
 * objective's MissionType. Each handler either finishes at once or hooks a button, screen, map or
 * fight event whose handler later clears _current. Handlers can also push synthetic missions onto
 * the queue front to recover missing preconditions. Progress is saved to the server as a mission
 * id plus a server-tick timestamp, so a restarted session resumes at that id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BrareLix.Controller;
using BrareLix.Core;
using BrareLix.Model;
using BrareLix.Tools;
using UnityEngine;
using UnityEngine.UI;
using BrareLix.Lang;

public class TutorialManager : SingletonMonoBehaviour<TutorialManager>
{
    private const int MISSILE_COUNT_BEFORE_TARGETING_BUNKER = 4;
    
    #region Privates
    /// <summary>
    /// Server time in ticks at which the current step times out and the tutorial advances;
    /// long.MaxValue means there is no timed advance.
    /// </summary>
    private long _timestampOfNextStep = long.MaxValue;
    /// <summary>
    /// Cartouche name the player must have selected before a missile step can run; cleared when a
    /// targeted button is clicked.
    /// </summary>
    public string MissileToBeEquiped = string.Empty;

    // Objects
    private AssetBundleController _assetBundleController;
    private NetworkController _networkController;
    private ScreenManager _screenManager;
    private PlayerData _playerData;
    private MapController _mapController;
    private GameObject _root;
    private BuildMenuScript _buildMenu;

    private TutorialFight _fightContext;

    /// <summary>
    /// _tutorialmissions is the consumable queue whose head is the next step; _allTutorialmissions
    /// keeps the full parsed list for the id-range lookups in the Assert* methods.
    /// </summary>
    private List<Mission> _tutorialmissions;
    private List<Mission> _allTutorialmissions;
    /// <summary>
    /// Mission being run; setting it to null is how every handler signals "advance on the next
    /// Update".
    /// </summary>
    private Mission _current;
    private string _currentScreenName;
    private PlayerEntity _targetedEntity;
    private Button _targetedButton;
    private GestureListener _gestureComponent;
    private GameObject _tutorialArrow;
    private GameObject _clickHere;
    private Vector3? _arrowWorldPositionTarget;
    /// <summary>
    /// Shared by the missile and power selection steps to hold the cartouche id that the arsenal
    /// screen must expose.
    /// </summary>
    private string _targetMissileId;
    /// <summary>
    /// Set while one step runs and consumed by the next startMissionTuto, so the save records the
    /// step after the one that set it.
    /// </summary>
    private bool _saveNextStep;
    /// <summary>
    /// When true, Update calls startMissionTuto again every frame until the step's target (button,
    /// screen, building) exists.
    /// </summary>
    private bool _currentMissionCouldntBeInitialized;
    /// <summary>
    /// Screen or mission name that onButtonPressed lets through; empty means any navigation passes
    /// the first check.
    /// </summary>
    private string _targetButtonName;
    // WaitForBigWave
    private bool _bigAttackAreCreated;
    // DisplayDialogIfVictory
    private BaseScreenScript _screen;
    /// <summary>
    /// Set by onBuildingClicked so that onButtonPressed does not also drop queued missions for the
    /// same click.
    /// </summary>
    private bool _isbuildingClicked;
    // CreateBunker
    public int NumberMissile = 0;
    private float _timer;
    public bool IsLoaded;
    /// <summary>
    /// Lets "ShowDefenseBuilding" through onButtonPressed once while placing a bunker or missile
    /// launcher.
    /// </summary>
    private bool _isBuildingSet;
    private BuildingView _targetBuilding;

    /// <summary>
    /// Update waits for this flag, together with the Map scene being active, before ending a
    /// WaitForMapSceneLoaded step.
    /// </summary>
    public bool IsDoorOpened { get; set; }

    [Header("Rewards in attack tutorial")]

    public int RbReward;
    public int NsReward;
    public int BfReward;

    /// <summary>
    /// Passive-defense special zone that is switched to Forbidden while bunker or missile_launcher
    /// placement is being taught, and switched back for other buildings.
    /// </summary>
    private MapBoundaries.ZoneDefinition _zoneNotAllowedDuringTuto;

    // the custom trajectories used in the tutorial
    private CustomTrajectoryConfig _customTrajectories;
    #endregion

    #region MonoBehaviour

    /// <summary>
    /// Persists across scene loads, caches the controllers, builds the arrow, then trims the queue
    /// to resume at the saved step.
    /// </summary>
    protected override void Awake()
    {
        DontDestroyOnLoad(gameObject);
        KaboomScene.AutoCloseIsAuthorized = false;
        _playerData = GameController.Instance.PlayerData;
        _assetBundleController = GameController.Instance.AssetBundleController;
        _networkController = GameController.Instance.NetworkController;
        _screenManager = GameController.Instance.ScreenManager;
        _mapController = GameController.Instance.MapController;
        InitTutoUI();
        // Restores the saved timeout so a timed step still in progress keeps its deadline after a
        // restart.
        _timestampOfNextStep = _playerData.TimestampNextStepTuto;
        if (_playerData.tutoStep != "done")
        {
            deserializeTuto();
        }

        if(!string.IsNullOrEmpty(_playerData.tutoStep))
        {
            // Resuming: with a saved id of, say, the fifth mission, RemoveRange(0, 4) drops the
            // four before it so that mission is the queue head.
            int idx = _tutorialmissions.FindIndex(m=>m.MissionId == _playerData.tutoStep);
            if(idx >= 0)
            {
                _tutorialmissions.RemoveRange(0,idx);
                // Leading Tempo (timed pause) missions are dropped as well, so a resumed session
                // does not wait on a pause it has already sat through.
                while (_tutorialmissions.Count != 0 && _tutorialmissions[0].Objectives[0].MissionT == MissionType.Tempo)
                {
                    _tutorialmissions.RemoveAt(0);
                }
            }
        }

        base.Awake();
    }
    #endregion

    #region Private_Methods

    /// <summary>
    /// Parses every tutorial mission from the "Tutorial" text asset and copies them into the
    /// consumable queue. If the asset is missing, the object is destroyed and both lists stay
    /// unassigned.
    /// </summary>
    private void deserializeTuto()
    {
        var tutorialData = _assetBundleController.GetAssetInBundle<TextAsset>("gamedata", "Tutorial");
        if (tutorialData == null)
        {
            Destroy(gameObject);
            CustomDebug.LogError("Tutorial can't start without proper tutorial data");
            return;
        }
        _allTutorialmissions = CSVSerialization.Deserialize<Mission>(tutorialData.text);
        _tutorialmissions = new List<Mission>(_allTutorialmissions.Count);
        _tutorialmissions.AddRange(_allTutorialmissions);
        _customTrajectories = Resources.Load<CustomTrajectoryConfig>("CustomTrajectoryConfig");
    }

    /// <summary>
    /// Finds the UI root and gesture listener, creates the hidden arrow under the root, and resets
    /// the input whitelist to the current mission's interactable buttons. It is called again after
    /// scene changes, because those objects are scene-bound.
    /// </summary>
    private void InitTutoUI()
    {
        _root = GameObject.FindGameObjectWithTag("MainUI");
        _gestureComponent = FindObjectOfType<GestureListener>();
        // Instanciate arrow
        _tutorialArrow = Instantiate(_assetBundleController.GetAssetInBundle<GameObject>("screens", "ArrowTutorial"));

        // Activate Arrow at false to don't have a problem if a players exit the Tutorial during a missionTuto that 'don't' have an arrow
        _tutorialArrow.SetActive(false);
        _tutorialArrow.transform.SetParent(_root.transform, false);

        // Clears first so buttons allowed by an earlier step do not stay clickable.
        BoomizInputModule.ClearAllowedButtons();
        if (_current != null)
        {
            for (int i = 0; i < _current.InteractableUIButtons.Count; i++)
                BoomizInputModule.AddAllowedButton(_current.InteractableUIButtons[i]);
        }
    }

    // passe à l'obejctif suivant
    private void doNext()
    {
        // An empty queue is the normal end of the tutorial.
        if (_tutorialmissions.Count == 0)
        {
            // End of tutorial
            EndTuto();
            return;
        }
        // A building target left over from a drag step must not leak into the next mission.
        _targetBuilding = null;
        _current = _tutorialmissions[0];
        _tutorialmissions.RemoveAt(0);

        // The three skip checks run in this order and each may replace _current and pop more
        // missions, so each one reads _current again rather than the popped head.
        avoidCreateAlreadyBuiltBuilding();
        avoidUpgradeAlreadyUpgradedBuilding();
        avoidCollectAlreadyCollectedAchievement();

        startMissionTuto(_current);
    }

    /// <summary>
    /// Handles a "BuildButton" click step whose following step builds an entity the player already
    /// owns. For example, with a next objective Amount of 1 and one such entity already in the
    /// city, it confirms any pending purchase among them, then pops missions until _current is a
    /// Tempo step and requests a save.
    /// </summary>
    private void avoidCreateAlreadyBuiltBuilding()
    {
        if(_current.Objectives[0].MissionT != MissionType.ClickOnButton || _current.Objectives[0].EntityName != "BuildButton")
        {
            return;
        }

        // Reads the queue head as the objective of the build that this button click leads to.
        Objective nextObj = _tutorialmissions[0].Objectives[0];

        List<PlayerEntity> listEntities = _playerData.GetCityEntities(nextObj.EntityName);

        // Fewer owned entities than required: the build step is still needed, so nothing is
        // skipped.
        if(listEntities.Count < nextObj.Amount)
        {
            return;
        }

        // A placed but unconfirmed building would otherwise stay pending once its confirmation
        // steps are skipped.
        foreach(var entity in listEntities)
        {
            if(entity == _mapController.PendingEntity)
            {
                _mapController.ValidateEntityPurchase(TimeProvider.GetServersNow().Ticks);
                break;
            }
        }

        while(_current.Objectives[0].MissionT != MissionType.Tempo)
        {
            _current = _tutorialmissions[0];
            _tutorialmissions.RemoveAt(0);
        }

        _saveNextStep = true;
    }

    /// <summary>
    /// Handles the "BuildingUpgrade" click step. When the entity is already at the required level,
    /// or an upgrade cannot start because one is running or the entity is unknown, it completes any
    /// running upgrade and skips ahead to the next Action step.
    /// </summary>
    private void avoidUpgradeAlreadyUpgradedBuilding()
    {
        Objective nextObj = _current.Objectives[0];

        if(nextObj.MissionT != MissionType.ClickOnBuilding || _current.Name != "BuildingUpgrade")
        {
            return;
        }

        PlayerEntity entity = _playerData.GetCityEntity(nextObj.EntityName);

        if (GameController.Instance.DataController.GetCityEntityLevel(_playerData, entity) < nextObj.Amount)
        {
            ActionResult result = ActionResult.unknown_entity;

            // An exception from CanUpgradeEntity leaves result as unknown_entity, which takes the
            // skip path below.
            try
            {
                result = _mapController.CanUpgradeEntity(entity, long.MaxValue);
            }
            catch(Exception){}

            // Any other result means the upgrade can be performed normally, so the step is kept.
            if(result != ActionResult.entity_already_upgrading && result != ActionResult.unknown_entity)
            {
                return;   
            }
        }

        if (_mapController.HasUpgradingEntity(true))
        {
            _mapController.FinishUpgrade(entity, TimeProvider.GetServersNow().Ticks);
        }

        // Pops missions until _current's first objective is an Action step, which becomes the step
        // that runs.
        while (_current.Objectives[0].MissionT != MissionType.Action)
        {
            _current = _tutorialmissions[0];
            _tutorialmissions.RemoveAt(0);
        }

        _saveNextStep = true;
    }

    /// <summary>
    /// Handles the "ProfileButton" click step. If the player has at least Amount completed missions
    /// the step runs normally. Otherwise it pops missions until it reaches a Tempo step whose
    /// argument parses to one second or more, or until the queue as counted at the start is used
    /// up.
    /// </summary>
    private void avoidCollectAlreadyCollectedAchievement()
    {
        Objective nextObj = _current.Objectives[0];

        if(nextObj.MissionT != MissionType.ClickOnButton || nextObj.EntityName != "ProfileButton")
        {
            return;
        }

        List<MissionInProgress> missionsInProgress = _playerData.MissionsInProgress.PlayerMissions.FindAll(mip => mip.objectives[0].Status == MissionProgressStatus.Completed);

        if(missionsInProgress.Count >= nextObj.Amount)
        {
            return;
        }

        int nextTimer = -1;

        // The count is taken once before the loop; it bounds how many missions may be popped even
        // though the list shrinks on each pass.
        for(int i = 0, count = _tutorialmissions.Count; i != count; i++)
        {
            _current = _tutorialmissions[0];
            _tutorialmissions.RemoveAt(0);

            if(_current.Objectives[0].MissionT == MissionType.Tempo)
            {
                // A failed parse sets nextTimer to 0, so a non-numeric Tempo argument does not
                // stop the loop.
                int.TryParse(_current.Objectives[0].TypeArgument, out nextTimer);

                if(nextTimer >= 1)
                {
                    break;
                }
            }
        }

        _saveNextStep = true;
    }

    /// <summary>
    /// Finishes the tutorial: empties the queue, tells the server the tutorial is done and resets
    /// the stored missile and power loadouts there and locally, restores full input, and reports
    /// analytics before destroying this object.
    /// </summary>
    public void EndTuto()
    {
        BoomizInputModule.ClearAllowedButtons();
        _tutorialmissions.Clear();
        _current = null;

        _networkController.UpdateDataPlayer("tuto", "done", false, NetworkCallPriority.Normal);
        _networkController.UpdateDataPlayer("missile_data", string.Empty, false, NetworkCallPriority.Normal);
        _networkController.UpdateDataPlayer("power_data", string.Empty, false, NetworkCallPriority.Normal);

        // The local missile data gets an empty Infos array rather than an empty string, unlike the
        // value sent to the server.
        _playerData.SetData(new Dictionary<string, string> { { "missile_data", "{\"Infos\":[]}" }, { "power_data", string.Empty } });

        KaboomScene.AutoCloseIsAuthorized = true;
        _playerData.IsInTuto = false;

        _gestureComponent.ActivateInteraction();
        // Passing null is what the startMissionTuto handlers use to lift a single-entity gesture
        // restriction, so it is undone here too.
        _gestureComponent.AllowInteractionOnlyOn(null);
        _tutorialArrow.SetActive(false);
        _targetedButton = null;
        _arrowWorldPositionTarget = null;

        GameController.Instance.CheckAllowNotifications();

        sendEndTutoInfoToAnalytics();

        // to avoid infecting other tutorials, we need to destroy this TutorialManager's GameObject as it's supposed to be unique and a singleton
        // currently in the TutorialAttack scenario, this TutorialManager is leaking
        Destroy(this.gameObject);
    }

    /// <summary>
    /// Reports the time from account creation to now in whole seconds; for an account created two
    /// hours ago pSeconds is 7200.
    /// </summary>
    private void sendEndTutoInfoToAnalytics()
    {
        DateTime now = DateTime.UtcNow;  
        DateTime created = _playerData.AccountInfo.Created;

        long pSeconds = (long)(now - created).TotalSeconds;
        GameController.Instance.AnalyticsController.TrackCustomEvent("tuto_end","time_spent_on_tuto", pSeconds, "notification_allowed", GameController.Instance.NotificationController.IsNotificationAllowed().ToString());
    }

    /// <summary>
    /// Sends the step id and its next-step timestamp in one update at Critical priority and mirrors
    /// the id locally, which is what Awake reads to resume. The timestamp is written with the
    /// invariant culture.
    /// </summary>
    private void saveTutoStep(string pTutoID, long pTimestamp)
    {
        Dictionary<string, string> pData = new Dictionary<string, string>();
        pData.Add("tuto", pTutoID);
        pData.Add("tuto_nextstep_timestamp", pTimestamp.ToString(CultureInfo.InvariantCulture));

        _playerData.tutoStep = pTutoID.ToString(CultureInfo.InvariantCulture);
        
        _networkController.UpdateDataPlayer(pData, false, NetworkCallPriority.Critical);
    }

    public Mission GetCurrent()
    {
        // Null between steps, and also once the tutorial has ended.
        return _current;
    }

    // Démarre la mission pMission 
    // met à jour le joueur
    private void startMissionTuto(Mission pCurrentMission)
    {
        // Each step starts from an empty whitelist that holds only its own interactable buttons.
        BoomizInputModule.ClearAllowedButtons();
        for(int i = 0; i < pCurrentMission.InteractableUIButtons.Count; i++)
            BoomizInputModule.AddAllowedButton(pCurrentMission.InteractableUIButtons[i]);

        KaboomScene.AutoCloseIsAuthorized = true;
        // The flag is read and cleared before the handler runs, because handlers may set it again
        // for the step after this one.
        bool saveNextStep = _saveNextStep;
        _saveNextStep = false;
        _currentMissionCouldntBeInitialized = false;

        // Only the first objective of a mission is used to drive the tutorial.
        Objective currentObjective = pCurrentMission.Objectives[0];

        if(_gestureComponent != null)
        {
            // Map gestures are disabled by default; building steps enable them again for their
            // target entity.
            _gestureComponent.DeactivateInteraction();
        }
        switch (currentObjective.MissionT)
        {
            case MissionType.Tempo:
                // A Tempo step whose argument fails to parse makes its handler return null, and
                // that value is what the save below uses.
                pCurrentMission = startMissionTutoTempo(pCurrentMission, currentObjective);
                break;
            
            case MissionType.Dialog:
                startMissionTutoDialog(currentObjective);
                break;
            
            case MissionType.Action:
                startMissionTutoAction(currentObjective);
                break;
            
            case MissionType.ClickOnBuilding:
                // A true result leaves this method at once, skipping the save and the log.
                if (exitCheckWhenClickOnBuildingMissionIsStarted(pCurrentMission, currentObjective)) return;
                break;
            
            case MissionType.ClickOnButton:
                if (exitCheckWhenClickOnButtonMissionIsStarted(pCurrentMission, currentObjective)) return;
                break;
            
            case MissionType.CreateBuilding:
                startMissionTutoCreateBuilding(pCurrentMission, currentObjective);
                break;
            
            case MissionType.SelectMissile:
                startMissionTutoSelectMissile(pCurrentMission, currentObjective);
                break;

            case MissionType.SelectPower:
                startMissionTutoSelectPower(pCurrentMission, currentObjective);
                break;
            
            case MissionType.WaitForFightSceneLoaded:
                startMissionTutoWaitForFightSceneLoaded( currentObjective);
                break;
            
            case MissionType.WaitForMapSceneLoaded:
                startMissionTutoWaitForMapSceneLoaded(currentObjective);
                break;
            
            case MissionType.IntercepteMissile:
                startMissionTutoIntercepteMissile();
                break;
            
            case MissionType.DragMissile:
                startMissionTutoDragMissile(currentObjective);
                break;
            
            case MissionType.WaitForStartFight:
                fightPause();
                break;
            
            case MissionType.WaitForBigWave:
                startMissionTutoWaitForBigWave();
                break;
            
            case MissionType.CreatQuest:
                createQuest();
                break;
            
            case MissionType.SendStepToAnalytics:
                startSendingAnalytics(currentObjective);
                break;
            case MissionType.WaitForPowerActivation:
                startMissionWaitForPowerActivation(currentObjective);
                break;
            case MissionType.SetAIContextParameter:
                startMissionSetAIContextParameter(currentObjective);
                break;            
        }

        // The save records the mission being started, as requested by the previous step.
        if (saveNextStep)
        {
            saveTutoStep(pCurrentMission.MissionId, _timestampOfNextStep);
        }

		if (_current != null)
		{
			CustomDebug.LogFormat("[TutorialManager] Current step: {0}", _current.MissionId);
		}
    }

	/// <summary>
	/// Reports the objective's argument as the finished step, then ends the mission at once.
	/// </summary>
	private void startSendingAnalytics(Objective pObjective)
	{
		GameController.Instance.AnalyticsController.TrackCustomEvent("tuto_step_done", "step_tuto", pObjective.TypeArgument);
		_current = null;
	}


	//MISSION METHODS
	//startMissionTuto Methods
	private Mission startMissionTutoTempo(Mission pCurrentMission, Objective pObjective)
	{
		// When a fight exists, missile switching is allowed again during a timed pause.
		if (FightView.IsInstantiated)
			_fightContext.Player.CanSelectFightEntityCartouche = true; // on autorise le changment de missile après avoir perdu

		float duration;
		
		if (float.TryParse(pObjective.TypeArgument, out duration))
		{
			// For an argument of "2.5" the deadline is the current server time plus 2.5 seconds,
			// in ticks; Update advances once server time passes it.
			_timestampOfNextStep = TimeProvider.GetServersNow().AddSeconds(duration).Ticks;
			fightResume();
		}
		else
		{
			return null;
		}

		return pCurrentMission;
	}

	private void startMissionTutoDialog(Objective pObjective)
	{
		// Dialogs only end when their screen closes, never on a timer.
		_timestampOfNextStep = long.MaxValue;
		KaboomScene.AutoCloseIsAuthorized = true;
		_screen = _screenManager.Goto(ScreenManager.LayerName.SCREENS, pObjective.TypeArgument);

		// Every dialog except "NameInput" gets the dialog setup; the name input screen is left as
		// opened.
		if (pObjective.TypeArgument != "NameInput")
		{
			setNameInputBox(pObjective);
		}
		if (pObjective.TypeArgument == "TutorialDialogBoorHappy" || pObjective.TypeArgument == "TutorialDialogGeoScared")
		{
			if (FightView.IsInstantiated)
			{
				FightView.Instance.MissilePanel.gameObject.SetActive(false);
				// The missile panel is hidden while these two dialogs are open; the next screen
				// close of any kind shows it again.
				_screenManager.OnScreenClosed += onActiveMissileButton;
			}
		}
		// The opened screen's name is remembered so onDialogClosed reacts only to this dialog
		// closing.
		_currentScreenName = _screen.name;
		fightPause();
		_screenManager.OnScreenClosed += onDialogClosed;
	}

	private void startMissionTutoAction(Objective pObjective)
	{
		// The same Action step opens its screen differently on the map and in a fight.
		if (SceneManagerHelper.ActiveSceneName == "Map")
			ActionMap(pObjective);
		else
			ActionFight(pObjective);
	}

	/// <summary>
	/// Sets up a "click this building" step and returns true when startMissionTuto should return at
	/// once. On the map it focuses the camera on the entity, limits gestures to it, and waits for
	/// onBuildingClicked or an allowed screen change.
	/// </summary>
	private bool exitCheckWhenClickOnBuildingMissionIsStarted(Mission pCurrentMission, Objective pObjective)
	{
		_targetedEntity = _playerData.GetCityEntity(pObjective.EntityName);

		// "EMP" is not a city entity, so in a fight the arrow is pointed at the emp_tower defense
		// building. The step is flagged for retry each frame, and startMissionTuto returns without
		// saving.
		if (_targetedEntity == null && pObjective.EntityName == "EMP")
		{
			var buildings = _fightContext.Player.DefenseBuildings;

			foreach (BuildingView building in buildings)
			{
				if (building.BuildingEntity.gameDefinitionId == "emp_tower")
				{
					if (FightView.IsInstantiated)
						_fightContext.Player.CanSelectFightEntityCartouche = false;

					_targetButtonName = pCurrentMission.Name;
					_arrowWorldPositionTarget = building.transform.position;
					_isbuildingClicked = false;
					break;
				}
			}
			_currentMissionCouldntBeInitialized = true;
			return true;
		}
		// From here on the entity is assumed to exist on the map view.
		GameObject go = SingletonMonoBehaviour<MapView>.Instance.GetEntityGameObject(_targetedEntity);
		SingletonMonoBehaviour<MapView>.Instance.OnBuildingClicked += onBuildingClicked;
		SingletonMonoBehaviour<CameraController>.Instance.Target = go;
		KaboomScene.Context = _targetedEntity;
		_gestureComponent.AllowInteractionOnlyOn(_targetedEntity);
		_arrowWorldPositionTarget = go.transform.position;
		// The navigation gate lets through the screen whose name matches this mission's Name,
		// which is how some building steps end.
		_screenManager.OnCheckIfAllowedToGotoScreen += onButtonPressed;
		_targetButtonName = pCurrentMission.Name;
		_isbuildingClicked = false;
		return false;
	}

	/// <summary>
	/// Sets up a "click this UI button" step, hooking the button found by object name. When the
	/// button does not exist yet, the step is flagged for retry. Returns true only for
	/// "FakeDButtonForTutorial", whose step is left without a target.
	/// </summary>
	private bool exitCheckWhenClickOnButtonMissionIsStarted(Mission pCurrentMission, Objective pObjective)
	{
		if (pObjective.EntityName == "FakeDButtonForTutorial")
			return true;

		bool isMissile = pObjective.EntityName.Contains("Cartouche_");
		if (isMissile)
		{
			// Cartouche steps carry the missile name in the mission Name;
			// createMissionTargetCartouche builds them this way.
			MissileToBeEquiped = pCurrentMission.Name;
			// si le missile est deja équipé on l'ignore
			if (!String.IsNullOrEmpty(MissileToBeEquiped) && MissileToBeEquiped == _fightContext.Player.GetCurrentFightEntityName())
			{
				// The right missile is already selected, so this step ends at once without hooking
				// anything.
				_current = null;
				return false;
			}
			// Pausing with true keeps cartouche selection open, since the player must pick a
			// missile during this pause.
			fightPause(true);
		}
		else
		{
			fightPause();
		}

		GameObject go = GameObject.Find(pObjective.EntityName);
		if (go != null)
			_targetedButton = pObjective.EntityName == "FakeButtonForTutorial" ? go.GetComponentInChildren<Button>() : go.GetComponent<Button>();

		// A numeric argument gives the step a timeout in seconds, but only when no deadline is
		// already running.
		if(_timestampOfNextStep == long.MaxValue && !string.IsNullOrEmpty(pObjective.TypeArgument)) 
		{
			double delay;
			if(double.TryParse(pObjective.TypeArgument, out delay)) 
			{
				_timestampOfNextStep = TimeProvider.GetServersNow().AddSeconds(delay).Ticks;
			} 
			else 
			{
				CustomDebug.LogError("[Tutorial] delay on button failed !");
			}
		}

		if (_targetedButton != null)
		{
			_targetButtonName = pCurrentMission.Name;
			_targetedButton.onClick.AddListener(onButtonClicked);
			if (pObjective.EntityName == "AttackButton")
            {
                // Starting the attack flow creates the persistent fight context early so the
                // reward values can be handed to it before the fight scene loads.
                GameObject contextGO = new GameObject("Fight Context", typeof(TutorialFight));
                DontDestroyOnLoad(contextGO);
                _fightContext = contextGO.GetComponent<TutorialFight>();
                _fightContext.RbReward = RbReward;
                _fightContext.NsReward = NsReward;
                _fightContext.BfReward = BfReward;
            }
			if (isMissile)
			{
				FightActorCartouche cartouche = _targetedButton.GetComponent<FightActorCartouche>();
				if (cartouche != null)
				{
					// The target cartouche is unlocked so the player can press it even if it would
					// otherwise be locked.
					cartouche.ForceUnlock();
				}
			}
		}
		else
		{
			_currentMissionCouldntBeInitialized = true;
		}

		// instant upgrade is a fake item
		if(pObjective.EntityName == "InstantUpgrade" || pObjective.EntityName == "Button_Action") // add the action button for skipping dialog in the tutorial
		{
			// These steps cost currency, so any shortfall against the mission's rewards list is
			// topped up first.
			assertHaveNeededCurrencies(pCurrentMission.rewards);
		}

		return false;
	}

	/// <summary>
	/// Sets up placing a building from the build menu. It requires the build menu to be the current
	/// screen; otherwise the step retries every frame. Completion comes through onEntityCreated
	/// once an entity with the objective's definition id is created.
	/// </summary>
	private void startMissionTutoCreateBuilding(Mission pCurrentMission, Objective pObjective)
	{
		// The build screen must not close on its own while the player is placing the building.
		KaboomScene.AutoCloseIsAuthorized = false;
		_isBuildingSet = false;
		
		_buildMenu = _screenManager.GetCurrent().GetComponent<BuildMenuScript>();
		if (_buildMenu == null)
		{
			_currentMissionCouldntBeInitialized = true;
			return;
		}

		_screenManager.OnCheckIfAllowedToGotoScreen += onButtonPressed;
		_targetButtonName = pCurrentMission.Name;

		// Buildings other than bunker and missile_launcher restore the passive-defense zone that
		// an earlier bunker or launcher step had forbidden.
		if (pObjective.EntityName != "bunker" && pObjective.EntityName != "missile_launcher")
		{
			_isBuildingSet = true;
			
			if (_zoneNotAllowedDuringTuto != null)
			{
				_zoneNotAllowedDuringTuto.Type = MapBoundaries.ZoneDefinition.ZoneType.PassiveDefense;
			}
		}
		else
		{
			_zoneNotAllowedDuringTuto = MapView.Instance.DefenseMap.SpecialZones.Find(m => m.Type == MapBoundaries.ZoneDefinition.ZoneType.PassiveDefense);

			if (_zoneNotAllowedDuringTuto != null)
			{
				_zoneNotAllowedDuringTuto.Type = MapBoundaries.ZoneDefinition.ZoneType.Forbidden;
			}
		}

		_buildMenu.SetTutorialTarget(pObjective.EntityName);

		// The step after this one is saved when it starts, so a resume never lands back inside the
		// build flow.
		_saveNextStep = true;
		_mapController.OnEntityCreated += onEntityCreated;
		_gestureComponent.AllowInteractionOnlyOn(null);
		assertHaveNeededCurrencies(pCurrentMission.rewards);
	}

    /// <summary>
    /// Selects a missile cartouche in the arsenal edit screen. If that screen is not open, it
    /// queues navigation steps in front and retries the step afterwards.
    /// </summary>
    private void startMissionTutoSelectMissile(Mission pCurrentMission, Objective pObjective)
	{
		KaboomScene.AutoCloseIsAuthorized = false;
		_targetMissileId = pObjective.EntityName;
		
		BaseScreenScript baseScreen = _screenManager.GetCurrent();

		if (baseScreen != null)
		{
            
			ArsenalEditMenuScript arsenalEdit = baseScreen.GetComponent<ArsenalEditMenuScript>();

			if (arsenalEdit != null)
			{
				// The returned object is assumed to exist once the arsenal screen is open.
				GameObject go = arsenalEdit.GetMissileCartouche(_targetMissileId);

				_targetedButton = go.GetComponent<Button>();

				_saveNextStep = true;

				_targetedButton.onClick.AddListener(onButtonClicked);

				assertHaveNeededCurrencies(pCurrentMission.rewards);

				return;
			}
		}

		_currentMissionCouldntBeInitialized = true;

		// The argument names which arsenal page is needed; see createFakeMissionToGoToFactory.
		createFakeMissionToGoToFactory(pObjective.TypeArgument);
	}

    /// <summary>
    /// Same flow as startMissionTutoSelectMissile, but targets a power cartouche instead of a
    /// missile.
    /// </summary>
    private void startMissionTutoSelectPower(Mission pCurrentMission, Objective pObjective)
    {
        KaboomScene.AutoCloseIsAuthorized = false;
        _targetMissileId = pObjective.EntityName;

        BaseScreenScript baseScreen = _screenManager.GetCurrent();

        if (baseScreen != null)
        {

            ArsenalEditMenuScript arsenalEdit = baseScreen.GetComponent<ArsenalEditMenuScript>();

            if (arsenalEdit != null)
            {
                GameObject go = arsenalEdit.GetPowerCartouche(_targetMissileId);

                _targetedButton = go.GetComponent<Button>();

                _saveNextStep = true;

                _targetedButton.onClick.AddListener(onButtonClicked);

                assertHaveNeededCurrencies(pCurrentMission.rewards);

                return;
            }
        }

        _currentMissionCouldntBeInitialized = true;

        createFakeMissionToGoToFactory(pObjective.TypeArgument);
    }

    /// <summary>
    /// Prepares the fight context before the fight scene loads; Update ends the step once something
    /// sets IsLoaded.
    /// </summary>
    private void startMissionTutoWaitForFightSceneLoaded(Objective pObjective)
    {
        IsLoaded = false;

        // Reuses a tutorial context already in the scene, such as the one created when
        // AttackButton was clicked, and creates a persistent one only when none exists.
        FightContext context = FindObjectOfType<FightContext>();
        _fightContext = context as TutorialFight;

        if (_fightContext == null)
        {
            GameObject contextGO = new GameObject("Fight Context", typeof(TutorialFight));
            DontDestroyOnLoad(contextGO);
            _fightContext = contextGO.GetComponent<TutorialFight>();
        }

        _fightContext.IsAttackTutorial = (pObjective.TypeArgument == "attack");
        _fightContext.CameraEvent = FightContext.CameraAction.Dezoom;
        _fightContext.mainCamera = Camera.main;
        _fightContext.IsSet = true;
        fightPause();
        // When the fight ends, goToMapStep fast-forwards the queue to the step that returns to the
        // map.
        _fightContext.OnTutorialFightEnd += goToMapStep;
    }

    /// <summary>
    /// Starts the wait for the return to the map: unhooks the fight-end handler, requests a save of
    /// the following step, and resumes fight time. Update ends the step once the Map scene is
    /// active and IsDoorOpened is set.
    /// </summary>
    private void startMissionTutoWaitForMapSceneLoaded(Objective pObjective)
    {
        _fightContext.OnTutorialFightEnd -= goToMapStep;
		// on autorise la selection d'un missile dans le tutoriel d'attaque
		_fightContext.Player.CanSelectFightEntityCartouche = (pObjective.TypeArgument == "attack");
        
        _saveNextStep = true;
        IsLoaded = false;
        _timer = 0;
        fightResume();
    }

    //with serveur the mission can't be started in right time because she can!t be created or don't really exist 
    //exemple : Missile intercepteur n'est pas créé directement par le joueur donc pas de mission MissionType.DragMissile
    private void startMissionTutoIntercepteMissile()
    {
        fightPause();


		// When the wrong missile is selected, a cartouche click step is queued ahead of this step,
		// which is re-queued to run again afterwards.
		if (!String.IsNullOrEmpty(MissileToBeEquiped) && MissileToBeEquiped != _fightContext.Player.GetCurrentFightEntityName())
		{
			// si le missile n'est pas équipé on l'équipe
			createMissionTargetCartouche(MissileToBeEquiped);
			_current = null;
			return;
		}

        // Spawns the click-here target; clicking it fires an interceptor through
        // onButtonClickedAndCreatMissile.
        _clickHere = Instantiate(_assetBundleController.GetAssetInBundle<GameObject>("screens", "Clickhere"));

        if(_clickHere != null)
        {
            if(_fightContext.Player.IsDefending)
            {
                setPositionButtonFight((_fightContext.Opponent as AttackTutorial).GetTutorialTarget());
            }

            // Taken after the optional repositioning below, so the arrow uses the final local
            // position.
            _arrowWorldPositionTarget = _clickHere.transform.localPosition;
            // This name makes SetArrow use the stored position instead of a button, and makes the
            // queued click step find this object's child Button.
            _clickHere.name = "FakeButtonForTutorial";
            Button missileButton = _clickHere.GetComponentInChildren<Button>();

            if(missileButton != null)
            {
                Mission fakeMission = new Mission
                {
                    MissionId = "ClickOnButton",
                    
                    Objectives = new Objectives
                    {
                        new Objective
                        {
                            Amount = 1, 
                            MissionT = MissionType.ClickOnButton, 
                            EntityName = "FakeButtonForTutorial"
                        }
                    }
                };

                missileButton.onClick.RemoveAllListeners();
                missileButton.onClick.AddListener(onButtonClickedAndCreatMissile);
                // The synthetic click step runs next, because _current is cleared below.
                _tutorialmissions.Insert(0, fakeMission);
            }
        }

        _current = null;
    }

    private void startMissionTutoDragMissile(Objective pObjective)
    {
		// The argument is "missile|trajectory|building"; for "X|T|B" the missile is X, T names a
		// preset trajectory, and B is the defense building to hit. Missing parts become null.
		string[] split = pObjective.TypeArgument.Split('|');
		MissileToBeEquiped = split[0];
		List<Vector2> targetTrajectory = (split.Length >= 2) ? GetCustomTrajectory(split[1]) : null;
		string blocksMissileOnLosToTarget = (split.Length >= 3) ? split[2] : null; // name of the building that are supposed to block the missile
		
		if (!String.IsNullOrEmpty(MissileToBeEquiped) && MissileToBeEquiped != _fightContext.Player.GetCurrentFightEntityName())
		{
			// si le missile n'est pas équipé on l'équipe
			createMissionTargetCartouche(MissileToBeEquiped);
			_current = null;
			return;
		}

        DragMissile(pObjective,targetTrajectory,blocksMissileOnLosToTarget);
    }

    /// <summary>
    /// Resumes the fight for the big wave and clears every stored arsenal list; Update spawns waves
    /// every 0.25 seconds while this step is current.
    /// </summary>
    private void startMissionTutoWaitForBigWave()
    {
        if (FightView.IsInstantiated)
            _fightContext.Player.CanSelectFightEntityCartouche = true; // on autorise le changment de missile après avoir perdu

        _timer = 0;
        fightResume();
		clearArsenal();
    }

	/// <summary>
	/// Readies a power for use and waits until the player fires it. Outside a fight the step is
	/// logged and skipped.
	/// </summary>
	private void startMissionWaitForPowerActivation(Objective pObjective)
	{
		if (!FightView.IsInstantiated)
		{
			CustomDebug.LogError("[TutorialManager] Can't start a WaitForPowerActivation mission without a fight.");
			_current = null;
			return;
		}

		if (!String.IsNullOrEmpty(pObjective.EntityName))
		{
			PowerDefinition powerDefinition = GameController.Instance.FightEntityController.GetFightEntityDefinition<PowerDefinition>(pObjective.EntityName);

			if (powerDefinition != null)
			{
				// The cooldown is ended and energy set to exactly the power's cost, so the player
				// can use it immediately.
				SingletonMonoBehaviour<FightView>.Instance.Context.Player.EndFightEntityCooldown(powerDefinition.id);
				SingletonMonoBehaviour<FightView>.Instance.Context.Player.SetCurrentEnergy(powerDefinition.id, powerDefinition.EnergyCost);
			}
			
			// If the power is not the selected cartouche, a cartouche click step is queued ahead
			// and this step re-runs after it.
			if (pObjective.EntityName != _fightContext.Player.GetCurrentFightEntityName())
			{
				createMissionTargetCartouche(pObjective.EntityName);
				_current = null;
				return;
			}
				

			fightPause();

			_fightContext.OnPlayerUsedPower += onPlayerUsedPower;

			// An optional argument names a defense building definition; the arrow points at the
			// first matching building and cartouche selection is locked.
			if (!String.IsNullOrEmpty(pObjective.TypeArgument))
			{
				BuildingView target = _fightContext.Player.DefenseBuildings.Find(building => building.BuildingEntity.gameDefinitionId == pObjective.TypeArgument);
				if (target != null)
				{
					_fightContext.Player.CanSelectFightEntityCartouche = false;
					_arrowWorldPositionTarget = target.transform.position;
				}
			}
		}
	}

	/// <summary>
	/// Passes a "key|value" pair from the argument to the opponent AI, then ends the step. Outside
	/// a fight, with a non-AI opponent, or with fewer than two parts, nothing is set.
	/// </summary>
	private void startMissionSetAIContextParameter(Objective pObjective)
	{
		_current = null;
		
		if (!FightView.IsInstantiated)
		{
			return;
		}

		BTAIPlayer ai = SingletonMonoBehaviour<FightView>.Instance.Context.Opponent as BTAIPlayer;
		if (ai == null)
		{
			return;
		}

		string[] infos = pObjective.TypeArgument.Split('|');
		if (infos == null || infos.Length <= 1)
		{
			return;
		}

		ai.SetContextValue(infos[0], infos[1]);
	}

	/// <summary>
	/// Gives the player whatever is missing for each cost. For a cost of 100 with 30 held, the
	/// deficit is 70: that amount is sent to the server and 70 is added to the local balance. Costs
	/// already covered are left alone.
	/// </summary>
	private void assertHaveNeededCurrencies(List<CostAndReward> pCosts)
	{
		foreach (var cost in pCosts)
		{
			string virtualCurrencyCode = CostAndReward.GetVirtualCurrencyCode(cost);
			int deficit = cost.amount - _playerData.GetCurrency(virtualCurrencyCode);
			if (deficit > 0)
			{
				bool godMode = PlayerData.IsGodMode;
				// God mode is switched on only around the currency calls and restored to its
				// earlier value afterwards.
				PlayerData.IsGodMode = true;
				GameController.Instance.NetworkController.SetVirtualCurrency(virtualCurrencyCode, deficit);
				CostAndReward costRewardTemp = new CostAndReward
				{
					amount = deficit,
					type = cost.type
				};
				giveCurrencyToPlayer(_playerData, costRewardTemp);
				PlayerData.IsGodMode = godMode;
			}
		}
	}

    /// <summary>
    /// Configures the dialog text and sound, then makes sure the screen's button and images are
    /// enabled.
    /// </summary>
    private void setNameInputBox(Objective pObjective)
    {
        setupDialogScreen(pObjective);
        var button = _screen.GetComponent<Button>();
        if (button != null)
        {
            button.enabled = true;
        }
        _screen.GetComponentInChildren<Image>().enabled = true;
        _screen.GetComponent<Image>().enabled = true;
    }

    // permet de s'assurer que le bon missile est présent en fight
	private void createMissionTargetCartouche(string pTarget)
	{
		// Builds a one-click step on the "Cartouche_<name>" button, with the missile name in Name,
		// where exitCheckWhenClickOnButtonMissionIsStarted reads it.
		Mission missionCartouche = new Mission
		{
			MissionId = "ClickOnButton",
			Name = pTarget,

			Objectives = new Objectives
			{
				new Objective
				{
					Amount = 1,
					MissionT = MissionType.ClickOnButton,
					EntityName = "Cartouche_" + pTarget
				}
			}
		};

		// The current step goes back in first, then the click step goes in front of it, giving
		// [cartouche click, current step, rest of the queue].
		_tutorialmissions.Insert(0, _current);
		_tutorialmissions.Insert(0, missionCartouche);
	}

    // gère le mega quête
    private void createQuest()
    {
        // Adds a first quest to the player's active missions: win 2 fights for a reward of 10 hard
        // currency. The step then ends at once.
        if (FightView.IsInstantiated)
            _fightContext.Player.CanSelectFightEntityCartouche = true; // on autorise le changment de missile après avoir perdu

        // instaciation de la mission du joueur
        CostAndReward rew = new CostAndReward
        {
            amount = 10,
            id = String.Empty,
            type = CostAndRewardType.HardCurrency
        };

        List<CostAndReward> tempPlayerMissionReward = new List<CostAndReward>();
        tempPlayerMissionReward.Add(rew);

        Mission tuto = new Mission();

        tuto.MissionId = "1_Q";
        tuto.Name = "$mission_pretty_victory_tittle";
        tuto.ObjectiveToLocalize = "$first_quest";

        tuto.Objectives.Add(new Objective()
        {
            Amount = 2,
            EntityName = String.Empty,
            MissionT = MissionType.WinFight,
            Rewards = tempPlayerMissionReward,
            TypeArgument = "$First_quest".ToLower(),
        });

        // The objective is forced into the in-progress state before the quest is added, so it
        // counts from now on.
        MissionInProgress mip = GameController.Instance.QuestController.CreateMissionInProgressWith(tuto);
        mip.objectives[0].Status = MissionProgressStatus.InProgress;
        GameController.Instance.PlayerData.MissionsInProgress.Add(mip);
        _current = null;
    }

    // permet de s'assurer que le joueur à le bon école pour commencer la mission avec le bon mode
    private void createFakeMissionToGoToFactory(string pFactory)
    {
        // Puts the interrupted step back at the queue front so it runs again after the navigation
        // steps.
        _tutorialmissions.Insert(0, _current);

        // "arsenal_attack" adds a click on EditAttackButton; any value other than "arsenal" adds
        // EditDefenseButton; "arsenal" adds no edit button step.
        if (pFactory != "arsenal")
        {
            string fakeButton = String.Empty;
            if (pFactory == "arsenal_attack")
            {
                fakeButton = "EditAttackButton";
            }
            else
            {
                fakeButton = "EditDefenseButton";
            }

            _current = new Mission()
            {
                MissionId = "auto-fix",
                Name = String.Empty,
                InteractableUIButtons = new List<string> { fakeButton },

                Objectives = new Objectives
                {
                    new Objective
                    {
                        Amount = 1,
                        EntityName = fakeButton,
                        MissionT = MissionType.ClickOnButton
                    }
                }
            };

            _tutorialmissions.Insert(0, _current);
        }

        // The MissileButton click ends up first, giving the order [MissileButton, optional
        // Edit*Button, interrupted step]. These "auto-fix" steps are purged when a step times out
        // in Update.
        _current = new Mission()
        {
            MissionId = "auto-fix",
            Name = String.Empty,
            InteractableUIButtons = new List<string> { "MissileButton" },

            Objectives = new Objectives
            {
                new Objective
                {
                    Amount = 1,
                    EntityName = "MissileButton",
                    MissionT = MissionType.ClickOnButton
                }
            }
        };

        _tutorialmissions.Insert(0, _current);
        // Clearing _current makes the next Update pop the MissileButton step.
        _current = null;
    }

    /// <summary>
    /// Pauses the fight and shows a drag hint; the player's drawn trajectory is handled by
    /// onTrajectoryChoosen.
    /// </summary>
    private void DragMissile(Objective pObjectif, List<Vector2> pTrajectory, string pTargetName)
    {
        fightPause();

        GameObject fakeButtonPrefab = _assetBundleController.GetAssetInBundle<GameObject>("screens", "DragHere");
        _clickHere = Instantiate(fakeButtonPrefab);

        if(_clickHere != null)
        {
            _clickHere.name = "FakeDragButtonForTutorial";
            _fightContext.Player.OnTrajectoryChoosen += onTrajectoryChoosen;
            
            if (_fightContext.Player.IsDefending)
            {
                DragDef(pObjectif);
            }
            else
            {
                // In an attack, the target is the first opponent building of the named definition
                // that still has hit points.
                BuildingView buildingView = _fightContext.Opponent.DefenseBuildings.Find(building => building.BuildingEntity.gameDefinitionId == pTargetName && building.GetCurrentStat("hitpoint") > 0);
                DragAtt(buildingView, pTrajectory);
            }
        }

        _tutorialArrow.SetActive(false);
    }

    /// <summary>
    /// Places the attack drag hint over the target building. With no living target, the step is
    /// abandoned and its listener and hint are removed.
    /// </summary>
    private void DragAtt(BuildingView pTarget, List<Vector2> pTrajectory)
    {
        if(pTarget == null)
        {
            _fightContext.Player.OnTrajectoryChoosen -= onTrajectoryChoosen;
            Destroy(_clickHere);
            _current = null;
            return;
        }
            
        GameObject root = GameObject.FindWithTag("MainUI");
        _clickHere.transform.SetParent(root.transform);
        _clickHere.transform.localScale = Vector3.one;

        RectTransform rect = _clickHere.GetComponent(typeof(RectTransform)) as RectTransform;
        // The size and pivot at the top centre make the hint extend from the target along its
        // rotation.
        rect.sizeDelta = new Vector2(200, 640);
        rect.pivot = new Vector2(.5f,1);
        
        Vector3 targetLocalPosition = SingletonMonoBehaviour<FightView>.Instance.DefenseMap.MapCoordToLocalPosition(pTarget.BuildingEntity.coordonates);
        
        // Without a usable preset, the hint is tilted by a random whole angle from -40 to 39
        // degrees; with a preset, it is aligned to the trajectory's first segment.
        if(pTrajectory == null || pTrajectory.Count <= 1)
        {
            _clickHere.transform.localRotation = Quaternion.Euler(0,0,UnityEngine.Random.Range(-40,40));
        }
        else
        {
            var direction = pTrajectory[1] - pTrajectory[0];
            Quaternion targetRotation = Quaternion.FromToRotation(Vector3.up, direction);
            _clickHere.transform.rotation = targetRotation;
        }
        
        targetLocalPosition = Camera.main.WorldToScreenPoint(targetLocalPosition);
        
        _clickHere.transform.position = targetLocalPosition;
        _targetBuilding = pTarget;
    }

    /// <summary>
    /// Places the defence drag hint. A "freeze" argument uses the freeze animation and sprite at a
    /// larger size; any other argument uses the normal drag animation, tilted 30 degrees.
    /// </summary>
    private void DragDef(Objective objectif)
    {
        GameObject root = GameObject.FindWithTag("MainUI");

        _clickHere.transform.SetParent(root.transform);

        string[] split = objectif.TypeArgument.Split('|');

        if (split[0] =="freeze")
        {
            Animator anim = _clickHere.GetComponentInChildren<Animator>();
            if (anim != null)
            {
                anim.SetBool("IsFreeze", true);
                anim.Play("AnimDragFreeze");
            }

            Image imagePrefab = _clickHere.GetComponent<Image>();
            imagePrefab.sprite = _assetBundleController.GetAssetInBundle<Sprite>("hud", "DRAG_TUTO");
            SetDragDefPosition(new Vector2(636, 333), new Vector3(2,2,2) ,Vector2.zero);
        }
        else
        {
            Animator anim = _clickHere.GetComponentInChildren<Animator>();
            if (anim != null)
            {
                anim.SetBool("IsFreeze", false);
                anim.Play("AnimDrag");
            }
            SetDragDefPosition(new Vector2(200, 640), Vector3.one, new Vector2(20,55));
            _clickHere.transform.localRotation = Quaternion.Euler(0, 0, 30);
        }
    }

    /// <summary>
    /// Anchors the hint near a fixed defense building. The building's map position is shifted left
    /// by pAdd.x and up by pAdd.y, so (20, 55) moves it 20 left and 55 up, then converted to screen
    /// space. A zero offset also moves the pivot to the bottom-right corner.
    /// </summary>
    private void SetDragDefPosition(Vector2 psizeDelta, Vector3 pLocalScale, Vector2 pAdd)
    {
        _clickHere.transform.localScale = pLocalScale;
        RectTransform rect = _clickHere.GetComponent(typeof(RectTransform)) as RectTransform;
        if (pAdd == Vector2.zero)
        {
            rect.pivot = new Vector2(1, 0);
        }
        rect.sizeDelta = psizeDelta;

        BuildingView buildingView = SingletonMonoBehaviour<FightView>.Instance.GetBuildingAround(new Vector3(145, -109, -1.02f));
        Vector3 targetLocalPosition = SingletonMonoBehaviour<FightView>.Instance.DefenseMap.MapCoordToLocalPosition(buildingView.BuildingEntity.coordonates);
        targetLocalPosition = new Vector3(targetLocalPosition.x - pAdd.x,targetLocalPosition.y + pAdd.y, _clickHere.transform.position.z);
        targetLocalPosition = Camera.main.WorldToScreenPoint(targetLocalPosition);
        _clickHere.transform.position = targetLocalPosition;
    }

	/// <summary>
	/// Looks up a preset trajectory by name in the loaded config; returns null, with a warning, for
	/// an empty name or no match.
	/// </summary>
	public List<Vector2> GetCustomTrajectory(string pTrajectoryName)
	{
		if(string.IsNullOrEmpty(pTrajectoryName)) 
		{
            CustomDebug.LogWarning("[TutorialManager] To get a custom trajectory you must provide a name !");
			return null;
		}

		Trajectory foundTrajectory = _customTrajectories.Trajectories.Find(trajectory => trajectory.Name == pTrajectoryName);
		
		if(foundTrajectory == null) 
		{
			CustomDebug.LogWarningFormat("[TutorialManager] No custom trajectory named {0} was found !",pTrajectoryName);
			return null;
		}

        return foundTrajectory.Points;
    }

    /// <summary>
    /// Opens the argument's screen on the map and disables its button, raw image and image, then
    /// ends the step at once while the screen stays open.
    /// </summary>
    private void ActionMap(Objective pObjective)
    {
        // The building step's navigation gate is removed so it cannot block or react to this
        // screen change.
        _screenManager.OnCheckIfAllowedToGotoScreen -= onButtonPressed;
        _screen = _screenManager.Goto(ScreenManager.LayerName.SCREENS, pObjective.TypeArgument);
        setupDialogScreen(pObjective);
        _screen.GetComponent<Button>().enabled = false;
        _screen.GetComponentInChildren<RawImage>().enabled = false;
        _screen.GetComponent<Image>().enabled = false;
        _current = null;
    }

    /// <summary>
    /// In a fight, opens the argument's screen and ends the step at once. "TutorialDialogAxelot"
    /// also gets extra HUD parts and keeps its button and images enabled; other screens have them
    /// disabled.
    /// </summary>
    private void ActionFight(Objective pObjective)
    {
        fightPause();
        KaboomScene.AutoCloseIsAuthorized = true;
        _screen = _screenManager.Goto(ScreenManager.LayerName.SCREENS, pObjective.TypeArgument);
		if(pObjective.TypeArgument == "TutorialDialogAxelot")
		{
            _screen.GetComponent<BaseScreenScript>().uiToShow = UIMask.Resources | UIMask.User | UIMask.Build | UIMask.Attack;
		}
        setupDialogScreen(pObjective);
        _currentScreenName = _screen.name;
        if (pObjective.TypeArgument != "TutorialDialogAxelot")
        {
            _screen.GetComponent<Button>().enabled = false;
            _screen.GetComponentInChildren<RawImage>().enabled = false;
            _screen.GetComponent<Image>().enabled = false;
        }
        _current = null;
        fightPause();
    }

    /// <summary>
    /// Sets text and voice only when the screen is a DialogScreen. The first match wins: an
    /// argument containing "Geo" gets the geo sound even if it also contains "Boor". The text is
    /// the localized EntityName.
    /// </summary>
    private void setupDialogScreen(Objective pObjective)
    {
        DialogScreen dialogScreen = _screen.GetComponent<DialogScreen>();
        if (dialogScreen == null)
        {
            return;
        }
        if (pObjective.TypeArgument.Contains("Geo"))
        {
            dialogScreen.SoundName = "geo";
        }
        else if (pObjective.TypeArgument.Contains("BoorHappy"))
        {
            dialogScreen.SoundName = "boor_happy";
        }
        else if (pObjective.TypeArgument.Contains("BoorSad"))
        {
            dialogScreen.SoundName = "boor_sad";
        }
        dialogScreen.SetDialog(pObjective.EntityName.ToLocalized());
    }

    /// <summary>
    /// Does nothing outside a fight. In a fight it pauses the fight timer and timed objects and
    /// sets cartouche selectability to pSwitchMissile, so a plain pause also locks missile
    /// switching.
    /// </summary>
    private static void fightPause(bool pSwitchMissile = false)
    {
        if (FightView.IsInstantiated)
        {
            SingletonMonoBehaviour<FightView>.Instance.Context.Player.CanSelectFightEntityCartouche = pSwitchMissile;
            SingletonMonoBehaviour<FightView>.Instance.Timer.Pause();
            TimedGameObject.Pause();
        }
    }

    /// <summary>
    /// The fight timer is resumed only in a fight, but the time scale and timed objects are reset
    /// in any scene.
    /// </summary>
    private static void fightResume()
    {
        if (FightView.IsInstantiated)
        {
            SingletonMonoBehaviour<FightView>.Instance.Timer.Play();
        }
        TimedGameObject.SetTimeScale(1);
        TimedGameObject.Resume();
    }

    /// <summary>
    /// The first big-wave call spawns 16 missiles (8 pairs) and ends the step. Later WaitForBigWave
    /// steps spawn a pair of random missiles every 0.25 seconds until the fight state is Exit.
    /// </summary>
    private void createMegaWave()
    {
        if(!_bigAttackAreCreated)
        {
            CreateArmyTuto(8);
            _current = null;
        }
        else
        {
            _fightContext.CameraEvent = FightContext.CameraAction.Cinema;
            CreateArmyTuto(1, String.Empty);
            // Subtracting the interval, rather than zeroing the timer, keeps the spawn rate steady
            // when a frame overshoots 0.25.
            _timer -= 0.25f;
            if (_fightContext.State == FightState.Exit)
            {
                _current = null;
            }
        }
    }

    /// <summary>
    /// Spawns 2 × pNumber missiles at the player's defense buildings, since the loop runs from
    /// -pNumber to pNumber - 1. An empty name picks randomly among four missile types for each
    /// missile.
    /// </summary>
    public void CreateArmyTuto(int pNumber, string pName = "cruzader")
    {
        _bigAttackAreCreated = true;

        MissileDefinition missile;
        string[] missiles = new string[] { string.Empty };
        if (string.IsNullOrEmpty(pName))
        {
            missiles = new[] { "bill", "flash", "cruzader", "lee" };
        }
        missile = GameController.Instance.FightEntityController.GetFightEntityDefinition<MissileDefinition>(pName);

        List<Vector2> trajectory = new List<Vector2>();

        Vector2 missileStartPos;
        var defenseBuildings = _fightContext.Player.GetDefenseBuildings();
        for (int i = pNumber * -1; i < pNumber; i++)
        {
            missile = GameController.Instance.FightEntityController.GetFightEntityDefinition<MissileDefinition>(pName == string.Empty ? missiles[UnityEngine.Random.Range(0, missiles.Length)] : pName);
            BuildingView victim = defenseBuildings[UnityEngine.Random.Range(0, defenseBuildings.Count)];
            // Random.Range on ints excludes the maximum, so the start offset is 20 × (-11..10),
            // from -220 to 200 in steps of 20, and the start height is 123 to 133.
            float finalPos =  20 * UnityEngine.Random.Range(-11, 11);
            missileStartPos = _fightContext.Opponent.SetStartPoint(finalPos, 123f + UnityEngine.Random.Range(0, 11));
            trajectory = _fightContext.Opponent.SetTrajectory(missileStartPos, null, SingletonMonoBehaviour<FightView>.Instance.DefenseMap.MapCoordToLocalPosition(victim.BuildingEntity.coordonates));
            _fightContext.Opponent.CreateMissile(missile, trajectory, FightSide.Attack, _fightContext.Opponent);
        }
    }
    #endregion

    #region System.Mono
    /// <summary>
    /// Advances the tutorial. A null step pops the next one, wait steps check their conditions, an
    /// expired deadline forces an advance, and anything else retries a failed setup and updates the
    /// arrow.
    /// </summary>
    protected void Update()
    {
        if(_current == null)
        {
            doNext();
            return;
        }
        else if(_current != null)
        {
            MissionType currentMissionType = _current.Objectives[0].MissionT;

            // Big wave
            if(currentMissionType == MissionType.WaitForBigWave)
            {
                // The big wave spawns only once more than 0.25 seconds have accumulated; before
                // that, the deadline check below still runs.
                _timer += Time.deltaTime;
                if (_timer > 0.25f)
                {
                    createMegaWave();
                    return;
                }
            }
            // WaitForStartFight return to CreateMissionInformation if victory
            else if(currentMissionType == MissionType.WaitForStartFight)
            {
                if(FightView.IsInstantiated)
                {
                    // Once the fight view exists, missile selection is locked and any selected
                    // missile is cleared before the step ends; until then the frame simply waits.
                    _fightContext.Player.CanSelectFightEntityCartouche = false; // on ne peut pas selectionner le missile
                    _fightContext.Player.UpdateCurrentFightEntity(null); //on force la désélection des missiles
                    _current = null;
                }
                return;
            }
            // wait that scene id loaded
            else if(currentMissionType == MissionType.WaitForFightSceneLoaded && IsLoaded)
            {
                // The flag is reset first so a later load-wait step starts from false.
                IsLoaded = false;
                onSceneLoaded();
                _current = null;
                return;
            }
            // wait se ramener sur la map et ouvrir la porte
            else if(currentMissionType == MissionType.WaitForMapSceneLoaded && SceneManagerHelper.ActiveSceneName == "Map" && IsDoorOpened)
            {
                _saveNextStep = true;
                InitTutoUI();
                _current = null;
                return;
            }
            
            // Timeout: queued "auto-fix" navigation steps are discarded, the deadline is reset and
            // the button hook removed before advancing.
            if(TimeProvider.GetServersNow().Ticks > _timestampOfNextStep)
            {
                _tutorialmissions.RemoveAll(m => m.MissionId == "auto-fix");
                _timestampOfNextStep = long.MaxValue;
                if (_targetedButton != null)
                {
                    _targetedButton.onClick.RemoveListener(onButtonClicked);
                }
                _targetedButton = null;
                _current = null;
                return;
            }
        }

        if(_currentMissionCouldntBeInitialized)
        {
            startMissionTuto(_current);
        }

        SetArrow();
    }
    
    /// <summary>
    /// Points the tutorial arrow at the targeted UI button or at a stored world position, and hides
    /// it when there is neither.
    /// </summary>
    private void SetArrow() // gère les flêches de la tragectoire
    {
        if(_current == null)
        {
            return;
        }
        
        // verification on de la flêche is null
        if(_tutorialArrow == null)
        {
            // The arrow can be destroyed with a scene change, so the UI is rebuilt before use.
            InitTutoUI();
            if(_tutorialArrow == null)
                return;
        }

        if(_targetedButton == null)
        {
            // Button and missile-select steps whose button has gone, for example after a screen
            // change, are set up again.
            if(_current.Objectives[0].MissionT == MissionType.ClickOnButton || _current.Objectives[0].MissionT == MissionType.SelectMissile)
            {
                startMissionTuto(_current);
                return;
            }
        }

        if(_targetedButton != null || _arrowWorldPositionTarget != null)
        {
            _tutorialArrow.transform.localScale = Vector3.one;

            Vector3 pos;
            Vector3 worldPos;

            if(_targetedButton != null && (_clickHere == null || _clickHere.name != "FakeButtonForTutorial"))
            {
                // The arrow shows only while its button is active.
                _tutorialArrow.SetActive(_targetedButton.gameObject.GetActive());
                pos = Camera.main.ScreenToViewportPoint(_targetedButton.transform.position);
                RectTransform targetedButtonRect = (RectTransform)_targetedButton.transform;
                Bounds bounds = RectTransformUtility.CalculateRelativeRectTransformBounds(_root.transform, targetedButtonRect);
                
                
                worldPos = RectTransformUtility.WorldToScreenPoint(null, _targetedButton.transform.position + ((Vector3)targetedButtonRect.rect.center));
                // ScreenToViewportPoint gives 0 to 1, so a button in the upper half of the screen
                // gets the arrow flipped vertically.
                if (pos.y > .5f)
                {
                    _tutorialArrow.transform.localScale = new Vector3(1, -1, 1);
                }
                // Bounds are relative to the UI root, so the arrow is placed at the button's
                // centre in root-local space.
                _tutorialArrow.transform.localPosition = bounds.center;
            }
            else
            {
                //Fake Button, use arrowWorldPositionTarget
                
                if(_tutorialArrow != null)
                {
                    _tutorialArrow.SetActive(true);
                }

                worldPos = RectTransformUtility.WorldToScreenPoint(Camera.main, _arrowWorldPositionTarget.Value);
                _tutorialArrow.transform.position = worldPos;
            }
        }
        else if(_tutorialArrow != null)
        {
            _tutorialArrow.SetActive(false);
        }
    }

    /// <summary>
    /// Places the click-here target on the line from the tutorial missile position to the building,
    /// 40% of the way along. With a missile at (0, 0) and a building at (100, 50), it lands at (40,
    /// 20) with z -3. Otherwise it sits on the building.
    /// </summary>
    private void setPositionButtonFight(BuildingView pBuildingView, bool IsClickHere = true)
    {
        Vector3 targetLocalPosition = SingletonMonoBehaviour<FightView>.Instance.DefenseMap.MapCoordToLocalPosition(pBuildingView.BuildingEntity.coordonates);
        if (IsClickHere)
        {
            Vector2 newTargetLocalPosition;
            if (_fightContext.Player.IsDefending)
                newTargetLocalPosition = Vector2.Lerp((_fightContext.Opponent as AttackTutorial).TargetMissilePos, targetLocalPosition, .4f);
            else
                newTargetLocalPosition = Vector2.Lerp((_fightContext.Opponent as DefenseTutorial).TargetMissilePos, targetLocalPosition, .4f);


            _clickHere.transform.localPosition = new Vector3(newTargetLocalPosition.x, newTargetLocalPosition.y, -3);
        }
        else
            _clickHere.transform.localPosition = targetLocalPosition;
    }
    #endregion

    /// <summary>
    /// Rebuilds one power list from the WaitForPowerActivation steps of one fight, using mission
    /// ids as numbers. Attack: ids strictly between the last fight-load step and the last
    /// map-return step, so ids 10 and 20 select 11 to 19. Defence: ids below the first map-return
    /// step.
    /// </summary>
    public void AssertHavingNeededPowerToFight(PlayerData pPlayerData, bool pIsPlayerInAttack)
    {
        if(pIsPlayerInAttack)
        {
            Mission endOfFirstFightMission = _allTutorialmissions.LastOrDefault(tutoMission => tutoMission.Objectives[0].MissionT == MissionType.WaitForFightSceneLoaded);

            if(endOfFirstFightMission == null)
            {
                return;
            }

            Mission startOfThirdFightMission = _allTutorialmissions.LastOrDefault(tutoMission => tutoMission.Objectives[0].MissionT == MissionType.WaitForMapSceneLoaded);

            if(startOfThirdFightMission == null)
            {
                return;
            }

            // int.Parse throws on any mission id that is not numeric.
            int startOfSecondFightId = int.Parse(endOfFirstFightMission.MissionId);
            int endOfSecondFightId = int.Parse(startOfThirdFightMission.MissionId);

            IEnumerable<string> neededPowerForSecondFight = _allTutorialmissions
                                                                    .Where(tutoMission => int.Parse(tutoMission.MissionId) > startOfSecondFightId
                                                                                       && int.Parse(tutoMission.MissionId) < endOfSecondFightId
                                                                                       && tutoMission.Objectives[0].MissionT == MissionType.WaitForPowerActivation)
                                                                    .Select(filteredMission => filteredMission.Objectives[0].EntityName);

            // The list is cleared and refilled, so the player holds exactly the powers the fight's
            // steps use, in queue order.
            pPlayerData.PowerData.Attacks.Clear();

            foreach(string power in neededPowerForSecondFight)
            {
                pPlayerData.PowerData.Attacks.Add(power);
            }
        }
        else
        {
            Mission endOfFirstFightMission = _allTutorialmissions.FirstOrDefault(tutoMission => tutoMission.Objectives[0].MissionT == MissionType.WaitForMapSceneLoaded);

            if(endOfFirstFightMission == null)
            {
                return;
            }

            int endOfFirstFightId = int.Parse(endOfFirstFightMission.MissionId);

            IEnumerable<string> neededPowerForFirstFight = _allTutorialmissions
                                                                    .Where(tutoMission => int.Parse(tutoMission.MissionId) < endOfFirstFightId
                                                                                       && tutoMission.Objectives[0].MissionT == MissionType.WaitForPowerActivation)
                                                                    .Select(filteredMission => filteredMission.Objectives[0].EntityName);

            pPlayerData.PowerData.Defenses.Clear();

            foreach(string power in neededPowerForFirstFight)
            {
                pPlayerData.PowerData.Defenses.Add(power);
            }
        }
    }

	// Méthode pour l'attaque ou les missiles seront dans l'ordre indiqué dans le serveur OneLine
	public void AssertHavingNeededMissileToFight(PlayerData pPlayerData)
	{
        // Collects the missile names of the DragMissile steps still queued before the first
        // remaining map-return step, and installs them as the attack loadout only when it differs.
        Mission firstInFightMission = _tutorialmissions.Find(mission => mission.Objectives[0].MissionT == MissionType.WaitForMapSceneLoaded);

        if(firstInFightMission == null)
        {
            return;
        }

		List<string> neededMissileToFight = new List<string>();

		foreach (Mission tutoMission in _tutorialmissions)
		{
            // Ids rise in queue order, so the first id at or past the map-return step ends the
            // scan.
            if(int.Parse(tutoMission.MissionId) >= int.Parse(firstInFightMission.MissionId))
            {
                break;
            }

			Objective currentObjectif = tutoMission.Objectives[0];
			if (currentObjectif.MissionT == MissionType.DragMissile)
			{
				string[] split = currentObjectif.TypeArgument.Split('|');
				// Only the missile part of "missile|trajectory|building" counts, and each missile
				// is kept once, at its first use.
				if (!neededMissileToFight.Contains(split[0]))
				{
					neededMissileToFight.Add(split[0]);	
				}
			}
		}
	
		if(!needChangeMissileListToFight(pPlayerData,neededMissileToFight))
		{
			return;
		}

		pPlayerData.MissileData.Attacks.Clear();

		for (int i = 0; i < neededMissileToFight.Count; i++)
		{
			pPlayerData.MissileData.Attacks.Add(neededMissileToFight[i]);
		}
	}

	/// <summary>
	/// Order-sensitive: ["a","b"] against ["b","a"] returns true, as does any difference in length.
	/// </summary>
	private bool needChangeMissileListToFight(PlayerData pPlayerData,List<string> pNeededMissileToFight)
	{
		if(pPlayerData.MissileData.Attacks.Count != pNeededMissileToFight.Count)
		{
			return true;
		}

		for(int i = 0; i < pPlayerData.MissileData.Attacks.Count; i++)
		{
			if(pPlayerData.MissileData.Attacks[i] != pNeededMissileToFight[i])
			{
				return true;
			}
		}

		return false;
	}

    // méthode employée par l'ArsénalEditMenu, pour mettre en avant les missiles à équiper
    public List<string> GetEquippedMissileDuringTuto()
    {
        // Lists the missile names from SelectMissile steps on "arsenal_attack", leaving out names
        // that start with "power_".
        List<string> missileList =
        (from tutoMission in _allTutorialmissions
        let curObj = tutoMission.Objectives[0]
        where curObj.MissionT == MissionType.SelectMissile && curObj.TypeArgument == "arsenal_attack" && !curObj.EntityName.StartsWith("power_")
        select curObj.EntityName).ToList();

        return missileList;
    }

	/// <summary>
	/// Empties all four loadout lists on the global player data.
	/// </summary>
	private void clearArsenal()
    {
        PlayerData playerData = GameController.Instance.PlayerData;

        playerData.MissileData.Attacks.Clear();
        playerData.MissileData.Defenses.Clear();
        playerData.PowerData.Attacks.Clear();
        playerData.PowerData.Defenses.Clear();
    }

    #region eventHandlers
    // Lors d'un click sur un building
    private void onBuildingClicked(PlayerEntity pTargetEntity)
    {
        // Clicks on other buildings are ignored; the matching click unhooks both handlers and ends
        // the step.
        if (pTargetEntity == _targetedEntity)
        {
            SingletonMonoBehaviour<MapView>.Instance.OnBuildingClicked -= onBuildingClicked;
            _screenManager.OnCheckIfAllowedToGotoScreen -= onButtonPressed;
            _arrowWorldPositionTarget = null;
            // A building still awaiting purchase confirmation is confirmed by clicking it.
            if (_targetedEntity == _mapController.PendingEntity)
            {
                _mapController.ValidateEntityPurchase(TimeProvider.GetServersNow().Ticks);
            }
            _isbuildingClicked = true;
            _current = null;
        }
    }

    /// <summary>
    /// Fight-end handler. It drops queued steps until the next map-return or "VictoryTutoFight"
    /// step. A defending player also gets an ExitButton click step first. Calls arriving while one
    /// of those steps is already current are ignored.
    /// </summary>
    private void goToMapStep()
    {
        if(_current != null)
        {
            Objective currentObjective = _current.Objectives[0];

            if(currentObjective.MissionT == MissionType.WaitForMapSceneLoaded)
            {
                return;
            }

            if(currentObjective.EntityName == "VictoryTutoFight")
            {
                return;
            }
        }

        _tutorialArrow.SetActive(false);
        _targetedButton = null;
        _arrowWorldPositionTarget = null;
        _current = null;
        _timestampOfNextStep = long.MaxValue;

        // Steps that fall inside the fight are discarded, so the tutorial does not wait on fight
        // actions after the fight is over.
        while(_tutorialmissions.Count != 0)
        {
            Objective currentObjective = _tutorialmissions[0].Objectives[0];

            if(currentObjective.MissionT != MissionType.WaitForMapSceneLoaded)
            {
                if(currentObjective.EntityName == "VictoryTutoFight")
                {
                    break;
                }

                _tutorialmissions.RemoveAt(0);
            }
            else
            {
                break;
            }
        }

        if (_fightContext.Player.IsDefending)
        {
            Mission fakeMission = new Mission
            {
                MissionId = "fake",
                Objectives = new Objectives
                {
                    new Objective { Amount = 1, EntityName = "ExitButton", MissionT = MissionType.ClickOnButton}
                },
                InteractableUIButtons = new List<string> { "ExitButton" }
            };
            _tutorialmissions.Insert(0, fakeMission);
        }

        fightResume();

        if(_clickHere != null)
        {
            Destroy(_clickHere);
        }
    }
    
    private void onDialogClosed(BaseScreenScript pScene)
    {
        // A null screen is treated as the dialog closing, as is a screen whose object name matches
        // the opened dialog.
        if (pScene == null || pScene.gameObject.name == _currentScreenName)
        {
            _screenManager.OnScreenClosed -= onDialogClosed;
            _current = null;
        }
    }

    /// <summary>
    /// Unhooks itself on the first close of any screen, then shows the missile panel again.
    /// </summary>
    private void onActiveMissileButton(BaseScreenScript pScreen)
    {
        _screenManager.OnScreenClosed -= onActiveMissileButton;
        if (FightView.IsInstantiated)
        {
            FightView.Instance.MissilePanel.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Only creation of the objective's definition id counts. The step then switches to confirming
    /// the placement: it hooks AcceptButton and focuses the camera on the pending entity, and the
    /// AcceptButton click ends the step.
    /// </summary>
    private void onEntityCreated(PlayerEntity pPlayerEntityCreated, MapType pTargetedMap)
    {
        if (pPlayerEntityCreated.gameDefinitionId != _current.Objectives[0].EntityName)
        {
            return;
        }
        
        _buildMenu = _screenManager.GetCurrent().GetComponent<BuildMenuScript>();

        _mapController.OnEntityCreated -= onEntityCreated;
        _screenManager.OnCheckIfAllowedToGotoScreen -= onButtonPressed;

        // With no pending entity there is nothing to confirm, and the step stays current with no
        // handlers attached.
        if (_mapController.PendingEntity == null)
        {
            return;
        }
        
        // The following step is saved with no deadline, so a resume lands after this build even if
        // the confirmation is never clicked.
        if(_tutorialmissions.Count != 0)
        {
            saveTutoStep(_tutorialmissions[0].MissionId, long.MaxValue);
        }
        
        GameObject go = GameObject.Find("AcceptButton");

        if (go != null)

        {
            _targetedButton = go.GetComponent<Button>();
            if (_targetedButton != null)
            {
                _targetButtonName = "AcceptButton";
                _targetedButton.onClick.AddListener(onButtonClicked);
            }
        }

        _targetedEntity = _mapController.PendingEntity;

        GameObject gameObject = SingletonMonoBehaviour<MapView>.Instance.GetEntityGameObject(_targetedEntity);
        SingletonMonoBehaviour<CameraController>.Instance.Target = gameObject;
        KaboomScene.Context = _targetedEntity;
    }

    /// <summary>
    /// Ends a button step: unhooks the button, clears the missile requirement and the deadline,
    /// advances, and resumes the fight.
    /// </summary>
    private void onButtonClicked()
    {
        if (_targetedButton != null)
        {
            _targetedButton.onClick.RemoveListener(onButtonClicked);

            if (_targetedButton.name == "Button_Action") // add button action to be able to skip the dialog in the tutorial with the skip button
            {
                 // we need to save the step here, because it's the end of the tutorialmission
                 // but the tutorial is not finished so the step will be incorrect, unless it is saved here. Btw, it will not be saved twice cause we remove the listener.
                saveTutoStep(_tutorialmissions[0].MissionId, long.MaxValue);
            }
        }

        MissileToBeEquiped = String.Empty;
        _timestampOfNextStep = long.MaxValue;
        _targetedButton = null;
        _current = null;
        fightResume();
    }

    /// <summary>
    /// Fires the interceptor for the click-here step from the launcher nearest the tutorial target.
    /// It starts 25 units above the launcher and flies straight to the click-here position, on the
    /// Defense side. The cooldown restarts and the step ends.
    /// </summary>
    private void onButtonClickedAndCreatMissile()
    {
        BoomizFightingPlayer player = _fightContext.Player;
        BuildingView missileLauncher = SingletonMonoBehaviour<FightView>.Instance.GetMissilesLauncherAround(((_fightContext.Opponent as AttackTutorial).GetTutorialTarget()).transform.localPosition);
        MissileDefinition missile = player.GetSelectedDefinition() as MissileDefinition;

        Vector3 coordonateLauncher = SingletonMonoBehaviour<FightView>.Instance.DefenseMap.MapCoordToLocalPosition(missileLauncher.BuildingEntity.coordonates);
        Vector2 missileStartPos;
        missileStartPos.y = coordonateLauncher.y + 25;
        missileStartPos.x = coordonateLauncher.x;

        //we use Z = -5 so the missile appears behind the building that launched it
        Vector3 missileStartWorldPos = new Vector3(missileStartPos.x, missileStartPos.y, -5);

        List <Vector2> trajectoryPositions = new List<Vector2> ();
        trajectoryPositions.Add(missileStartPos);
        trajectoryPositions.Add(_clickHere.transform.localPosition);

        _fightContext.InstantiateMissile(missile.id, missileStartWorldPos, Quaternion.identity, _playerData.MissileData.GetFightEntityUpgradeLvl(missile.id), trajectoryPositions, FightSide.Defense
        ,missile.trajectoryType, player);
        player.RestartFightEntityCooldown(missile.id);

        _targetedButton = null;
        _arrowWorldPositionTarget = null;

        _current = null;

        if(_clickHere != null)
        {
          Destroy(_clickHere);
        }

        fightResume();
    }

    private void onSceneLoaded()
    {
        InitTutoUI();
    }

    /// <summary>
    /// Gate consulted before each screen change; returning true allows it. The target screen, or
    /// any screen when there is no target, ends the gate. Listed dialog screens and "BuildHUD"
    /// always pass, and "ShowDefenseBuilding" passes once per building placement.
    /// </summary>
    private bool onButtonPressed(string pName)
    {
        List<string> butionsWhichShouldntChangeState = new List<string>()
        {
            "TutorialDiallogGeoFight"
            , "TutorialDiallogGeoFight2"
            , "TutorialDialogAction"
            , "TutorialDialogAxelot"
            , "TutorialDialogBoorHappy"
            , "TutorialDialogBoorSad"
            , "TutorialDialogGeoCrossed"
            ,"TutorialDialogGeoExplains"
            ,"TutorialDialogGeoScared",
            "ResultMatch",
            "ExitButton"
        };

        if (pName == _targetButtonName || String.IsNullOrEmpty(_targetButtonName))
        {
            fightResume();
            _screenManager.OnCheckIfAllowedToGotoScreen -= onButtonPressed;
            // Opening the factory on a building step also ends that step, unless the current step
            // is itself the MissileButton click.
            if (pName == "BoomizMenuFactory")
            {
                if (_current.Objectives[0].EntityName == "MissileButton")
                {
                    return true;
                }

                _gestureComponent.AllowInteractionOnlyOn(null);
                _arrowWorldPositionTarget = null;
                
                if (_targetedEntity == _mapController.PendingEntity)
                {
                    _mapController.ValidateEntityPurchase(TimeProvider.GetServersNow().Ticks);
                }

                // The building was not clicked first, so the queued click steps that factory
                // navigation makes redundant are dropped: one, or two when ObjectiveToLocalize is
                // "ClickOnBuilding".
                if (_tutorialmissions.Count > 0 && !_isbuildingClicked && _current.ObjectiveToLocalize != "ClickOnButton")
                {
                    _tutorialmissions.RemoveAt(0);
                    if (_current.ObjectiveToLocalize == "ClickOnBuilding")
                    {
                        _tutorialmissions.RemoveAt(0);
                    }
                }

                _targetButtonName = string.Empty;
                _isbuildingClicked = false;
                _current = null;
            }
            return true;
        }
        else if (butionsWhichShouldntChangeState.Contains(pName))
        {
            // Tutorial dialog screens pass and clear the target, so the next navigation passes the
            // first check too.
            fightResume();
            _targetButtonName = string.Empty;
            _isbuildingClicked = false;
            return true;
        }
        else if (pName == "ShowDefenseBuilding" && !_isBuildingSet)
        {
            _isBuildingSet = true;
            return true;
        }
        else if (pName == "BuildHUD")
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Ends the power step once any power is used, and closes the current screen when a dialog name
    /// has been recorded.
    /// </summary>
    private void onPlayerUsedPower(PowerDefinition pUsedPower)
    {
        SingletonMonoBehaviour<FightView>.Instance.Context.OnPlayerUsedPower -= onPlayerUsedPower;
        fightResume();
        _current = null;
        _arrowWorldPositionTarget = null;

		if (!String.IsNullOrEmpty(_currentScreenName)) 
		{
			_screenManager.Goto (ScreenManager.LayerName.SCREENS, String.Empty);
		}

        KaboomScene.AutoCloseIsAuthorized = false;
    }

	// Appelé lors de la sélect de trajectoire
	private bool onTrajectoryChoosen(List<Vector2> pTrajectory)
	{
		float distance = 0;
		BoomizFightingPlayer player = _fightContext.Player;

		string[] compoundObjective = _current.Objectives[0].TypeArgument.Split('|');
		if (compoundObjective.Length > 1)
		{
			List<Vector2> precomputedTrajectory = GetCustomTrajectory(compoundObjective[1]);
			if (precomputedTrajectory != null)
			{
				instantiateMissileWithPresetTrajectory(precomputedTrajectory);
				return false;
			}
		}

		if (!player.IsDefending)
		{
			if (_targetBuilding == null)
			{
				CustomDebug.LogWarning("[TutorialManager] There are no target building set !");
				return false;
			}

			BoxCollider2D buildingBoxCollider = _targetBuilding.GetComponent<BoxCollider2D>();
			if (buildingBoxCollider == null) return false;

			// The building's centre is its collider's centre in world space.
			Vector3 buildingPosition = _targetBuilding.transform.position + (Vector3)buildingBoxCollider.offset;

			Vector3 intersectionPoint = new Vector3();
			// The drawn line from first to last touch point is intersected with the horizontal
			// line through the building centre; a parallel line fails the check.
			if (!Utils.TryToFindIntersectionPointBetweenLines(player.FirstPosition, player.LastPosition.Value, buildingPosition, buildingPosition + Vector3.right, ref intersectionPoint))
			{
				return false;
			}
			distance = Vector2.Distance(intersectionPoint, buildingPosition);
			// For a 40 × 60 collider the crossing must lie within 60 units of the centre.
			if( distance >= Mathf.Max( buildingBoxCollider.size.x,buildingBoxCollider.size.y ))
			{
				return false;
			}
		
			//Correct no sens trajectory
			pTrajectory[1] = _targetBuilding.transform.position;
			
			MissileDefinition missile = player.GetSelectedDefinition() as MissileDefinition;

			//we use Z = -5 so the missile appears behind the building that launched it
			Vector3 missileStartWorldPos = new Vector3(pTrajectory[0].x, pTrajectory[0].y, -5);

			_fightContext.InstantiateMissile(missile.id, missileStartWorldPos,Quaternion.identity ,_playerData.MissileData.GetFightEntityUpgradeLvl(missile.id), pTrajectory, FightSide.Attack
			, missile.trajectoryType, player);
			player.RestartFightEntityCooldown(missile.id);

			cleanTrajectoryListening();

            return false;
		}
		cleanTrajectoryListening();
		return true;
	}

    // donc soit tu n'a pas choisi de trajectoire, soit tu l'a choisi mais le building est trop loin
    private void cleanTrajectoryListening()
    {
        _fightContext.Player.OnTrajectoryChoosen -= onTrajectoryChoosen;
        _targetedButton = null;
        _arrowWorldPositionTarget = null;
        _current = null;
        
        if(_clickHere != null)
        {
            Destroy(_clickHere);
        }

        fightResume();
    }

    #endregion

    //Récupère toute la data du tuto (playerdata)
    public void SaveData()
    {
        TextAsset playerData = _assetBundleController.GetAssetInBundle<TextAsset>("gamedata", "playerdata_tutorial");
        string[] playerDatatexts = playerData.text.Split('\n');
        Dictionary<string, string> dicoPlayer = new Dictionary<string, string>();
        foreach (string item in playerDatatexts)
        {
            string[] playerDataitem = item.Split("\t".ToCharArray(), 2);
            if (playerDataitem.Length < 2)
            {
                continue;
            }
            dicoPlayer.Add(playerDataitem[0], playerDataitem[1]);
        }
        _playerData.SetData(dicoPlayer);
        _networkController.UpdateMissions();
    }

    public void LoadServerData()
    {
        if (_current != null && _current.Objectives[0].EntityName == "attack")
        {
            return;
        }
    }

	/// <summary>
	/// Adds the amount to an existing currency entry only; unknown currency codes are ignored. The
	/// entry is written back so the change is stored even if CurrencyCurrentMax is a value type.
	/// </summary>
	private void giveCurrencyToPlayer(PlayerData pPlayerData,CostAndReward pCurrency)
	{
		string virtualCurrencyCode = CostAndReward.GetVirtualCurrencyCode(pCurrency);
		
		if (!pPlayerData.VirtualCurrency.ContainsKey(virtualCurrencyCode))
		{
			return;
		}

		CurrencyCurrentMax currencyvalue = pPlayerData.VirtualCurrency[virtualCurrencyCode];
		currencyvalue.Current += pCurrency.amount;
		pPlayerData.VirtualCurrency[virtualCurrencyCode] = currencyvalue;
	}

	/// <summary>
	/// Fires the selected missile along the preset points, starting at the first point, on the side
	/// the player is playing, then ends the drag step.
	/// </summary>
	private void instantiateMissileWithPresetTrajectory(List<Vector2> pTrajectory)
	{
		BoomizFightingPlayer player = _fightContext.Player;
		MissileDefinition missile = player.GetSelectedDefinition() as MissileDefinition;
		int missileLvl = _playerData.MissileData.GetFightEntityUpgradeLvl(missile.id);
		FightSide playerFightSide = player.IsDefending ? FightSide.Defense : FightSide.Attack;
		_fightContext.InstantiateMissile(missile.id, (Vector3)pTrajectory[0], Quaternion.identity, missileLvl, pTrajectory, playerFightSide, missile.trajectoryType, player);
		player.RestartFightEntityCooldown(missile.id);
		cleanTrajectoryListening();
	}

	/// <summary>
	/// Sets damage to buildings, hit points and maximum hit points to the same value; speed changes
	/// only when a non-zero value is given.
	/// </summary>
	public void SetMissileStatsForTutorial(MissileView pMissileView, int pValue, int pSpeed = 0)
	{
		pMissileView.SetBaseStat("damageToBuilding", pValue);
		pMissileView.SetBaseStat("hitpoint", pValue);
		pMissileView.MaxStats.SetStat("hitpoint", pValue);
		if (pSpeed != 0)
		{
			pMissileView.SetBaseStat("speed", pSpeed);
		}
	}
}
