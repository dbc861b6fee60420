/*
 * Collects learned cooking recipes by the item they make, builds one tile per item, and redraws
 * the panel from the current selection and the bag's contents. Load rebuilds the tiles and fixes a
 * selection, then calls Show. Show recolours the tiles, wraps the variant, lists that recipe's
 * ingredients, sets the buttons, and finally fills the item card through Card. Cook runs the
 * chosen recipe through the game's own recipe widget and then calls Load again. Tick keeps the
 * layout current and reruns Show every half second while a station is open. The selection state
 * (chosen, variant, amount) is shared by all of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using System.Text;
using PerfectRandom.Sulfur.Core;
using PerfectRandom.Sulfur.Core.Items;
using PerfectRandom.Sulfur.Core.UI.Inventory;
using PerfectRandom.Sulfur.Core.UI.ItemDescription;
using PerfectRandom.Sulfur.Gameplay;
using LorbeRa.Common;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LorbeRa.BetterUI
{
    internal static partial class Recipes
    {
        /// <summary>
        /// Maps each item id to its learned recipes, with no duplicates; Load rebuilds it.
        /// </summary>
        static Dictionary<ItemId, List<RecipeData>> known = new Dictionary<ItemId, List<RecipeData>>();
        /// <summary>
        /// Holds each tile's item id, frame, artwork and fill, so Show can recolour tiles without
        /// rebuilding them.
        /// </summary>
        static readonly List<(ItemId, Image, Image, Image)> tileRefs = new List<(ItemId, Image, Image, Image)>();
        /// <summary>
        /// The chosen item's variants in the order Show drew them last, which variant indexes.
        /// </summary>
        static List<RecipeData> drawn = new List<RecipeData>();

        static List<RecipeData> All()
        {
            // Returns an empty list when the recipe database is not loaded, so Load then builds no
            // tiles.
            var db = StaticInstance<AsyncAssetLoading>.Instance.recipeDatabase;
            return db != null ? db.cookingRecipes : new List<RecipeData>();
        }

        // How many times the bag's contents can cook this recipe.
        static int Times(RecipeData r)
        {
            // Each ingredient limits the count to floor(have / needed), and the smallest limit
            // wins. Example: 7 of an item needed 3 at a time and 5 of one needed once give min(2,
            // 5) = 2. Quantities of 0 or less set no limit, and when nothing limits at all the
            // result is 0.
            int times = int.MaxValue;
            foreach (var need in r.itemsNeeded)
                times = Mathf.Min(times, need.quantity > 0
                    ? Bag.ItemCount(need.item) / need.quantity : int.MaxValue);
            return times == int.MaxValue ? 0 : times;
        }

        // An item is craftable when any of its learned recipes can be
        // cooked at least once.
        static bool Craftable(ItemId id)
        {
            // True only for an item present in known.
            return known.TryGetValue(id, out var list) && list.Any(r => Times(r) > 0);
        }

        static void Load()
        {
            // Rebuilt from scratch, so recipes learned since the last call appear.
            known = new Dictionary<ItemId, List<RecipeData>>();
            foreach (var r in All())
            {
                // Recipes with no name, or not learned yet, are skipped.
                if (r.name == null || !r.IsLearned) continue;
                if (!known.TryGetValue(r.createsItem, out var list))
                    known[r.createsItem] = list = new List<RecipeData>();
                if (!list.Contains(r)) list.Add(r);
            }
            // Items with no asset are dropped; the rest are sorted with craftable items first,
            // then by display name.
            var ids = known.Keys
                .Select(id => (id, def: AssetAccess.GetAsset(id)))
                .Where(x => x.def != null)
                .OrderByDescending(x => Craftable(x.id))
                .ThenBy(x => x.def.LocalizedDisplayName)
                .ToList();
            var gridLayout = tiles.GetComponent<GridLayoutGroup>();
            gridLayout.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
            // Columns = floor((width + Gap) / (Tile + Gap)), at least 1. Example: a 748-wide panel
            // gives floor(756 / 72) = 10 columns, 10 × 64 + 9 × 8 = 712 units wide.
            gridLayout.constraintCount = Mathf.Max(1, Mathf.FloorToInt((panel.rect.width + Gap) / (Tile + Gap)));
            Kit.Clear(tiles);
            tileRefs.Clear();
            foreach (var (id, def) in ids)
            {
                // Each tile: a thin amber frame, a dark fill behind the
                // artwork, and a button that selects the item.
                var frame = Kit.Frame(tiles, "Tile", Kit.Amber, w: 1.4f);
                frame.raycastTarget = true;
                var fill = Kit.Box(frame.transform, "Fill", Kit.Dark);
                Kit.Fill(fill.rectTransform, 2f);
                fill.transform.SetAsFirstSibling();
                var pic = Kit.Img(frame.transform, "Item", def.artwork, Color.white);
                Kit.Fill(pic.rectTransform, 6.4f);
                var button = frame.gameObject.AddComponent<Button>();
                button.transition = Selectable.Transition.None;
                // Copied into a local so each tile's listener keeps its own id.
                var local = id;
                button.onClick.AddListener(() =>
                {
                    // Choosing a tile resets to the first variant and an amount of 1.
                    chosen = local;
                    variant = 0;
                    amount = 1;
                    Show();
                });
                tileRefs.Add((id, frame, pic, fill));
            }
            // A selection that is still known is kept; otherwise the first tile is selected, which
            // is a craftable one whenever any exist.
            if (!known.ContainsKey(chosen) && ids.Count > 0)
            {
                chosen = ids[0].id;
                variant = 0;
                amount = 1;
            }
            Show();
        }

        // The chosen item's recipes, cookable ones first, then by the
        // amount they make.
        static List<RecipeData> Variants()
        {
            if (!known.TryGetValue(chosen, out var all)) return new List<RecipeData>();
            return all.OrderByDescending(r => Times(r) > 0)
                .ThenByDescending(r => r.quantityCreated).ToList();
        }

        static void Show()
        {
            foreach (var (id, frame, art, fill) in tileRefs)
            {
                // A craftable or selected tile gets a full amber frame, others 40%; the fill is
                // amber, stronger when selected, only for craftable items, and the artwork is
                // dimmed when not craftable.
                bool craftable = Craftable(id), selected = id.Equals(chosen);
                frame.color = (selected || craftable) ? Kit.Amber
                    : new Color(Kit.Amber.r, Kit.Amber.g, Kit.Amber.b, 0.4f);
                fill.color = craftable
                    ? new Color(Kit.Amber.r, Kit.Amber.g, Kit.Amber.b, selected ? 0.45f : 0.13f)
                    : new Color(0f, 0f, 0f, 0.35f);
                art.color = craftable ? Color.white : new Color(1f, 1f, 1f, 0.35f);
            }
            var variants = Variants();
            bool any = variants.Count > 0;
            // Wraps variant into 0..count-1 in both directions: with 3 variants, -1 becomes (-1 %
            // 3 + 3) % 3 = 2, and 3 becomes 0.
            if (any) variant = (variant % variants.Count + variants.Count) % variants.Count;
            // variant counts in the order drawn last; when cooking or the bag re-sorts the
            // variants, the recipe it pointed at stays selected.
            if (any && variant < drawn.Count && variants.Contains(drawn[variant])) variant = variants.IndexOf(drawn[variant]);
            drawn = variants;
            switchText.text = any ? $"{variant + 1}/{variants.Count}" : "";
            prevBtn.gameObject.SetActive(variants.Count > 1);
            nextBtn.gameObject.SetActive(variants.Count > 1);
            switchText.gameObject.SetActive(variants.Count > 1);
            Kit.Clear(ingRow);
            var r = any ? variants[variant] : default(RecipeData);
            int times = any ? Times(r) : 0;
            // Clamps amount to 1..times; when the recipe cannot be cooked, the upper bound is
            // still 1, so amount stays 1.
            amount = Mathf.Clamp(amount, 1, Mathf.Max(1, times));
            if (any)
                foreach (var need in r.itemsNeeded.Take(8))
                {
                    var def = AssetAccess.GetAsset(need.item);
                    int have = Bag.ItemCount(need.item);
                    int req = need.quantity * amount;
                    bool enough = have >= req;
                    var cell = Kit.Frame(ingRow, "Cell",
                        enough ? Kit.Amber : new Color(Kit.Amber.r, Kit.Amber.g, Kit.Amber.b, 0.4f),
                        w: 1.4f).transform;
                    var bg = Kit.Box(cell, "Bg", enough
                        ? new Color(Kit.Amber.r, Kit.Amber.g, Kit.Amber.b, 0.22f)
                        : new Color(0f, 0f, 0f, 0.3f));
                    Kit.Fill(bg.rectTransform, 2f);
                    bg.transform.SetAsFirstSibling();
                    var pic = Kit.Img(cell, "Item", def != null ? def.artwork : null,
                        enough ? Color.white : new Color(1f, 1f, 1f, 0.35f));
                    Kit.Fill(pic.rectTransform, 6f);
                    // A count label appears only when more than one is required.
                    if (req > 1)
                    {
                        var count = Kit.Text(cell, "N", req.ToString(), "Fredoka-SemiBold SDF", 16f, Color.white,
                            TextAlignmentOptions.BottomRight);
                        Kit.Fill(count.rectTransform, 4f);
                    }
                }
            amountText.text = amount.ToString();
            minus.interactable = amount > 1;
            // plus is disabled once amount reaches times; cook stays disabled and faded while
            // times is 0.
            plus.interactable = amount < times;
            cook.interactable = times > 0;
            (cook.GetComponent<CanvasGroup>() ?? cook.gameObject.AddComponent<CanvasGroup>()).alpha = times > 0 ? 1f : 0.45f;
            if (any && r.quantityCreated > 1)
                cardTitle.text = AssetAccess.GetAsset(chosen).LocalizedDisplayName + "  ×" + r.quantityCreated;
            // With no variants, the card shows the chosen item with a count of 1.
            Card(AssetAccess.GetAsset(chosen), any ? r.quantityCreated : 1);
        }

        // The card shows the item: artwork and name, then the attribute and
        // description lines read from a hidden item description, then the
        // flavour text. The text is rebuilt only when the item changes.
        static void Card(ItemDefinition def, int makes)
        {
            if (def == null) return;
            cardImage.sprite = def.artwork;
            cardImage.preserveAspect = true;
            cardTitle.text = def.LocalizedDisplayName + (makes > 1 ? "  ×" + makes : "");
            // Artwork and title update on every call, since the count can change with the variant;
            // the text below is skipped when this item's text is already shown.
            if (cardShown.Equals(def.id)) return;
            // Set before reading, so a read that throws is not retried for this item until another
            // item is shown or the panel is reopened.
            cardShown = def.id;
            var lines = new List<string>();
            string flavor = "";
            try
            {
                reader.gameObject.SetActive(true);
                // The description is cleared through reflection before Setup, so lines from the
                // previous item do not remain.
                AccessTools.Method(typeof(ItemDescription), "ClearDescription").Invoke(reader, null);
                reader.Setup(def);
                var blocks = new List<(int index, string text)>();
                foreach (var o in F<System.Collections.IList>(reader, "attributesInUse"))
                {
                    var key = F<TextMeshProUGUI>(o, "keyText");
                    var value = F<TextMeshProUGUI>(o, "valueText");
                    string t = key != null ? key.text : "";
                    if (value != null && value.gameObject.activeSelf && !string.IsNullOrEmpty(value.text))
                        t += " " + value.text;
                    if (!string.IsNullOrWhiteSpace(t))
                        blocks.Add((((Component)o).transform.GetSiblingIndex(), t.Trim()));
                }
                foreach (var o in F<System.Collections.IList>(reader, "descriptionTextInUse"))
                {
                    var tc = F<TextMeshProUGUI>(o, "textComp");
                    // Description lines that contain a colour tag are left out.
                    if (tc != null && !string.IsNullOrWhiteSpace(tc.text) && !tc.text.Contains("<color"))
                        blocks.Add((((Component)o).transform.GetSiblingIndex(), tc.text.Trim()));
                }
                lines.AddRange(blocks.OrderBy(x => x.index).Select(x => x.text));
                var flavorComp = F<ItemDescriptionText>(reader, "flavorText");
                if (flavorComp != null && flavorComp.gameObject.activeSelf && flavorComp.textComp != null)
                    flavor = flavorComp.textComp.text.Trim();
                reader.gameObject.SetActive(false);
            }
            catch (Exception e)
            {
                ModPlugin.WarnOnce("Recipe card", e);
            }
            ModPlugin.InfoOnce("card " + def.name, $"Card {def.name}: {lines.Count} lines, flavor {flavor.Length} chars");
            var body = new StringBuilder(string.Join("\n", lines));
            // The flavour text goes last, in its own colour and weight.
            if (flavor.Length > 0) body.Append("\n<color=#7d97a1><font-weight=500>" + flavor + "</font-weight></color>");
            cardText.text = body.ToString();
        }

        // Cooking runs through the station's own RecipeListItemVariant
        // (instantiated under the hidden parent) so the behaviour stays the
        // game's; it cooks once per unit, up to what the bag allows.
        static void Cook()
        {
            try
            {
                // The recipe shown is the one cooked, even if the bag changed since it was drawn.
                if (drawn.Count == 0) return;
                var r = drawn[variant];
                // Created on the first cook under the inactive hidden container and reused
                // afterwards; SetToRecipe points it at the current recipe and station each time.
                if (cooker == null)
                    cooker = UnityEngine.Object.Instantiate(F<CraftInventory>(station, "craftInventory").RecipeListItemVariant, hidden)
                        .GetComponent<RecipeListItemVariant>();
                cooker.SetToRecipe(r, station);
                // Cooks no more than the bag allows right now; each pass refreshes the widget's
                // can-cook check before trying.
                int n = Mathf.Min(amount, Times(r));
                for (int i = 0; i < n; i++)
                {
                    cooker.UpdateCanCook();
                    cooker.TryCook();
                }
                // Afterwards amount resets and Load rebuilds the tiles, because craftability and
                // tile order can change.
                amount = 1;
                Load();
            }
            catch (Exception e)
            {
                ModPlugin.WarnOnce("Cook", e);
            }
        }

        // While a cooking station is open: keeps the placement and the
        // column count current, and refreshes the view every half second.
        internal static void Tick()
        {
            // Does nothing while no cooking station is open.
            if (station == null) return;
            // Placement and column count run on every call, so the panel follows the backpack grid
            // and the canvas size.
            Place();
            var grid = tiles.GetComponent<GridLayoutGroup>();
            int cols = Mathf.Max(1, Mathf.FloorToInt((panel.rect.width + Gap) / (Tile + Gap)));
            if (grid.constraintCount != cols) grid.constraintCount = cols;
            // The redraw is throttled on unscaled time, so it keeps running while game time is
            // slowed or paused.
            if (Time.unscaledTime < nextCheck) return;
            nextCheck = Time.unscaledTime + 0.5f;
            Show();
        }
    }
}
