/*
 * Drives a scripted host session through the front end and checks three additions: a Continue
 * entry on the main menu, a bin tab on run cards, and the startup logo that replaces the intro.
 * Each test builds a Game, feeds it command lines through Do, and then finds scene objects by
 * child path, with the added objects carrying a BetterUI_ prefix. The save state read through
 * SaveSystem is static, and the Game file's assembly attribute turns off parallel test runs.
 */
using System.Linq;
using PerfectRandom.Sulfur.Core;
using Xunit;

namespace BetterUI.Tests
{
    public class FrontEndTests
    {
        [Fact]
        public void Main_menu_continues_the_last_run_and_shows_none_without_one()
        {
            // The menu is opened twice, so Assert.Single also proves that a second opening adds no
            // second Continue entry.
            var g = new Game().Do("menu", "menu");
            Assert.Single(g.S.Menu.transform.Cast<UnityEngine.Transform>(), t => t.name == "BetterUI_Continue");
            // In the example world the last run is in the Caves, and its place is shown on the
            // entry's Place label.
            var place = g.S.Menu.transform.Find("BetterUI_Continue/Place").GetComponent<TMPro.TextMeshProUGUI>();
            Assert.Equal("Caves", place.text);
            // Clicking loads the last run, named Run 2, and hides the menu.
            g.Do("click Continue");
            Assert.Equal("Run 2", SaveSystem.loaded.name);
            Assert.False(g.S.Menu.gameObject.activeSelf);

            // With an empty runs list there is nothing to continue, so no entry is added at all.
            g = new Game(world: "{\"runs\": []}").Do("menu");
            Assert.Null(g.S.Menu.transform.Find("BetterUI_Continue"));
        }

        [Fact]
        public void Runs_bin_tab_under_selected_card_only_deletes_that_run()
        {
            // Run 1 is selected and then Run 2, so only the card selected last may carry the bin.
            var g = new Game().Do("runs", "click Run 1", "click Run 2");
            var cards = g.S.RunSelect.transform.Find("Cards");
            Assert.Null(cards.Find("Run 1/BetterUI_Bin"));
            Assert.NotNull(cards.Find("Run 2/BetterUI_Bin"));
            // Deleting removes Run 2 both from the saved runs and from the cards on screen.
            g.Do("click BetterUI_Bin");
            Assert.Equal(new[] { "Run 1" }, SaveSystem.runs.Select(r => r.name));
            Assert.Equal(new[] { "Run 1" }, cards.Cast<UnityEngine.Transform>().Select(c => c.name));
        }

        [Fact]
        public void Startup_skips_the_intro_with_the_logo_until_the_menu_loads_and_plays_it_when_off()
        {
            // The intro is hidden at once, and the logo stands in while the menu is still
            // inactive.
            var g = new Game().Do("start");
            Assert.False(g.S.Boot.intro.activeSelf);
            Assert.NotNull(g.S.Boot.transform.Find("BetterUI_Logo"));
            Assert.False(g.S.Menu.gameObject.activeSelf);
            // One frame is enough for the menu to come up and for the logo to be removed.
            g.Do("frames 1");
            Assert.True(g.S.Menu.gameObject.activeSelf);
            Assert.Null(g.S.Boot.transform.Find("BetterUI_Logo"));

            // Off writes Enabled = false under the startup section and reopens on the same config
            // folder, so the intro plays and no logo appears.
            g = g.Off("7. Startup").Do("start");
            Assert.True(g.S.Boot.intro.activeSelf);
            Assert.Null(g.S.Boot.transform.Find("BetterUI_Logo"));
        }
    }
}
