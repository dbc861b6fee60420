/*
 * The base of the mod's plugins: one Harmony instance per plugin, patches by method name with the
 * failures logged instead of thrown, and logging that says a given thing only once.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;

namespace LorbeRa.Common
{
    public abstract class ModPlugin : BaseUnityPlugin
    {
        static Harmony harmony;
        static ManualLogSource log;
        static readonly HashSet<string> said = new HashSet<string>();

        protected ManualLogSource Log => Logger;

        protected void Init(string id)
        {
            harmony = new Harmony(id);
            log = Logger;
        }

        /// <summary>
        /// Patches target's method with the named static methods of hooks. With args the method is
        /// the overload of those parameter types; without, the only one of that name.
        /// </summary>
        public static void Patch(Type hooks, Type target, string method, Type[] args = null,
            string prefix = null, string postfix = null, string transpiler = null)
        {
            var key = target.Name + "." + method;
            try
            {
                var original = AccessTools.Method(target, method, args);
                if (original == null) throw new MissingMethodException(target.FullName, method);
                harmony.Patch(original, Hook(hooks, prefix), Hook(hooks, postfix), Hook(hooks, transpiler));
            }
            catch (Exception e) { WarnOnce(key, e); }
        }

        static HarmonyMethod Hook(Type hooks, string name)
        {
            if (name == null) return null;
            var m = AccessTools.Method(hooks, name);
            if (m == null) throw new MissingMethodException(hooks.FullName, name);
            return new HarmonyMethod(m);
        }

        public static void WarnOnce(string key, Exception e)
        {
            if (said.Add("warn " + key)) log?.LogWarning($"{key}: {e}");
        }

        public static void InfoOnce(string key, string text)
        {
            if (said.Add("info " + key)) log?.LogInfo(text);
        }
    }
}
