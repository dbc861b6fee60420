/*
 * Hooks the crafting station's enter and exit. On a cooking station it hides the stock recipe
 * controls and shows a panel built here on the station's root canvas. Enter restores anything
 * muted before, records the station, mutes the stock parts, builds the panel if needed, places it
 * beside the backpack grid, then loads the recipe tiles. Exit restores the muted parts, hides the
 * panel and clears the station. Build needs the station already stored, because it clones that
 * station's confirm button. All state is static and shared with the other parts of the class, so
 * one panel serves whichever cooking station is open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using PerfectRandom.Sulfur.Core;
using PerfectRandom.Sulfur.Core.Items;
using PerfectRandom.Sulfur.Core.UI;
using PerfectRandom.Sulfur.Core.UI.Inventory;
using PerfectRandom.Sulfur.Core.UI.ItemDescription;
using PerfectRandom.Sulfur.Gameplay;
using LorbeRa.Common;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LorbeRa.BetterUI
{
    // Replaces the cooking station's recipe list with a panel: a scrollable
    // grid of learned recipes, an item card, the ingredients of the chosen
    // variant, an amount selector and a cook button. The stock item list,
    // grid and controls are muted (hidden but alive, so the game keeps
    // working); the rest of the cooking window stays as it is.
    internal static partial class Recipes
    {
        /// <summary>
        /// Every CanvasGroup muted since the last Unmute; Unmute walks this list to restore them
        /// and then empties it.
        /// </summary>
        static readonly List<CanvasGroup> muted = new List<CanvasGroup>();

        internal static void Apply()
        {
            // UIOnEnter/UIOnExit are patched by name.
            var self = typeof(Recipes);
            // Type.EmptyTypes selects the parameterless overload of each patched method.
            ModPlugin.Patch(self, typeof(CraftingStation), "UIOnEnter", Type.EmptyTypes, null, "Enter_Postfix");
            ModPlugin.Patch(self, typeof(CraftingStation), "UIOnExit", Type.EmptyTypes, null, "Exit_Postfix");
        }

        /// <summary>
        /// Reads a field by name through Harmony's reflection helper, looked up from the object's
        /// runtime type, and casts it to T; used for the game's non-public fields.
        /// </summary>
        static T F<T>(object o, string name) => (T)AccessTools.Field(o.GetType(), name).GetValue(o);

        /// <summary>
        /// The player's backpack grid: its item counts drive every cookability check, and its
        /// rectangle anchors the panel's position.
        /// </summary>
        static ItemGrid Bag => StaticInstance<UIManager>.Instance.InventoryUI.PlayerBackpackGrid;

        // Only the cooking station gets the panel; it is built on the
        // station's root canvas.
        static void Enter_Postfix(CraftingStation __instance)
        {
            try
            {
                // Unmute comes first so that objects muted on a previous visit are restored, even
                // when this station is not a cooking one and the method returns early.
                Unmute();
                if (F<CraftingType>(__instance, "craftingType") != CraftingType.CookingStation) return;
                // Stored before Build, which reads the confirm button from this station.
                station = __instance;
                var cookingInventory = F<CraftInventory>(__instance, "craftInventory");

                // The game's own item column, grid and controls are muted.
                Mute(cookingInventory.gameObject);
                if (__instance.Grid != null) Mute(__instance.Grid.gameObject);
                Mute(F<RectTransform>(__instance, "buttonContainer").gameObject);

                // The panel lives on the root canvas, not inside the station's window.
                var root = cookingInventory.GetComponentInParent<Canvas>().rootCanvas.transform;
                // Built on first use, and rebuilt when the root canvas differs from the panel's
                // current parent; otherwise the existing panel is reused.
                if (panel == null || panel.parent != root) Build(root);
                panel.gameObject.SetActive(true);
                Place();
                // Resetting the shown card id forces Card to rebuild its text on this visit, even
                // for the item that was shown last time.
                cardShown = default;
                Load();
            }
            catch (Exception e)
            {
                // Any exception stops the setup at that point and is reported through the plugin's
                // warning helper.
                ModPlugin.WarnOnce("Recipes", e);
            }
        }

        /// <summary>
        /// Runs on every station's exit, cooking or not; with nothing muted the loop does nothing,
        /// and a missing panel is skipped.
        /// </summary>
        static void Exit_Postfix()
        {
            Unmute();
            if (panel != null) panel.gameObject.SetActive(false);
            station = null;
        }

        static void Mute(GameObject go)
        {
            // An existing group is reused, otherwise one is added. Alpha 0 hides the object while
            // it stays active, and turning off raycasts and interaction keeps it from taking
            // clicks.
            var cg = go.GetComponent<CanvasGroup>() ?? go.AddComponent<CanvasGroup>();
            cg.alpha = 0f;
            cg.blocksRaycasts = false;
            cg.interactable = false;
            muted.Add(cg);
        }

        static void Unmute()
        {
            foreach (var cg in muted)
            {
                // A destroyed Unity object compares equal to null, so groups whose objects are
                // gone are skipped.
                if (cg == null) continue;
                cg.alpha = 1f;
                cg.blocksRaycasts = true;
                cg.interactable = true;
            }
            muted.Clear();
        }

        // Placed beside the backpack grid: same top and bottom, starting one
        // tile to its right and reaching to just short of the canvas edge.
        static void Place()
        {
            var bagRt = Bag != null ? Bag.GetComponent<RectTransform>() : null;
            var canvasRt = (RectTransform)panel.parent;
            // These values apply only when the backpack grid is missing; every value is in the
            // canvas's local space, measured from its centre.
            float top = 334f, bottom = -242f, left = 8f, right = 0f;
            if (bagRt != null)
            {
                var c = new Vector3[4];
                // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so c[0]
                // and c[2] are opposite corners; both are converted into the canvas's local space.
                bagRt.GetWorldCorners(c);
                var bl = canvasRt.InverseTransformPoint(c[0]);
                var tr = canvasRt.InverseTransformPoint(c[2]);
                top = tr.y;
                bottom = bl.y;
                left = tr.x + Tile;
            }
            // The right edge sits 48 units inside the canvas's right edge. Example: a 1920-wide
            // canvas gives right = 912; with the grid's right edge at x = 100, left = 164 and the
            // panel is 748 wide.
            right = canvasRt.rect.width / 2f - 48f;
            panel.anchorMin = panel.anchorMax = new Vector2(0.5f, 0.5f);
            // With the anchor at the canvas centre and the pivot at top-left, anchoredPosition is
            // the panel's top-left corner, in the same centre-based coordinates as left and top.
            panel.pivot = new Vector2(0f, 1f);
            panel.sizeDelta = new Vector2(right - left, top - bottom);
            panel.anchoredPosition = new Vector2(left, top);
            // Moved to the last sibling so it draws over the station's window.
            panel.SetAsLastSibling();
        }

        static void Build(Transform root)
        {
            // The older panel is destroyed so that only one exists at a time.
            if (panel != null) UnityEngine.Object.Destroy(panel.gameObject);
            panel = Kit.Rect("BetterUI_Recipes", root);
            panel.gameObject.AddComponent<RecipesWatcher>();

            // An inactive container: objects parented here, such as the cooker, never show.
            hidden = Kit.Rect("Hidden", panel);
            hidden.gameObject.SetActive(false);

            // --- recipe tiles (scrollable grid above the card) ---
            var title = Kit.Text(panel, "Title", "Recipes", "Merriweather-Regular SDF", 22f, Kit.Amber,
                TextAlignmentOptions.Left);
            title.rectTransform.anchorMin = new Vector2(0f, 1f);
            title.rectTransform.anchorMax = new Vector2(1f, 1f);
            title.rectTransform.pivot = new Vector2(0f, 1f);
            // QuestStyle sets the font size, so the title height below is computed only after it
            // runs.
            QuestStyle(title);
            // Positive y offsets place the title above the panel's top edge, from 8 up to 8 + font
            // size + 10.
            title.rectTransform.offsetMin = new Vector2(0f, 8f);
            title.rectTransform.offsetMax = new Vector2(0f, 8f + title.fontSize + 10f);
            title.alignment = TextAlignmentOptions.BottomLeft;

            var viewport = Kit.Rect("Tiles", panel);
            viewport.anchorMin = new Vector2(0f, 0f);
            viewport.anchorMax = new Vector2(1f, 1f);
            viewport.pivot = new Vector2(0f, 1f);
            // Leaves LowH + 16 = 252 units at the bottom for the card and the cooking area; the
            // tiles fill the space above.
            viewport.offsetMin = new Vector2(0f, LowH + 16f);
            viewport.offsetMax = new Vector2(0f, 0f);
            // RectMask2D clips tiles that scroll outside the viewport.
            viewport.gameObject.AddComponent<RectMask2D>();
            // A clear box filling the viewport, created before the content so it sits behind the
            // tiles.
            var hit = Kit.Box(viewport, "Hit", new Color(0f, 0f, 0f, 0f), true).rectTransform;
            Kit.Fill(hit, 0f);
            tiles = Kit.Rect("Content", viewport);
            tiles.anchorMin = new Vector2(0f, 1f);
            tiles.anchorMax = new Vector2(1f, 1f);
            // Anchored across the top with a top pivot, so the content grows downward as rows are
            // added.
            tiles.pivot = new Vector2(0.5f, 1f);
            tiles.sizeDelta = Vector2.zero;
            tiles.anchoredPosition = Vector2.zero;
            var grid = tiles.gameObject.AddComponent<GridLayoutGroup>();
            grid.cellSize = new Vector2(Tile, Tile);
            grid.spacing = new Vector2(Gap, Gap);
            grid.padding = new RectOffset(0, 0, 2, 2);
            // The fitter sets the content height to the grid's preferred height, which gives the
            // ScrollRect its scroll range.
            tiles.gameObject.AddComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            var scroll = viewport.gameObject.AddComponent<ScrollRect>();
            scroll.content = tiles;
            scroll.horizontal = false;
            scroll.vertical = true;
            scroll.viewport = viewport;
            // Clamped movement stops dragging past the first or last row.
            scroll.movementType = ScrollRect.MovementType.Clamped;
            scroll.scrollSensitivity = 40f;

            // --- item card (bottom left) ---
            cardBox = Kit.Box(panel, "Card", new Color(0.176f, 0.263f, 0.298f, 0.95f)).rectTransform;
            // Sits in the panel's bottom-left corner, CardW × LowH = 360 × 236.
            cardBox.anchorMin = cardBox.anchorMax = new Vector2(0f, 0f);
            cardBox.pivot = new Vector2(0f, 0f);
            cardBox.sizeDelta = new Vector2(CardW, LowH);
            cardBox.anchoredPosition = Vector2.zero;
            Kit.Fill(Kit.Frame(cardBox, "Border", Kit.Amber, w: 2.4f).rectTransform, -1f);
            // Name on an amber bar across the top of the card.
            var bar = Kit.Box(cardBox, "Bar", Kit.Amber);
            bar.rectTransform.anchorMin = new Vector2(0f, 1f);
            bar.rectTransform.anchorMax = new Vector2(1f, 1f);
            bar.rectTransform.pivot = new Vector2(0.5f, 1f);
            bar.rectTransform.sizeDelta = new Vector2(0f, 32f);
            bar.rectTransform.anchoredPosition = Vector2.zero;
            cardTitle = Kit.Text(bar.transform, "Name", "", "Fredoka-SemiBold SDF", 18f, Color.black,
                TextAlignmentOptions.Left);
            Kit.Fill(cardTitle.rectTransform, 0f);
            cardTitle.margin = new Vector4(12f, 0f, 12f, 0f);
            cardTitle.alignment = TextAlignmentOptions.MidlineLeft;
            cardPic = Kit.Box(cardBox, "Picture", new Color(0f, 0f, 0f, 0.28f)).rectTransform;
            // The picture is one tile square, 10 units in from the left and 42 down, just below
            // the 32-tall bar.
            Kit.Place(cardPic, new Vector2(0f, 1f), new Vector2(10f, -42f), new Vector2(Tile, Tile),
                new Vector2(0f, 1f));
            cardImage = Kit.Img(cardPic, "Item", null, Color.white);
            Kit.Fill(cardImage.rectTransform, 6f);
            cardText = Kit.Text(cardBox, "Text", "", "Fredoka-SemiBold SDF", 14f, Color.white,
                TextAlignmentOptions.TopLeft);
            cardText.enableWordWrapping = true;
            cardText.enableAutoSizing = true;
            cardText.fontSizeMin = 11f;
            cardText.fontSizeMax = 14f;
            // Text auto-sizes between 11 and 14 and is truncated when even size 11 does not fit.
            cardText.overflowMode = TextOverflowModes.Truncate;
            cardText.rectTransform.anchorMin = Vector2.zero;
            cardText.rectTransform.anchorMax = Vector2.one;
            // A left offset of 84 = 10 + 64 + 10 clears the picture; a top offset of -42 clears
            // the bar.
            cardText.rectTransform.offsetMin = new Vector2(84f, 10f);
            cardText.rectTransform.offsetMax = new Vector2(-10f, -42f);

            // --- cooking (bottom right, beside the card) ---
            var cookArea = Kit.Rect("Cooking", panel);
            cookArea.anchorMin = new Vector2(0f, 0f);
            cookArea.anchorMax = new Vector2(1f, 0f);
            cookArea.pivot = new Vector2(0f, 0f);
            // Starts 24 units right of the card, spans the rest of the width, and is LowH tall.
            cookArea.offsetMin = new Vector2(CardW + Side, 0f);
            cookArea.offsetMax = new Vector2(0f, LowH);
            var ingredients = Kit.Text(cookArea, "Ingredients", "Ingredients", "Merriweather-Regular SDF", 20f,
                Kit.Amber, TextAlignmentOptions.Left);
            ingredients.rectTransform.anchorMin = new Vector2(0f, 1f);
            ingredients.rectTransform.anchorMax = new Vector2(1f, 1f);
            ingredients.rectTransform.pivot = new Vector2(0f, 1f);
            QuestStyle(ingredients);
            ingredients.rectTransform.offsetMin = new Vector2(0f, -28f);
            ingredients.rectTransform.offsetMax = new Vector2(0f, 0f);
            ingredients.alignment = TextAlignmentOptions.MidlineLeft;
            // The variant switch sits at the top right: next at the edge, the "i/n" text 30 to 76
            // units in, and prev from 76.
            nextBtn = Arrow(cookArea, false, new Vector2(0f, 0f));
            switchText = Kit.Text(cookArea, "Switch", "", "Fredoka-SemiBold SDF", 18f, Kit.Amber,
                TextAlignmentOptions.Center);
            Kit.Place(switchText.rectTransform, new Vector2(1f, 1f), new Vector2(-30f, 0f),
                new Vector2(46f, 28f), new Vector2(1f, 1f));
            prevBtn = Arrow(cookArea, true, new Vector2(-76f, 0f));
            // variant may go below zero or past the count here; Show wraps it back into range.
            prevBtn.onClick.AddListener(() => { variant--; Show(); });
            nextBtn.onClick.AddListener(() => { variant++; Show(); });
            ingRow = Kit.Rect("Items", cookArea);
            ingRow.anchorMin = new Vector2(0f, 1f);
            ingRow.anchorMax = new Vector2(1f, 1f);
            ingRow.pivot = new Vector2(0f, 1f);
            // The row is 120 units tall, exactly two rows of 56-unit cells with an 8-unit gap.
            ingRow.offsetMin = new Vector2(0f, -158f);
            ingRow.offsetMax = new Vector2(0f, -38f);
            var ingGrid = ingRow.gameObject.AddComponent<GridLayoutGroup>();
            ingGrid.cellSize = new Vector2(Cell, Cell);
            ingGrid.spacing = new Vector2(Gap, Gap);
            // Amount row: - N + at the bottom left.
            minus = Arrow(cookArea, true, Vector2.zero, alignRight: false);
            amountText = Kit.Text(cookArea, "Amount", "1", "Fredoka-SemiBold SDF", 22f, Color.white,
                TextAlignmentOptions.Center);
            Kit.Place(amountText.rectTransform, new Vector2(0f, 0f), new Vector2(30f, 4f),
                new Vector2(40f, 36f), new Vector2(0f, 0f));
            plus = Arrow(cookArea, false, Vector2.zero, alignRight: false, offsetX: 70);
            // amount may leave its range here; Show clamps it between 1 and the number of times
            // the recipe can be cooked.
            minus.onClick.AddListener(() => { amount--; Show(); });
            plus.onClick.AddListener(() => { amount++; Show(); });

            // Cloning the station's confirm button gives the cook button the game's look.
            var cookObject = UnityEngine.Object.Instantiate(F<Button>(station, "craftConfirmButton").gameObject, cookArea);
            cookObject.name = "Cook";
            cookObject.SetActive(true);
            var cookRt = (RectTransform)cookObject.transform;
            cookRt.anchorMax = cookRt.anchorMin = new Vector2(1f, 0f);
            cookRt.pivot = new Vector2(1f, 0f);
            cookRt.anchoredPosition = Vector2.zero;
            cookRt.sizeDelta = new Vector2(120f, 44f);
            cook = cookObject.GetComponent<Button>();
            // A new event drops the listeners copied with the clone, so a click runs only Cook and
            // not the station's own confirm handler.
            cook.onClick = new Button.ButtonClickedEvent();
            cook.onClick.AddListener(Cook);
            var cookLabel = cookObject.GetComponentInChildren<TextMeshProUGUI>();
            if (cookLabel != null) cookLabel.text = "Cook";

            // --- hidden item description that the card reads from ---
            var uiManager = StaticInstance<UIManager>.Instance;
            // A copy of the inventory's item description, which Card fills to read the game's text
            // lines for an item; a transparent group and zero scale keep it invisible.
            reader = UnityEngine.Object.Instantiate(uiManager.InventoryUI.itemDescription.gameObject, panel)
                .GetComponent<ItemDescription>();
            reader.name = "BetterUI_CardReader";
            reader.isPrimary = false;
            var g = reader.gameObject.GetComponent<CanvasGroup>() ?? reader.gameObject.AddComponent<CanvasGroup>();
            g.alpha = 0f;
            g.blocksRaycasts = false;
            g.interactable = false;
            reader.transform.localScale = Vector3.zero;
            // Activating once and then deactivating lets the copy run its Unity start-up before
            // Card first uses it.
            reader.gameObject.SetActive(true);
            reader.gameObject.SetActive(false);
        }

        // Headers copy the style of the inventory's "Quests" title (font,
        // material, size, colour, style, spacing); a fallback font, size
        // and amber when no such title is found.
        static void QuestStyle(TextMeshProUGUI target)
        {
            TextMeshProUGUI sample = null;
            var inventory = StaticInstance<UIManager>.Instance.InventoryUI;
            if (inventory != null)
                foreach (var t in inventory.GetComponentsInChildren<TextMeshProUGUI>(true))
                    if (t.text != null && t.text.Trim() == "Quests") { sample = t; break; }
            if (sample == null)
            {
                // If the fallback font is not found, the target keeps its current font.
                target.font = Kit.Font("Fredoka-SemiBold SDF") ?? target.font;
                target.fontSize = 22f;
                target.color = Kit.Amber;
                return;
            }
            target.font = sample.font;
            target.fontSharedMaterial = sample.fontSharedMaterial;
            target.fontSize = sample.fontSize;
            target.color = sample.color;
            target.fontStyle = sample.fontStyle;
            target.characterSpacing = sample.characterSpacing;
            ModPlugin.InfoOnce("quest style", $"Headers use the Quests title style: {sample.font?.name} {sample.fontSize}");
        }

        static void Underline(Transform parent, float y)
        {
            var line = Kit.Box(parent, "Line", Kit.Gold);
            line.rectTransform.anchorMin = new Vector2(0f, 1f);
            line.rectTransform.anchorMax = new Vector2(1f, 1f);
            line.rectTransform.pivot = new Vector2(0.5f, 1f);
            line.rectTransform.sizeDelta = new Vector2(0f, 2f);
            line.rectTransform.anchoredPosition = new Vector2(0f, y);
        }

        // An amber triangle on a clear button: brightens on hover, dims
        // when disabled.
        static Button Arrow(Transform parent, bool left, Vector2 pos, bool alignRight = true, float offsetX = 0f)
        {
            // With alignRight, the button is 28 × 28 at the top-right anchor offset by pos;
            // otherwise it is 30 × 36 at the bottom-left, offsetX across, matching the amount text
            // row.
            var go = Kit.Rect(left ? "Prev" : "Next", parent);
            if (alignRight) Kit.Place(go, new Vector2(1f, 1f), pos, new Vector2(28f, 28f), new Vector2(1f, 1f));
            else Kit.Place(go, new Vector2(0f, 0f), new Vector2(offsetX, 4f), new Vector2(30f, 36f), new Vector2(0f, 0f));
            var bg = go.gameObject.AddComponent<Image>();
            // The transparent background gives the whole button a click area, while the tint
            // targets only the triangle.
            bg.color = new Color(0f, 0f, 0f, 0f);
            var tri = Kit.Img(go, "T", Kit.Triangle(left), Kit.Amber);
            Kit.Place(tri.rectTransform, new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(11f, 16f));
            var button = go.gameObject.AddComponent<Button>();
            button.targetGraphic = tri;
            var colors = button.colors;
            colors.normalColor = Color.white;
            // A tint above 1 multiplies the amber colour, brightening the triangle on hover.
            colors.highlightedColor = new Color(1.4f, 1.4f, 1.4f, 1f);
            colors.disabledColor = new Color(1f, 1f, 1f, 0.25f);
            button.colors = colors;
            return button;
        }
    }
}
