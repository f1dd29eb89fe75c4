using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BrareLix.Controller;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

// The engine, the console, the localisation tables and the game are static: tests run one after
// another, and the tests through the started game last, on the tables its start loaded.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("BrareLix.Tests.GameLast", "BrareLix.Tests")]

namespace BrareLix.Tests
{
    /// <summary>Starts the game once, as the example does, on a fresh device and a fresh server.</summary>
    public class GameFixture
    {
        public readonly bool Ready;

        public GameFixture()
        {
            if (Directory.Exists(Application.persistentDataPath))
                Directory.Delete(Application.persistentDataPath, true);
            Ready = Program.Start(3000);
        }

        public GameController Game { get { return Singleton<GameController>.Instance; } }

        /// <summary>The signed-in player's amount of a virtual currency on the server.</summary>
        public static int ServerCurrency(string pCode)
        {
            int amount = -1;
            PlayFabClientAPI.GetUserInventory(new GetUserInventoryRequest(), r => amount = r.VirtualCurrency[pCode], null);
            Program.Tick(1);
            return amount;
        }

        /// <summary>A key of the signed-in player's user data on the server; null when it has none.</summary>
        public static string ServerUserData(string pKey)
        {
            string value = null;
            PlayFabClientAPI.GetUserData(new GetUserDataRequest { Keys = new List<string> { pKey } }, r => value = r.Data.ContainsKey(pKey) ? r.Data[pKey].Value : null, null);
            Program.Tick(1);
            return value;
        }
    }

    public class GameLast : ITestCollectionOrderer
    {
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> pCollections)
        {
            return pCollections.OrderBy(c => c.DisplayName == "game");
        }
    }

    /// <summary>Tests through the started game share it (and the engine's static state) and run one after another.</summary>
    [CollectionDefinition("game")]
    public class GameCollection : ICollectionFixture<GameFixture> { }
}
