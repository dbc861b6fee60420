// Stand-in for the game's own assemblies: the crafting station window with its stock recipe list, and the
// recipe widget that cooks from the bag.
using System.Linq;
using System.Runtime.CompilerServices;
using PerfectRandom.Sulfur.Core;
using PerfectRandom.Sulfur.Core.Items;
using PerfectRandom.Sulfur.Core.UI;
using PerfectRandom.Sulfur.Core.UI.Inventory;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace PerfectRandom.Sulfur.Core.UI.Inventory
{
    /// <summary>The station's item column: one recipe widget per known recipe of the station's kind.</summary>
    public class CraftInventory : MonoBehaviour
    {
        public GameObject RecipeListItemVariant;

        internal void Fill(Gameplay.CraftingStation station, bool cooking)
        {
            foreach (Transform c in transform) Object.Destroy(c.gameObject);
            if (!cooking) return;
            foreach (var r in StaticInstance<AsyncAssetLoading>.Instance.recipeDatabase.cookingRecipes.Where(r => r.IsLearned))
            {
                var copy = Object.Instantiate(RecipeListItemVariant, transform);
                copy.SetActive(true);
                copy.GetComponent<Gameplay.RecipeListItemVariant>().SetToRecipe(r, station);
            }
            LayoutRebuilder.ForceRebuildLayoutImmediate((RectTransform)transform);
        }
    }
}

namespace PerfectRandom.Sulfur.Gameplay
{
    public enum CraftingType { Workbench, CookingStation }

    public class CraftingStation : MonoBehaviour
    {
        public ItemGrid Grid;
        CraftingType craftingType;
        CraftInventory craftInventory;
        RectTransform buttonContainer;
        Button craftConfirmButton;
        internal RecipeListItemVariant selected;

        /// <summary>The station's window, closed; the widget prefab is held outside the scene, inactive.</summary>
        public static CraftingStation Create(Transform canvas, string name, CraftingType type)
        {
            var rt = Prefab.Stretch(name, canvas);
            var station = rt.gameObject.AddComponent<CraftingStation>();
            station.craftingType = type;
            var list = Prefab.Rect("CraftInventory", rt, 400, 600);
            list.anchoredPosition = new Vector2(300, 0);
            list.gameObject.AddComponent<VerticalLayoutGroup>().childForceExpandHeight = false;
            station.craftInventory = list.gameObject.AddComponent<CraftInventory>();
            var prefab = Prefab.Button(null, "RecipeListItemVariant", "", 400, 60);
            prefab.gameObject.AddComponent<RecipeListItemVariant>();
            prefab.gameObject.SetActive(false);
            station.craftInventory.RecipeListItemVariant = prefab.gameObject;
            var grid = Prefab.Rect("Grid", rt, 200, 200);
            grid.anchoredPosition = new Vector2(650, 0);
            station.Grid = grid.gameObject.AddComponent<ItemGrid>();
            station.buttonContainer = Prefab.Rect("Buttons", rt, 400, 60);
            station.buttonContainer.anchoredPosition = new Vector2(300, -360);
            station.craftConfirmButton = Prefab.Button(station.buttonContainer, "Confirm", "Craft");
            station.craftConfirmButton.onClick.AddListener(() => { if (station.selected) station.selected.TryCook(); });
            rt.gameObject.SetActive(false);
            return station;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UIOnEnter()
        {
            gameObject.SetActive(true);
            selected = null;
            craftInventory.Fill(this, craftingType == CraftingType.CookingStation);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UIOnExit() => gameObject.SetActive(false);
    }

    /// <summary>One recipe of the stock list: selecting it readies it for the station's confirm button.</summary>
    public class RecipeListItemVariant : MonoBehaviour
    {
        RecipeData recipe;
        CraftingStation station;
        bool canCook;

        static ItemGrid Bag => StaticInstance<UIManager>.Instance.InventoryUI.PlayerBackpackGrid;

        public void SetToRecipe(RecipeData data, CraftingStation craftingStation)
        {
            recipe = data;
            station = craftingStation;
            var label = GetComponentInChildren<TextMeshProUGUI>(true);
            if (label != null) label.text = data.name;
            var button = GetComponent<Button>();
            if (button != null)
            {
                button.onClick = new Button.ButtonClickedEvent();
                button.onClick.AddListener(() => station.selected = this);
            }
            UpdateCanCook();
        }

        public void UpdateCanCook() =>
            canCook = recipe != null && Bag != null && recipe.itemsNeeded.All(n => Bag.ItemCount(n.item) >= n.quantity);

        /// <summary>Takes each ingredient from the bag and puts the dish in it, when the bag holds enough.</summary>
        public bool TryCook()
        {
            if (!canCook) return false;
            foreach (var n in recipe.itemsNeeded) Bag.Remove(n.item, n.quantity);
            Bag.Add(recipe.createsItem, recipe.quantityCreated);
            UpdateCanCook();
            return true;
        }
    }
}
