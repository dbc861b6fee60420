/*
 * MainMenu: its patches come with the stand-in game's screen for it.
 */
namespace LorbeRa.BetterUI
{
    internal static class MainMenu
    {
        internal static void Apply() { }
    }
}
