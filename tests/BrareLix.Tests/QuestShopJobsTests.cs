/*
 * Drives the started game shared by the "game" collection through its quest, shop, ad and
 * timed-bonus paths, then checks both the local player data and the fake server. The server is
 * reached only through queued calls, so tests tick many frames before reading
 * GameFixture.ServerCurrency or ServerUserData. The game's state is shared by every test of the
 * collection, so each test first clears or restarts the missions, bonuses or entities it relies
 * on. Tests that build scene objects or change the tutorial step, bonuses or map entities undo
 * that in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrareLix.Controller;
using TimeProvider = BrareLix.Core.TimeProvider;
using BrareLix.Model;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace BrareLix.Tests
{
    /// <summary>Quests and achievements, the shop's billing, the ads reward and the timed bonuses, through the started game.</summary>
    [Collection("game")]
    public class QuestShopJobsTests
    {
        /// <summary>
        /// The one game controller of the shared fixture; changes made through it stay visible to
        /// the other tests of the collection.
        /// </summary>
        private readonly GameController _game;
        public QuestShopJobsTests(GameFixture pGame) { _game = pGame.Game; }

        /// <summary>The player's mission pMissionId, started afresh (first objective in progress).</summary>
        private MissionInProgress StartMission(string pMissionId)
        {
            // Every mission with the id is removed first, so a rerun can't leave two copies and
            // the returned instance is the only one that quest events can advance. Only the first
            // objective is set in progress; later tiers keep the status
            // CreateMissionInProgressWith gave them.
            PlayerMissionInProgressModel missions = _game.PlayerData.MissionsInProgress;
            missions.PlayerMissions.RemoveAll(m => m.Id == pMissionId);
            MissionInProgress mip = _game.QuestController.CreateMissionInProgressWith(_game.QuestController.AllMissions[pMissionId]);
            mip.objectives[0].Status = MissionProgressStatus.InProgress;
            missions.Add(mip);
            return mip;
        }

        [Fact]
        public void DailyQuestProgressesOnItsEventAndItsValidationCreditsTheRewardOnTheServer()
        {
            QuestsController quests = _game.QuestController;
            // The fixture's start drew today's quests, so the creation day is today and the player
            // already holds quests and two achievements before any change.
            Assert.Equal(TimeProvider.GetServerDay(), _game.PlayerData.DayCreatQuest);
            Assert.NotEmpty(quests.GetPlayerMissionsInProgress());
            Assert.Equal(2, quests.GetPlayerAchievement().Count);

            MissionInProgress quest = StartMission("quest_send_Q");
            // Flushes the queued server writes, so the HC read next is the server's value before
            // the reward.
            Program.Tick(1000);
            int hc = GameFixture.ServerCurrency("HC");

            // An entity the quest doesn't count is refused. Two sends of 3 firefighters pass the
            // goal: the objective is Completed only after the second, and its amount reads 5.
            Assert.False(quests.UserAction("Send", 5, "other_missile"));
            Assert.True(quests.UserAction("Send", 3, "firefighter"));
            Assert.Equal(MissionProgressStatus.InProgress, quest.objectives[0].Status);
            Assert.True(quests.UserAction("Send", 3, "firefighter"));
            Assert.Equal(MissionProgressStatus.Completed, quest.objectives[0].Status);
            Assert.Equal(5, quest.objectives[0].Amount);

            // Validation removes the quest locally. Once the queued calls run, it also credits 10
            // HC on the server and drops the quest from MissionStatus.
            quests.ValidateMission(quest, Vector3.zero);
            Program.Tick(1000);

            Assert.DoesNotContain(quest, _game.PlayerData.MissionsInProgress.PlayerMissions);
            Assert.Equal(hc + 10, GameFixture.ServerCurrency("HC"));
            Assert.DoesNotContain("quest_send_Q", GameFixture.ServerUserData("MissionStatus"));
        }

        [Fact]
        public void AchievementTiersAreValidatedOneAtATimeEachWithItsReward()
        {
            QuestsController quests = _game.QuestController;
            MissionInProgress achievement = StartMission("ach_win_A");
            // Read locally, because the tier rewards are checked on the player's data, not on the
            // server.
            int hc = _game.PlayerData.VirtualCurrency["HC"].Current;

            // Five wins complete the first tier. Validating it leaves the second tier Completed
            // and the third Unavailable, so each validation advances one tier only.
            Assert.True(quests.UserAction("WinFight", 5, "Attack"));
            quests.ValidateMission(achievement, Vector3.zero);
            Assert.Equal(new[] { MissionProgressStatus.Validated, MissionProgressStatus.Completed, MissionProgressStatus.Unavailable },
                achievement.objectives.Select(o => o.Status));
            // The second validation validates tier two and puts tier three in progress. Together
            // the two validations add 10 and 20 HC, and the achievement stays listed.
            quests.ValidateMission(achievement, Vector3.zero);
            Assert.Equal(new[] { MissionProgressStatus.Validated, MissionProgressStatus.Validated, MissionProgressStatus.InProgress },
                achievement.objectives.Select(o => o.Status));

            Assert.Equal(hc + 10 + 20, _game.PlayerData.VirtualCurrency["HC"].Current);
            Assert.Contains(achievement, quests.GetPlayerAchievement());
        }

        [Fact]
        public void AQuestIsDrawnAgainOnlyOnANewDayAndCancelledOnceADay()
        {
            QuestsController quests = _game.QuestController;
            long today = TimeProvider.GetServerDay();
            // All quests are cleared, so the single-quest assertions see only what validation and
            // cancellation add.
            quests.GetPlayerMissionsInProgress().ForEach(m => _game.PlayerData.MissionsInProgress.Remove(m));
            MissionInProgress quest = StartMission("quest_win_Q");
            quests.UserAction("WinFight", 1, "Defense");

            // With the creation day set to yesterday, validating the last quest draws exactly one
            // new quest and stamps today as the creation day.
            _game.PlayerData.DayCreatQuest = today - 1;
            quests.ValidateMission(quest, Vector3.zero);
            MissionInProgress drawn = Assert.Single(quests.GetPlayerMissionsInProgress());
            Assert.Equal(today, _game.PlayerData.DayCreatQuest);

            // With the cancel day set to yesterday, cancelling replaces the quest with a different
            // one. A second cancel on the same day leaves the replacement in place.
            _game.PlayerData.DayCancelQuest = today - 1;
            quests.CancelMission(drawn);
            MissionInProgress replacement = Assert.Single(quests.GetPlayerMissionsInProgress());
            Assert.NotEqual(drawn.Id, replacement.Id);
            quests.CancelMission(replacement);
            Assert.Same(replacement, Assert.Single(quests.GetPlayerMissionsInProgress()));

            // After the flush, both stamps reach the server as a comma-separated pair of days in
            // MissionUpdate, here today for each.
            Program.Tick(1000);
            Assert.Equal(today + "," + today, GameFixture.ServerUserData("MissionUpdate"));
        }

        [Fact]
        public void TheTutorialsQuestStepGivesAQuestThatTwoWonFightsComplete()
        {
            // What the Map scene holds for the tutorial: its UI root and the tutorial's arrow.
            GameObject ui = new GameObject("MainUI") { tag = "MainUI" };
            GameObject arrow = new GameObject("ArrowTutorial");
            Resources.BuiltIn["screens/ArrowTutorial"] = arrow;
            // The tutorial step and the 1_Q quest are saved and cleared so the step handler gives
            // the quest afresh; both are restored in finally.
            string step = _game.PlayerData.tutoStep;
            _game.PlayerData.MissionsInProgress.PlayerMissions.RemoveAll(m => m.Id == "1_Q");
            // Setting the step through SetData, then adding TutorialManager and ticking one frame,
            // makes the tutorial run its quest step, which hands out 1_Q.
            _game.PlayerData.SetData(new Dictionary<string, string> { { "tuto", "tuto_09" } });
            GameObject tutorial = new GameObject("CreatorTutorialManager");
            try
            {
                tutorial.AddComponent<TutorialManager>();
                Program.Tick(1);
                MissionInProgress quest = _game.PlayerData.MissionsInProgress.PlayerMissions.Single(m => m.Id == "1_Q");

                // One win leaves the quest in progress and the second completes it.
                _game.QuestController.UserAction("WinFight", 1, "Attack");
                Assert.Equal(MissionProgressStatus.InProgress, quest.objectives[0].Status);
                _game.QuestController.UserAction("WinFight", 1, "Attack");
                Assert.Equal(MissionProgressStatus.Completed, quest.objectives[0].Status);
            }
            finally
            {
                UnityEngine.Object.Destroy(tutorial);
                UnityEngine.Object.Destroy(ui);
                UnityEngine.Object.Destroy(arrow);
                Resources.BuiltIn.Remove("screens/ArrowTutorial");
                _game.PlayerData.tutoStep = step;
                _game.PlayerData.MissionsInProgress.PlayerMissions.RemoveAll(m => m.Id == "1_Q");
            }
        }

        [Fact]
        public void AShopPurchaseIsRefusedByTheBillingAndGrantsNothing()
        {
            ShopController shop = _game.ShopController;
            // The first IAP catalog item; its first tag is the name of the slot the gold screen is
            // built with.
            CatalogItem pack = shop.GetItemsWithClass("IAP").First();
            // The gold screen with the slot its tag names.
            GameObject screen = new GameObject("BuyGold");
            // The screen stays inactive while its slot list is filled, so the components'
            // activation work runs on the finished screen at SetActive(true).
            screen.SetActive(false);
            BuyGoldScript buyGold = screen.AddComponent<BuyGoldScript>();
            GameObject slot = Program.Child(screen, pack.Tags[0]);
            Button button = slot.AddComponent<Button>();
            Text quantity = Program.Child(slot, "Quantity").AddComponent<Text>();
            buyGold.slots = new List<GameObject> { slot };
            Program.Tick(1000);
            // Server and local HC are read after the flush, so a grant from either side would show
            // as a difference.
            int hc = GameFixture.ServerCurrency("HC"), localHc = _game.PlayerData.VirtualCurrency["HC"].Current;
            bool granted = false;
            // Raised only by a completed in-app purchase, so it must stay false.
            shop.OnIAPDone += (pId, pPrice, pCurrency) => granted = true;
            try
            {
                screen.SetActive(true);
                Program.Tick(1);
                // Opening the screen writes the pack's bundled HC into the slot's quantity text
                // and makes its button usable.
                Assert.Equal(pack.Bundle.BundledVirtualCurrencies["HC"].ToString(), quantity.text);
                Assert.True(button.interactable);

                // Two clicks make two purchase attempts, and the store refuses each one.
                button.onClick.Invoke();
                button.onClick.Invoke();
                // Each attempt reached the store and its refusal is told to the player.
                WarningMessage[] refusals = UnityEngine.Object.FindObjectsOfType<WarningMessage>();
                Assert.Equal(2, refusals.Length);
                foreach (WarningMessage refusal in refusals)
                {
                    Assert.Equal("Purchase failed", refusal.Title.text);
                    // Pressing OK on each warning must close it; after the ticks no warning is
                    // left in the scene.
                    refusal.OkButton.onClick.Invoke();
                }
                Program.Tick(1000);
                Assert.Null(UnityEngine.Object.FindObjectOfType<WarningMessage>());
            }
            finally
            {
                UnityEngine.Object.Destroy(screen);
            }
            // The refused purchases grant nothing locally, on the server or through OnIAPDone.
            Assert.False(granted);
            Assert.Equal(localHc, _game.PlayerData.VirtualCurrency["HC"].Current);
            Assert.Equal(hc, GameFixture.ServerCurrency("HC"));
        }

        [Fact]
        public void ATimedBonusAppliesUntilItsDurationHasPassedInServerTime()
        {
            PlayerBonuses bonuses = _game.PlayerData.Bonuses;
            // Cleared so the 50BH reward is the only timed bonus that affects the price.
            bonuses.TimedBonuses.Clear();
            try
            {
                // The 50BH reward halves an HC price while it lasts, so 10 becomes 5, and after
                // the flush the bonus appears in the server's Bonuses data.
                _game.PlayerData.CreditRewards(new List<CostAndReward> { CostAndReward.Parse("50BH") });
                Assert.Equal(5, bonuses.CalculateHCWithBonus(10));
                Program.Tick(1000);
                Assert.Contains("BonusHCReduced", GameFixture.ServerUserData("Bonuses"));

                // With server time moved 3601 seconds past now, the price is 10 again and
                // TimedBonuses is empty. The next save then removes the bonus from the server.
                TimeProvider.SetServerTime(DateTime.UtcNow.AddSeconds(3601));
                Assert.Equal(10, bonuses.CalculateHCWithBonus(10));
                Assert.Empty(bonuses.TimedBonuses);
                Program.Tick(1000);
                Assert.DoesNotContain("BonusHCReduced", GameFixture.ServerUserData("Bonuses"));
            }
            finally
            {
                // Server time goes back to now so later tests don't see a moved bonus clock.
                TimeProvider.SetServerTime(DateTime.UtcNow);
                bonuses.TimedBonuses.Clear();
            }
        }

        [Fact]
        public void AWatchedAdCreditsItsRewardAndClosesTheTheatreUntilTheNextDay()
        {
            // A theatre on the city map, as placing one from the shop leaves it once built.
            var theatre = new PlayerEntity { gameDefinitionId = "theatre", currentNode = "lvl_01", timestamp = TimeProvider.GetServersNow().Ticks };
            _game.PlayerData.AddCityEntity(theatre, MapType.City);
            _game.NetworkController.AddEntityBuilding(theatre, MapType.City);

            GameObject screen = new GameObject("Theater");
            // Kept inactive while the panels are wired, so the menu's activation finds all of them
            // set.
            screen.SetActive(false);
            TheaterMenuScript theater = screen.AddComponent<TheaterMenuScript>();
            theater.Panel = Program.Child(screen, "Panel");
            theater.PanelNoMoreAd = Program.Child(screen, "NoMoreAd");
            theater.PanelError = Program.Child(screen, "Error");
            theater.PanelLoading = Program.Child(screen, "Loading");
            GameObject rewardsPanel = Program.Child(screen, "Rewards");
            rewardsPanel.AddComponent<Animator>();
            theater.PanelRewards = rewardsPanel.AddComponent<RewardScreenScript>();
            // Declared outside try so finally can unsubscribe it, even when a step fails before
            // the subscription.
            Action<List<CostAndReward>> onFinished = null;
            try
            {
                screen.SetActive(true);
                Program.Tick(1);
                Assert.True(theater.Panel.activeSelf);
                List<CostAndReward> rewards = null;
                onFinished = r => rewards = r;
                _game.AdController.OnVideoFinished += onFinished;
                // Room in the full storages, as spending leaves it.
                var spent = new List<CostAndReward> { CostAndReward.Parse("100BF"), CostAndReward.Parse("50RB") };
                // Paid both locally and on the server, so the two sides stay equal before the
                // snapshot.
                _game.PlayerData.PayCosts(spent);
                _game.NetworkController.PayCosts(spent);
                Program.Tick(1000);
                // Snapshot of every local currency with its max, plus the server amount of each,
                // taken after the flush.
                var before = new Dictionary<string, CurrencyCurrentMax>(_game.PlayerData.VirtualCurrency);
                var serverBefore = before.Keys.ToDictionary(c => c, GameFixture.ServerCurrency);

                // Starting the video runs the ad path; after the ticks, OnVideoFinished has
                // delivered the rewards list.
                theater.StartVideo();
                Program.Tick(1000);

                Assert.NotEmpty(rewards);
                foreach (CostAndReward reward in rewards)
                {
                    if (reward.type == CostAndRewardType.Bonus)
                    {
                        Assert.NotNull(_game.PlayerData.Bonuses.GetTimedBonusWithId(reward.id));
                        continue;
                    }
                    string code = CostAndReward.GetVirtualCurrencyCode(reward);
                    CurrencyCurrentMax was = before[code];
                    // A currency reward is credited only up to the storage's max, both locally and
                    // on the server. For example, with Current 900, Max 1000 and amount 150 the
                    // credit is 100. Bonus rewards are checked as timed bonuses instead.
                    int credited = Math.Min(was.Max, was.Current + reward.amount) - was.Current;
                    Assert.Equal(was.Current + credited, _game.PlayerData.VirtualCurrency[code].Current);
                    Assert.Equal(serverBefore[code] + credited, GameFixture.ServerCurrency(code));
                }
                Assert.True(rewardsPanel.activeSelf);
                // Watching moves the theatre's node to "watched_01". Reopening the menu then shows
                // the no-more-ad panel instead of the main one.
                Assert.Equal("watched_01", theatre.currentNode);

                screen.SetActive(false);
                screen.SetActive(true);
                Assert.True(theater.PanelNoMoreAd.activeSelf);
                Assert.False(theater.Panel.activeSelf);
            }
            finally
            {
                // Undoes the subscription, the screen, the theatre and the bonuses the ad gave,
                // and sends the emptied bonuses to the server.
                _game.AdController.OnVideoFinished -= onFinished;
                UnityEngine.Object.Destroy(screen);
                _game.MapController.RemoveEntity(theatre, _game.EntityDefinitionController.GetGameDefinition("theatre"), false);
                _game.PlayerData.Bonuses.TimedBonuses.Clear();
                _game.NetworkController.UpdateBonuses();
            }
        }
    }
}
