/*
 * The components that keep the recipe panel and the choice box current from frame to frame.
 */
using UnityEngine;

namespace LorbeRa.BetterUI
{
    /// <summary>On the recipe panel: Tick keeps its place and contents current while a station is open.</summary>
    internal class RecipesWatcher : MonoBehaviour
    {
        void Update() => Recipes.Tick();
    }

    /// <summary>On the choice box: sizes it each frame while it is the box Talk last built.</summary>
    internal class TalkWatcher : MonoBehaviour
    {
        void LateUpdate()
        {
            if (Talk.current == transform) Talk.Size();
        }
    }
}
