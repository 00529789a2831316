/*
 * Builds in code what the Loading and Play scenes hold. Register gives the engine a builder for
 * each scene name. BuildPlay creates the UI manager, the board with its child renderers, the
 * canvas, the popups, the help message and the buildings button. It wires their serialized fields
 * by name through reflection and keeps references in static properties for Program. Popups are
 * appended in a fixed order (confirm, continue, exit, induce, buildings), and the code relies on
 * indices 0 and 4.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// What the Loading and Play scene files hold, built in code: objects, serialized fields and the
/// buttons' clicks.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// Records one popup for the console: its root, its text, its buttons by name (used by press
    /// and by Describe) and, for the buildings popup only, its collection entries.
    /// </summary>
    public class Popup
    {
        public GameObject Root;
        public Text Text;
        public readonly Dictionary<string, Button> Buttons = new Dictionary<string, Button>();
        public GameObject[] Entries;
    }

    /// <summary>
    /// These are reassigned each time the Play scene is built.
    /// </summary>
    public static Board Board { get; private set; }
    public static SpriteRenderer Curtain { get; private set; }
    public static TextMesh TutorialMessage { get; private set; }
    public static HelpMessage Help { get; private set; }
    public static Text HelpText { get; private set; }
    public static Button Buildings { get; private set; }
    public static readonly List<Popup> Popups = new List<Popup>();

    /// <summary>
    /// Registers the builders only; each runs when the engine loads its scene name.
    /// </summary>
    public static void Register()
    {
        Engine.RegisterScene("Loading", () =>
        {
            var loading = new GameObject("Loading").AddComponent<Loading>();
            Set(loading, "logoLine", Child<Image>(loading.transform, "LogoLine"));
        });
        Engine.RegisterScene("Play", BuildPlay);
    }

    static void BuildPlay()
    {
        // Popups is static, so it must be emptied first. Otherwise a second build would append
        // after the old entries and indices 0 and 4 would point at stale popups.
        Popups.Clear();
        // Made first, so it reads Escape before a popup that closes on it resumes the board.
        var ui = new GameObject("UIManager").AddComponent<UIManager>();

        Board = new GameObject("Board").AddComponent<Board>();
        Set(Board, "background", Child<SpriteRenderer>(Board.transform, "Background"));
        Set(Board, "bgOutline", Child<SpriteRenderer>(Board.transform, "Outline"));
        Curtain = Child<SpriteRenderer>(Board.transform, "Curtain");
        // Tiles from Cell sort at 10 plus the rows above them, so normally they sit under this
        // order. Describe marks a tile with "#" only when it sorts above 40.
        Curtain.sortingOrder = 40;
        Set(Board, "curtain", Curtain);
        var mask = Child<SpriteRenderer>(Board.transform, "Mask");
        Set(Board, "mask", mask);
        TutorialMessage = Child<TextMesh>(Board.transform, "TutorialMessage");
        Set(Board, "tutorialMessage", TutorialMessage);
        // The curtain, mask and tutorial message start hidden until the board shows them.
        foreach(var part in new Component[] { Curtain, mask, TutorialMessage })
        {
            part.gameObject.SetActive(false);
        }

        var canvas = new GameObject("Canvas").transform;
        var boardPanel = Child<RectTransform>(canvas, "BoardPanel");
        boardPanel.anchoredPosition = new Vector2(0f, -160f);

        // Popups[0]. It gets no text here; its description field points at that Text, for the game
        // to fill.
        var confirm = AddPopup<ConfirmPopup>(canvas, null);
        confirm.RT.sizeDelta = new Vector2(720f, 320f);
        Set(confirm, "description", Popups[0].Text);
        Set(confirm, "yes", AddButton(Popups[0], confirm.transform, "yes", () => confirm.OnClick(true)));
        Set(confirm, "no", AddButton(Popups[0], confirm.transform, "no", () => confirm.OnClick(false)));

        // These become Popups[1] to [3]. AddPanel takes the last popup added, so each call must
        // come straight after its AddPopup.
        var continuePopup = AddPopup<ContinuePopup>(canvas, "No more moves. Watch a video for an item and go on?");
        AddPanel(continuePopup, continuePopup.OnClickYes, continuePopup.OnClickNo);
        var exit = AddPopup<ExitPopup>(canvas, "Quit the game?");
        AddPanel(exit, () => exit.OnClick(true), () => exit.OnClick(false));
        var induce = AddPopup<InducePopup>(canvas, "No items left. Watch a video to get one?");
        AddPanel(induce, () => induce.OnClick(true), () => induce.OnClick(false));

        var buildings = AddPopup<BuildingPopup>(canvas, "Building collection");
        var scroll = Child<ScrollRect>(buildings.transform, "Scroll");
        var content = Child<RectTransform>(scroll.transform, "Content");
        // There is one entry per grade sprite, named after the sprite, so Describe's "collected"
        // list shows sprite names.
        Popups[4].Entries = new GameObject[GameData.GradeSprites.Count];
        for(var i = 0; i < Popups[4].Entries.Length; i++)
        {
            Popups[4].Entries[i] = Child<Image>(content, GameData.GradeSprites[i].name).gameObject;
        }
        Set(buildings, "scrollRect", scroll);
        Set(buildings, "content", content);
        Set(buildings, "buildings", Popups[4].Entries);
        // The close button has no field on the popup, but it is registered so that "press close"
        // can find it.
        AddButton(Popups[4], buildings.transform, "close", buildings.OnClickClose);

        Help = Child<HelpMessage>(canvas, "HelpMessage");
        HelpText = Child<Text>(Help.transform, "Text");
        Set(Help, "text", HelpText);
        Help.gameObject.SetActive(false);

        // A null popup keeps this button out of every popup's Buttons, which is why Program
        // handles "buildings" separately.
        Buildings = AddButton(null, canvas, "buildings", ui.OnClickBuildings);

        // The UI manager's fields are set last, once every part they refer to exists.
        Set(ui, "board", Board);
        Set(ui, "boardPanel", boardPanel);
        Set(ui, "confirmPopup", confirm);
        Set(ui, "continuePopup", continuePopup);
        Set(ui, "exitPopup", exit);
        Set(ui, "inducePopup", induce);
        Set(ui, "buildingPopup", buildings);
        Set(ui, "helpMessage", Help);
    }

    /// <summary>
    /// A popup with its text, shut until the game opens it.
    /// </summary>
    static T AddPopup<T>(Transform canvas, string text) where T : MonoBehaviour
    {
        // The object is named after the type, for example ConfirmPopup, and Describe prints that
        // name.
        var popup = Child<T>(canvas, typeof(T).Name);
        var entry = new Popup { Root = popup.gameObject, Text = Child<Text>(popup.transform, "Text") };
        entry.Text.text = text;
        Popups.Add(entry);
        // The popup is deactivated after it is recorded, so press and Describe skip it until the
        // game activates it.
        popup.gameObject.SetActive(false);
        return popup;
    }

    static void AddPanel(MonoBehaviour popup, Action yes, Action no)
    {
        var panel = Child<RectTransform>(popup.transform, "Panel");
        Set(popup, "panel", panel);
        // Popups[Count - 1] is the popup that AddPopup just appended.
        Set(popup, "yes", AddButton(Popups[Popups.Count - 1], panel, "yes", yes));
        Set(popup, "no", AddButton(Popups[Popups.Count - 1], panel, "no", no));
    }

    static Button AddButton(Popup popup, Transform parent, string name, Action onClick)
    {
        var button = Child<Button>(parent, name);
        button.onClick.AddListener(onClick);
        if(popup != null)
        {
            // Assigning by name replaces any earlier button with the same name on that popup.
            popup.Buttons[name] = button;
        }
        return button;
    }

    static T Child<T>(Transform parent, string name) where T : Component
    {
        var gameObject = new GameObject(name);
        gameObject.transform.SetParent(parent, false);
        // A new object already has a Transform, so asking for Transform returns it rather than
        // adding a second one.
        return gameObject.GetComponent<T>() ?? gameObject.AddComponent<T>();
    }

    /// <summary>
    /// Sets a serialized field as the scene file would.
    /// </summary>
    static void Set(object target, string field, object value)
    {
        // This reaches private fields. A misspelled field name makes GetField return null, and the
        // call then throws.
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
    }
}
