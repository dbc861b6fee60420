// The host program's session, a stand-in for BepInEx and the game: it loads the plugin, builds the game's screens
// from the world file, and runs the typed commands on them. The tests drive the same class.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using BepInEx;
using PerfectRandom.Sulfur.Core;
using PerfectRandom.Sulfur.Core.Items;
using PerfectRandom.Sulfur.Core.UI;
using PerfectRandom.Sulfur.Core.Units;
using PerfectRandom.Sulfur.Gameplay;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Host
{
    public class Session
    {
        public readonly Transform Canvas;
        public readonly InventoryUI Inventory;
        public readonly DialogController Dialog;
        public readonly OptionsScreen Options;
        public readonly MultipleChoiceRequest Hub;
        public readonly MainMenuScreen Menu;
        public readonly RunSelectScreen RunSelect;
        public readonly GameBoot Boot;
        readonly Speakable npc;
        readonly Dictionary<string, CraftingStation> stations = new Dictionary<string, CraftingStation>();
        readonly Dictionary<string, ItemDefinition> items = new Dictionary<string, ItemDefinition>();
        readonly TextWriter output;
        CraftingStation open;

        public Session(string configDir, string worldJson, TextWriter output)
        {
            this.output = output;
            Console.SetOut(output);
            var world = JsonSerializer.Deserialize<World>(worldJson, new JsonSerializerOptions { IncludeFields = true, PropertyNameCaseInsensitive = true });
            Engine.Reset();
            new HarmonyLib.Harmony("host").UnpatchAll();

            // BepInEx's part: the plugin on a game object of its own, with its config file in the folder given.
            Paths.ConfigPath = configDir;
            // In BepInEx's chainloader the plugin is added only after its BepInPlugin attribute,
            // dependencies and process filters are checked, and the manager object is kept across
            // scene loads with DontDestroyOnLoad. Here the plugin is added straight away, with
            // none of those checks, and the object is not kept.
            new GameObject("BepInEx_Manager").AddComponent<LorbeRa.BetterUI.Plugin>();

            // The game's part: its assets, then its screens.
            foreach (var font in new[] { "Merriweather-Regular SDF", "Fredoka-SemiBold SDF" }) new TMP_FontAsset { name = font };
            foreach (var sprite in new[] { "menubox_0", "BorderSlicedNarrow", "Currency_Stamp" }) Blank(sprite);
            var canvas = Prefab.Rect("Canvas", null, 1920, 1080);
            canvas.gameObject.AddComponent<Canvas>();
            Canvas = canvas;
            var game = new GameObject("Game");
            game.AddComponent<UIManager>();
            game.AddComponent<AsyncAssetLoading>().recipeDatabase = new RecipeDatabase();
            foreach (var i in world.items)
                items[i.name] = new ItemDefinition
                {
                    name = i.name, id = new ItemId(i.id), LocalizedDisplayName = i.name, artwork = Blank(i.name),
                    description = i.description, flavorText = i.flavor, attributes = i.attributes ?? new Dictionary<string, string>(),
                };
            Inventory = InventoryUI.Create(canvas);
            StaticInstance<UIManager>.Instance.InventoryUI = Inventory;
            foreach (var kv in world.bag) Inventory.PlayerBackpackGrid.Add(items[kv.Key].id, kv.Value);
            foreach (var r in world.recipes)
                StaticInstance<AsyncAssetLoading>.Instance.recipeDatabase.cookingRecipes.Add(new RecipeData
                {
                    name = r.name, IsLearned = r.learned, createsItem = items[r.makes].id, quantityCreated = r.count,
                    itemsNeeded = r.needs.Select(n => new RecipeIngredient { item = items[n.Key].id, quantity = n.Value }).ToList(),
                });
            SulfurSaveState.active = new SulfurSaveState();
            foreach (var q in world.quests)
            {
                if (!SulfurSaveState.active.QUESTGIVER_CURRENT_QUEST.TryGetValue(q.giver, out var list))
                    SulfurSaveState.active.QUESTGIVER_CURRENT_QUEST[q.giver] = list = new SerializableList<QuestRequirement>();
                list.list.Add(new QuestRequirement { ItemId = items[q.item].id, quantity = q.amount, stampRewardPerItem = q.reward });
                Blank(q.giver);
            }
            Dialog = DialogController.Create(canvas);
            var unit = new GameObject("Npc").AddComponent<Npc>();
            unit.unitSO = new UnitSO { name = world.npc.name };
            npc = new Speakable { unit = unit };
            Hub = new MultipleChoiceRequest { parentNode = new object() };
            foreach (var c in world.npc.choices)
                Hub.choices.Add(new DialogChoice
                {
                    text = c.text, reply = c.reply,
                    icon = c.icon == null ? null : Enum.Parse<DialogController.IconType>(c.icon),
                });
            stations["cooking"] = CraftingStation.Create(canvas, "CookingStation", CraftingType.CookingStation);
            stations["workbench"] = CraftingStation.Create(canvas, "Workbench", CraftingType.Workbench);
            Options = OptionsScreen.Create(canvas, world.options.Select(o => new OptionsCategory
            {
                name = o.name, rows = o.rows.Select(r => (r.title, r.slider)).ToList(),
            }).ToList());
            // The front end: the saved runs, the main menu (off until the game has started) and the run cards.
            SaveSystem.runs.Clear();
            SaveSystem.loaded = null;
            foreach (var r in world.runs) SaveSystem.runs.Add(new RunSave { name = r.name, place = r.place, placePicture = Blank(r.place) });
            Blank("Icon_Bin");
            Blank("Logo");
            var menu = Prefab.Stretch("MainMenu", canvas);
            menu.SetAsFirstSibling();
            Menu = menu.gameObject.AddComponent<MainMenuScreen>();
            Menu.options = Options;
            Menu.runSelect = RunSelect = Prefab.Stretch("RunSelect", canvas).gameObject.AddComponent<RunSelectScreen>();
            RunSelect.gameObject.SetActive(false);
            menu.gameObject.SetActive(false);
            Boot = Prefab.Stretch("Boot", canvas).gameObject.AddComponent<GameBoot>();
            Boot.mainMenu = Menu;
            Boot.intro = Prefab.Stretch("Intro", Boot.transform).gameObject;
            Boot.intro.SetActive(false);
        }

        static Sprite Blank(string name) => Sprite.Create(new Texture2D(4, 4) { name = name }, new UnityEngine.Rect(0, 0, 4, 4), new Vector2(.5f, .5f));

        /// <summary>Runs one command; false ends the session.</summary>
        public bool Exec(string line)
        {
            var parts = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) return true;
            var arg = parts.Length > 1 ? parts[1].Trim() : "";
            switch (parts[0])
            {
                case "quit": return false;
                case "start": Boot.StartGame(); break;
                case "menu": Menu.Show(); break;
                case "runs": RunSelect.Show(); break;
                case "talk":
                    Dialog.CurrentSpeakable = npc;
                    Dialog.OnDialogueStarted();
                    Dialog.OnMultipleChoiceRequest(Hub);
                    break;
                case "pick": case "click": Click(arg); break;
                case "quests": Inventory.OpenQuests(); break;
                case "enter":
                    open = stations[arg == "" ? "cooking" : arg];
                    Inventory.gameObject.SetActive(true);
                    open.UIOnEnter();
                    break;
                case "leave":
                    open?.UIOnExit();
                    Inventory.gameObject.SetActive(false);
                    open = null;
                    break;
                case "options": Options.Show(); break;
                case "tab": Options.SetCategory(int.TryParse(arg, out var n) ? n : Options.categories.FindIndex(c => c.name == arg)); break;
                case "hide": Options.Hide(); break;
                case "hover": case "unhover":
                    // Unity's event system sends enter and exit only to the objects a raycast
                    // finds under the pointer, and to their parents, with event data built on an
                    // EventSystem; Unity's PointerEventData has no constructor without one. Here
                    // every component of that name gets the call directly, whatever covers it and
                    // wherever it lies.
                    foreach (var h in Canvas.GetComponentsInChildren<Component>().Where(c => c.name == arg))
                        if (parts[0] == "hover") (h as IPointerEnterHandler)?.OnPointerEnter(new PointerEventData());
                        else (h as IPointerExitHandler)?.OnPointerExit(new PointerEventData());
                    break;
                case "frames":
                    for (int i = 0; i < (int.TryParse(arg, out var f) ? f : 1); i++) Engine.Step();
                    return true;
                case "tree": Tree(arg == "" ? Canvas : Canvas.Find(arg), 0); return true;
                case "bag":
                    foreach (var kv in Inventory.PlayerBackpackGrid.Contents)
                        output.WriteLine($"{AssetAccess.GetAsset(kv.Key)?.LocalizedDisplayName ?? kv.Key.ToString()} x{kv.Value}");
                    return true;
                default: output.WriteLine($"unknown command: {parts[0]}"); return true;
            }
            Engine.Step();
            return true;
        }

        /// <summary>Clicks the first active button named so, labelled so, or showing a picture of that name; one that can
        /// take the click comes before one that can't.</summary>
        void Click(string what)
        {
            var matches = Canvas.GetComponentsInChildren<Button>().Where(b => b.name == what
                || b.GetComponentsInChildren<TextMeshProUGUI>().Any(t => t.text == what)
                || b.GetComponentsInChildren<Image>().Any(i => i.sprite != null && i.sprite.name == what)).ToList();
            if (matches.Count == 0) { output.WriteLine($"no control: {what}"); return; }
            // In Unity a click reaches a button only through a raycast from the pointer, so a
            // covered button, or one whose graphic takes no raycasts, would miss it. This check
            // looks only at interactable and at every CanvasGroup up the chain. It also reads the
            // groups above one set to ignore parent groups, which Unity would leave out.
            var button = matches.FirstOrDefault(b => b.interactable && b.GetComponentsInParentChain().All(g => g.interactable && g.blocksRaycasts));
            if (button == null) { output.WriteLine($"not clickable: {what}"); return; }
            // Invoking onClick directly skips Button.OnPointerClick, which in Unity acts only on
            // the left button and only on a button that is active and interactable. No pointer
            // down or up is sent, so no press transition plays.
            button.onClick.Invoke();
        }

        void Tree(Transform t, int depth)
        {
            if (t == null) { output.WriteLine("no such path"); return; }
            var rt = (RectTransform)t;
            var text = t.GetComponent<TextMeshProUGUI>();
            output.WriteLine(FormattableString.Invariant(
                $"{new string(' ', depth * 2)}{t.name}{(t.gameObject.activeSelf ? "" : " [off]")} {rt.rect.width:0.#}x{rt.rect.height:0.#} at {rt.anchoredPosition}{(text != null ? $" \"{text.text}\"" : "")}"));
            if (t.gameObject.activeSelf) foreach (Transform c in t) Tree(c, depth + 1);
        }
    }

    static class Parents
    {
        public static IEnumerable<CanvasGroup> GetComponentsInParentChain(this Component c)
        {
            for (var t = c.transform; t != null; t = t.parent)
                if (t.GetComponent<CanvasGroup>() is CanvasGroup g) yield return g;
        }
    }

    class World
    {
        public List<ItemFile> items = new List<ItemFile>();
        public Dictionary<string, int> bag = new Dictionary<string, int>();
        public List<RecipeFile> recipes = new List<RecipeFile>();
        public List<QuestFile> quests = new List<QuestFile>();
        public NpcFile npc = new NpcFile();
        public List<OptionsFile> options = new List<OptionsFile>();
        public List<RunFile> runs = new List<RunFile>();
    }
    class RunFile { public string name, place; }
    class ItemFile { public int id; public string name, description, flavor; public Dictionary<string, string> attributes; }
    class RecipeFile { public string name, makes; public int count = 1; public bool learned = true; public Dictionary<string, int> needs = new Dictionary<string, int>(); }
    class QuestFile { public string giver, item; public int amount; public float reward; }
    class NpcFile { public string name = "Npc"; public List<ChoiceFile> choices = new List<ChoiceFile>(); }
    class ChoiceFile { public string text, icon, reply; }
    class OptionsFile { public string name; public List<RowFile> rows = new List<RowFile>(); }
    class RowFile { public string title; public bool slider; }
}
