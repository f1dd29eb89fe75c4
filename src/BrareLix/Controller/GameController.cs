/*
 * Builds the game's controller graph and decides when the game is ready. The constructor loads the
 * shared config, creates the notification and network controllers, registers console commands and
 * loads the core localization strings. Init then creates the remaining controllers, and each of
 * them reports back through OnControllerInitialized. Only a report that finds every controller
 * ready, plus a signed-in main social controller from CreateSocialPlateform, finishes setup (ads,
 * analytics, full localization, achievement hooks) and raises OnGameReady. After that, map and
 * shop events feed quest progress, fight events are tallied into per-mission counts that are sent
 * when the fight ends, and currency caps are recomputed from the entities on the city map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using OmniataSDK;
using BrareLix.Core;
using BrareLix.Lang;
using BrareLix.Error;
using BrareLix.Behaviour;
using BrareLix.Controller;
using BrareLix.Model;

namespace BrareLix.Controller
{
    /// <summary>
    /// Derives from Singleton&lt;GameController&gt;; it sets
    /// Singleton&lt;GameController&gt;.IsInitialized when the game becomes ready, and its Dispose
    /// override calls the base Dispose last.
    /// </summary>
    public class GameController : Singleton<GameController>
    {
        /// <summary>
        /// Number of missiles that explosions or missiles with definition id "lee" must destroy,
        /// counted in _leeVictimsCount, before one DestroyMissilesWith entry is stored. The store
        /// happens only when the count equals this value, so with 3 the first two victims and the
        /// fourth onward add nothing.
        /// </summary>
        private const int LEE_VICTIM_COUNT_THRESHOLD = 3;
        /// <summary>
        /// Set at the end of InitCoreLocalization even when InitLocalization threw a
        /// BrarelixCustomException, but left false if the CoreLocalization resource could not be
        /// loaded. Code that subscribes late can read this flag instead of waiting for
        /// OnCoreLocalizationInitialized, which fires during construction.
        /// </summary>
        public bool IsCoreLocalizationInitialized;

        #region Public Properties
        /// <summary>
        /// Raises the entity update, harvest and upgrade-finished events that the currency-cap and
        /// achievement handlers attach to once the game is ready.
        /// </summary>
        public MapController MapController { get; private set; }
        public ScreenManager ScreenManager { get; private set; }
        public EntityDefinitionController EntityDefinitionController { get; private set; }
        public ShopController ShopController { get; private set; }
        public AssetBundleController AssetBundleController { get; private set; }
        public DataController DataController { get; private set; }
        public ConvertLinearEquation ConvertLinearResource { get; private set; }
        public CalculateFightReward CalculateFightReward { get; private set; }
        public BoomizTutorialData BoomizTutorialData { get; private set; }
        /// <summary>
        /// Created by CreateSocialPlateform. OnControllerInitialized will not finish setup while
        /// this is null or not yet initialized, so that call is required for OnGameReady to fire.
        /// </summary>
        public BaseSocialController MainSocialController { get; private set; }
        /// <summary>
        /// Rebuilt with the "google" platform in the final setup step; it is otherwise changed only
        /// through ReplaceOSSocialController and released in Dispose.
        /// </summary>
        public BaseSocialController OSSocialController { get; private set; }
        public IAnalyticsController AnalyticsController { get; private set; }
        /// <summary>
        /// Created in the constructor and passed to the shop, quest and fight entity controllers in
        /// Init and to the network connection. The god mode flag and the currencies read throughout
        /// this class come from it.
        /// </summary>
        public PlayerData PlayerData { get; set; }
        public NetworkController NetworkController { get; private set; }
        public QuestsController QuestController { get; private set; }
        public FightEntityController FightEntityController { get; private set; }
        public BaseNotificationController NotificationController { get; private set; }
        /// <summary>
        /// Left null when the configured app id is empty or the "Theater_Rewards" text asset is
        /// missing from the "gamedata" bundle, so callers have to null-check it, as Dispose does.
        /// </summary>
        public AdController AdController { get; private set; }
        /// <summary>
        /// Static, so it survives across instances. The constructor loads it from Resources only
        /// when it is null, and Dispose sets it back to null so the next instance loads it again.
        /// </summary>
        public static CustomConfig CustomConfig { get; private set; }
        /// <summary>
        /// Explicit accessors over a private delegate let this class invoke the handlers and drop
        /// them all in Dispose. It is raised from OnControllerInitialized each time that method
        /// finds every controller ready; handlers added afterwards are not called for an earlier
        /// raise.
        /// </summary>
        public event Action OnGameReady
        {
            add
            {
                onGameReady_Internal += value;
            }
            remove
            {
                onGameReady_Internal -= value;
            }
        }
        private Action onGameReady_Internal;
        /// <summary>
        /// Raised inside InitCoreLocalization, which the constructor calls, so a handler added
        /// after construction only runs if InitCoreLocalization is called again. Check
        /// IsCoreLocalizationInitialized first.
        /// </summary>
        public event Action OnCoreLocalizationInitialized
        {
            add
            {
                onCoreLocalizationInitialized_Internal += value;
            }
            remove
            {
                onCoreLocalizationInitialized_Internal -= value;
            }
        }
        private Action onCoreLocalizationInitialized_Internal;
        /// <summary>
        /// UTC time of the last OnFriendListFilled from the main or the OS social controller; it
        /// stays default(DateTime) until the first list arrives.
        /// </summary>
        public DateTime FriendListLastRefresh { get; private set; }
        #endregion

        #region Internal parameters
        // Custom event handlers to trigger sound
        public static ExecuteEvents.EventFunction<IPointerUpHandler> pointerUpHandler;
        /// <summary>
        /// These static delegates are filled in Init by combining the standard ExecuteEvents
        /// functions (plus the sound handler on pointerUpHandler) and emptied in Dispose. Because
        /// they are static, each Init needs a matching Dispose, or the same functions get combined
        /// twice.
        /// </summary>
        public static ExecuteEvents.EventFunction<IPointerDownHandler> pointerDownHandler;
        public static ExecuteEvents.EventFunction<IInitializePotentialDragHandler> initializePotentialDrag;
        public static ExecuteEvents.EventFunction<IPointerExitHandler> pointerExitHandler;
        public static ExecuteEvents.EventFunction<IPointerClickHandler> pointerClickHandler;
        public static ExecuteEvents.EventFunction<IDropHandler> dropHandler;
        public static ExecuteEvents.EventFunction<IEndDragHandler> endDragHandler;
        public static ExecuteEvents.EventFunction<IUpdateSelectedHandler> updateSelectedHandler;

        /// <summary>
        /// Counts missiles destroyed by "lee" since the last reset. It is reset when a fight is
        /// hooked up and whenever a "lee" explosion reports that it is exploding.
        /// </summary>
        private int _leeVictimsCount;

        /// <summary>
        /// Per-fight tally keyed by (mission type, target id), with string.Empty as the target for
        /// missions that have none. sendAllFightAchievement sends one quest action per key and then
        /// clears the tally.
        /// </summary>
        private Dictionary<KeyValuePair<MissionType, string>, int> _storedFightAchievements;
        #endregion

        #region Constructor
        /// <summary>
        /// Order matters here: CustomConfig must be loaded before the notification controller reads
        /// its project id, and PlayerData must exist before any god mode check runs through the
        /// registered checker.
        /// </summary>
        public GameController()
        {
            // Loaded only when null, so a reload reuses the config unless Dispose cleared it.
            if (CustomConfig == null)
            {
                CustomConfig = Resources.Load<CustomConfig>("CustomConfig");
            }

            this.NotificationController = new AndroidNotificationController(CustomConfig.GOOGLE_PROJECT_ID);
            this.NetworkController = new NetworkController();

            // The checker reads PlayerData.IsGodMode at call time; the setresource and chtime
            // handlers also test that flag themselves.
            CommandLineManager.GodModeChecker += this.isInGodMode;
            // Each command pairs a name and help text with a handler that takes CmdArgs; the help
            // strings give the argument syntax each handler parses.
            CommandLineManager.RegisterCmd("iamgod", "toggle the god mode", false, this.cmdSwitchGodMode);
            CommandLineManager.RegisterCmd("setresource", "Set the specified resource: \r\n    setresource (HC|BF|RB|NS) <amount>", true, this.cmdSetResource);
            CommandLineManager.RegisterCmd("chtime", "advance the time of the specified value :\r\n    chtime  [-h|-m|-s] <value>\r\n    -h  spefied value as hours\r\n    -m  specified value as minutes\r\n    -s  specified value as second (default)", true, this.cmdTime);
            CommandLineManager.RegisterCmd("endtuto", "force to end the tutorial", true, this.cmdEndTuto);
            CommandLineManager.RegisterCmd("reload", "reload the game", false, this.cmdReload);
            CommandLineManager.RegisterCmd("resettotuto", "Reset player's data and reload the game to restart from the tutorial.", false, this.cmdResetToTuto);
            CommandLineManager.RegisterCmd("fightagainstia", "Force a fight against the IA.\r\n    fightagainstia attack|atk|defense|def\r\n    The argument defines your position during for the fight.", false, this.cmdFightAgainstIA);
            CommandLineManager.RegisterCmd("addnewquest", "add a new quest", true, this.cmdAddNewQuest);
            CommandLineManager.RegisterCmd("invite", "invite new friends", false, this.cmdInvite);
            CommandLineManager.RegisterCmd("lnotif", "create a local notification. \r\n    create_notification title message duration", false, this.cmdCreateNotification);
            CommandLineManager.RegisterCmd("bonus", "instant credit a bonus to the player.\r\nhc is for HC reduction, time is for Time reduction, fight is for fight rewards\r\nbonus hc|time|fight or empty to empty the bonuses", false, this.cmdGiveBonus);

            PlayerData = new PlayerData();

            //Debug
            CommandLineManager.RegisterCmd("simpleDialog", "Open a simple dialog popup", false, delegate (BrareLix.Core.CmdArgs args) { this.ScreenManager.ShowSimpleDialog("Test", "This has been open by the console"); });
            // Both dialog commands use this.ScreenManager, which Init creates, so they only work
            // after Init has run.
            CommandLineManager.RegisterCmd("yesnodialog", "Open a yes no dialog popup", false, delegate (BrareLix.Core.CmdArgs args) { this.ScreenManager.ShowYesNoDialog("Test", "This has been open by the console", () => { }, () => { }); });

            CommandLineManager.RegisterCmd("refreshPushNotifs", "Refreshes push notifications", false, this.cmdRefreshPushNotifications);

            _storedFightAchievements = new Dictionary<KeyValuePair<MissionType, string>, int>();

            // Core strings load here, before Init and before any asset bundle is ready, so keys
            // such as the network error texts used by onNetworkFailure can be localized from the
            // start.
            InitCoreLocalization();
        }
        #endregion

        /// <summary>
        /// Checker handed to CommandLineManager.GodModeChecker in the constructor.
        /// </summary>
        private bool isInGodMode()
        {
            return PlayerData.IsGodMode;
        }

        public void Quit()
        {
            Application.Quit();
        }

        /// <summary>
        /// Callback for StartNewGame in cmdResetToTuto. The server answer is not read; a sync is
        /// requested and Reload is attached to OnSynch, so the game restarts once the sync is
        /// reported.
        /// </summary>
        private void onNewGameCmdSetup(object pServerAnswer)
        {
            this.NetworkController.Sync();
            this.NetworkController.OnSynch += Reload;
        }

        /// <summary>
        /// Must run after construction and before the game can be ready. It creates and wires the
        /// controllers whose OnInit events drive OnControllerInitialized, then starts the network
        /// connection.
        /// </summary>
        public void Init()
        {
            // Added before the standard pointer-up function, so the click sound handler comes
            // first in the delegate's invocation list.
            pointerUpHandler += new ExecuteEvents.EventFunction<IPointerUpHandler>(pointerDownCustomHandler);
            pointerUpHandler += ExecuteEvents.pointerUpHandler;
            pointerDownHandler += ExecuteEvents.pointerDownHandler;

            initializePotentialDrag += ExecuteEvents.initializePotentialDrag;
            pointerExitHandler += ExecuteEvents.pointerExitHandler;
            pointerClickHandler += ExecuteEvents.pointerClickHandler;
            dropHandler += ExecuteEvents.dropHandler;
            endDragHandler += ExecuteEvents.endDragHandler;
            updateSelectedHandler += ExecuteEvents.updateSelectedHandler;

            this.ShopController = new ShopController(this.NetworkController, PlayerData);
            // Each controller that has an OnInit event reports to the same
            // OnControllerInitialized, which re-checks all of them on every report.
            this.ShopController.OnInit += this.OnControllerInitialized;

            this.ConvertLinearResource = new ConvertLinearEquation();

            this.CalculateFightReward = new CalculateFightReward();

            this.BoomizTutorialData = new BoomizTutorialData();

            this.AssetBundleController = new AssetBundleController();
            // The rule decides, per bundle name, whether a download is allowed; see
            // AssetBundleRuleDownload.
            this.AssetBundleController.Rule += this.AssetBundleRuleDownload;
            this.AssetBundleController.OnInit += this.OnControllerInitialized;
            this.AssetBundleController.SetURL(CustomConfig.assetBundleServerURL);
            this.AssetBundleController.IgnoreCache = CustomConfig.IgnoreCache;

            // The quest controller has no OnInit subscription, so it is not part of the readiness
            // check.
            this.QuestController = new QuestsController(this.NetworkController, PlayerData, this.AssetBundleController);

            this.EntityDefinitionController = new EntityDefinitionController(this.AssetBundleController);
            this.EntityDefinitionController.OnInit += this.OnControllerInitialized;

            this.FightEntityController = new FightEntityController(this.NetworkController, PlayerData, this.AssetBundleController, this.EntityDefinitionController, this.MapController);
            this.FightEntityController.OnInit += this.OnControllerInitialized;

            this.DataController = new DataController(this.AssetBundleController);
            this.DataController.OnInit += this.OnControllerInitialized;

            this.MapController = new MapController(this);
            this.MapController.OnInit += this.OnControllerInitialized;

            this.ScreenManager = new ScreenManager();

            // Handlers are attached before InitConnexion, so an OnInit or an error raised while
            // connecting is not missed.
            this.NetworkController.OnInit += this.OnControllerInitialized;
            // Any network error shows a localized dialog that reloads the game when it is closed.
            NetworkController.OnErrorReceived += this.onNetworkFailure;
            this.NetworkController.InitConnexion(PlayerData);

            if (PlayerData.IsInit) //in case we reloaded the game from start from a last game with PlayerData
            {
                PlayerData.Bonuses.OnTimedBonusAdded += this.onTimedBonusAdded;
            }
            else
            {
                // The lambda runs once all player data is initialized, and only then does it reach
                // PlayerData.Bonuses.
                PlayerData.OnAllPlayerDataInitialized += () => { PlayerData.Bonuses.OnTimedBonusAdded += this.onTimedBonusAdded; };
            }
        }

        /// <summary>
        /// Combined into pointerUpHandler in Init, so it runs on pointer release.
        /// "clic_impossible_02" plays when nothing is selected or the press is not eligible for a
        /// click, and "clic_button" plays for other selected objects. Objects named
        /// "ExitBackground" or "ExitButton" get no sound from here.
        /// </summary>
        public void pointerDownCustomHandler(IPointerUpHandler handler, BaseEventData eventData)
        {
            // The fields read below belong to PointerEventData, so this handler relies on
            // receiving pointer event data.
            var data = eventData as PointerEventData;
            if (data.selectedObject != null)
            {
                if (!data.eligibleForClick)
                {
                    SingletonMonoBehaviour<SoundController>.Instance.Play("clic_impossible_02", "Fx");
                }
                else if (data.selectedObject.gameObject.name != "ExitBackground" && data.selectedObject.gameObject.name != "ExitButton")
                {
                    SingletonMonoBehaviour<SoundController>.Instance.Play("clic_button", "Fx");
                }
            }
            else
            {
                SingletonMonoBehaviour<SoundController>.Instance.Play("clic_impossible_02", "Fx");
            }
        }

        /// <summary>
        /// The error text itself is not shown. The dialog uses fixed localized keys and passes
        /// Reload as its callback.
        /// </summary>
        private void onNetworkFailure(string pErrorMessage)
        {
            string title = LocalizationManager.ToLocalized("$network_error_title");
            string description = LocalizationManager.ToLocalized("$network_error_description");

            BoomizInputModule.ClearAllowedButtons();
            this.ScreenManager.ShowSimpleDialog(title, description, Reload);
        }

        /// <summary>
        /// Shared handler for every controller's OnInit and for the main social controller's
        /// initialized callback. The sender is ignored and each call re-tests all flags, so only a
        /// call made when every listed controller and the main social controller are initialized
        /// does the setup below.
        /// </summary>
        private void OnControllerInitialized(InitializationControllerListener pSender)
        {
            if (this.AssetBundleController.IsInitialized && this.NetworkController.IsInitialized && this.EntityDefinitionController.IsInitialized && this.MapController.IsInitialized && this.DataController.IsInitialized && this.ShopController.IsInitialized && this.FightEntityController.IsInitialized && this.MainSocialController != null && this.MainSocialController.IsInitialized)
            {
                // A fresh OS social controller is built each time this block runs, with friends
                // loading enabled and sign-in started at once.
                OSSocialController = null;
                OSSocialController = BaseSocialController.BuildController("google").EnableSocialFriendsLoading().SignIn();

                // The ad controller is built from this asset's text together with the player's
                // PlayFab id and the configured app id.
                var fyberRules = this.AssetBundleController.GetAssetInBundle<TextAsset>("gamedata", "Theater_Rewards");

                if (string.IsNullOrEmpty(CustomConfig.FyberAppId) || fyberRules == null)
                {
                    this.AdController = null;
                    Debug.LogWarning("AdController couldn't be initialized and will stay null make sure the 'App ID' and the 'Theater_Reward.csv' are correctly set.");
                }
                else
                {
                    this.AdController = new AdController(PlayerData.AccountInfo.PlayFabId, CustomConfig.FyberAppId, fyberRules.text);
                }

                // Needs both the shop catalog and the entity definitions, which the readiness
                // check above guarantees.
                this.EntityDefinitionController.SetBuyableBuildingDefinition(this.ShopController.GetAllPlacableCatalogItems());

                // The Omniata object is instantiated from its Resources prefab only when no
                // instance exists, before OmniataController is created and connected.
                if (Omniata.Instance == null)
                {
                    GameObject omniataPrefab = Resources.Load<GameObject>("Omniata");
                    GameObject.Instantiate(omniataPrefab);
                }

                // Analytics exists only from this point on; before the game is ready,
                // AnalyticsController is null.
                AnalyticsController = new OmniataController(CustomConfig.OMNIATA_API_KEY, this.NetworkController.PlayFabId);

                AnalyticsController.Connect();

                // Initialize all localization strings
                TextAsset localizations = this.AssetBundleController.GetAssetInBundle<TextAsset>("lang", "Localisation");
                if (localizations == null)
                {
                    localizations = this.AssetBundleController.GetAssetInBundle<TextAsset>("lang", "Localisation");
                }

                // Split on the newline character into one entry per line. The core load passes
                // true as the second argument to InitLocalization, where this call passes false.
                string[] localisation = localizations.text.Split('\n');
                try
                {
                    // A BrarelixCustomException is only logged as a warning, so bad localization
                    // data does not stop the game from becoming ready; other exception types
                    // propagate.
                    LocalizationManager.InitLocalization(localisation, false);
                }
                catch (BrarelixCustomException e)
                {
                    Debug.LogWarning(e.Message);
                }

                // The player name is re-localized only when player data is already initialized,
                // now that the full string table is loaded.
                if (PlayerData.IsInit)
                {
                    PlayerData.ForcePlayerNameLocalization();
                }

                // Caps are computed once now, then kept current by
                // UpdatePlayersMaxCurrency_Callback on each entity update.
                this.UpdatePlayersMaxCurrency(this.PlayerData);
                this.MapController.OnEntityUpdate += this.UpdatePlayersMaxCurrency_Callback;
                // Achievement handlers are attached only here, so map and shop actions made before
                // readiness don't count toward quests.
                this.MapController.OnEntityUpdate += this.onBuildingUpgradeHandleAchievement;
                this.MapController.OnEntityUpdate += this.onCutHandleAchievement;
                this.MapController.OnEntityRecolt += this.onRecoltHandleAchievement;
                this.MapController.OnBoomizUpgradeFinished += this.onBoomizUpgradeFinishedHandleAchievement;
                this.MapController.OnPowerUpgradeFinished += this.onPowerUpgradeFinishedHandleAchievement;
                this.ShopController.OnItemBought += this.onItemBoughtHandleAchievement;

                // Set before OnGameReady is raised, so handlers already see the singleton as
                // initialized.
                Singleton<GameController>.IsInitialized = true;

                if (this.onGameReady_Internal != null)
                {
                    this.onGameReady_Internal();
                }
            }
        }

        /// <summary>
        /// Recomputes all caps only when the updated entity's current node declares globalStockMax
        /// entries; entities without a definition are ignored.
        /// </summary>
        private void UpdatePlayersMaxCurrency_Callback(EntityActionArgs pEntityActionArgs)
        {
            EntityDefinitionModel modelDefinition = this.EntityDefinitionController.GetGameDefinition(pEntityActionArgs.TargetEntity.gameDefinitionId);
            if (modelDefinition != null)
            {
                EntityDefinitionNode nodeDefinition = modelDefinition.FindNodeOrEntry((EntityDefinitionNode n) => { return n.Id == pEntityActionArgs.TargetEntity.currentNode; });
                if (nodeDefinition.Value.globalStockMax.Count != 0)
                {
                    this.UpdatePlayersMaxCurrency(this.PlayerData);
                }
            }
        }

        /// <summary>
        /// Sums every currency-type globalStockMax amount over the current nodes of all city map
        /// entities, per currency code, and writes each total as that currency's Max. Example: two
        /// entities whose nodes list 500 BF each and one listing 200 of code X give BF 1000 and X
        /// 200; if BF's Max was already 1000, only X changes and the change event fires once. Codes
        /// absent from the totals keep their old Max.
        /// </summary>
        public void UpdatePlayersMaxCurrency(PlayerData pPlayerData)
        {
            Dictionary<string, int> totalMaxCurrency = new Dictionary<string, int>();
            // Seeded with "BF", so that code is always written, even as 0 when no entity declares
            // a BF maximum.
            totalMaxCurrency.Add("BF", 0);

            // Returns before touching player data when definitions aren't loaded, leaving the
            // existing caps as they are.
            if (!this.EntityDefinitionController.IsInitialized)
            {
                return;
            }

            for (int i = 0; i < pPlayerData.cityMapData.entitiesOnMap.Count; ++i)
            {
                PlayerEntity entity = pPlayerData.cityMapData.entitiesOnMap[i];
                EntityDefinitionModel model = this.EntityDefinitionController.GetGameDefinition(entity.gameDefinitionId);
                // Entities with no definition, or with no matching node, are skipped rather than
                // counted as zero.
                if (model == null)
                {
                    continue;
                }

                EntityDefinitionNode node = model.FindNodeOrEntry((EntityDefinitionNode n) => { return n.Id == entity.currentNode; });
                if (node == null)
                {
                    continue;
                }

                if (node.Value.globalStockMax != null) // if this node has a maximum
                {
                    for (int j = 0; j < node.Value.globalStockMax.Count; ++j)
                    {
                        var data = node.Value.globalStockMax[j];

                        // Only currency entries count; other stock entries are skipped.
                        if (!data.IsCurrency()) { continue; }

                        string code = CostAndReward.GetVirtualCurrencyCode(data);

                        if (!totalMaxCurrency.ContainsKey(code))
                        {
                            totalMaxCurrency.Add(code, 0);
                        }

                        int value = totalMaxCurrency[code];
                        value += data.amount;
                        totalMaxCurrency[code] = value;
                    }
                }
            }

            bool atLeastOnCurrencyChanged = false;

            foreach (string code in totalMaxCurrency.Keys)
            {
                // A currency the player doesn't have yet gets a new CurrencyCurrentMax before its
                // Max is set.
                if (!pPlayerData.VirtualCurrency.ContainsKey(code)) // if there is no stock default 0
                {
                    pPlayerData.VirtualCurrency.Add(code, new CurrencyCurrentMax());
                }

                CurrencyCurrentMax currency = pPlayerData.VirtualCurrency[code];
                int totalValue = totalMaxCurrency[code];
                // Only changed caps are written, and only they set the flag that raises the change
                // event.
                if (currency.Max != totalValue) //if the max quantity is changed add the resource and update the max value
                {
                    currency.Max = totalValue;
                    pPlayerData.VirtualCurrency[code] = currency;
                    atLeastOnCurrencyChanged = true;
                }
            }

            //to avoid multi update when we recalculate all currency, check if one currency has changed and fire the InvokeOnVirtualCurrencyChanged() 
            if (atLeastOnCurrencyChanged)
            {
                pPlayerData.InvokeOnVirtualCurrencyChanged();
            }
        }

        /// <summary>
        /// Missiles and powers are not looked up in the entity definitions; they use
        /// "&lt;id&gt;_Description", e.g. id "abc" gives "abc_Description". Other upgradables
        /// return their definition's thumbnailNomenclature as stored.
        /// </summary>
        public string GetThumbnailName(IUpgradable pUpgradeTarget)
        {
            if ((pUpgradeTarget is PlayerMissile) || (pUpgradeTarget is PlayerPower))
            {
                return pUpgradeTarget.GetId()+"_Description";
            }

            EntityDefinitionModel entityModel = this.EntityDefinitionController.GetGameDefinition(pUpgradeTarget.GetId());
            return entityModel.thumbnailNomenclature;
        }

        /// <summary>
        /// God mode or a null list passes everything, and an empty list passes too. Conditions are
        /// combined with AND from left to right, and because of &amp;&amp;, once one fails the rest
        /// are not evaluated, so a later unsupported type won't throw.
        /// </summary>
        public bool CheckConditions(List<Condition> conditions)
        {
            if (PlayerData.IsGodMode || conditions == null)
            {
                return true;
            }
            bool result = true;
            for (int i = 0; i < conditions.Count; ++i)
            {
                result = (result && this.CheckConditions(conditions[i]));
            }
            return result;
        }

        /// <summary>
        /// Player level is computed up front, even for types that don't use it. Every comparison is
        /// Amount &lt;= current value; e.g. Amount 3 passes at townhall level 3 or 4 and fails at
        /// 2.
        /// </summary>
        public bool CheckConditions(Condition pCondition)
        {

            if (PlayerData.IsGodMode)
            {
                return true;
            }
            int level = this.DataController.GetPlayerLevel(PlayerData);
            switch (pCondition.Type)
            {
                case ConditionType.PlayerLevel:
                    return (pCondition.Amount <= level);
                case ConditionType.OwnBuildingOnMap:
                    PlayerEntity building = PlayerData.GetCityEntity(pCondition.TargetId);
                    return (building != null);
                case ConditionType.TownHallAtLevelOrMore:
                    return (pCondition.Amount <= DataController.GetCityEntityLevel(PlayerData, "townhall", MapType.City));
                case ConditionType.GeoLabAtLevelOrMore:
                    return (pCondition.Amount <= DataController.GetCityEntityLevel(PlayerData, "geo_lab", MapType.City));
                case ConditionType.MissileFactoryAtLevelOrMore:
                    return (pCondition.Amount <= DataController.GetCityEntityLevel(PlayerData, "missile_factory", MapType.City));
                case ConditionType.BuildingAtLevelOrMore:
                    PlayerEntity entity = PlayerData.GetCityEntity(pCondition.TargetId);
                    if (entity != null)
                    {
                        return (pCondition.Amount <= DataController.GetCityEntityLevel(PlayerData, entity));
                    }
                    // BuildingAtLevelOrMore fails when the player has no entity with that target
                    // id, falling out of the switch to the false return.
                    break;
                case ConditionType.ResearchCenterAtLevelOrMore:
                    return (pCondition.Amount <= DataController.GetCityEntityLevel(PlayerData, "research_center", MapType.City));
                // Unknown condition types throw NotImplementedException with the type name instead
                // of passing or failing.
                default:
                    throw new System.NotImplementedException(pCondition.Type.ToString());
            }
            return false;
        }

        /// <summary>
        /// Previews what the next level of the townhall or the missile factory unlocks; any other
        /// upgradable gets an empty list.
        /// </summary>
        public List<string> GetUnlockedThumbnailName(IUpgradable upgradable)
        {
            List<string> thumbnailNames = new List<string>();
            if (upgradable.GetId() == "townhall")
            {
                // The next level is the current townhall level plus 1; e.g. level 2 asks for
                // buildings unlocking at 3.
                int townHallNextLevel = DataController.GetCityEntityLevel(PlayerData, "townhall", MapType.City) + 1;

                List<EntityDefinitionModel> models = this.EntityDefinitionController.GetAllBuildingUnlockingAt(townHallNextLevel);
                for (int i = 0; i < models.Count; i++)
                {
                    // The nomenclature is a format string whose {0} receives "01", so a
                    // nomenclature of "icon_{0}" would give "icon_01".
                    thumbnailNames.Add(string.Format(models[i].thumbnailNomenclature, "01"));
                }
            }
            else if (upgradable.GetId() == "missile_factory")
            {
                int missileFactoryNextLevel = DataController.GetCityEntityLevel(PlayerData, "missile_factory", MapType.City) + 1;

                List<FightEntityDefinition> unlockables = this.FightEntityController.GetAllFightEntitiesUnlockingAt<FightEntityDefinition>(missileFactoryNextLevel);
                for (int i = 0; i < unlockables.Count; i++)
                {
                    FightEntityDefinition model = unlockables[i];
                    // Hidden fight entities are left out; visible ones use the same
                    // "<id>_Description" form as GetThumbnailName.
                    if (!model.Hidden)
                    {
                        thumbnailNames.Add(model.id + "_Description");
                    }
                }

            }
            return thumbnailNames;
        }

        /// <summary>
        /// Static, so it can serve as a plain callback. It loads the "empty" scene, calls Free(),
        /// cleans the objects kept by DontDestroyOnLoad, then loads build index 0.
        /// </summary>
        public static void Reload()
        {
            SceneManager.LoadScene("empty");
            Free();
            DontDestroyOnLoad.Clean();
            SceneManager.LoadScene(0);
        }

        #region Shortcuts
        /// <summary>
        /// The busy entity is stored in KaboomScene.Context before the "WarningAlreadyUpdating"
        /// confirmation screen is opened.
        /// </summary>
        public void OfferToRushCurrentBusyEntity()
        {
            KaboomScene.Context = this.MapController.CurrentBusyEntity;

            this.ScreenManager.Goto(ScreenManager.LayerName.CONFIRMATION, "WarningAlreadyUpdating");
        }
        #endregion

        #region Reward

        /// <summary>
        /// Only the rewards that PlayerData reports as credited are sent to the server, keeping the
        /// local and server totals in step.
        /// </summary>
        public void CreditRewardAndUpdateServer(List<CostAndReward> pRewards)
        {
            List<CostAndReward> creditedRewards = this.PlayerData.CreditRewards(pRewards);

            this.NetworkController.CreditRewards(creditedRewards);
        }
        #endregion

        #region System feature
        /// <summary>
        /// Adds up how much of one resource the city entities produce per hour from their cycle
        /// actions. For each entity, only the first child node with a cycle action, its first Cycle
        /// edge and that edge's first reward of the given type count. Example: a reward of 30 per
        /// cycle with a 600 second delay gives 3600/600 = 6 cycles, so 180 per hour.
        /// </summary>
        public float GetProductionRateOf(CostAndRewardType pResourceType)
        {
            float ratePerHour = 0;
            for (int i = 0; i < PlayerData.cityMapData.entitiesOnMap.Count; ++i)
            {
                PlayerEntity entity = PlayerData.cityMapData.entitiesOnMap[i];
                EntityDefinitionModel entityDefinition = this.EntityDefinitionController.GetGameDefinition(entity.gameDefinitionId);
                EntityDefinitionNode node = entityDefinition.FindNodeOrEntry((EntityDefinitionNode n) => { return n.Id == entity.currentNode; });

                long timespan = 3600; //if 1h => ratePerHour

                EntityDefinitionEdge cycle = null;
                EntityDefinitionNode nodeWithCycle = node.FindNodeInChildren((EntityDefinitionNode n) => { return n.HasCycleAction(); });
                if (nodeWithCycle != null)
                {
                    cycle = nodeWithCycle.Edges.Find((EntityDefinitionEdge e) => { return e.Value.actionType == ActionType.Cycle; });
                }
                if (cycle == null)
                {
                    continue;
                }
                CostAndReward reward = cycle.Value.rewards.Find((CostAndReward s) => { return s.type == pResourceType; });
                if (reward == null)
                {
                    continue;
                }
                // The delay is read as seconds; a zero delay makes cycleRate positive infinity
                // under float division.
                long cycleDurationSeconds = cycle.Value.delay;
                float cycleRate = (float)timespan / (float)cycleDurationSeconds;
                ratePerHour += reward.amount * cycleRate;
            }
            return ratePerHour;
        }
        #endregion

        #region bundle
        /// <summary>
        /// Creates a persistent "_bundleLoader" object carrying a BundleLoader and subscribes
        /// checkBundleLoading to entity updates; each call adds one more subscription.
        /// </summary>
        public BundleLoader CreateBundleLoader()
        {
            GameObject bundlerLoaderGo = new GameObject("_bundleLoader", typeof(DontDestroyOnLoad));
            BundleLoader loader = bundlerLoaderGo.AddComponent<BundleLoader>();
            this.MapController.OnEntityUpdate += this.checkBundleLoading;
            return loader;
        }

        /// <summary>
        /// Any townhall update triggers a bundle load, since AssetBundleRuleDownload's tier limit
        /// follows the townhall level.
        /// </summary>
        private void checkBundleLoading(EntityActionArgs pEntityUpdateArgs)
        {
            if (pEntityUpdateArgs.TargetEntity.gameDefinitionId == "townhall")
            {
                this.AssetBundleController.BundleLoader.LoadBundles();
            }
        }
        #endregion bundle

        #region Redirect
        public void RedirectToURL()
        {
            Application.OpenURL(this.GetStoreURL());
        }

        /// <summary>
        /// Always returns the Android shop link from the config.
        /// </summary>
        public string GetStoreURL()
        {            
            return CustomConfig.AndroidShopLink;
        }
        #endregion Redirect

        #region Command Line Manager
        /// <summary>
        /// Advances the time provider by a number of seconds. A single argument is a plain second
        /// count; otherwise the arguments are read as unit/value pairs, where "-h" multiplies by
        /// 3600, "-m" by 60 and any other unit by 1. Example: "chtime -h 1 -m 30" gives 3600 + 1800
        /// = 5400 seconds.
        /// </summary>
        private void cmdTime(CmdArgs pArgs)
        {
            if (pArgs.GetArgsCount() < 1)
            {
                CustomDebug.LogError("chtime required at least one parameter: <seconds>");
                return;
            }
            if (pArgs.GetArgsCount() > 1 && pArgs.GetArgsCount() % 2 != 0)
            {
                CustomDebug.LogError("chtime syntax is : chtime  [-h|-m|-s] <value>");
            }
            // God mode is tested after the argument count, so a missing argument is reported even
            // without god mode.
            if (!PlayerData.IsGodMode)
            {
                CustomDebug.LogError("chtime require godMode to be active");
                return;
            }

            int totalTime = 0;

            if (pArgs.GetArgsCount() == 1)
            {
                // A value that does not parse leaves totalTime at 0, so the clock advances by 0
                // seconds.
                if (!int.TryParse(pArgs.GetArgAt(0), out totalTime))
                {
                    CustomDebug.LogErrorFormat("Couldn't parse seconds value '{0}'", pArgs.GetArgAt(0));
                }
            }
            else
            {
                int i = 0;
                do
                {
                    try
                    {
                        int timeMultiplier = 1;
                        string argTimeUnit = pArgs.GetArgAt(i);
                        int argTimeValue = int.Parse(pArgs.GetArgAt(i + 1));

                        if (argTimeUnit == "-h")
                        {
                            timeMultiplier = 3600;
                        }
                        else if (argTimeUnit == "-m")
                        {
                            timeMultiplier = 60;
                        }

                        totalTime += (argTimeValue * timeMultiplier);
                    }
                    catch (Exception)
                    {
                        // A pair whose value fails to parse is logged and skipped; the other pairs
                        // still add up.
                        CustomDebug.LogErrorFormat("Error while parsing arguments '{0} {1}'", pArgs.GetArgAt(i), pArgs.GetArgAt(i + 1));
                    }
                    i += 2;
                }
                while (i < pArgs.GetArgsCount());
            }

            TimeProvider.AdvanceSeconds(totalTime);
        }

        /// <summary>
        /// Sets one currency's Current to an exact non-negative amount and sends the difference to
        /// the server. Example: with Current 120, a target of 500 sends +380 and a target of 50
        /// sends -70. An amount that is not an integer is dropped without a log.
        /// </summary>
        private void cmdSetResource(CmdArgs pArgs)
        {
            if (pArgs.GetArgsCount() < 2)
            {
                CustomDebug.LogError("setResource required two parameter: <resource_code> <amount>");
                return;
            }
            if (!PlayerData.IsGodMode)
            {
                CustomDebug.LogError("setResource require godMode to be active");
                return;
            }
            string resourceCode = pArgs.GetArgAt(0);

            // Only codes already present in VirtualCurrency are accepted.
            if (!PlayerData.VirtualCurrency.ContainsKey(resourceCode))
            {
                CustomDebug.LogErrorFormat("Unknown resource code :'{0}'", resourceCode);
                return;
            }

            int targetAmount;
            if (int.TryParse(pArgs.GetArgAt(1), out targetAmount))
            {
                if (targetAmount < 0)
                {
                    CustomDebug.LogError("You can only set positive values with setResource.");
                    return;
                }
                CurrencyCurrentMax currency = PlayerData.VirtualCurrency[resourceCode];
                int amountToAdd = targetAmount - currency.Current;
                currency.Current = targetAmount;
                // When the target equals Current, neither the server call nor the write-back
                // happens.
                if (amountToAdd != 0)
                {
                    // To keep server updated
                    this.NetworkController.SetVirtualCurrency(resourceCode, amountToAdd);
                    PlayerData.VirtualCurrency[resourceCode] = currency;
                }
            }
        }

        /// <summary>
        /// Schedules a local notification after the given number of seconds; a negative count is
        /// turned positive.
        /// </summary>
        private void cmdCreateNotification(CmdArgs pArgs)
        {
            if (pArgs.GetArgsCount() < 3)
            {
                CustomDebug.LogError("create_notification requires 3 parameters : create_notification <title> <description> <in_how_many_seconds>");
                return;
            }

            string title = pArgs.GetArgAt(0);
            string message = pArgs.GetArgAt(1);
            double time;
            if (double.TryParse(pArgs.GetArgAt(2), out time))
            {
                if (time < 0)
                {
                    time = (-1 * time);
                }

                // The duration is in DateTime ticks of 100 ns, so 5 seconds gives about
                // 50,000,000. The two Now reads happen separately, so the result may differ
                // slightly from the exact product.
                long ticksDuration = DateTime.Now.AddSeconds(time).Ticks - DateTime.Now.Ticks;
                NotificationController.ScheduleLocalNotification(title, message, ticksDuration);
            }
            else
            {
                CustomDebug.LogError("create_notification take a positive integer as a 3rd parameter");
            }
        }

        /// <summary>
        /// Credits one bonus reward locally through PlayerData.CreditRewards without a server call,
        /// unlike CreditRewardAndUpdateServer. The "empty" argument instead clears all timed
        /// bonuses and pushes that change to the server.
        /// </summary>
        private void cmdGiveBonus(CmdArgs pArgs)
        {
            if (pArgs.GetArgsCount() < 1)
            {
                CustomDebug.LogError("bonus requires 1 parameter");
                return;
            }

            string arg = pArgs.GetArgAt(0);
            switch (arg)
            {
                case "hc":
                    this.PlayerData.CreditRewards(new List<CostAndReward>() { CostAndReward.Parse("50BH") });
                    break;
                case "time":
                    this.PlayerData.CreditRewards(new List<CostAndReward>() { CostAndReward.Parse("50BT") });
                    break;
                case "fight":
                    this.PlayerData.CreditRewards(new List<CostAndReward>() { CostAndReward.Parse("50BR") });
                    break;
                case "empty":
                    this.PlayerData.Bonuses.TimedBonuses.Clear();
                    this.NetworkController.UpdateBonuses();
                    break;
                default:
                    CustomDebug.LogError("bonus requires 1 parameter among hc|time|fight");
                    break;
            }
        }

        private void cmdSwitchGodMode(CmdArgs pArgs)
        {
        }

        private void cmdAddNewQuest(CmdArgs pArgs)
        {
            SingletonMonoBehaviour<MainUIScript>.Instance.OnButtonAddMissionPressed();
        }

        private void cmdInvite(CmdArgs pArgs)
        {
            this.MainSocialController.InviteFriends();
        }

        /// <summary>
        /// Starts a local fight against AI players: "attack" or "atk" makes the player the
        /// attacker, and "defense" or "def" the defender. The opponent is a new, empty PlayerData.
        /// </summary>
        private void cmdFightAgainstIA(CmdArgs pArgs)
        {
            string arg = pArgs.GetArgAt(0);
            if (arg != "attack" && arg != "atk" && arg != "defense" && arg != "def")
            {
                CustomDebug.LogError("The command \"fightagainstia\" needs an argument, see \"man\" for details.");
                return;
            }

            string playerRole = "Player";
            if (arg == "defense" || arg == "def")
            {
                playerRole = "IA";
            }

            // Only one FightContext may exist at a time; an existing one blocks the command.
            FightContext fightContext = UnityEngine.Object.FindObjectOfType<FightContext>();
            if (fightContext != null)
            {
                CustomDebug.LogError("There is already a FightContext, finish your fight before launching another one.");
                return;
            }

            // The player needs a bunker on the Defense map before a fight can start.
            if (PlayerData.GetCityEntity("bunker", MapType.Defense) == null)
            {
                CustomDebug.LogError("You must have at least one bunker to fight.");
                return;
            }

            // DontDestroyOnLoad keeps the context object alive across scene loads.
            GameObject go = new GameObject("Fight Context", typeof(LocalFight));
            fightContext = go.GetComponent<LocalFight>();
            UnityEngine.Object.DontDestroyOnLoad(go);

            if (playerRole == "Player")
            {
                fightContext.InitFightingPlayers<HumanPlayerAttack, BTAIPlayerDefense>(PlayerData, new PlayerData());
            }
            else
            {
                fightContext.InitFightingPlayers<HumanPlayerDefense, BTAIPlayerAttack>(PlayerData, new PlayerData());
            }

            fightContext.LoadFightScene(false); //Do not load AI Defense !
        }

        /// <summary>
        /// Reset the player to default state and restart the game from the tutorial
        /// </summary>        
        private void cmdResetToTuto(CmdArgs pArgs)
        {
            // Zeroes seven ranking and fight statistics on the server and clears the missions and
            // daily quest counters locally and remotely. It then starts a new game whose callback
            // syncs and reloads.
            List<PlayFab.ClientModels.StatisticUpdate> lStatUpdates = new List<PlayFab.ClientModels.StatisticUpdate>();
            lStatUpdates.Add(new PlayFab.ClientModels.StatisticUpdate() { StatisticName = "best_rank", Value = 0 });
            lStatUpdates.Add(new PlayFab.ClientModels.StatisticUpdate() { StatisticName = "Rank", Value = 0 });
            lStatUpdates.Add(new PlayFab.ClientModels.StatisticUpdate() { StatisticName = "Xp", Value = 0 });
            lStatUpdates.Add(new PlayFab.ClientModels.StatisticUpdate() { StatisticName = "score", Value = 0 });
            lStatUpdates.Add(new PlayFab.ClientModels.StatisticUpdate() { StatisticName = "total_fight", Value = 0 });
            lStatUpdates.Add(new PlayFab.ClientModels.StatisticUpdate() { StatisticName = "total_win", Value = 0 });
            lStatUpdates.Add(new PlayFab.ClientModels.StatisticUpdate() { StatisticName = "win_streak", Value = 0 });

            NetworkController.UpdateUserStatistics(lStatUpdates);

            PlayerData.MissionsInProgress.Clear();
            PlayerData.DayCreatQuest = 0;
            PlayerData.DayCancelQuest = 0;
            this.NetworkController.UpdateMissions(true);
            this.NetworkController.StartNewGame(this.onNewGameCmdSetup);
        }

        private void cmdReload(CmdArgs pArgs)
        {
            Reload();
        }

        private void cmdEndTuto(CmdArgs pArgs)
        {
            if (TutorialManager.Instance != null)
            {
                TutorialManager.Instance.EndTuto();
            }
        }

        private void cmdRefreshPushNotifications(CmdArgs pArgs)
        {
            this.NotificationController.RefreshPushNotifications();
        }
        #endregion Command Line Manager

        #region StatCollection

        /// <summary>
        /// Fights of type BoomizFightContext are never tracked. The "lee" counter is reset for each
        /// fight hooked up here.
        /// </summary>
        public void ListenToFightEventsRelatedToAchievement(FightContext pFightContext)
        {
            if (pFightContext is BoomizFightContext)
            {
                return;
            }
            pFightContext.OnFightActorDoesActionOnFightActor += this.onFightActorDoesActionOnFightActorHandleAchievement;
            pFightContext.OnMissileInstantiated += this.onMissileInstantiatedHandleAchievement;
            pFightContext.OnFightEnd += this.onFightEndHandleAchievement;
            pFightContext.OnFightActorExplodes += this.onFightActorExplodesHandleAchievement;
            this._leeVictimsCount = 0;

        }

        /// <summary>
        /// Only "lee" explosions reset the counter, so victims counted afterwards start again from
        /// zero.
        /// </summary>
        void onFightActorExplodesHandleAchievement(FightActor pExplodingActor)
        {
            if (pExplodingActor is ExplosionsView)
            {
                ExplosionsView explosion = pExplodingActor as ExplosionsView;
                if (explosion.MissileDef.id == "lee")
                {
                    _leeVictimsCount = 0;
                }
            }
        }
        /// <summary>
        /// Turns one actor-on-actor action into stored mission counts; a null actor on either side
        /// is ignored.
        /// </summary>
        void onFightActorDoesActionOnFightActorHandleAchievement(FightActor pActorDoingTheAction, FightActor pActorSufferringTheAction)
        {
			if (pActorDoingTheAction == null || pActorSufferringTheAction == null)
            {
                return;
            }

            // This block runs before the local-owner filter below: a missile at zero or fewer
            // hitpoints acting on a TrailsView owned by the local player counts as destroying that
            // trail's missile.
            if(pActorDoingTheAction is MissileView && pActorDoingTheAction.GetCurrentStat("hitpoint") <= 0 && pActorSufferringTheAction.Owner.IsLocalPlayer)
            {
                TrailsView trail = pActorSufferringTheAction as TrailsView;
                if(trail!=null)
                    this.storeFightAchievement(MissionType.DestroyMissilesWith, trail.GetMissileId());

            }

            // From here on, only actions whose acting actor belongs to the local player count; the
            // test is true for a null owner or for a non-local owner.
            if (pActorDoingTheAction.Owner == null || (pActorDoingTheAction.Owner != null && !pActorDoingTheAction.Owner.IsLocalPlayer))
            {
                return;
            }

            // The branch order decides which branch a type matching several checks takes; e.g.
            // MissileKnightMight is tested before the general MissileView branch. EMP actions
            // count every time, with no hitpoint test.
            if (pActorDoingTheAction is EMPView)
            {
            
                this.storeFightAchievement(MissionType.DestroyMissilesWith, "EMP");
            }
            else if (pActorDoingTheAction is ExplosionsView && pActorDoingTheAction.Owner.IsLocalPlayer && pActorSufferringTheAction.GetCurrentStat("hitpoint") <= 0)
            {
                // A kill by an explosion stores two counts for a building (one with this missile
                // and one in general) or one count for a missile.
                ExplosionsView explosion = pActorDoingTheAction as ExplosionsView;
                if (pActorSufferringTheAction is BuildingView)
                {
                    this.storeFightAchievement(MissionType.DestroyBuildingWith, explosion.MissileDef.id);
                    this.storeFightAchievement(MissionType.DestroyBuilding, string.Empty);
                }
                else if (pActorSufferringTheAction is MissileView)
                {
                    // Example for "lee": victims 1 and 2 store nothing, victim 3 stores one count,
                    // and victim 4 and later store nothing until the next reset.
                    bool shoulStoreAchievement = true;
                    if (explosion.MissileDef.id == "lee")
                    {
                        _leeVictimsCount++;
                        shoulStoreAchievement = _leeVictimsCount == LEE_VICTIM_COUNT_THRESHOLD;
                    }
                    if (shoulStoreAchievement)
                    {
                        this.storeFightAchievement(MissionType.DestroyMissilesWith, explosion.MissileDef.id);
                    }
                }
            }
            else if (pActorDoingTheAction is MissileKnightMight)
            {
                if (pActorSufferringTheAction is MissileView && pActorSufferringTheAction.GetCurrentStat("hitpoint") <= 0)
                {
                    this.storeFightAchievement(MissionType.DestroyMissilesWith, "knightMight");
                }
            }
            else if (pActorDoingTheAction is MissileView)
            {
                MissileView missile1 = pActorDoingTheAction as MissileView;
                MissileView missile2 = pActorSufferringTheAction as MissileView;

                // Hitting any missile counts as HitMissileWith, even when the target survives.
                if (missile2 != null)
                {
                    this.storeFightAchievement(MissionType.HitMissileWith, missile1.MissileDefinition.id);
                }

                if (pActorSufferringTheAction.GetCurrentStat("hitpoint") <= 0)
                {
                    if (pActorSufferringTheAction is BuildingView)
                    {
                        this.storeFightAchievement(MissionType.DestroyBuildingWith, missile1.MissileDefinition.id);
                        this.storeFightAchievement(MissionType.DestroyBuilding, string.Empty);
                    }
                    else if (missile2 != null)
                    {
                        // Same "lee" rule as in the explosion branch, sharing the one counter.
                        bool storeIt = true;
                        if (missile1.MissileDefinition.id == "lee")
                        {
                            _leeVictimsCount++;
                            storeIt = _leeVictimsCount == LEE_VICTIM_COUNT_THRESHOLD;
                        }
                        if (storeIt)
                        {
                            this.storeFightAchievement(MissionType.DestroyMissilesWith, missile1.MissileDefinition.id);
                        }
                    }
                }
            }
            else if (pActorDoingTheAction is TrailsView)
            {
                TrailsView trail = pActorDoingTheAction as TrailsView;
                // Only Freeze trails count, as one untargeted SlowMissile.
                if (trail.Type == TrailsView.MissileParentType.Freeze)
                {
                    this.storeFightAchievement(MissionType.SlowMissile, string.Empty);
                }
            }
            else if (pActorDoingTheAction is MissileEffect)
            {
                MissileEffect missile = pActorDoingTheAction as MissileEffect;
                // Glouton effects count as destroying a missile with the effect's own missile
                // definition id.
                if (missile.Type == MissileEffectType.Glouton)
                {
                    this.storeFightAchievement(MissionType.DestroyMissilesWith, missile.MissileViewComponent.MissileDefinition.id);
                }
            }
        }

        /// <summary>
        /// Every instantiated missile counts as one Send for its id; no owner test is made here.
        /// </summary>
        void onMissileInstantiatedHandleAchievement(MissileInstantiatedArgs pArgs)
        {
            storeFightAchievement(MissionType.Send, pArgs.MissileId);
        }

        /// <summary>
        /// Wins go straight to the quest controller as WinFight with "Defense" or "Attack", plus
        /// one WinFightWith per equipped missile. The stored counts are then flushed whether or not
        /// the fight was won.
        /// </summary>
        void onFightEndHandleAchievement(FightEndArgs pFightEndArgs)
        {
            if (pFightEndArgs.HasPlayerWin)
            {
                QuestController.UserAction(MissionType.WinFight.ToString(), 1, pFightEndArgs.IsPlayerDefending ? "Defense" : "Attack");
                for (int i = 0; i < pFightEndArgs.EquippedMissileIds.Count; i++)
                {
                    QuestController.UserAction(MissionType.WinFightWith.ToString(), 1, pFightEndArgs.EquippedMissileIds[i]);
                }
            }

            sendAllFightAchievement();
        }

        /// <summary>
        /// Duplicate keys accumulate: three calls with (Send, "x") become one entry worth 3.
        /// </summary>
        void storeFightAchievement(MissionType pMissionType, string pTarget)
        {
            var key = new KeyValuePair<MissionType, string>(pMissionType, pTarget);
            if (_storedFightAchievements.ContainsKey(key))
            {
                _storedFightAchievements[key]++;
            }
            else
            {
                _storedFightAchievements.Add(key, 1);
            }
        }

        void sendAllFightAchievement()
        {
            // Each key sends one UserAction carrying its summed count, with the mission type's
            // enum name as the action name.
            foreach (var achievement in _storedFightAchievements)
            {
                QuestController.UserAction(achievement.Key.Key.ToString(), achievement.Value, achievement.Key.Value);
            }
            // Cleared only after the loop, so the dictionary isn't modified during enumeration and
            // the next fight starts from zero.
            _storedFightAchievements.Clear();
        }

        /// <summary>
        /// Sends one quest action per reward, with that reward's amount and its currency code.
        /// </summary>
        void onRecoltHandleAchievement(PlayerEntity pEntity, List<CostAndReward> pRewards)
        {
            for (int i = 0; i < pRewards.Count; i++)
            {
                QuestController.UserAction(MissionType.recolt.ToString(), pRewards[i].amount, CostAndReward.GetVirtualCurrencyCode(pRewards[i]));
            }
        }

        void onBuildingUpgradeHandleAchievement(EntityActionArgs pEntityActionArgs)
        {
            // Only the entity's own upgrade action counts.
            if (pEntityActionArgs.ActionId != pEntityActionArgs.TargetEntity.GetUpgradeAction())
            { return; }

            QuestController.UserAction(MissionType.UpgradeBuilding.ToString(), 1, pEntityActionArgs.TargetEntity.GetBuildingName());

            if (pEntityActionArgs.TargetEntity.GetBuildingName() == "missile_factory")
            {
                // The level is read through GetCityEntityLevel for the updated entity when the
                // event arrives. Missiles then report UnlockUnity and powers report UnlockPower
                // for each definition unlocking at that level.
                int missileFactoryNextLevel = DataController.GetCityEntityLevel(PlayerData, pEntityActionArgs.TargetEntity);

                List<FightEntityDefinition> unlockables = this.FightEntityController.GetAllFightEntitiesUnlockingAt<FightEntityDefinition>(missileFactoryNextLevel);
                for (int i = 0; i < unlockables.Count; i++)
                {
                    FightEntityDefinition model = unlockables[i];
                    if (model is MissileDefinition)
                    {
                        QuestController.UserAction(MissionType.UnlockUnity.ToString(), 1, model.id);
                    }
                    else if (model is PowerDefinition)
                    {
                        QuestController.UserAction(MissionType.UnlockPower.ToString(), 1, model.id);
                    }
                }
            }
        }

        void onCutHandleAchievement(EntityActionArgs pEntityActionArgs)
        {
            if (pEntityActionArgs.ActionId != "CUT")
            { return; }
            // The target is the entity id up to its first underscore, e.g. "tree_4" gives "tree";
            // an id without an underscore is used whole.
            string[] type = pEntityActionArgs.TargetEntity.GetId().Split('_');

            QuestController.UserAction(MissionType.cut.ToString(), 1, type[0]);
        }

        void onBoomizUpgradeFinishedHandleAchievement(string pBoomizName)
        {
            QuestController.UserAction(MissionType.UpgradeMissile.ToString(), 1, pBoomizName);
        }

        void onPowerUpgradeFinishedHandleAchievement(string pPowerId)
        {
            QuestController.UserAction(MissionType.UpgradePower.ToString(), 1, pPowerId);
        }

        void onItemBoughtHandleAchievement(ShopItem pShopItem)
        {
            QuestController.UserAction(MissionType.Buy.ToString(), 1, pShopItem.catalogItem.ItemId);
        }

        /// <summary>
        /// Only the "BonusTimeReduced" bonus applies. For each running job (the busy map entity, a
        /// missile upgrade in "geo_lab", a power upgrade in "research_center"), the timestamp is
        /// moved earlier by the amount GetNewTimestampWithBonus returns for the remaining time, and
        /// the new state is sent with mapType 0.
        /// </summary>
        void onTimedBonusAdded(PlayerTimedBonusModel pAddedTimedBonus)
        {
            if (pAddedTimedBonus.ID != "BonusTimeReduced")
                return;

            // Server time in ticks, so the remaining time passed on as (timestamp - now) is in
            // ticks as well.
            long now = TimeProvider.GetServersNow().Ticks;

            if (this.MapController.CurrentBusyEntity != null)
            {
                PlayerEntity entity = this.MapController.CurrentBusyEntity;
                entity.timestamp -= PlayerData.Bonuses.GetNewTimestampWithBonus(entity, this.MapController, (entity.timestamp - now));
                this.NetworkController.ChangeStateEntity(new CmdParamDoActionOnEntity() { mapType = 0, id = entity.id, timestamp = entity.timestamp, newStateNodeID = entity.currentNode });
            }

            if (this.MapController.CurrentUpgradingMissile != null)
            {
                PlayerEntity labEntity = PlayerData.GetCityEntity("geo_lab", MapType.City);
                labEntity.timestamp -= PlayerData.Bonuses.GetNewTimestampWithBonus(this.MapController.CurrentUpgradingMissile, this.FightEntityController, PlayerData, (labEntity.timestamp - now));
                this.NetworkController.ChangeStateEntity(new CmdParamDoActionOnEntity() { mapType = 0, id = labEntity.id, timestamp = labEntity.timestamp, newStateNodeID = labEntity.currentNode });
            }

            if (this.MapController.CurrentUpgradingPower != null)
            {
                PlayerEntity researchCenter = PlayerData.GetCityEntity("research_center", MapType.City);
                researchCenter.timestamp -= PlayerData.Bonuses.GetNewTimestampWithBonus(this.MapController.CurrentUpgradingPower, this.FightEntityController, PlayerData, (researchCenter.timestamp - now));
                this.NetworkController.ChangeStateEntity(new CmdParamDoActionOnEntity() { mapType = 0, id = researchCenter.id, timestamp = researchCenter.timestamp, newStateNodeID = researchCenter.currentNode });
            }
        }
        #endregion

        #region Notification
        /// <summary>
        /// AllowNotifications is called only when IsNotificationAllowed returns true.
        /// </summary>
        public void CheckAllowNotifications()
        {
            if (this.NotificationController.IsNotificationAllowed())
            {
                this.NotificationController.AllowNotifications();
            }
        }
        #endregion

        #region Localization
        /// <summary>
        /// Loads the core string table from Resources at "lang/&lt;language&gt;/CoreLocalization",
        /// e.g. "lang/fr/CoreLocalization" on a French system. When the file is missing, it logs
        /// and returns without setting IsCoreLocalizationInitialized or raising the event.
        /// </summary>
        public void InitCoreLocalization()
        {
            InitCulture();

            string path = "lang/" + LocalizationManager.Language + "/CoreLocalization";
            TextAsset localizations = Resources.Load<TextAsset>(path);

            if (localizations == null)
            {
                CustomDebug.LogError("Could not find CoreLocalization files.");
                return;
            }

            string[] localizationFiles = localizations.text.Split('\n');
            try
            {
                LocalizationManager.InitLocalization(localizationFiles, true);
            }
            catch (BrarelixCustomException e)
            {
                Debug.LogWarning(e.Message);
            }

            this.IsCoreLocalizationInitialized = true;
            if(this.onCoreLocalizationInitialized_Internal != null)
            {
                this.onCoreLocalizationInitialized_Internal();
            }
        }

        /// <summary>
        /// Picks the language folder code and the culture from the system language: French gives
        /// "fr" with fr-FR, German "ge" with de-DE, Spanish "sp" with es-ES, and any other language
        /// "en" with en-US. Every branch overwrites the first assignment.
        /// </summary>
        public static void InitCulture()
        {
            LocalizationManager.Language = "en";

            switch (Application.systemLanguage)
            {
                case SystemLanguage.French:
                    LocalizationManager.Language = "fr";
                    LocalizationManager.CultureInfo = new System.Globalization.CultureInfo("fr-FR");
                    break;
                case SystemLanguage.German:
                    LocalizationManager.Language = "ge";
                    LocalizationManager.CultureInfo = new System.Globalization.CultureInfo("de-DE");
                    break;
                case SystemLanguage.Spanish:
                    LocalizationManager.Language = "sp";
                    LocalizationManager.CultureInfo = new System.Globalization.CultureInfo("es-ES");
                    break;
                default:
                    LocalizationManager.Language = "en";
                    LocalizationManager.CultureInfo = new System.Globalization.CultureInfo("en-US");
                    break;
            }
        }
        #endregion

        #region MainSocialController
        /// <summary>
        /// BaseSocialController.Init receives the network controller first. The main social
        /// controller then signs in with auto login, account creation and game-friend loading, and
        /// reports to OnControllerInitialized when ready, which is the last input the readiness
        /// check waits for.
        /// </summary>
        public void CreateSocialPlateform(string pSelectedPlateform)
        {
            BaseSocialController.Init<NetworkController>(this.NetworkController);
            this.MainSocialController = BaseSocialController.BuildController(pSelectedPlateform).EnableAutoLogin().EnableAccountCreation().EnableGameFriendsLoading().SetOnInitializedCallback(this.OnControllerInitialized)
            .UseAsMainConnectionMethod()
            .SignIn();

            this.MainSocialController.OnFriendListFilled += this.updateFriendListLastRefresh;
        }

        void updateFriendListLastRefresh()
        {
            FriendListLastRefresh = System.DateTime.UtcNow;
        }
        #endregion

        #region MainSocialController
        /// <summary>
        /// The old controller is disposed before the new one takes its place, and the friend list
        /// handler is attached to the new one.
        /// </summary>
        public void ReplaceMainSocialController(BaseSocialController pNewSocialController)
        {
            MainSocialController.Dispose();
            MainSocialController = pNewSocialController;

            this.MainSocialController.OnFriendListFilled += this.updateFriendListLastRefresh;
        }

        /// <summary>
        /// When the new controller is null, no handler is attached.
        /// </summary>
        public void ReplaceOSSocialController(BaseSocialController pNewSocialController)
        {

            OSSocialController.Dispose();
            OSSocialController = pNewSocialController;

            if (OSSocialController != null)
            {
                OSSocialController.OnFriendListFilled += this.updateFriendListLastRefresh;
            }
        }
        #endregion MainSocialController

        /// <summary>
        /// Mirrors Init's static handler wiring, drops all OnGameReady and
        /// OnCoreLocalizationInitialized handlers and disposes each controller, null-checking the
        /// optional ones. CustomConfig is cleared so the next instance reloads it, and the base
        /// Dispose runs last.
        /// </summary>
        public override void Dispose()
        {

            pointerUpHandler -= pointerDownCustomHandler;
            pointerUpHandler -= ExecuteEvents.pointerUpHandler;
            pointerDownHandler -= ExecuteEvents.pointerDownHandler;

            this.onCoreLocalizationInitialized_Internal = null;
            this.onGameReady_Internal = null;
            initializePotentialDrag -= ExecuteEvents.initializePotentialDrag;
            pointerExitHandler -= ExecuteEvents.pointerExitHandler;
            pointerClickHandler -= ExecuteEvents.pointerClickHandler;
            dropHandler -= ExecuteEvents.dropHandler;
            endDragHandler -= ExecuteEvents.endDragHandler;
            updateSelectedHandler -= ExecuteEvents.updateSelectedHandler;

            this.PlayerData.Dispose();
            this.NetworkController.Dispose();
            EntityDefinitionController.Dispose();
            this.AssetBundleController.Dispose();
            this.DataController.Dispose();
            this.MapController.Dispose();
            this.FightEntityController.Dispose();
            QuestController.Dispose();
            this.ShopController.Dispose();
            if (MainSocialController != null)
            {
                MainSocialController.Dispose();
            }
            if (OSSocialController != null)
            {
                OSSocialController.Dispose();
            }
            if (NotificationController != null)
            {
                NotificationController.Dispose();
            }
            if (AdController != null)
            {
                AdController.Dispose();
            }
            CustomConfig = null;
            base.Dispose();
        }

        #region assetBundle Loading and Debug
        /// <summary>
        /// Allows only bundles whose name starts with "entities" and ends in a two-digit tier no
        /// higher than the townhall level plus 2; every other bundle returns false. Example:
        /// "entities_05" passes at townhall level 3 (limit 5) and fails at level 2 (limit 4). The
        /// "entities" prefix keeps the name long enough for Substring.
        /// </summary>
        public bool AssetBundleRuleDownload(string pAssetBundleName)
        {
            if (pAssetBundleName.StartsWith("entities"))
            {
                int tier;
                if (int.TryParse(pAssetBundleName.Substring(pAssetBundleName.Length - 2), out tier)) //limit the bundle Downloaded depending on building Tier
                {
                    if (tier <= (DataController.GetCityEntityLevel(PlayerData, "townhall", MapType.City) + 2))
                    {
                        return true;
                    }
                }
                else
                {
                    // A name ending in non-digits, such as "entities" alone, logs this warning and
                    // returns false.
                    Debug.LogWarningFormat("[AssetBundle] couldn't Parse the tier of '{0}'", pAssetBundleName);
                }
            }
            return false;
        }
        #endregion assetBundle Loading and Debug
    }
}
