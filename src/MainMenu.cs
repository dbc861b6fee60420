/*
 * Adds a Continue control to the game's main menu each time it shows, through a Harmony hook on
 * Show: a picture of the place the last saved run is in, with the place's name. Clicking it loads
 * that run through the game's own loading. With no saved run there is no control.
 */
using System;
using PerfectRandom.Sulfur.Core;
using PerfectRandom.Sulfur.Core.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using LorbeRa.Common;
using Object = UnityEngine.Object;

namespace LorbeRa.BetterUI
{
    internal static class MainMenu
    {
        const string Name = "BetterUI_Continue";

        internal static void Apply()
        {
            ModPlugin.Patch(typeof(MainMenu), typeof(MainMenuScreen), "Show", null, null, "Show_Postfix", null);
        }

        static void Show_Postfix(MainMenuScreen __instance)
        {
            try { Continue(__instance.transform); }
            catch (Exception e) { ModPlugin.WarnOnce("MainMenu", e); }
        }

        // Built anew on every show, so it always stands for the run saved last.
        static void Continue(Transform menu)
        {
            var old = menu.Find(Name);
            if (old != null) Object.Destroy(old.gameObject);
            var run = SaveSystem.LastRun;
            if (run == null) return;

            var rt = Kit.Rect(Name, menu);
            // Bottom left, clear of the game's buttons in the middle.
            Kit.Place(rt, Vector2.zero, new Vector2(120f, 120f), new Vector2(480f, 330f), Vector2.zero);
            var hit = Kit.Box(rt, "Background", Kit.Dark, true);
            Kit.Fill(hit.rectTransform);
            var picture = Kit.Img(rt, "Picture", run.placePicture, Color.white);
            Kit.Place(picture.rectTransform, new Vector2(.5f, 1f), new Vector2(0f, -10f), new Vector2(460f, 230f), new Vector2(.5f, 1f));
            Kit.Fill(Kit.Frame(rt, "Frame", Kit.Amber, 2f).rectTransform);
            var title = Kit.Text(rt, "Label", "Continue", "Merriweather-Regular SDF", 30f, Kit.Amber, TextAlignmentOptions.Left);
            Kit.Place(title.rectTransform, Vector2.zero, new Vector2(20f, 45f), new Vector2(440f, 40f), Vector2.zero);
            var place = Kit.Text(rt, "Place", run.place, "Fredoka-SemiBold SDF", 22f, Kit.Gold, TextAlignmentOptions.Left);
            Kit.Place(place.rectTransform, Vector2.zero, new Vector2(20f, 12f), new Vector2(440f, 30f), Vector2.zero);

            var button = rt.gameObject.AddComponent<Button>();
            button.targetGraphic = hit;
            button.onClick.AddListener(() => SaveSystem.LoadRun(run));
        }
    }
}
