/*
 * Checks how the localisation tables replace keys. A core table and an extra table are loaded, and
 * one key is set while running. Sentences are then translated, and a core table with a broken line
 * must throw while the keys already loaded stay.
 */
using BrareLix.Error;
using BrareLix.Lang;
using Xunit;

namespace BrareLix.Tests
{
    [Collection("static")]
    public class LocalizationTests
    {
        [Fact]
        public void ReplacesKeysInsideASentenceAndLeavesUnknownTextAlone()
        {
            LocalizationManager.InitLocalization(new[] { "# core", "lvl=Level", "missile1_name=Rocket\r", "" }, true);
            LocalizationManager.InitLocalization(new[] { "hello=Hi $PLAYER_NAME" }, false);
            LocalizationManager.SetLocalizationKey("PLAYER_NAME", "Ann");

            // Each $key inside the formatted sentence is replaced in place, and the expected text
            // shows that the \r after Rocket is dropped.
            Assert.Equal("Rocket - Level 3", string.Format("${0}_name - $lvl {1}", "missile1", 3).ToLocalized());
            Assert.Equal("Hi $PLAYER_NAME", LocalizationManager.ToLocalized("$hello"));
            Assert.Equal("Ann", "$PLAYER_NAME".ToLocalized());
            Assert.Equal("Server error 42", "Server error 42".ToLocalized());
            Assert.Equal("$nope.", "$nope.".ToLocalized());
            Assert.True(LocalizationManager.HasLocalizationKey("lvl"));
            Assert.False(LocalizationManager.HasLocalizationKey("$lvl"));

            // The line without '=' throws, and the next assert expects lvl to still read Level
            // rather than Niveau.
            Assert.Throws<BrarelixCustomException>(() => LocalizationManager.InitLocalization(new[] { "lvl=Niveau", "broken line" }, true));
            Assert.Equal("Level", "$lvl".ToLocalized());
        }
    }
}
