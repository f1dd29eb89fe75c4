/*
 * Drives the started game's map jobs and checks each one both in the local player data and on the
 * server. The jobs are upgrading, rushing, harvesting, moving, researching, removing, cutting,
 * placing and equipping. Local calls only queue server requests, so SendQueuedCalls flushes the
 * queue by ticking the engine, and every server assert comes after such a flush. ServerData and
 * ServerEntity read the player's stored data and parse the map JSON. Every test in the game
 * collection shares one player and one server, so several tests put their changes back at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrareLix.Controller;
using BrareLix.Core;
using BrareLix.Model;
using Newtonsoft.Json.Linq;
using PlayFab;
using PlayFab.ClientModels;
using Xunit;
using TimeProvider = BrareLix.Core.TimeProvider;

namespace BrareLix.Tests
{
    /// <summary>The map's jobs through MapController, FightEntityController and ShopController, checked against the server's maps and data.</summary>
    [Collection("game")]
    public class MapJobsTests
    {
        /// <summary>
        /// The one fixture created for the whole game collection, holding the game that was started
        /// once.
        /// </summary>
        private readonly GameFixture _game;
        public MapJobsTests(GameFixture pGame) { _game = pGame; }

        private GameController Game { get { return _game.Game; } }
        /// <summary>
        /// Read through the singleton on each use, so it always follows the player data the game
        /// holds now.
        /// </summary>
        private PlayerData Player { get { return Game.PlayerData; } }

        /// <summary>Sends the queued and merged server calls one after another, each on its answer, as PersistantScript does.</summary>
        private void SendQueuedCalls()
        {
            NetworkCalls calls = Game.NetworkController.NetworkCalls;
            // Moves the waiting calls onto the call stack so that Consume has them to send.
            calls.PutWaitiginDataToCallstack();
            // Each frame either starts the next call (Consume returns true) or waits while one is
            // in flight (IsBusy). The loop stops when neither holds, or after 300 frames, so a
            // call that never answers cannot hang the test.
            for (int frame = 0; frame < 300 && (calls.Consume() || calls.IsBusy); ++frame)
                Program.Tick(1);
        }

        /// <summary>
        /// Reads every key of the user data, or of the read-only user data, into one dictionary.
        /// The result is whatever the callback has written by the end of the single tick.
        /// </summary>
        private static Dictionary<string, string> ServerData(bool pReadOnly)
        {
            var data = new Dictionary<string, string>();
            Action<GetUserDataResult> read = r => { foreach (var kv in r.Data) data[kv.Key] = kv.Value.Value; };
            if (pReadOnly) PlayFabClientAPI.GetUserReadOnlyData(new GetUserDataRequest(), read, null);
            else PlayFabClientAPI.GetUserData(new GetUserDataRequest(), read, null);
            Program.Tick(1);
            return data;
        }

        /// <summary>The entity with that id on the server's map, null when it is not there.</summary>
        private static JObject ServerEntity(string pMap, int pId)
        {
            // The read-only data holds each map as JSON under its name, such as cityMap or defMap.
            // FirstOrDefault over entitiesOnMap gives null when no id matches, while a map name
            // missing from the data throws instead.
            return JObject.Parse(ServerData(true)[pMap])["entitiesOnMap"].FirstOrDefault(e => (int)e["id"] == pId) as JObject;
        }

        [Fact]
        public void UpgradingTheTownhallPaysStartsTheUpgradeAndRushingItFinishesIt()
        {
            PlayerEntity townhall = Player.GetCityEntity("townhall", MapType.City);
            // Currencies are read before the action, so the checks compare differences, which stay
            // valid whatever the other tests spent.
            int bf = GameFixture.ServerCurrency("BF"), hc = GameFixture.ServerCurrency("HC");
            var scheduled = new List<string>();
            var cancelled = new List<string>();
            // Records the ids of scheduled and cancelled notifications. Starting the upgrade must
            // schedule one under the townhall's id, and rushing it must cancel that one.
            Game.NotificationController.OnNotificationCreated += (id, message, delay) => scheduled.Add(id);
            Game.NotificationController.OnNotificationCancelled += cancelled.Add;

            // The local state changes at once, but the server only sees it after SendQueuedCalls.
            // The server check below expects the upgrade to charge 200 BF.
            Assert.Equal(ActionResult.ok, Game.MapController.UpgradeEntity(townhall, TimeProvider.GetServersNow().Ticks));
            SendQueuedCalls();
            Assert.Same(townhall, Game.MapController.CurrentBusyEntity);
            Assert.Equal("upgrading_02", (string)ServerEntity("cityMap", townhall.id)["currentNode"]);
            Assert.Equal(bf - 200, GameFixture.ServerCurrency("BF"));
            Assert.Contains(townhall.id.ToString(), scheduled);

            // Rushing pays this list instead of waiting. Here that is 5 HC, so the server's HC
            // must drop by exactly 5.
            var rush = new List<CostAndReward> { new CostAndReward { type = CostAndRewardType.HardCurrency, amount = 5 } };
            Assert.Equal(ActionResult.ok, Game.MapController.FinishUpgrade(townhall, TimeProvider.GetServersNow().Ticks, rush));
            SendQueuedCalls();
            Assert.Null(Game.MapController.CurrentBusyEntity);
            Assert.Equal("lvl_02", (string)ServerEntity("cityMap", townhall.id)["currentNode"]);
            Assert.Equal(hc - 5, GameFixture.ServerCurrency("HC"));
            Assert.Contains(townhall.id.ToString(), cancelled);

            // Puts the townhall back on lvl_01 both locally and on the server, so later tests and
            // a rerun find the same level. The rush has already freed the busy slot.
            townhall.currentNode = "lvl_01";
            Game.NetworkController.ChangeStateEntity(new CmdParamDoActionOnEntity { mapType = (int)MapType.City, id = townhall.id, timestamp = townhall.timestamp, newStateNodeID = "lvl_01" });
            SendQueuedCalls();
        }

        [Fact]
        public void HarvestingAPumpCreditsItsFinishedCyclesAndRestartsProduction()
        {
            PlayerEntity pump = Player.GetCityEntity("prod_fizz_pump", MapType.City);
            pump.timestamp = TimeProvider.GetServersNow().AddSeconds(-330).Ticks; // five cycles of 60 s are done
            int bf = GameFixture.ServerCurrency("BF");

            Assert.Equal(ActionResult.ok, Game.MapController.RecoltEntity(pump));
            SendQueuedCalls();
            // Five finished cycles credit 25 BF, which is 5 per cycle. The remaining 30 of the 330
            // seconds do not make a whole cycle.
            Assert.Equal(bf + 25, GameFixture.ServerCurrency("BF"));
            // Production restarts: the new timestamp is stored on the server and lies within the
            // last 10 seconds of server time.
            Assert.Equal(pump.timestamp, (long)ServerEntity("cityMap", pump.id)["timestamp"]);
            Assert.True(pump.timestamp > TimeProvider.GetServersNow().AddSeconds(-10).Ticks);
        }

        [Fact]
        public void HarvestingIsRefusedWhileTheStorageIsFull()
        {
            PlayerEntity pump = Player.GetCityEntity("prod_fizz_pump", MapType.City);
            // Two cycles are finished, so there is something to harvest and the refusal can only
            // come from the full storage.
            pump.timestamp = TimeProvider.GetServersNow().AddSeconds(-130).Ticks;
            long started = pump.timestamp;
            CurrencyCurrentMax bf = Player.VirtualCurrency["BF"];
            // Fills BF up to its maximum locally only. The finally block puts the saved value back
            // even if an assert fails, so later tests see the real storage.
            Player.VirtualCurrency["BF"] = new CurrencyCurrentMax { Current = bf.Max, Max = bf.Max };
            try
            {
                Assert.Equal(ActionResult.cannot_store_resources, Game.MapController.RecoltEntity(pump));
                // A refused harvest leaves the production timer untouched.
                Assert.Equal(started, pump.timestamp);
            }
            finally
            {
                Player.VirtualCurrency["BF"] = bf;
            }
        }

        [Fact]
        public void ABuildingUpgradeIsRefusedBelowItsTownhallLevelWhenUnpaidAndFinishedWhenNoneRuns()
        {
            PlayerEntity pump = Player.GetCityEntity("prod_fizz_pump", MapType.City);
            PlayerEntity townhall = Player.GetCityEntity("townhall", MapType.City);
            long now = TimeProvider.GetServersNow().Ticks;
            var tooDear = new List<CostAndReward> { new CostAndReward { type = CostAndRewardType.HardCurrency, amount = 1000000 } };

            // The pump's next level asks for a higher townhall level than the player has, so the
            // upgrade is refused and the pump stays on lvl_01.
            Assert.Equal(ActionResult.unfulfilled_condition, Game.MapController.UpgradeEntity(pump, now));
            Assert.Equal("lvl_01", pump.currentNode);
            // An explicit cost of a million HC cannot be paid, so nothing starts and no entity
            // becomes busy.
            Assert.Equal(ActionResult.cannot_pay_for_action, Game.MapController.UpgradeEntity(townhall, now, tooDear));
            Assert.Null(Game.MapController.CurrentBusyEntity);
            // Finishing an upgrade that is not running throws the game logic exception instead of
            // returning a result.
            Assert.Throws<BrareLix.Error.BoomizGameLogicException>(() => Game.MapController.FinishUpgrade(townhall, now));
        }

        [Fact]
        public void MovingABuildingStoresItsNewCellOnTheServer()
        {
            PlayerEntity lab = Player.GetCityEntity("research_center", MapType.City);
            // The old cell is kept so the lab can be moved back at the end.
            int2 from = lab.coordonates;

            Game.MapController.UpdateCoordinateOfEntity(lab, new int2 { i = 22, j = 4 });
            SendQueuedCalls();
            JToken cell = ServerEntity("cityMap", lab.id)["coordonates"];
            Assert.Equal(22, (int)cell["i"]);
            Assert.Equal(4, (int)cell["j"]);

            // Moves the lab back, so later tests such as the placement checks see the original
            // layout.
            Game.MapController.UpdateCoordinateOfEntity(lab, from);
            SendQueuedCalls();
        }

        [Fact]
        public void ResearchingAMissileBusiesTheGeoLabAndRushingItRaisesTheMissileLevel()
        {
            PlayerMissile missile = Game.FightEntityController.GetPlayerMissile(Player, "lee");
            int level = Player.MissileData.GetFightEntityUpgradeLvl("lee");
            // Reads the research cost from the upgrade data for the current level. Its first entry
            // is the amount the server's RB must drop by.
            int cost = Game.FightEntityController.GetFightEntityUpgradeDataForCurrentLevel(Player, missile.Definition).UpgradeCosts[0].amount;
            int rb = GameFixture.ServerCurrency("RB");
            // Missile research runs in the geo lab, and the lab shows it by moving to busy_01 on
            // the server.
            PlayerEntity lab = Player.GetCityEntity("geo_lab", MapType.City);

            Assert.Equal(ActionResult.ok, Game.MapController.UpgradeEntity(missile, TimeProvider.GetServersNow().Ticks));
            SendQueuedCalls();
            Assert.Equal("lee", Player.MissileData.Upgrading);
            Assert.Equal("busy_01", (string)ServerEntity("cityMap", lab.id)["currentNode"]);
            Assert.Equal(rb - cost, GameFixture.ServerCurrency("RB"));
            // While lee is researching, research on a second missile is refused.
            Assert.Equal(ActionResult.entity_already_upgrading, Game.MapController.UpgradeEntity(Game.FightEntityController.GetPlayerMissile(Player, "firefighter"), TimeProvider.GetServersNow().Ticks));

            // Rushing with 2 HC finishes the research at once and raises lee by one level.
            var rush = new List<CostAndReward> { new CostAndReward { type = CostAndRewardType.HardCurrency, amount = 2 } };
            Assert.Equal(ActionResult.ok, Game.MapController.FinishUpgrade(missile, TimeProvider.GetServersNow().Ticks, rush));
            SendQueuedCalls();
            Assert.Equal(level + 1, Player.MissileData.GetFightEntityUpgradeLvl("lee"));
            Assert.Null(Game.MapController.CurrentUpgradingMissile);
            Assert.Equal("lvl_01", (string)ServerEntity("cityMap", lab.id)["currentNode"]);
            // missile_data is saved as JSON in the writable user data. Its Infos list holds each
            // missile's Lvl, and Upgrading is emptied once the research ends.
            JObject saved = JObject.Parse(ServerData(false)["missile_data"]);
            Assert.Equal(level + 1, (int)saved["Infos"].First(i => (string)i["Id"] == "lee")["Lvl"]);
            Assert.Equal("", (string)saved["Upgrading"]);
        }

        [Fact]
        public void ResearchingAPowerBusiesTheResearchCenterAndFinishingItRaisesThePowerLevel()
        {
            PlayerPower power = Game.FightEntityController.GetPlayerPower(Player, "power_shield");
            int level = Player.PowerData.GetFightEntityUpgradeLvl("power_shield");
            PlayerEntity center = Player.GetCityEntity("research_center", MapType.City);

            Assert.Equal(ActionResult.ok, Game.MapController.UpgradeEntity(power, TimeProvider.GetServersNow().Ticks));
            // Unlike the missile test, these checks run before any flush, because the local state
            // changes at once. FinishUpgrade is then called without a rush list.
            Assert.Same(power, Game.MapController.CurrentUpgradingPower);
            Assert.Equal("busy_01", center.currentNode);
            Assert.Equal(ActionResult.ok, Game.MapController.FinishUpgrade(power, TimeProvider.GetServersNow().Ticks));
            SendQueuedCalls();
            Assert.Equal(level + 1, Player.PowerData.GetFightEntityUpgradeLvl("power_shield"));
            Assert.NotEmpty(Game.FightEntityController.GetPlayerPower(Player, "power_shield").GetInfos(Game.FightEntityController));
            Assert.Equal("lvl_01", (string)ServerEntity("cityMap", center.id)["currentNode"]);
            // power_data has the same JSON shape as missile_data, with an Infos entry per id.
            Assert.Equal(level + 1, (int)JObject.Parse(ServerData(false)["power_data"])["Infos"].First(i => (string)i["Id"] == "power_shield")["Lvl"]);
        }

        [Fact]
        public void RemovingABuildingRefundsItsCatalogPriceAndDropsItFromTheServerMap()
        {
            PlayerEntity launcher = Player.GetCityEntity("missile_launcher", MapType.Defense);
            int bf = GameFixture.ServerCurrency("BF"), hc = GameFixture.ServerCurrency("HC");

            // The last argument is true here and false in the theatre cleanup. The server check
            // expects the launcher's removal to return 150 BF and 10 HC.
            Game.MapController.RemoveEntity(launcher, Game.EntityDefinitionController.GetGameDefinition("missile_launcher"), true);
            SendQueuedCalls();
            Assert.DoesNotContain(launcher, Player.GetAllCityEntities(MapType.Defense));
            Assert.Null(ServerEntity("defMap", launcher.id));
            Assert.Equal(bf + 150, GameFixture.ServerCurrency("BF"));
            Assert.Equal(hc + 10, GameFixture.ServerCurrency("HC"));
        }

        [Fact]
        public void CuttingARockOfTheNewMapPaysItsCostRemovesItFromTheMapAndTheServerAndCountsForTheCutQuest()
        {
            // The fresh map must hold trees as well as rocks before a rock is cut.
            Assert.Contains(Player.GetAllCityEntities(MapType.City), e => e.gameDefinitionId.StartsWith("tree"));
            PlayerEntity rock = Player.GetAllCityEntities(MapType.City).First(e => e.gameDefinitionId.StartsWith("rock"));
            // Finds the CUT edge leaving the rock's current node in its definition. The edge's
            // conditions and costs drive the rest of the test.
            EntityDefinitionEdge cut = Game.EntityDefinitionController.GetGameDefinition(rock.gameDefinitionId)
                .FindNodeOrEntry(n => n.Id == rock.currentNode).Edges.First(e => e.Value.actionId == "CUT");
            // Puts the cut quest in progress by hand, so cutting the rock can complete its first
            // objective.
            MissionInProgress quest = Game.QuestController.CreateMissionInProgressWith(Game.QuestController.AllMissions["quest_cut_Q"]);
            quest.objectives[0].Status = MissionProgressStatus.InProgress;
            Player.MissionsInProgress.Add(quest);
            Game.CreditRewardAndUpdateServer(cut.Value.costs); // its cost, whatever the other tests spent
            SendQueuedCalls();
            // Lets the engine run 1000 ticks, so the credit has settled before BF is read as the
            // baseline.
            Program.Tick(1000);
            int bf = GameFixture.ServerCurrency("BF");

            // As TreeRockCLickConfirmation's break button does.
            Assert.True(Game.CheckConditions(cut.Value.conditions) && Player.HasCosts(cut.Value.costs));
            Assert.Equal(ActionResult.ok, Game.MapController.DoActionOnEntity(rock, "CUT", TimeProvider.GetServersNow().Ticks, null));
            SendQueuedCalls();
            Program.Tick(1000);

            Assert.DoesNotContain(rock, Player.GetAllCityEntities(MapType.City));
            Assert.Null(ServerEntity("cityMap", rock.id));
            // The server loses exactly the amount of the edge's first cost, and the test reads
            // that cost in BF.
            Assert.Equal(bf - cut.Value.costs[0].amount, GameFixture.ServerCurrency("BF"));
            Assert.Equal(MissionProgressStatus.Completed, quest.objectives[0].Status);
            Player.MissionsInProgress.Remove(quest);
        }

        [Fact]
        public void APlacedBuildingIsStoredOnTheServerAndValidatingItStartsItsConstruction()
        {
            // TryCreateNewEntityAt's steps before it selects the building on the map view, which needs the Map scene's prefabs.
            var theatre = new PlayerEntity { gameDefinitionId = "theatre", timestamp = long.MaxValue, coordonates = new int2 { i = 24, j = 24 } };
            // A new building starts on its definition's entry node. Its long.MaxValue timestamp is
            // sent to the server unchanged, and validation replaces it with the time of
            // validation.
            theatre.currentNode = Game.EntityDefinitionController.GetGameDefinition("theatre").Entry.Id;
            Player.AddCityEntity(theatre, MapType.City);
            Game.NetworkController.AddEntityBuilding(theatre, MapType.City);
            // The building stays pending until ValidateEntityPurchase, which must clear this
            // field.
            Game.MapController.PendingEntity = theatre;
            SendQueuedCalls();
            Assert.Equal(long.MaxValue, (long)ServerEntity("cityMap", theatre.id)["timestamp"]);

            long now = TimeProvider.GetServersNow().Ticks;
            // Validation starts construction: the building becomes the busy entity, moves to the
            // construction node and takes now as its timestamp.
            Game.MapController.ValidateEntityPurchase(now);
            SendQueuedCalls();
            Assert.Null(Game.MapController.PendingEntity);
            Assert.Same(theatre, Game.MapController.CurrentBusyEntity);
            Assert.Equal(now, (long)ServerEntity("cityMap", theatre.id)["timestamp"]);
            Assert.Equal("construction", (string)ServerEntity("cityMap", theatre.id)["currentNode"]);

            var rush = new List<CostAndReward> { new CostAndReward { type = CostAndRewardType.HardCurrency, amount = 1 } };
            // Rushing with 1 HC finishes construction on lvl_01.
            Assert.Equal(ActionResult.ok, Game.MapController.FinishUpgrade(theatre, now, rush));
            SendQueuedCalls();
            Assert.Equal("lvl_01", (string)ServerEntity("cityMap", theatre.id)["currentNode"]);

            // Removes the theatre again, with false where the launcher test passes true, so the
            // city map is as it was before.
            Game.MapController.RemoveEntity(theatre, Game.EntityDefinitionController.GetGameDefinition("theatre"), false);
            SendQueuedCalls();
        }

        [Fact]
        public void PlacingIsRefusedOverABuildingOverTheMapEdgeAndInAForbiddenZone()
        {
            // The Map scene's view holds the maps' geometry; it is not started: its building views need prefabs that are not shipped.
            MapView view = new UnityEngine.GameObject("MapView").AddComponent<MapView>();
            view.enabled = false;
            var zone = new MapBoundaries.ZoneDefinition { startPosition = new UnityEngine.Vector2(30, 0), Width = 4, Height = 4, Type = MapBoundaries.ZoneDefinition.ZoneType.Forbidden };
            // Both maps get the same 40 by 40 grid. The forbidden zone covers i from 30 to 33 and
            // j from 0 to 3.
            view.BuildingMap = view.DefenseMap = new MapBoundaries(UnityEngine.Vector3.zero, new UnityEngine.Vector3(40, 0, 0), new UnityEngine.Vector3(0, 40, 0), 40, 40)
                { SpecialZones = new List<MapBoundaries.ZoneDefinition> { zone } };
            try
            {
                EntityDefinitionModel theatre = Game.EntityDefinitionController.GetGameDefinition("theatre");
                int count = Player.GetAllCityEntities().Count;
                Assert.False(Game.MapController.TryCreateNewEntityAt(theatre, MapType.City, 11, 11)); // over the townhall
                // 39 is the grid's last column, so a building placed there spills over the map
                // edge.
                Assert.False(Game.MapController.TryCreateNewEntityAt(theatre, MapType.City, 39, 20));
                // 32,3 lies inside the forbidden zone's cells.
                Assert.False(Game.MapController.TryCreateNewEntityAt(theatre, MapType.City, 32, 3));
                // None of the refused placements added an entity.
                Assert.Equal(count, Player.GetAllCityEntities().Count);
                // 32,8 is outside the zone and free, so the same size fits there.
                Assert.True(Game.MapController.AreCoordonateAvailable(new int2 { i = 32, j = 8 }, theatre.sizeOnMap, MapType.City, null));
                // A cell under the townhall counts as free when the townhall itself is passed as
                // the entity being placed.
                Assert.True(Game.MapController.AreCoordonateAvailable(new int2 { i = 10, j = 10 }, 4, MapType.City, Player.GetCityEntity("townhall")));
            }
            finally
            {
                // Releases the test's view even when an assert fails, so later tests do not meet
                // this geometry.
                MapView.Free();
            }
        }

        [Fact]
        public void PayToPlaceWithHardCurrencyPaysNothingAndSaysSoWhenTheMapHasNoRoom()
        {
            // The Map scene's camera and a view holding a defense map too small for the building (not started, as above).
            var camera = new UnityEngine.GameObject("Main Camera") { tag = "MainCamera" };
            camera.AddComponent<UnityEngine.Camera>();
            MapView view = new UnityEngine.GameObject("MapView").AddComponent<MapView>();
            view.enabled = false;
            // A 2 by 2 defense map is too small for the launcher, so no place can be found for it.
            view.DefenseMap = new MapBoundaries(UnityEngine.Vector3.zero, new UnityEngine.Vector3(2, 0, 0), new UnityEngine.Vector3(0, 2, 0), 2, 2);
            int hc = GameFixture.ServerCurrency("HC"), count = Player.GetAllCityEntities().Count;
            try
            {
                var launcher = new ShopItem { catalogItem = Game.ShopController.GetCatalogItem("missile_launcher"), currencyToUse = "HC" };
                // Refusing must charge nothing and add nothing; the warning dialog checked below
                // is the only trace.
                Assert.False(Game.ShopController.StartPlaceAndBuyItem(launcher));
                SendQueuedCalls();
                Assert.Equal(hc, GameFixture.ServerCurrency("HC"));
                Assert.Equal(count, Player.GetAllCityEntities().Count);
                WarningMessage dialog = UnityEngine.Object.FindObjectOfType<WarningMessage>();
                Assert.Equal("No room", dialog.Title.text);
                // Presses OK and runs one tick, so the dialog handles the press before the camera
                // is destroyed.
                dialog.OkButton.onClick.Invoke();
                Program.Tick(1);
            }
            finally
            {
                MapView.Free();
                UnityEngine.Object.Destroy(camera);
            }
        }

        [Fact]
        public void EquippingMissilesAndPowersFillsTheirSlotsAndIsSaved()
        {
            FightEntityController fighters = Game.FightEntityController;
            // Starts from empty slots, so the slot checks below do not depend on earlier tests.
            Player.MissileData.Attacks.Clear();
            Player.PowerData.Attacks.Clear();

            Assert.True(fighters.AddFightEntityToData(Player, FightEntityType.Missile, "lee", true));
            Assert.False(fighters.AddFightEntityToData(Player, FightEntityType.Missile, "firefighter", true)); // one attack slot without attack whales
            Assert.True(fighters.AddFightEntityToData(Player, FightEntityType.Power, "power_shield", true));
            // The same power cannot be equipped twice.
            Assert.False(fighters.AddFightEntityToData(Player, FightEntityType.Power, "power_shield", true));
            Assert.True(fighters.AddFightEntityToData(Player, FightEntityType.Power, "power_speed", true));
            // Removing slot 0 drops power_shield and leaves power_speed, which the saved
            // power_data must then show.
            Assert.True(fighters.RemoveFightEntityFromDataAt(Player, FightEntityType.Power, 0, true));
            SendQueuedCalls();

            Assert.Equal(new[] { "lee" }, JObject.Parse(ServerData(false)["missile_data"])["Attacks"].Select(a => (string)a));
            Assert.Equal(new[] { "power_speed" }, JObject.Parse(ServerData(false)["power_data"])["Attacks"].Select(a => (string)a));

            // Empties the slots again for later tests.
            fighters.RemoveFightEntityFromDataAt(Player, FightEntityType.Missile, 0, true);
            fighters.RemoveFightEntityFromDataAt(Player, FightEntityType.Power, 0, true);
            SendQueuedCalls();
        }
    }
}
