// Stand-in for the game's own assemblies: the core types, items, units, save state and the dialog controller
// that the mod reads and patches. The patched methods are real and not inlined, so Harmony's patches run on them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using PerfectRandom.Sulfur.Core.Items;
using PerfectRandom.Sulfur.Core.Units;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace PerfectRandom.Sulfur.Core
{
    public class StaticInstance<T> : MonoBehaviour where T : StaticInstance<T>
    {
        public static T Instance;
        void Awake() => Instance = (T)this;
    }

    public static class AssetAccess
    {
        public static ItemDefinition GetAsset(ItemId id) =>
            Resources.FindObjectsOfTypeAll<ItemDefinition>().FirstOrDefault(d => d.id.Equals(id));
    }

    public class RecipeDatabase
    {
        public List<RecipeData> cookingRecipes = new List<RecipeData>();
    }

    public class AsyncAssetLoading : StaticInstance<AsyncAssetLoading>
    {
        public RecipeDatabase recipeDatabase;
    }

    public class SerializableList<T>
    {
        public List<T> list = new List<T>();
    }

    public class SulfurSaveState
    {
        public static SulfurSaveState active;
        /// <summary>The quest each quest giver has running, by the giver's unit asset name.</summary>
        public Dictionary<string, SerializableList<QuestRequirement>> QUESTGIVER_CURRENT_QUEST =
            new Dictionary<string, SerializableList<QuestRequirement>>();
    }

    public class Speakable
    {
        public Unit unit;
    }

    public class SubtitleDelays
    {
        public float finalDelay = 1.5f;
    }

    public class DialogChoice
    {
        public string text, reply;
        public DialogController.IconType? icon;
    }

    /// <summary>A menu of choices; parentNode is the dialog node the menu belongs to.</summary>
    public class MultipleChoiceRequest
    {
        public object parentNode;
        public List<DialogChoice> choices = new List<DialogChoice>();
    }

    public class Subtitle
    {
        public string text;
    }

    public class DialogController : MonoBehaviour
    {
        public enum IconType { Cook, Enchant, Repair, Sacrifice, Quest, Reset, New, CustomAction, Custom, Cancel, PlayerIntentToLeave }

        public SubtitleDelays subtitleDelays = new SubtitleDelays();
        public bool skipOnInput;
        public Speakable CurrentSpeakable;
        List<Button> playerDialogButtons = new List<Button>();
        Dictionary<Button, int> cachedButtons = new Dictionary<Button, int>();
        GameObject playerDialog, characterDialog;
        bool navigationSkippedThisFrame;
        MultipleChoiceRequest menu;
        float lineEnds = -1f;

        public static DialogController Create(Transform parent)
        {
            var root = new GameObject("Dialog");
            root.transform.SetParent(parent, false);
            var dc = root.AddComponent<DialogController>();
            dc.characterDialog = Box(root.transform, "CharacterDialog", 160);
            var line = new GameObject("Text").AddComponent<TextMeshProUGUI>();
            line.transform.SetParent(dc.characterDialog.transform, false);
            line.fontSize = 28;
            dc.playerDialog = Box(root.transform, "PlayerDialog", -120);
            var layout = dc.playerDialog.AddComponent<VerticalLayoutGroup>();
            layout.padding = new RectOffset(20, 20, 20, 20);
            layout.spacing = 10;
            layout.childForceExpandHeight = false;
            dc.playerDialog.AddComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            root.SetActive(false);
            return dc;
        }

        static GameObject Box(Transform parent, string name, float y)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.AddComponent<Image>().color = new Color(0, 0, 0, .8f);
            var rt = (RectTransform)go.transform;
            rt.anchorMin = rt.anchorMax = new Vector2(.5f, .5f);
            rt.pivot = new Vector2(.5f, 1f);
            rt.sizeDelta = new Vector2(900, 120);
            rt.anchoredPosition = new Vector2(0, y);
            return go;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnDialogueStarted()
        {
            gameObject.SetActive(true);
            characterDialog.GetComponentInChildren<TextMeshProUGUI>(true).text = "";
        }

        /// <summary>Puts up one option button per choice, each selecting its index when clicked.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnMultipleChoiceRequest(MultipleChoiceRequest request)
        {
            foreach (var b in playerDialogButtons) if (b) Object.Destroy(b.gameObject);
            playerDialogButtons.Clear();
            cachedButtons.Clear();
            menu = request;
            lineEnds = -1f;
            playerDialog.SetActive(true);
            for (int i = 0; i < request.choices.Count; i++)
            {
                var index = i;
                var b = DialogOption.Create(playerDialog.transform, request.choices[i]);
                b.onClick.AddListener(() => SelectOption(index));
                playerDialogButtons.Add(b);
                cachedButtons[b] = i;
            }
            LayoutRebuilder.ForceRebuildLayoutImmediate((RectTransform)playerDialog.transform);
        }

        /// <summary>Leaving ends the dialogue; any other choice is answered with its line, and the menu comes back
        /// once the line has run its time.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SelectOption(int index)
        {
            var choice = menu.choices[index];
            playerDialog.SetActive(false);
            if (choice.icon == IconType.Cancel || choice.icon == IconType.PlayerIntentToLeave) { gameObject.SetActive(false); return; }
            OnSubtitlesRequest(new Subtitle { text = choice.reply ?? "..." });
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnSubtitlesRequest(Subtitle subtitle)
        {
            characterDialog.GetComponentInChildren<TextMeshProUGUI>(true).text = subtitle.text;
            lineEnds = Time.unscaledTime + subtitle.text.Length * .02f + subtitleDelays.finalDelay;
        }

        void Update()
        {
            navigationSkippedThisFrame = false;
            if (lineEnds >= 0 && Time.unscaledTime >= lineEnds) OnMultipleChoiceRequest(menu);
        }
    }

    public class DialogOption : MonoBehaviour
    {
        [Serializable]
        public class SelectionIcon
        {
            public GameObject iconObject;
            public DialogController.IconType iconType;
        }

        SelectionIcon[] selectionIcons;
        TextMeshProUGUI label;

        public void SetDialogOption(string text) => label.text = text;

        internal static Button Create(Transform parent, DialogChoice choice)
        {
            var go = new GameObject("DialogOption");
            go.transform.SetParent(parent, false);
            go.AddComponent<Image>().color = new Color(1, 1, 1, .1f);
            var b = go.AddComponent<Button>();
            var row = go.AddComponent<HorizontalLayoutGroup>();
            row.padding = new RectOffset(63, 90, 14, 14);
            go.AddComponent<ContentSizeFitter>();
            var option = go.AddComponent<DialogOption>();
            var icons = new GameObject("Icons");
            icons.transform.SetParent(go.transform, false);
            icons.AddComponent<LayoutElement>().ignoreLayout = true;
            option.selectionIcons = ((DialogController.IconType[])Enum.GetValues(typeof(DialogController.IconType))).Select(t =>
            {
                var icon = new GameObject(t.ToString());
                icon.transform.SetParent(icons.transform, false);
                icon.AddComponent<Image>();
                icon.SetActive(choice.icon == t);
                return new SelectionIcon { iconObject = icon, iconType = t };
            }).ToArray();
            option.label = new GameObject("Text").AddComponent<TextMeshProUGUI>();
            option.label.transform.SetParent(go.transform, false);
            option.label.fontSize = 28;
            option.SetDialogOption(choice.text);
            return b;
        }
    }
}

namespace PerfectRandom.Sulfur.Core.Units
{
    public class UnitSO : Object { }

    public class Unit : MonoBehaviour
    {
        public UnitSO unitSO;
    }

    public class Npc : Unit { }
}

namespace PerfectRandom.Sulfur.Core.Items
{
    public struct ItemId
    {
        public int value;
        public ItemId(int value) { this.value = value; }
        public override string ToString() => value.ToString();
    }

    public class ItemDefinition : Object
    {
        public ItemId id;
        public string LocalizedDisplayName, description, flavorText;
        public Sprite artwork;
        public Dictionary<string, string> attributes = new Dictionary<string, string>();
    }

    public class QuestRequirement
    {
        public ItemId ItemId;
        public int quantity;
        public float stampRewardPerItem;
    }

    public class RecipeIngredient
    {
        public ItemId item;
        public int quantity;
    }

    public class RecipeData
    {
        public string name;
        public bool IsLearned;
        public ItemId createsItem;
        public List<RecipeIngredient> itemsNeeded = new List<RecipeIngredient>();
        public int quantityCreated = 1;
    }
}
