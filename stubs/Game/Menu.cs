// Stand-in for the game's front end: its saved runs and the loading of one, the main menu, the run selection
// screen with its cards, and the boot that plays the intro and then loads the main menu. Plain forms only;
// the methods the mod patches are not inlined and do the game's work.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace PerfectRandom.Sulfur.Core
{
    /// <summary>One saved run: its name, the place it stands in and that place's picture.</summary>
    public class RunSave
    {
        public string name, place;
        public Sprite placePicture;
    }

    public static class SaveSystem
    {
        /// <summary>The saved runs in the order they were last played, the newest last.</summary>
        public static readonly List<RunSave> runs = new List<RunSave>();
        public static RunSave loaded;

        public static RunSave LastRun => runs.Count == 0 ? null : runs[runs.Count - 1];

        /// <summary>Leaves the menus and starts the run where it was saved.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void LoadRun(RunSave run)
        {
            loaded = run;
            runs.Remove(run);
            runs.Add(run);
            var menu = GameObject.Find("MainMenu");
            if (menu != null) menu.SetActive(false);
            Console.WriteLine($"Loading run {run.name} in {run.place}.");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void DeleteRun(RunSave run)
        {
            runs.Remove(run);
            if (loaded == run) loaded = null;
            Console.WriteLine($"Deleted run {run.name}.");
        }
    }

    /// <summary>Plays the intro when the game starts, then loads the main menu.</summary>
    public class GameBoot : MonoBehaviour
    {
        public int introFrames = 3, loadFrames = 2;
        public GameObject intro;
        public UI.MainMenuScreen mainMenu;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void StartGame() => StartCoroutine(PlayIntro());

        IEnumerator PlayIntro()
        {
            intro.SetActive(true);
            for (int i = 0; i < introFrames; i++) yield return null;
            intro.SetActive(false);
            StartCoroutine(LoadMainMenu());
        }

        /// <summary>Takes its frames to load, then shows the main menu.</summary>
        public IEnumerator LoadMainMenu()
        {
            for (int i = 0; i < loadFrames; i++) yield return null;
            mainMenu.Show();
        }
    }
}

namespace PerfectRandom.Sulfur.Core.UI
{
    /// <summary>The main menu, on the game object "MainMenu": its buttons open the runs and the options.</summary>
    public class MainMenuScreen : MonoBehaviour
    {
        public RunSelectScreen runSelect;
        public OptionsScreen options;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Show()
        {
            gameObject.SetActive(true);
            if (transform.Find("Buttons") != null) return;
            var buttons = Prefab.Rect("Buttons", transform, 300, 200);
            buttons.gameObject.AddComponent<VerticalLayoutGroup>().spacing = 10;
            Prefab.Button(buttons, "Runs", "Runs").onClick.AddListener(() => runSelect.Show());
            Prefab.Button(buttons, "Options", "Options").onClick.AddListener(() => options.Show());
        }
    }

    /// <summary>One card per saved run; clicking a card selects it.</summary>
    public class RunSelectScreen : MonoBehaviour
    {
        public RunCard selected;
        Transform cards;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Show()
        {
            gameObject.SetActive(true);
            if (cards != null) Object.DestroyImmediate(cards.gameObject);
            cards = Prefab.Rect("Cards", transform, 1600, 400);
            cards.gameObject.AddComponent<HorizontalLayoutGroup>().spacing = 40;
            selected = null;
            foreach (var run in SaveSystem.runs)
            {
                var card = Prefab.Button(cards, run.name, run.name, 360, 400).gameObject.AddComponent<RunCard>();
                card.run = run;
                Prefab.Image(card.transform, "Picture", run.placePicture, 340, 200);
                Prefab.Text(card.transform, "Place", run.place);
                card.GetComponent<Button>().onClick.AddListener(() => Select(card));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Select(RunCard card)
        {
            selected = card;
            foreach (Transform c in cards) c.GetComponent<Image>().color = c == card.transform ? Color.white : new Color(.5f, .5f, .5f, 1f);
        }

        /// <summary>Deletes the card's saved run, and the card goes.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DeleteRun(RunCard card)
        {
            SaveSystem.DeleteRun(card.run);
            if (selected == card) selected = null;
            Object.Destroy(card.gameObject);
        }
    }

    public class RunCard : MonoBehaviour
    {
        public RunSave run;
    }
}
