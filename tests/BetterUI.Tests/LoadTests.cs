/*
 * Checks loading: the log line, the seven section headers written to the config file, and that
 * switching one section off affects only that screen.
 */
using System.IO;
using Xunit;

namespace BetterUI.Tests
{
    public class LoadTests
    {
        [Fact]
        public void Load_binds_seven_settings_and_logs()
        {
            var g = new Game();
            Assert.Contains("Makeover loaded.", g.Out.ToString());
            var cfg = File.ReadAllText(g.CfgPath);
            foreach (var s in new[] { "1. Main menu", "2. Runs", "3. Talking", "4. Quests", "5. Recipes", "6. Options screen", "7. Startup" })
                Assert.Contains($"[{s}]", cfg);
        }

        [Fact]
        public void A_screen_switched_off_in_the_file_is_left_as_the_game_made_it()
        {
            // With talking off, the box gets no actions column even after two frames.
            var g = new Game().Off("3. Talking").Do("talk", "frames 2");
            Assert.Null(g.S.Canvas.Find("Dialog/PlayerDialog/BetterUI_Actions"));
            // The quests section is still on in that file, so the same session still adds the
            // quest tile.
            Assert.NotNull(g.Do("quests").S.Inventory.GetComponentInChildren<PerfectRandom.Sulfur.Core.UI.QuestTrackerNode>()
                .transform.Find("Horisontal/BetterUI_Tile"));
        }
    }
}
