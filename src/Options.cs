/*
 * Restyles the game's options screen each time it opens or changes tab, through Harmony hooks on
 * Show, SetCategory and Hide. On show, Frame darkens the background, hides the main menu and adds
 * a back control. It also shrinks and shifts the panel, once, tagged by the OptionsPlaced marker.
 * Rows then fixes the width of each row's title and slider and balances the list's padding. It
 * runs again over two later frames by coroutine, and Hide makes the main menu visible again.
 */
using System;
using System.Collections;
using HarmonyLib;
using PerfectRandom.Sulfur.Core;
using PerfectRandom.Sulfur.Core.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using LorbeRa.Common;

namespace LorbeRa.BetterUI
{
    internal static class Options
    {
        /// <summary>
        /// RowW feeds the padding sum in Rows and TitleW the label width; Gap is the space between
        /// a row's children.
        /// </summary>
        const float RowW = 940f, TitleW = 380f, Gap = 20f, PadY = 36f;
        const float ShiftX = 80f;                 // the panel, right of center
        /// <summary>
        /// Width given to every control holding a slider, so sliders line up across tabs.
        /// </summary>
        const float SliderW = 400f;

        internal static void Apply()
        {
            var t = typeof(Options);
            // Each hook runs the named static method here after the game's own method, receiving
            // the screen as __instance.
            ModPlugin.Patch(t, typeof(OptionsScreen), "Show", null, null, "Show_Postfix", null);
            ModPlugin.Patch(t, typeof(OptionsScreen), "SetCategory", null, null, "Category_Postfix", null);
            // Hide is looked up with no parameters, which picks that overload.
            ModPlugin.Patch(t, typeof(OptionsScreen), "Hide", Type.EmptyTypes, null, "Hide_Postfix", null);
        }

        static void Show_Postfix(OptionsScreen __instance)
        {
            // An exception in any step stops the steps after it and is logged here instead of
            // reaching the game's code.
            try { Frame(__instance); Rows(__instance); __instance.StartCoroutine(Later(__instance)); }
            catch (Exception e) { ModPlugin.WarnOnce("Options", e); }
        }

        static void Category_Postfix(OptionsScreen __instance)
        {
            // A tab change rebuilds only the rows, so only the row layout is redone and the frame
            // is left as it is.
            try { Rows(__instance); __instance.StartCoroutine(Later(__instance)); }
            catch (Exception e) { ModPlugin.WarnOnce("Options tab", e); }
        }

        // The rows are laid out again over the next two frames, after the game has built them.
        static IEnumerator Later(OptionsScreen os)
        {
            // Each pass is wrapped on its own, so a failure in the first still lets the second
            // run; the coroutine belongs to the screen and stops if the screen is deactivated.
            yield return null;
            try { Rows(os); } catch (Exception e) { ModPlugin.WarnOnce("Options rows", e); }
            yield return null;
            try { Rows(os); } catch (Exception e) { ModPlugin.WarnOnce("Options rows", e); }
        }

        // The background darkened and the main menu behind hidden; the panel made lower and
        // moved right, once; and a back control at the top left.
        static void Frame(OptionsScreen os)
        {
            var bg = os.transform.Find("Background");
            if (bg == null) return;
            var img = bg.GetComponent<Image>();
            // Alpha .95 leaves the background almost opaque.
            if (img != null) img.color = new Color(0.012f, 0.02f, 0.024f, .95f);
            Menu(false);
            var panelRt = bg.Find("Panel") as RectTransform;
            // Back is called before the panel check, so the control is still added when the panel
            // is missing, then with the fallback sprite and font.
            Back(os, panelRt);
            // Show runs on every opening, so the marker keeps the resize from stacking: without it
            // a 700 high panel would be 628 after one opening and 556 after two.
            if (panelRt == null || panelRt.GetComponent<OptionsPlaced>() != null) return;
            panelRt.gameObject.AddComponent<OptionsPlaced>();
            var old = panelRt.rect.size;
            // 72 units lower, keeping the current anchors.
            panelRt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, old.y - 72);
            panelRt.anchoredPosition += new Vector2(ShiftX, 0);
            ModPlugin.InfoOnce("options panel", $"Options panel {old} -> {panelRt.rect.size}, " +
                $"anchors {panelRt.anchorMin}-{panelRt.anchorMax}");
        }

        static void Hide_Postfix()
        {
            // The menu is made visible again whenever the screen's Hide runs.
            Menu(true);
        }

        // Back: an arrow and a "Back" label at the top left, calling the screen's cancel.
        static void Back(OptionsScreen os, RectTransform panel)
        {
            var bg = os.transform.Find("Background");
            // The name check builds the control once per screen; later openings find it and
            // return.
            if (bg == null || bg.Find("BetterUI_Back") != null) return;
            TMP_FontAsset serif = null;
            Image border = null;
            // The font and frame are borrowed from the category menu so the control matches the
            // tabs; when nothing is found both stay null and the fallbacks below are used.
            var catMenu = panel != null ? panel.Find("Body/OptionsCategoryMenu") : null;
            if (catMenu != null)
            {
                var l = catMenu.GetComponentInChildren<TextMeshProUGUI>(true);
                if (l != null) serif = l.font;
                var cat = catMenu.GetComponentInChildren<OptionsScreenCategory>(true);
                // The frame image is read from the category's private background field by
                // reflection.
                if (cat != null)
                    border = AccessTools.Field(typeof(OptionsScreenCategory), "background")
                        .GetValue(cat) as Image;
            }
            var rt = Kit.Rect("BetterUI_Back", bg);
            Kit.Place(rt, new Vector2(0f, 1f), new Vector2(40f, -34f), new Vector2(150f, 56f),
                new Vector2(0f, 1f));
            // A fully transparent image gives the control its clickable area and is the button's
            // target graphic.
            var hit = Kit.Img(rt, "Hit", null, new Color(0, 0, 0, 0), false, true);
            Kit.Fill(hit.rectTransform);
            // The outline is the game's own category frame where there is one, filling the
            // control and shown only on hover.
            var outline = Kit.Img(rt, "Outline",
                border != null ? border.sprite : Kit.Sprite("menubox_0"), Kit.Amber, true, false);
            if (border != null) { outline.type = border.type; outline.pixelsPerUnitMultiplier = border.pixelsPerUnitMultiplier; }
            if (border != null) outline.color = Color.white;  // the game's own frame, which
                                                               // carries its amber
            Kit.Fill(outline.rectTransform);
            outline.raycastTarget = false;          // the relay below carries the hover
            outline.enabled = false;                // shown on hover only
            // Arrow and label, in one row that is cut round both, so the arrow sits against
            // the words it follows.
            var content = Kit.Rect("Content", rt);
            var lay = content.gameObject.AddComponent<HorizontalLayoutGroup>();
            lay.childAlignment = TextAnchor.MiddleCenter;
            lay.spacing = 10f;
            // Children take their preferred sizes without stretching, which is what lets the
            // arrow's 11 by 16 layout element hold.
            lay.childControlWidth = lay.childControlHeight = true;
            lay.childForceExpandWidth = lay.childForceExpandHeight = false;
            Kit.Fill(content);
            var arrow = Kit.Img(content, "Arrow", Kit.Triangle(true), Kit.Amber, false, false);
            // Small, as the game's own.
            var arrowLe = arrow.gameObject.AddComponent<LayoutElement>();
            arrowLe.preferredWidth = 11f;
            arrowLe.preferredHeight = 16f;
            // The font name is passed for creation; when a borrowed font exists it is also set
            // directly on the text.
            var text = Kit.Text(content, "Label", "Back", serif != null ? serif.name : "Merriweather-Regular SDF",
                28f, Kit.Amber, TextAlignmentOptions.Left);
            if (serif != null) text.font = serif;
            text.enableWordWrapping = false;
            text.alignment = TextAlignmentOptions.Midline;
            var button = rt.gameObject.AddComponent<Button>();
            // No transition, so clicking changes no colours; the hover look comes from the outline
            // alone.
            button.transition = Selectable.Transition.None;
            button.targetGraphic = hit;
            // Navigation mode None keeps keyboard and controller navigation from selecting the
            // control.
            var nav = button.navigation; nav.mode = Navigation.Mode.None; button.navigation = nav;
            // Clicking does the same as the screen's cancel input.
            button.onClick.AddListener(() => os.HandleCancel());
            // The relay shows the outline while the pointer is over the control.
            var relay = rt.gameObject.AddComponent<BackButton>();
            relay.outline = outline;
        }

        // ============================================================= main menu behind it
        static void Menu(bool show)
        {
            var menu = GameObject.Find("MainMenu");
            if (menu == null) return;
            // An existing CanvasGroup is reused, else one is added; only its alpha changes.
            var cg = menu.GetComponent<CanvasGroup>() ?? menu.AddComponent<CanvasGroup>();
            cg.alpha = show ? 1f : 0f;
        }

        static void Rows(OptionsScreen os)
        {
            var bg = os.transform.Find("Background");
            var content = bg != null ? bg.Find("Panel/Body/OptionsContainer/Viewport/Content") : null;
            if (content == null) return;

            var vlg = content.GetComponent<VerticalLayoutGroup>();
            if (vlg != null)
            {
                // The right padding takes up what the rows leave of the width, so the rows
                // keep their set width from the left.
                var rt = (RectTransform)content.parent;
                // Example: a 1200 wide viewport with left padding 40 gives right padding 1200 -
                // 940 - 40 = 220; a viewport narrower than 980 gives 0 rather than a negative
                // padding.
                var padRight = Mathf.Max(0, Mathf.RoundToInt(rt.rect.width - RowW - vlg.padding.left));
                // Written and rebuilt only on change, since Rows runs up to three times per
                // opening or tab change.
                if (vlg.padding.right != padRight) { vlg.padding.right = padRight; LayoutRebuilder.MarkLayoutForRebuild((RectTransform)content); }
            }

            foreach (Transform row in content)
            {
                var container = row.Find("Container");
                if (container == null) continue;
                var hlg = container.GetComponent<HorizontalLayoutGroup>();
                if (hlg == null) continue;

                // Without forced expansion the spare width is left at the end of the row rather
                // than spread over the children, so titles and controls keep their set widths.
                hlg.childForceExpandWidth = false;
                hlg.childAlignment = TextAnchor.MiddleLeft;
                hlg.spacing = Gap;

                // The label of a row gets the same width in every tab.
                var title = container.Find("Title");
                if (title == null || container.childCount == 0) continue;
                var le = title.GetComponent<LayoutElement>() ?? title.gameObject.AddComponent<LayoutElement>();
                le.preferredWidth = le.minWidth = TitleW;
                le.flexibleWidth = 0f;
                // When the layout group does not size its children the layout element has no
                // effect, so the title's rect is sized directly.
                if (!hlg.childControlWidth) ((RectTransform)title).SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, TitleW);

                // A control holding a slider gets a set width too.
                foreach (Transform child in container)
                {
                    if (child == title) continue;
                    // Inactive sliders count too, so a control whose slider is hidden is still
                    // sized.
                    var sl = child.GetComponentInChildren<Slider>(true);
                    if (sl == null) continue;
                    var size = child.GetComponent<LayoutElement>() ?? child.gameObject.AddComponent<LayoutElement>();
                    size.preferredWidth = size.minWidth = SliderW;
                    size.flexibleWidth = 0f;
                    ((RectTransform)child).SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, SliderW);
                    // When the slider sits deeper than the row's child it is widened as well, to
                    // fill the 400 wide control.
                    if (sl.transform != child)
                        ((RectTransform)sl.transform).SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, SliderW);
                }
                // Marking the container applies the new sizes at the next layout pass.
                LayoutRebuilder.MarkLayoutForRebuild((RectTransform)container);
            }
        }
    }

    /// <summary>
    /// Empty marker: its presence on the panel records that Frame has already resized and moved it.
    /// </summary>
    class OptionsPlaced : MonoBehaviour { }

    // The relay round the back label: the outline follows the pointer over the whole of the
    // control, since nothing else here carries the hover.
    class BackButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        internal Image outline;
        /// <summary>
        /// Set by the pointer events and applied to the outline in LateUpdate.
        /// </summary>
        bool hover;
        public void OnPointerEnter(PointerEventData e) { hover = true; }
        public void OnPointerExit(PointerEventData e) { hover = false; }
        /// <summary>
        /// Clearing hover on disable means the outline starts hidden when the screen opens again,
        /// even if the pointer left while it was closed.
        /// </summary>
        void OnDisable() { hover = false; }
        void LateUpdate()
        {
            // Written only on change, once per frame after the pointer events.
            if (outline != null && outline.enabled != hover) outline.enabled = hover;
        }
    }
}
