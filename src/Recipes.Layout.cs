/*
 * Holds the layout constants and the static state shared by the panel's building, logic and button
 * handlers.
 */
using HarmonyLib;
using PerfectRandom.Sulfur.Core;
using PerfectRandom.Sulfur.Core.Items;
using PerfectRandom.Sulfur.Core.UI.ItemDescription;
using PerfectRandom.Sulfur.Gameplay;
using LorbeRa.Common;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LorbeRa.BetterUI
{
    internal static partial class Recipes
    {
        /// <summary>
        /// Tile sizes the recipe tiles and the card picture, and is also the gap Place leaves right
        /// of the backpack.
        /// </summary>
        const float Tile = 64f;
        const float Gap = 8f;
        const float CardW = 360f;
        /// <summary>
        /// LowH is the height of the card and cooking strip along the panel's bottom.
        /// </summary>
        const float LowH = 236f;
        const float Side = 24f;
        const float Cell = 56f;

        static CraftingStation station;
        static RectTransform panel, tiles, ingRow, cardPic, cardBox;
        static TextMeshProUGUI switchText, amountText, cardTitle, cardText;
        static Image cardImage;
        static Button prevBtn, nextBtn, cook, minus, plus;
        static ItemDescription reader;
        static RecipeListItemVariant cooker;
        static Transform hidden;
        /// <summary>
        /// chosen is the selected item; variant indexes Variants() as Show drew them in drawn, and
        /// is wrapped by Show; amount is kept at least 1.
        /// </summary>
        static ItemId chosen;
        static ItemId cardShown;
        static int variant;
        static int amount = 1;
        static float nextCheck;
    }
}
