using System;
using System.Collections.Generic;
using System.IO;
using BrareLix.Behaviour;
using BrareLix.Controller;
using BrareLix.Core;
using BrareLix.Lang;
using UnityEngine;
using Xunit;

namespace BrareLix.Tests
{
    /// <summary>
    /// xUnit runs the tests of one collection one after another, which this test needs because it
    /// changes the shared LocalizationManager.Language and reloads title data.
    /// </summary>
    [Collection("static")]
    public class AssetBundleTests
    {
        /// <summary>
        /// Builds a title data JSON array with one entry whose SerializedCacheInfos is pCaches;
        /// with "gamedata@10", GetVersionInfos("gamedata") later gives 10.
        /// </summary>
        static string Caches(string pCaches)
        {
            return "[{\"Status\":2,\"SerializedCacheInfos\":\"" + pCaches + "\",\"ServerScriptVersion\":1,\"Bin\":{\"Major\":1,\"Minor\":0,\"Build\":0}}]";
        }

        [Fact]
        public void LoadsTheBundlesOfTheLanguageAndPicksTheirCache()
        {
            string root = Path.Combine(Path.GetTempPath(), "brarelix-" + Guid.NewGuid().ToString("N"));
            // Every path is put under root/Android: the manifest lists the four bundle names one
            // per line, and each bundle is a folder holding one asset file.
            foreach (var file in new Dictionary<string, string> { { "Android/AssetBundleManifest", "gamedata\nlang_en\nlang_fr\nextra\n" },
                { "gamedata/Tips.csv", "id" }, { "lang_en/Localisation.txt", "hello=Hello" }, { "lang_fr/Localisation.txt", "hello=Bonjour" } })
            {
                string path = Path.Combine(root, "Android", file.Key);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, file.Value);
            }
            var infos = new AssetBundleInfos { Infos = {
                new AssetBundleInfoEntry { AssetBundleName = "gamedata" },
                new AssetBundleInfoEntry { AssetBundleName = "lang_en", PackageName = "lang", LoadingMode = AssetBundleLoadingOptions.CHECK_LOCALIZATION },
                new AssetBundleInfoEntry { AssetBundleName = "lang_fr", PackageName = "lang", LoadingMode = AssetBundleLoadingOptions.CHECK_LOCALIZATION },
                new AssetBundleInfoEntry { AssetBundleName = "extra", LoadingMode = AssetBundleLoadingOptions.OPTIONAL } } };
            // Title data with no cache entries is loaded before loading starts.
            TitleDataTests.Load(Caches("")).Init("1.0.0");
            // As the later asserts show, with Rule false the OPTIONAL bundle "extra" is left out
            // of the first load, and with Rule true it is selected.
            var controller = new AssetBundleController { Rule = n => false };
            controller.SetURL("file://" + root + "/");
            var loader = new GameObject("loader").AddComponent<BundleLoader>();
            // The language must be set before StartLoading so that lang_fr, not lang_en, is picked
            // from the two CHECK_LOCALIZATION bundles.
            LocalizationManager.Language = "fr";
            try
            {
                controller.StartLoading(loader, infos);
                Assert.True(controller.HasCurrentLoading()); // the manifest is downloading
                // The cap of 10 ticks keeps the test from hanging if the controller never finishes
                // initializing; the asserts after the loop then fail.
                for (int i = 0; i < 10 && !controller.IsInitialized; ++i)
                    EngineLoop.Tick();

                // Of the four bundles, lang_en is skipped for the language and extra for the rule.
                Assert.Equal(new[] { "gamedata", "lang_fr" }, controller.GetLoadedAssetBundles());
                // The asset is found by the package name "lang", not a bundle name, and comes from
                // the French bundle.
                Assert.Equal("hello=Bonjour", controller.GetAssetInBundle<TextAsset>("lang", "Localisation").text);
                controller.Rule = n => true;
                Assert.Equal(new[] { "extra" }, controller.SelectAssetBundleToLoad(AssetBundleController.AllAssetBundleName));

                // Reloading title data after the load changes the version reported, so
                // GetVersionInfos uses the title data present when it is called.
                TitleDataTests.Load(Caches("gamedata@10")).Init("1.0.0");
                Assert.Equal(10, controller.GetVersionInfos("gamedata"));
                // A bundle with no cache entry gives -1.
                Assert.Equal(-1, controller.GetVersionInfos("extra"));
                controller.IgnoreCache = true;
                // With IgnoreCache set, even gamedata, which has a cache entry, gives -1.
                Assert.Equal(-1, controller.GetVersionInfos("gamedata"));
            }
            finally
            {
                // The language is set back to "en" and the temporary folder deleted even when an
                // assert fails, so later tests in the collection are not affected.
                LocalizationManager.Language = "en";
                UnityEngine.Object.Destroy(loader.gameObject);
                Directory.Delete(root, true);
            }
        }
    }
}
