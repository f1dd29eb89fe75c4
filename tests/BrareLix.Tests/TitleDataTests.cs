/*
 * Checks how VersionInfo parses and compares version strings, and how TitleData picks the entry
 * for an app version from the "versions" title data and merges its caches. Load builds a TitleData
 * from raw data, and Entry writes each version entry. Init chooses the current entry and also sets
 * the static TitleData.Instance.
 */
using System;
using System.Collections.Generic;
using BrareLix.Core;
using Xunit;

namespace BrareLix.Tests
{
    [Collection("static")]
    public class TitleDataTests
    {
        internal static TitleData Load(string pVersions)
        {
            var data = new TitleData();
            data.SetFromRawData(new Dictionary<string, string> { { "available", "True" }, { "versions", pVersions } });
            return data;
        }

        /// <summary>
        /// Builds one versions entry as JSON, with the status as its number and ServerScriptVersion
        /// fixed at 7.
        /// </summary>
        static string Entry(string pBin, TitleVersionStatus pStatus, string pCaches)
        {
            VersionInfo bin = pBin;
            return "{\"Status\":" + (int)pStatus + ",\"SerializedCacheInfos\":\"" + pCaches + "\",\"ServerScriptVersion\":7,\"Bin\":{\"Major\":"
                + bin.Major + ",\"Minor\":" + bin.Minor + ",\"Build\":" + bin.Build + "}}";
        }

        [Fact]
        public void VersionsParseCompareAndGateOnMajorMinor()
        {
            // Parts compare as numbers, so 1.10 is above 1.9.7, and a missing build reads as 0.
            VersionInfo v = "1.10";
            Assert.Equal("1.10.0", v.ToString());
            Assert.True(v > "1.9.7");
            Assert.True((VersionInfo)"1.2.3" < "1.2.4");
            // In these cases a version accepts an equal or older major.minor, but 1.1.9 refuses
            // 1.2.
            Assert.True(((VersionInfo)"1.2.0").IsCompatible("1.2.9"));
            Assert.True(((VersionInfo)"2.0").IsCompatible("1.5"));
            Assert.False(((VersionInfo)"1.1.9").IsCompatible("1.2"));
        }

        [Fact]
        public void PicksTheCurrentVersionAndMergesItsCaches()
        {
            var data = Load("[" + Entry("1.2.0", TitleVersionStatus.Test, "gamedata@4,extra@9") + ","
                + Entry("1.0.0", TitleVersionStatus.Deprecate, "gamedata@1,lang@1") + ","
                + Entry("1.1.0", TitleVersionStatus.Current, "gamedata@2") + "]");

            // For 1.1.0 the Current entry is chosen. Its gamedata@2 wins over the older entry's
            // gamedata@1, lang@1 comes from the older entry, and the newer Test entry's extra is
            // left out.
            data.Init("1.1.0");
            Assert.Same(data, TitleData.Instance);
            Assert.True(data.available);
            Assert.Equal(TitleVersionStatus.Current, data.Current.Status);
            Assert.Equal(7, data.Current.ServerScriptVersion);
            Assert.Equal(new Dictionary<string, int> { { "gamedata", 2 }, { "lang", 1 } }, data.GetCacheInfos());
            // The 9 comes from the 1.2.0 entry's extra; 0.9.0, below every entry, gives -1.
            Assert.Equal(9, data.GetHighestCache("1.3.0"));
            Assert.Equal(-1, data.GetHighestCache("0.9.0"));

            // 1.0.5 lands on the 1.0.0 entry, and 1.1.1 on the 1.2.0 test entry.
            data.Init("1.0.5");
            Assert.Equal(TitleVersionStatus.Deprecate, data.Current.Status);
            data.Init("1.1.1");
            Assert.Equal(TitleVersionStatus.Test, data.Current.Status);

            // Malformed versions JSON makes loading throw.
            Assert.Throws<Exception>(() => Load("[{}}]"));
        }
    }
}
