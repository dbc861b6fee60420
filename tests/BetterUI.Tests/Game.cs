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

        /// <summary>A second session on the same config folder, with one section switched off in the file.</summary>
        public Game Off(string section)
        {
            var cfg = File.ReadAllText(CfgPath);
            int at = cfg.IndexOf("Enabled = true", cfg.IndexOf($"[{section}]"));
            File.WriteAllText(CfgPath, cfg.Remove(at, 14).Insert(at, "Enabled = false"));
            return new Game(Config);
        }
    }
}
