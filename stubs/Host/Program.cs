// The host program, a stand-in for BepInEx and the game: it loads the plugin as BepInEx would, builds the game's
// screens from a world file, and then opens and acts on them through the game's own methods, one typed command a line.
using System;
using System.IO;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var config = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "BepInEx", "config");
            var world = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "world.json");
            var session = new Session(config, File.ReadAllText(world), Console.Out);
            string line;
            while ((line = Console.ReadLine()) != null)
                if (!session.Exec(line)) break;
            return 0;
        }
    }
}
