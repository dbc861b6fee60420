/*
 * Runs: its patches come with the stand-in game's screen for it.
 */
namespace LorbeRa.BetterUI
{
    internal static class Runs
    {
        internal static void Apply() { }
    }
}
