/*
 * On load, binds one on/off setting for each reworked screen and applies the patches of every
 * screen that is switched on, then the startup patch.
 */
using BepInEx;
using BepInEx.Configuration;
using LorbeRa.Common;

namespace LorbeRa.BetterUI
{
    [BepInPlugin("local.sulfur.betterui", "Makeover", "1.0.0")]
    public class Plugin : ModPlugin
    {
        /// <summary>
        /// The values read in Awake decide what gets patched.
        /// </summary>
        internal static ConfigEntry<bool> MenuOn, RunsOn, TalkOn, QuestsOn, RecipesOn, OptionsOn, StartupOn;

        private void Awake()
        {
            // Same id as in the BepInPlugin attribute.
            Init("local.sulfur.betterui");
            MenuOn = Config.Bind("1. Main menu", "Enabled", true,
                "Continue your last run straight from the main menu, with a picture of where you are.");
            RunsOn = Config.Bind("2. Runs", "Enabled", true,
                "The game's run cards, with a small bin tab under the run you select.");
            TalkOn = Config.Bind("3. Talking", "Enabled", true,
                "Your replies on the left, the actions (trade, repair, quest...) on the right of the same box, Leave always at the bottom.");
            QuestsOn = Config.Bind("4. Quests", "Enabled", true,
                "Quests in the inventory are small tiles: the person on top of the item, filling up as you collect it.");
            RecipesOn = Config.Bind("5. Recipes", "Enabled", true,
                "Cooking shows the recipes you know as tiles, the dish's card, and cooks straight from your bag.");
            OptionsOn = Config.Bind("6. Options screen", "Enabled", true,
                "The Options screen centered, with the same columns in every tab and nothing showing through behind it.");
            StartupOn = Config.Bind("7. Startup", "Enabled", true,
                "Skips the intro when the game starts; the SULFUR logo shows while the main menu loads.");
            // Each flag is read once, here: a screen switched off is not patched for the rest of
            // the session, and switching it on takes effect at the next start.
            if (MenuOn.Value) MainMenu.Apply();
            if (RunsOn.Value) Runs.Apply();
            if (TalkOn.Value) Talk.Apply();
            if (QuestsOn.Value) Quests.Apply();
            if (RecipesOn.Value) Recipes.Apply();
            if (OptionsOn.Value) Options.Apply();
            if (StartupOn.Value) SkipIntro.Apply();
            Log.LogInfo("Makeover loaded.");
        }
    }
}
