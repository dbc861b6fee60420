using System;
using System.IO;
using Host;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BetterUI.Tests
{
    /// <summary>A host session on the example world, with its own config folder.</summary>
    public class Game
    {
        public readonly StringWriter Out = new StringWriter();
        public readonly string Config;
        public Session S;

        public Game(string config = null, string world = null)
        {
            Config = config ?? Path.Combine(Path.GetTempPath(), "betterui-" + Guid.NewGuid().ToString("N"));
            S = new Session(Config, world ?? File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "world.json")), Out);
        }

        public Game Do(params string[] lines)
        {
            foreach (var l in lines) S.Exec(l);
            return this;
        }

        public string CfgPath => Path.Combine(Config, "local.sulfur.betterui.cfg");
    }
}
