/*
 * SkipIntro: its patches come with the stand-in game's screen for it.
 */
namespace LorbeRa.BetterUI
{
    internal static class SkipIntro
    {
        internal static void Apply() { }
    }
}
