/*
 * Exercises the talking box, quest tiles, recipe panel and options screen through the same
 * command-driven session. Private fields of InventoryInfoTab are read through HarmonyLib's
 * AccessTools, and the quest postfix is invoked again by reflection to check that refilling the
 * same cards is repeatable. Expected numbers come from the example world unless a test passes its
 * own world JSON.
 */
using System.Linq;
using HarmonyLib;
using PerfectRandom.Sulfur.Core.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace BetterUI.Tests
{
    public class TalkTests
    {
        /// <summary>
        /// Every talking test reads the player's dialog box at this fixed path under the canvas.
        /// </summary>
        static RectTransform Box(Game g) => (RectTransform)g.S.Canvas.Find("Dialog/PlayerDialog");

        [Fact]
        public void Actions_move_right_leave_goes_last_under_a_line_and_the_box_widens()
        {
            // The tests let two frames pass after talking starts before they inspect the box.
            var g = new Game().Do("talk", "frames 2");
            var box = Box(g);
            var column = box.Find("BetterUI_Actions");
            // Only the three action labels are kept, so other texts in the column do not affect
            // the order check.
            Assert.Equal(new[] { "Quest", "Trade", "Repair" }, column.GetComponentsInChildren<TextMeshProUGUI>()
                .Select(t => t.text).Where(t => t == "Quest" || t == "Trade" || t == "Repair"));
            // The last child of the box must be the leave choice, and it carries an added line.
            var last = box.GetChild(box.childCount - 1);
            Assert.Equal("Goodbye.", last.GetComponentInChildren<TextMeshProUGUI>().text);
            Assert.NotNull(last.Find("BetterUI_LeaveLine"));
            // With actions present the box is 1060 wide, against 900 without them, as checked
            // below.
            Assert.Equal(1060, box.rect.width);
            Assert.Equal("7", column.Find("BetterUI_Quest").GetComponentsInChildren<TextMeshProUGUI>().Last().text);
        }

        [Fact]
        public void Without_actions_the_box_keeps_its_normal_width()
        {
            // This world has one reply and one leave choice and no actions, so the column exists
            // but stays inactive.
            var world = "{\"npc\": {\"name\": \"Ulla\", \"choices\": [{\"text\": \"Hi\", \"reply\": \"Hello.\"}, {\"text\": \"Bye\", \"icon\": \"PlayerIntentToLeave\"}]}}";
            var g = new Game(world: world).Do("talk", "frames 2");
            Assert.Equal(900, Box(g).rect.width);
            Assert.False(Box(g).Find("BetterUI_Actions").gameObject.activeSelf);
        }

        [Fact]
        public void A_line_after_an_action_is_fast_and_after_a_reply_the_game_pace_returns()
        {
            // Picking an action sets a short final delay of 0.15 and lets input skip the line.
            var g = new Game().Do("talk", "frames 2", "pick Trade");
            Assert.Equal(0.15f, g.S.Dialog.subtitleDelays.finalDelay);
            Assert.True(g.S.Dialog.skipOnInput);
            // After sixty frames a plain reply brings back 1.5 and no skipping.
            g.Do("frames 60", "pick Who are you?");
            Assert.Equal(1.5f, g.S.Dialog.subtitleDelays.finalDelay);
            Assert.False(g.S.Dialog.skipOnInput);
        }
    }

    public class QuestsTests
    {
        [Fact]
        public void Quests_become_seven_column_tiles_met_first_counting_the_bag_with_navigation_in_that_order()
        {
            var g = new Game().Do("quests");
            var tab = g.S.Inventory.GetComponentInChildren<InventoryInfoTab>();
            // questGrid is private, so it is read by reflection.
            var grid = AccessTools.Field(typeof(InventoryInfoTab), "questGrid").GetValue(tab) as Transform;
            Assert.Equal(7, grid.GetComponent<GridLayoutGroup>().constraintCount);
            var nodes = grid.Cast<Transform>().Select(t => t.GetComponent<QuestTrackerNode>()).ToList();
            // A tile's giver is identified by the name of its portrait sprite.
            string Giver(QuestTrackerNode n) => n.transform.Find("Horisontal/BetterUI_Tile/Portrait").GetComponent<Image>().sprite.name;
            // Hilda's 4 mushrooms are met by the bag's 5; Ulla's 3 bones are not, with 1.
            Assert.Equal(new[] { "Hilda", "Ulla" }, nodes.Select(Giver));
            // Ulla needs 3 bones and the bag holds 1, so the Got bar fills to 1/3 of its height.
            var got = (RectTransform)nodes[1].transform.Find("Horisontal/BetterUI_Tile/Item/Got");
            Assert.Equal(1f / 3, got.anchorMax.y, 3);
            // The navigation table is indexed by column first: the second tile sits at [1,0] and
            // its own position is (1,0).
            var table = (QuestTrackerNode[,])AccessTools.Field(typeof(InventoryInfoTab), "questNavigation").GetValue(tab);
            Assert.Same(nodes[0], table[0, 0]);
            Assert.Same(nodes[1], table[1, 0]);
            Assert.Equal(new Vector2Int(1, 0), nodes[1].navigationPosition);
            // Filled again on the same cards, each keeps one tile with the card's own parts.
            AccessTools.Method(typeof(LorbeRa.BetterUI.Plugin).Assembly.GetType("LorbeRa.BetterUI.Quests"), "Populate_Postfix").Invoke(null, new object[] { tab });
            Assert.Equal(new[] { "Hilda", "Ulla" }, nodes.Select(Giver));
            Assert.Single(nodes[1].transform.Find("Horisontal").Cast<Transform>());
            Assert.Equal("3", nodes[1].transform.Find("Horisontal/BetterUI_Tile/Item/Amount").GetComponent<TextMeshProUGUI>().text);
        }
    }
}

namespace BetterUI.Tests
{
    public class RecipesTests
    {
        /// <summary>
        /// The recipe panel is added directly under the canvas root.
        /// </summary>
        static Transform Panel(Game g) => g.S.Canvas.Find("BetterUI_Recipes");
        static string Title(Game g) => Panel(g).Find("Card/Bar/Name").GetComponent<TMPro.TextMeshProUGUI>().text;
        /// <summary>
        /// Counts an item in the backpack by summing the stacks whose asset name matches.
        /// </summary>
        static int Count(Game g, string item) => g.S.Inventory.PlayerBackpackGrid.Contents
            .Where(kv => PerfectRandom.Sulfur.Core.AssetAccess.GetAsset(kv.Key).name == item).Sum(kv => kv.Value);

        [Fact]
        public void Cooking_station_shows_learned_tiles_cooks_from_the_bag_and_leaving_restores_the_stock()
        {
            // Entering the cooking station hides the game's stock by setting its CanvasGroup alpha
            // to 0.
            var g = new Game().Do("enter", "frames 2");
            var stock = g.S.Canvas.Find("CookingStation/CraftInventory").GetComponent<CanvasGroup>();
            Assert.Equal(0f, stock.alpha);
            // Pie twice (one recipe unlearned) is one tile.
            Assert.Equal(3, Panel(g).Find("Tiles/Content").childCount);
            // The title gains two spaces and a ×2 suffix when the recipe yields more than one,
            // while Stew shows its name alone.
            g.Do("click Skewer");
            Assert.Equal("Skewer  ×2", Title(g));
            g.Do("click Stew");
            Assert.Equal("Stew", Title(g));
            var cells = Panel(g).Find("Cooking/Items");
            // Stew needs two ingredients, and the first cell asks for 2.
            Assert.Equal(2, cells.childCount);
            Assert.Equal("2", cells.GetChild(0).Find("N").GetComponent<TMPro.TextMeshProUGUI>().text);
            g.Do("click Cook");
            // From the bag's five Mushroom and two Meat, one Stew leaves 3 and 1.
            Assert.Equal((3, 1, 1), (Count(g, "Mushroom"), Count(g, "Meat"), Count(g, "Stew")));
            g.Do("leave");
            Assert.Equal(1f, stock.alpha);
            Assert.False(Panel(g).gameObject.activeSelf);
        }

        [Fact]
        public void Too_few_ingredients_cannot_cook()
        {
            // The bag lacks what Pie needs, so Cook is disabled and a click is only logged.
            var g = new Game().Do("enter", "click Pie");
            Assert.False(Panel(g).Find("Cooking/Cook").GetComponent<Button>().interactable);
            g.Do("click Cook");
            Assert.Contains("not clickable: Cook", g.Out.ToString());
            Assert.Equal(0, Count(g, "Pie"));
        }

        [Fact]
        public void The_amount_cooks_that_many_times_up_to_what_the_bag_allows()
        {
            // Skewer takes one Meat and the bag holds two, so the amount stops at 2.
            var g = new Game().Do("enter", "click Skewer", "click Next", "click Next");
            Assert.Equal("2", Panel(g).Find("Cooking/Amount").GetComponent<TMPro.TextMeshProUGUI>().text);
            g.Do("click Cook");
            // Two cooks use both Meat, and at two Skewers each they give 4.
            Assert.Equal((0, 4), (Count(g, "Meat"), Count(g, "Skewer")));
        }

        [Fact]
        public void Variants_put_the_cookable_first_and_wrap_round()
        {
            // Big needs 2 Fish and the bag holds 1, so only Small can be cooked and it is shown
            // first.
            var world = "{\"items\": [{\"id\": 1, \"name\": \"Fish\"}, {\"id\": 2, \"name\": \"Soup\"}], \"bag\": {\"Fish\": 1}, "
                + "\"recipes\": [{\"name\": \"Big\", \"makes\": \"Soup\", \"count\": 3, \"needs\": {\"Fish\": 2}}, {\"name\": \"Small\", \"makes\": \"Soup\", \"needs\": {\"Fish\": 1}}]}";
            var g = new Game(world: world).Do("enter");
            var cook = Panel(g).Find("Cooking/Cook").GetComponent<Button>();
            Assert.Equal("Soup", Title(g));
            Assert.True(cook.interactable);
            // Prev from the first variant wraps round to the last, 2 of 2, which is Big with ×3
            // and cannot be cooked.
            g.Do("click Prev");
            Assert.Equal("2/2", Panel(g).Find("Cooking/Switch").GetComponent<TMPro.TextMeshProUGUI>().text);
            Assert.Equal("Soup  ×3", Title(g));
            Assert.False(cook.interactable);
        }

        [Fact]
        public void A_workbench_keeps_its_stock_controls()
        {
            // A workbench gets no CanvasGroup on its stock and no recipe panel.
            var g = new Game().Do("enter workbench");
            Assert.Null(g.S.Canvas.Find("Workbench/CraftInventory").GetComponent<CanvasGroup>());
            Assert.Null(Panel(g));
        }
    }

    public class OptionsTests
    {
        [Fact]
        public void Options_darken_hide_the_menu_add_back_once_and_hiding_shows_the_menu()
        {
            // Options is opened again after hiding, with two frames to settle, to check that a
            // repeat opening adds no second Back.
            var g = new Game().Do("menu", "options", "hide", "options", "frames 2");
            var bg = g.S.Options.transform.Find("Background");
            // The background is darkened to alpha 0.95, and the menu behind it is faded to 0.
            Assert.Equal(.95f, bg.GetComponent<Image>().color.a);
            Assert.Equal(0f, g.S.Menu.GetComponent<CanvasGroup>().alpha);
            Assert.Single(bg.Cast<Transform>(), t => t.name == "BetterUI_Back");
            Assert.Equal(728f, ((RectTransform)bg.Find("Panel")).rect.height);
            g.Do("tab Audio");
            var row = bg.Find("Panel/Body/OptionsContainer/Viewport/Content").GetChild(0);
            Assert.Equal("Master volume", row.Find("Container/Title").GetComponent<TMPro.TextMeshProUGUI>().text);
            // On the Audio tab the first row's title is widened to 380.
            Assert.Equal(380f, ((RectTransform)row.Find("Container/Title")).rect.width);
            // Back closes the options and fades the menu back to full alpha.
            g.Do("click Back");
            Assert.False(g.S.Options.gameObject.activeSelf);
            Assert.Equal(1f, g.S.Menu.GetComponent<CanvasGroup>().alpha);
        }
    }
}
