/*
 * Keeps the game's run cards and adds a small bin tab under the selected one, through a Harmony
 * hook on the run screen's Select. Only the selected card has a tab; clicking it deletes that run
 * through the screen's own DeleteRun, which also takes the card away.
 */
using System;
using PerfectRandom.Sulfur.Core.UI;
using UnityEngine;
using UnityEngine.UI;
using LorbeRa.Common;
using Object = UnityEngine.Object;

namespace LorbeRa.BetterUI
{
    internal static class Runs
    {
        const string Name = "BetterUI_Bin";

        internal static void Apply()
        {
            ModPlugin.Patch(typeof(Runs), typeof(RunSelectScreen), "Select", null, null, "Select_Postfix", null);
        }

        static void Select_Postfix(RunSelectScreen __instance, RunCard card)
        {
            try { Bin(__instance, card); }
            catch (Exception e) { ModPlugin.WarnOnce("Runs", e); }
        }

        static void Bin(RunSelectScreen screen, RunCard card)
        {
            // The tab of an earlier selection goes; the selected card keeps the one it has.
            foreach (Transform other in card.transform.parent)
            {
                var tab = other.Find(Name);
                if (tab != null && other != card.transform) Object.Destroy(tab.gameObject);
            }
            if (card.transform.Find(Name) != null) return;

            var rt = Kit.Rect(Name, card.transform);
            // Hangs just below the card's bottom edge, in its middle.
            Kit.Place(rt, new Vector2(.5f, 0f), new Vector2(0f, -4f), new Vector2(72f, 44f), new Vector2(.5f, 1f));
            var hit = Kit.Box(rt, "Background", Kit.Dark, true);
            Kit.Fill(hit.rectTransform);
            Kit.Fill(Kit.Frame(rt, "Frame", Kit.Amber).rectTransform);
            var icon = Kit.Img(rt, "Icon", Kit.Sprite("Icon_Bin"), Kit.Amber);
            Kit.Place(icon.rectTransform, new Vector2(.5f, .5f), Vector2.zero, new Vector2(28f, 28f));

            var button = rt.gameObject.AddComponent<Button>();
            button.targetGraphic = hit;
            button.onClick.AddListener(() => screen.DeleteRun(card));
        }
    }
}
