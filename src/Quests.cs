/*
 * Rebuilds the inventory's quest list after the game fills it. The hook sets the grid to seven
 * fixed columns and turns each quest card into a tile, moving the card's own portrait, item image,
 * amount, reward and stamp into a new layout. The player's matching items are counted against the
 * amount asked. Met quests are moved first, and the tab's navigation table and each card's grid
 * position are rewritten to match the new order.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using PerfectRandom.Sulfur.Core;
using PerfectRandom.Sulfur.Core.Items;
using PerfectRandom.Sulfur.Core.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using LorbeRa.Common;

namespace LorbeRa.BetterUI
{
    // Quests: the person the quest is for, standing over the thing asked for, with how far
    // through it is. Done before unfinished.
    internal static class Quests
    {
        const int Cols = 7;
        /// <summary>
        /// W is a tile's width, Face the portrait height, Square the item slot height, and AmountW
        /// sets the amount text's width as AmountW + 6.
        /// </summary>
        const float W = 86f, Face = 76f, Square = 80f, AmountW = 34f;

        internal static void Apply()
        {
            ModPlugin.Patch(typeof(Quests), typeof(InventoryInfoTab), "PopulateQuestList", Type.EmptyTypes, null, "Populate_Postfix");
        }

        /// <summary>
        /// Reads a private field by name from the object's runtime type through reflection; a
        /// missing field throws, which Populate_Postfix's catch handles.
        /// </summary>
        static T F<T>(object o, string name) => (T)AccessTools.Field(o.GetType(), name).GetValue(o);

        static void Populate_Postfix(InventoryInfoTab __instance)
        {
            try
            {
                // Seven columns of tiles, each tall enough for the person over the item.
                var grid = F<Transform>(__instance, "questGrid");
                // An empty grid is left as the game set it.
                if (grid == null || grid.childCount == 0) return;
                var glg = grid.GetComponent<GridLayoutGroup>();
                if (glg != null)
                {
                    // Wide, for the person on top, with a gap between the tiles.
                    glg.cellSize = new Vector2(W, W + Face + 34f);
                    glg.spacing = new Vector2(22f, 22f);
                    glg.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
                    glg.constraintCount = Cols;
                }
                // Counting what the player has is a search of the bag per card, so the bag
                // is read once, here, and every card's number comes out of it.
                var bag = StaticInstance<UIManager>.Instance.InventoryUI.PlayerBackpackGrid;
                var cards = new List<(QuestTrackerNode n, bool done)>();
                foreach (Transform child in grid)
                {
                    var node = child.GetComponent<QuestTrackerNode>();
                    // Children without a quest card are skipped, so they take no place in the
                    // ordering or the table.
                    if (node == null) continue;
                    cards.Add((node, Restyle(node, bag)));
                }
                // Done first, then unfinished.
                var order = new List<(QuestTrackerNode n, bool done)>(
                    cards.FindAll(c => c.done));
                // FindAll keeps the grid's order within each group: cards A (open), B (done), C
                // (done) become B, C, A.
                order.AddRange(cards.FindAll(c => !c.done));
                // Sibling order is the order in which the grid layout places its cells.
                for (int i = 0; i < order.Count; i++)
                    order[i].n.transform.SetSiblingIndex(i);
                // The navigation keeps a table of where the cards are; re-seat it to the new
                // order now, or selecting a card next would still answer to the old layout.
                var rows = Mathf.CeilToInt(order.Count / (float)Cols);
                var table = new QuestTrackerNode[Cols, Mathf.Max(1, rows)];
                for (int i = 0; i < order.Count; i++)
                {
                    table[i % Cols, i / Cols] = order[i].n;
                    order[i].n.RegisterNavigationGridPosition(new Vector2Int(i % Cols, i / Cols));
                }
                // The tab's private questNavigation field is replaced by the new table.
                AccessTools.Field(typeof(InventoryInfoTab), "questNavigation")
                    .SetValue(__instance, table);
            }
            catch (Exception e) { ModPlugin.WarnOnce("Quests", e); }
        }

        // The stock card is rebuilt: one tile goes in its horizontal row, holding the person
        // standing over the item, the slot with how much the player has, and the reward. The
        // stock graphics (portrait, item image, texts, stamp) are parts the game keeps filling,
        // so they are reparented, not copied.
        // Returns whether the player has enough, which the sort reads.
        static bool Restyle(QuestTrackerNode node, ItemGrid bag)
        {
            var item = F<ItemDefinition>(node, "requirementItem");
            var amountText = F<TextMeshProUGUI>(node, "amountText");
            var need = 1;
            // The needed amount is read from the card's own amount text; an unreadable text keeps 1.
            if (amountText != null && !int.TryParse(amountText.text, out need)) need = 1;
            // Without an item definition or a bag the count is 0.
            var have = item != null && bag != null ? bag.ItemCount(item.id) : 0;
            var done = have >= need;
            var rt = (RectTransform)node.transform;
            // The game's own "Line" is hidden.
            var line = rt.Find("Line");
            if (line != null) line.gameObject.SetActive(false);
            var hor = rt.Find("Horisontal") as RectTransform;
            if (hor == null) return done;
            Kit.Fill(hor);
            var old = hor.Find("BetterUI_Tile");
            // A tile from an earlier pass is destroyed at once before a new one is built, so
            // repopulating does not stack tiles; the card's own parts moved into it go back to the
            // row first, so they are not destroyed with it.
            if (old != null)
            {
                foreach (var part in new Component[] { F<Image>(node, "characterPortrait"), F<Image>(node, "questItemImage"), amountText, F<TextMeshProUGUI>(node, "rewardText") })
                    if (part != null) part.transform.SetParent(hor, false);
                foreach (var i in old.GetComponentsInChildren<Image>(true))
                    if (i.gameObject.name == "Stamp") i.transform.SetParent(hor, false);
                UnityEngine.Object.DestroyImmediate(old.gameObject);
            }
            var tile = Kit.Fill(Kit.Rect("BetterUI_Tile", hor));
            // First sibling draws the tile under the card's other children, such as the selection
            // graphic moved to the end below.
            tile.SetAsFirstSibling();
            // The person standing at the top of the tile.
            var portrait = F<Image>(node, "characterPortrait");
            if (portrait != null)
            {
                portrait.transform.SetParent(tile, false);
                Kit.Place(portrait.rectTransform, new Vector2(.5f, 1f), new Vector2(0, 0), new Vector2(W, Face), new Vector2(.5f, 1f));
                portrait.preserveAspect = true;
            }
            // The thing asked for, with how much the player has.
            var slotFrame = Kit.Frame(tile, "Item", Kit.Amber, 1.2f, "BorderSlicedNarrow");
            // The slot starts 74 below the top, so it overlaps the 76 high portrait by 2.
            Kit.Place(slotFrame.rectTransform, new Vector2(.5f, 1f), new Vector2(0, -74), new Vector2(W, Square), new Vector2(.5f, 1f));
            var slot = Kit.Box(slotFrame.transform, "Bg", Kit.Dark, false);
            Kit.Fill(slot.rectTransform, 1.5f);
            // Background at index 0, fill at 1, item image and amount last, so they draw in that
            // order.
            slot.transform.SetAsFirstSibling();
            if (have > 0)
            {
                // How full the amber is, is how far through it is.
                var fill = Kit.Box(slotFrame.transform, "Got", new Color(Kit.Amber.r, Kit.Amber.g,
                    Kit.Amber.b, .5f), false);
                var fr = fill.rectTransform;
                fr.anchorMin = new Vector2(0f, 0f);
                // Example: 3 of 5 gives a top anchor of 0.6, filling the lower 60 % of the slot;
                // at or over the need it stops at 1, the whole slot.
                fr.anchorMax = new Vector2(1f, Mathf.Min(1f, (float)have / need));
                fr.offsetMin = new Vector2(2f, 2f);
                // Once done the fill is inset 2 on every side; while unfinished its top edge sits
                // exactly on the anchor, so the level reads true.
                fr.offsetMax = new Vector2(-2f, done ? -2f : 0f);
                fill.transform.SetSiblingIndex(1);
            }
            var itemImage = F<Image>(node, "questItemImage");
            if (itemImage != null)
            {
                itemImage.transform.SetParent(slotFrame.transform, false);
                // The item image takes 74 % of the slot each way, about 64 by 59.
                Kit.Place(itemImage.rectTransform, new Vector2(.5f, .5f), Vector2.zero, new Vector2(W * .74f, Square * .74f));
                itemImage.preserveAspect = true;
                itemImage.transform.SetAsLastSibling();
            }
            if (amountText != null)
            {
                amountText.transform.SetParent(slotFrame.transform, false);
                Kit.Place(amountText.rectTransform, new Vector2(1, 0), new Vector2(-6, 0), new Vector2(AmountW + 6f, 28), new Vector2(1, 0));
                amountText.alignment = TextAlignmentOptions.BottomRight;
                amountText.fontSize = 22;
                amountText.color = Color.white;
                // Shown only when more than one is asked for.
                amountText.gameObject.SetActive(need > 1);
                amountText.transform.SetAsLastSibling();
            }
            var reward = F<TextMeshProUGUI>(node, "rewardText");
            Image stamp = null;
            // The last Image named Stamp among the card's children wins, inactive ones included.
            foreach (var i in rt.GetComponentsInChildren<Image>(true))
                if (i.gameObject.name == "Stamp") stamp = i;
            if (reward != null)
            {
                reward.transform.SetParent(tile, false);
                Kit.Place(reward.rectTransform, new Vector2(.5f, 0), new Vector2(-6, 2),
                    new Vector2(46, 30), new Vector2(1, 0));
                reward.alignment = TextAlignmentOptions.Right;
                reward.fontSize = 22;
                reward.color = Kit.Amber;
            }
            if (stamp != null)
            {
                // The done mark stays, beside the reward, so a finished card still reads done.
                stamp.transform.SetParent(tile, false);
                Kit.Place(stamp.rectTransform, new Vector2(.5f, 0), new Vector2(0, 6),
                    new Vector2(22, 22), new Vector2(0, 0));
            }
            // The selection graphic on top of everything, a little outside the card.
            var selection = F<Image>(node, "selectedGraphic");
            if (selection != null) { Kit.Fill(selection.rectTransform, -5); selection.transform.SetAsLastSibling(); }
            // Read by the sort in Populate_Postfix.
            return done;
        }
    }
}
