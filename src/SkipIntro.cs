/*
 * Skips the intro when the game starts, through a Harmony prefix on the boot's StartGame: the
 * main menu loads straight away, and the game's logo shows over the screen until the load is
 * done, then goes. Should anything fail before the load is started, the game's own start runs.
 */
using System;
using System.Collections;
using PerfectRandom.Sulfur.Core;
using UnityEngine;
using LorbeRa.Common;
using Object = UnityEngine.Object;

namespace LorbeRa.BetterUI
{
    internal static class SkipIntro
    {
        internal static void Apply()
        {
            ModPlugin.Patch(typeof(SkipIntro), typeof(GameBoot), "StartGame", null, "Start_Prefix", null, null);
        }

        static bool Start_Prefix(GameBoot __instance)
        {
            try
            {
                var logo = Kit.Box(__instance.transform, "BetterUI_Logo", Color.black);
                Kit.Fill(logo.rectTransform);
                var art = Kit.Img(logo.transform, "Art", Kit.Sprite("Logo"), Color.white);
                Kit.Place(art.rectTransform, new Vector2(.5f, .5f), Vector2.zero, new Vector2(900f, 300f));
                __instance.StartCoroutine(Load(__instance, logo.gameObject));
                return false;
            }
            catch (Exception e) { ModPlugin.WarnOnce("SkipIntro", e); return true; }
        }

        // Steps the game's own load as part of this routine, so the logo goes on the frame the
        // main menu is ready.
        static IEnumerator Load(GameBoot boot, GameObject logo)
        {
            var load = boot.LoadMainMenu();
            while (load.MoveNext()) yield return load.Current;
            Object.Destroy(logo);
        }
    }
}
