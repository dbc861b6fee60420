// Stand-in for the game's own assemblies: the inventory with its bag, quest tab and item description, and the
// options screen. Each screen builds its own children, as the game's prefabs would hold them.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using PerfectRandom.Sulfur.Core.Items;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace PerfectRandom.Sulfur.Core.UI
{
    /// <summary>The pieces the screens are built of.</summary>
    public static class Prefab
    {
        public static RectTransform Rect(string name, Transform parent, float w = 100, float h = 100)
        {
            // In Unity a GameObject made from a name alone has a plain Transform, not a
            // RectTransform, so this cast would throw there.
            var rt = (RectTransform)new GameObject(name).transform;
            rt.SetParent(parent, false);
            rt.sizeDelta = new Vector2(w, h);
            return rt;
        }

        public static RectTransform Stretch(string name, Transform parent)
        {
            var rt = Rect(name, parent, 0, 0);
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            return rt;
        }

        public static TextMeshProUGUI Text(Transform parent, string name, string text, float size = 24)
        {
            var t = Rect(name, parent, 200, size * 1.2f).gameObject.AddComponent<TextMeshProUGUI>();
            t.text = text;
            t.fontSize = size;
            t.font = Resources.FindObjectsOfTypeAll<TMP_FontAsset>().FirstOrDefault();
            return t;
        }

        public static Image Image(Transform parent, string name, Sprite sprite = null, float w = 100, float h = 100)
        {
            var i = Rect(name, parent, w, h).gameObject.AddComponent<Image>();
            i.sprite = sprite;
            return i;
        }

        public static Button Button(Transform parent, string name, string label, float w = 200, float h = 50)
        {
            var b = Image(parent, name, null, w, h).gameObject.AddComponent<Button>();
            Text(b.transform, "Text", label);
            return b;
        }

        /// <summary>A loaded sprite of that name.</summary>
        public static Sprite Sprite(string name) => Resources.FindObjectsOfTypeAll<Sprite>().FirstOrDefault(s => s.name == name);
    }

    public class UIManager : StaticInstance<UIManager>
    {
        public InventoryUI InventoryUI;
    }

    public class InventoryUI : MonoBehaviour
    {
        public ItemGrid PlayerBackpackGrid;
        public ItemDescription.ItemDescription itemDescription;
        public InventoryInfoTab infoTab;

        public static InventoryUI Create(Transform parent)
        {
            var rt = Prefab.Stretch("InventoryUI", parent);
            var ui = rt.gameObject.AddComponent<InventoryUI>();
            var bag = Prefab.Rect("PlayerBackpackGrid", rt, 560, 640);
            bag.anchoredPosition = new Vector2(-500, 40);
            ui.PlayerBackpackGrid = bag.gameObject.AddComponent<ItemGrid>();
            ui.itemDescription = ItemDescription.ItemDescription.Create(rt);
            ui.infoTab = InventoryInfoTab.Create(rt);
            rt.gameObject.SetActive(false);
            return ui;
        }

        /// <summary>Opens the inventory on its quest tab, which lists the quests again.</summary>
        public void OpenQuests()
        {
            gameObject.SetActive(true);
            infoTab.gameObject.SetActive(true);
            infoTab.PopulateQuestList();
        }
    }

    /// <summary>The bag: how many of each item it holds.</summary>
    public class ItemGrid : MonoBehaviour
    {
        Dictionary<ItemId, int> items = new Dictionary<ItemId, int>();

        public int ItemCount(ItemId id) => items.TryGetValue(id, out var n) ? n : 0;
        public IEnumerable<KeyValuePair<ItemId, int>> Contents => items.Where(kv => kv.Value > 0);
        public void Add(ItemId id, int count) => items[id] = ItemCount(id) + count;
        public bool Remove(ItemId id, int count)
        {
            if (ItemCount(id) < count) return false;
            items[id] -= count;
            return true;
        }
    }

    public class InventoryInfoTab : MonoBehaviour
    {
        const int Columns = 2;
        Transform questGrid;
        QuestTrackerNode[,] questNavigation;

        internal static InventoryInfoTab Create(Transform parent)
        {
            var rt = Prefab.Rect("InventoryInfoTab", parent, 900, 700);
            rt.anchoredPosition = new Vector2(400, 0);
            var tab = rt.gameObject.AddComponent<InventoryInfoTab>();
            var header = Prefab.Text(rt, "Header", "Quests", 30);
            header.color = new Color(.93f, .65f, .25f);
            var grid = Prefab.Rect("QuestGrid", rt, 900, 600);
            var layout = grid.gameObject.AddComponent<GridLayoutGroup>();
            layout.cellSize = new Vector2(420, 100);
            layout.spacing = new Vector2(10, 10);
            layout.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
            layout.constraintCount = Columns;
            tab.questGrid = grid;
            return tab;
        }

        /// <summary>One card per running quest, in the save's order, and the navigation table to match.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PopulateQuestList()
        {
            foreach (Transform c in questGrid) Object.Destroy(c.gameObject);
            var nodes = new List<QuestTrackerNode>();
            foreach (var quest in SulfurSaveState.active.QUESTGIVER_CURRENT_QUEST)
                foreach (var req in quest.Value.list)
                    nodes.Add(QuestTrackerNode.Create(questGrid, quest.Key, req));
            questNavigation = new QuestTrackerNode[Columns, Mathf.Max(1, Mathf.CeilToInt(nodes.Count / (float)Columns))];
            for (int i = 0; i < nodes.Count; i++)
            {
                questNavigation[i % Columns, i / Columns] = nodes[i];
                nodes[i].RegisterNavigationGridPosition(new Vector2Int(i % Columns, i / Columns));
            }
            LayoutRebuilder.ForceRebuildLayoutImmediate((RectTransform)questGrid);
        }
    }

    public class QuestTrackerNode : MonoBehaviour
    {
        ItemDefinition requirementItem;
        TextMeshProUGUI amountText, rewardText;
        Image characterPortrait, questItemImage, selectedGraphic;
        public Vector2Int navigationPosition;

        public void RegisterNavigationGridPosition(Vector2Int position) => navigationPosition = position;

        internal static QuestTrackerNode Create(Transform grid, string giver, QuestRequirement req)
        {
            var rt = Prefab.Rect("QuestTrackerNode", grid);
            var node = rt.gameObject.AddComponent<QuestTrackerNode>();
            node.requirementItem = AssetAccess.GetAsset(req.ItemId);
            Prefab.Image(rt, "Line", null, 400, 2);
            var row = Prefab.Rect("Horisontal", rt, 420, 100);
            row.gameObject.AddComponent<HorizontalLayoutGroup>().spacing = 10;
            node.characterPortrait = Prefab.Image(row, "Portrait", Prefab.Sprite(giver), 80, 80);
            node.questItemImage = Prefab.Image(row, "Item", node.requirementItem?.artwork, 80, 80);
            node.amountText = Prefab.Text(row, "Amount", req.quantity.ToString());
            node.rewardText = Prefab.Text(row, "Reward", Mathf.RoundToInt(req.stampRewardPerItem * req.quantity).ToString());
            Prefab.Image(row, "Stamp", null, 30, 30);
            node.selectedGraphic = Prefab.Image(rt, "Selected");
            node.selectedGraphic.gameObject.SetActive(false);
            return node;
        }
    }

    public class OptionsCategory
    {
        public string name;
        public List<(string title, bool slider)> rows = new List<(string, bool)>();
    }

    public class OptionsScreenCategory : MonoBehaviour
    {
        Image background;

        internal static OptionsScreenCategory Create(Transform menu, string name, System.Action select)
        {
            var b = Prefab.Button(menu, name, name, 180, 50);
            var cat = b.gameObject.AddComponent<OptionsScreenCategory>();
            cat.background = b.GetComponent<Image>();
            cat.background.sprite = Prefab.Sprite("menubox_0");
            cat.background.type = Image.Type.Sliced;
            b.onClick.AddListener(() => select());
            return cat;
        }
    }

    public class OptionsScreen : MonoBehaviour
    {
        public List<OptionsCategory> categories = new List<OptionsCategory>();
        public int category;
        Transform content;

        public static OptionsScreen Create(Transform parent, List<OptionsCategory> categories)
        {
            var rt = Prefab.Stretch("OptionsScreen", parent);
            var screen = rt.gameObject.AddComponent<OptionsScreen>();
            screen.categories = categories;
            var bg = Prefab.Stretch("Background", rt);
            bg.gameObject.AddComponent<Image>().color = new Color(0, 0, 0, .5f);
            var panel = Prefab.Rect("Panel", bg, 1300, 800);
            var body = Prefab.Stretch("Body", panel);
            var menu = Prefab.Rect("OptionsCategoryMenu", body, 1300, 60);
            menu.anchorMin = menu.anchorMax = menu.pivot = new Vector2(.5f, 1);
            var tabs = menu.gameObject.AddComponent<HorizontalLayoutGroup>();
            tabs.childForceExpandWidth = false;
            for (int i = 0; i < categories.Count; i++)
            {
                var index = i;
                OptionsScreenCategory.Create(menu, categories[i].name, () => screen.SetCategory(index));
            }
            var container = Prefab.Stretch("OptionsContainer", body);
            container.offsetMax = new Vector2(0, -80);
            var viewport = Prefab.Stretch("Viewport", container);
            var content = Prefab.Rect("Content", viewport, 0, 0);
            content.anchorMin = new Vector2(0, 1);
            content.anchorMax = Vector2.one;
            content.pivot = new Vector2(.5f, 1);
            var rows = content.gameObject.AddComponent<VerticalLayoutGroup>();
            rows.padding = new RectOffset(40, 40, 10, 10);
            rows.spacing = 8;
            rows.childForceExpandHeight = false;
            content.gameObject.AddComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            screen.content = content;
            rt.gameObject.SetActive(false);
            return screen;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Show()
        {
            gameObject.SetActive(true);
            SetCategory(category);
        }

        /// <summary>Changes tab and builds that tab's rows: a title and a control, some of them sliders.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetCategory(int index)
        {
            category = index;
            foreach (Transform row in content) Object.Destroy(row.gameObject);
            if (index < 0 || index >= categories.Count) return;
            foreach (var (title, slider) in categories[index].rows)
            {
                var row = Prefab.Rect("Row", content, 1200, 60);
                var container = Prefab.Stretch("Container", row);
                var line = container.gameObject.AddComponent<HorizontalLayoutGroup>();
                line.childControlHeight = false;
                Prefab.Text(container, "Title", title, 24);
                var control = Prefab.Rect(slider ? "SliderControl" : "Toggle", container, 240, 40);
                if (slider) Prefab.Rect("Slider", control, 240, 20).gameObject.AddComponent<Slider>();
                else control.gameObject.AddComponent<Button>();
            }
            LayoutRebuilder.ForceRebuildLayoutImmediate((RectTransform)content);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Hide() => Hide(false);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Hide(bool instant) => gameObject.SetActive(false);

        public void HandleCancel() => Hide();
    }
}

namespace PerfectRandom.Sulfur.Core.UI.ItemDescription
{
    /// <summary>The item card of the inventory: an attribute line per attribute, a description line and a flavour line.</summary>
    public class ItemDescription : MonoBehaviour
    {
        public bool isPrimary = true;
        List<ItemAttributeLine> attributesInUse = new List<ItemAttributeLine>();
        List<ItemDescriptionText> descriptionTextInUse = new List<ItemDescriptionText>();
        ItemDescriptionText flavorText;

        internal static ItemDescription Create(Transform parent)
        {
            var rt = Prefab.Rect("ItemDescription", parent, 400, 500);
            rt.gameObject.AddComponent<VerticalLayoutGroup>();
            var d = rt.gameObject.AddComponent<ItemDescription>();
            d.flavorText = ItemDescriptionText.Create(rt, "Flavor", "");
            return d;
        }

        public void Setup(ItemDefinition item)
        {
            ClearDescription();
            foreach (var kv in item.attributes)
            {
                var line = Prefab.Rect("Attribute", transform, 400, 30).gameObject.AddComponent<ItemAttributeLine>();
                line.Set(kv.Key, kv.Value);
                attributesInUse.Add(line);
            }
            if (!string.IsNullOrEmpty(item.description)) descriptionTextInUse.Add(ItemDescriptionText.Create(transform, "Description", item.description));
            flavorText.textComp.text = item.flavorText ?? "";
            flavorText.gameObject.SetActive(!string.IsNullOrEmpty(item.flavorText));
            flavorText.transform.SetAsLastSibling();
        }

        void ClearDescription()
        {
            foreach (var a in attributesInUse) if (a) Object.Destroy(a.gameObject);
            foreach (var t in descriptionTextInUse) if (t) Object.Destroy(t.gameObject);
            attributesInUse.Clear();
            descriptionTextInUse.Clear();
            flavorText.textComp.text = "";
        }
    }

    public class ItemAttributeLine : MonoBehaviour
    {
        TextMeshProUGUI keyText, valueText;

        internal void Set(string key, string value)
        {
            keyText = Prefab.Text(transform, "Key", key);
            valueText = Prefab.Text(transform, "Value", value);
            valueText.gameObject.SetActive(!string.IsNullOrEmpty(value));
        }
    }

    public class ItemDescriptionText : MonoBehaviour
    {
        public TextMeshProUGUI textComp;

        internal static ItemDescriptionText Create(Transform parent, string name, string text)
        {
            var t = Prefab.Rect(name, parent, 400, 30).gameObject.AddComponent<ItemDescriptionText>();
            t.textComp = Prefab.Text(t.transform, "Text", text);
            return t;
        }
    }
}
