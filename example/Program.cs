/*
 * Runs the game's scripts from the console: it reads the scene data from JSON, registers builders
 * for the title and dialogue scenes, then turns each input line into a key press or a button click
 * followed by one second of frames, and prints a text picture of the screen after each command.
 * BuildSampleScene stores the objects it creates in the static fields, and Screen, Do and the
 * tests read them from there. Load must run first, and it can be called again to start over, since
 * it rereads the file and reloads the title scene.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The start, doing the engine's part: it loads the scene data, builds the two scenes as the editor
/// laid them out, runs frames, presses keys, clicks buttons and prints the screen.
/// </summary>
public static class Program
{
    /// <summary>
    /// The root of the JSON file: the cast and the conversation that the dialogue scene starts
    /// with.
    /// </summary>
    public class SceneData {
        public List<Character> characters;
        public Conversation conversation;
    }

    /// <summary>
    /// Seconds per frame. Run plays the first frame and then more while its counter stays below 1 /
    /// step, so fifty frames make up each command's second.
    /// </summary>
    private const float step = 0.02f;
    /// <summary>
    /// Only these three commands become key presses. Any other command, an empty line included,
    /// only runs frames.
    /// </summary>
    private static readonly Dictionary<string, KeyCode> keys = new Dictionary<string, KeyCode> {
        { "space", KeyCode.Space }, { "b", KeyCode.B }, { "h", KeyCode.H }
    };

    public static SceneData data;
    public static TitleScreen title;
    public static DialogueManager manager;
    public static Transform choices;
    public static List<CharacterActor> actors;
    public static AudioSource ambient;
    public static Image fade;
    public static GameObject hideUI;
    public static TMP_Text textbox;
    public static TMP_Text nameText;
    public static Image nameBackground;

    public static void Main(string[] _args) {
        // The first argument, if given, is the path of the JSON file. Without it,
        // conversation.json next to the program is used.
        Load(_args.Length > 0 ? _args[0] : null);
        Console.WriteLine(Screen());
        string command;
        // Stops at end of input or once a script has quit. No screen is printed after quitting.
        while (!Engine.quit && (command = Console.ReadLine()) != null) {
            Do(command);
            if (!Engine.quit) {
                Console.WriteLine(Screen());
            }
        }
    }

    /// <summary>
    /// Reads the scene data, registers the scenes and opens the title screen.
    /// </summary>
    public static void Load(string _path = null) {
        // Replace makes Json.NET build new lists instead of adding to lists that field
        // initialisers already created. StringEnumConverter reads enum values written as their
        // names.
        JsonSerializerSettings settings = new JsonSerializerSettings {
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            Converters = { new StringEnumConverter() }
        };
        data = JsonConvert.DeserializeObject<SceneData>(File.ReadAllText(_path ?? Path.Combine(AppContext.BaseDirectory, "conversation.json")), settings);
        // The visited set stops the recursion when choices lead back to a conversation that was
        // already filled, so cycles end.
        Fill(data.conversation, new HashSet<Conversation>());

        // Reset so that a second Load, as each test does, does not start already quitting.
        Engine.quit = false;
        Engine.RegisterScene("TitleScreen", BuildTitleScreen);
        Engine.RegisterScene("SampleScene", BuildSampleScene);
        // LoadScene only queues the scene. The first frame of Run builds it at the end of that
        // frame.
        SceneManager.LoadScene("TitleScreen");
        Run();
    }

    /// <summary>
    /// As Unity's serializer does, a line's missing lists and text become empty.
    /// </summary>
    private static void Fill(Conversation _conversation, HashSet<Conversation> _filled) {
        // Add returns false for a conversation seen before, which ends the recursion there.
        if (_conversation == null || !_filled.Add(_conversation)) {
            return;
        }
        foreach (Dialogue line in _conversation.dialogueLines) {
            line.text ??= "";
            line.characterStates ??= new List<Dialogue.CharacterState>();
            line.choices ??= new List<Choice>();
            foreach (Choice choice in line.choices) {
                Fill(choice.conversationToChangeTo, _filled);
            }
        }
    }

    /// <summary>
    /// One command: a key pressed for one frame, or a button clicked; then one second of frames.
    /// </summary>
    public static void Do(string _command) {
        string command = _command.Trim().ToLower();
        // Each command works only in its own scene. An unknown or out-of-range command still runs
        // the second of frames.
        if (Engine.scene == "TitleScreen" && command == "begin") {
            title.BeginGame();
        }
        else if (Engine.scene == "TitleScreen" && command == "exit") {
            title.ExitGame();
        }
        else if (Engine.scene == "SampleScene" && int.TryParse(command, out int number) && number >= 1 && number <= choices.childCount) {
            choices.GetChild(number - 1).GetComponent<ChoiceButton>().ChoiceSelected();
        }
        // The key is passed only to the first frame of Run, so it reads as pressed for exactly one
        // frame.
        Run(keys.TryGetValue(command, out KeyCode key) ? new[] { key } : new KeyCode[0]);
    }

    private static void Run(params KeyCode[] _keys) {
        Engine.Frame(step, _keys);
        for (int frame = 1; frame < 1 / step && !Engine.quit; frame++) {
            Engine.Frame(step);
        }
    }

    public static string Screen() {
        StringBuilder screen = new StringBuilder("== " + Engine.scene + " ==\n");
        if (Engine.scene == "TitleScreen") {
            return screen.Append("begin | exit").ToString();
        }
        if (hideUI.activeSelf) {
            Color color = nameText.color;
            // Each colour channel is scaled to 0–255 and truncated, then written as two hex
            // digits. For example, r = 1 gives 255, or FF.
            screen.AppendLine(nameBackground.enabled ? $"name: {nameText.text} #{(int)(color.r * 255):X2}{(int)(color.g * 255):X2}{(int)(color.b * 255):X2}" : "name: none");
            // pageToDisplay counts from 1. It is clamped to the number of pages so a stale page
            // number still picks the last one.
            TMP_PageInfo page = textbox.textInfo.pageInfo[Math.Min(textbox.pageToDisplay, textbox.textInfo.pageInfo.Length) - 1];
            // The shown part ends at whichever comes first: the reveal count, the end of the page,
            // or the end of the text. For example, a page 0..39 with 10 characters revealed shows
            // characters 0..9.
            int end = Math.Min(Math.Min(textbox.maxVisibleCharacters, page.lastCharacterIndex + 1), textbox.text.Length);
            // Shows an empty line when nothing on this page has been revealed yet.
            screen.AppendLine("text: " + (end > page.firstCharacterIndex ? textbox.text.Substring(page.firstCharacterIndex, end - page.firstCharacterIndex) : ""));
        }
        else {
            screen.AppendLine("ui: hidden");
        }
        for (int i = 0; i < choices.childCount; i++) {
            Transform button = choices.GetChild(i);
            screen.AppendLine($"[{i + 1}] {button.GetComponentInChildren<TMP_Text>().text} (height {button.position.y:0})");
        }
        foreach (CharacterActor actor in actors) {
            Animator animator = actor.GetComponent<Animator>();
            // The sprite is the actor's first child, as BuildSampleScene gives each actor only
            // that child.
            GameObject sprite = actor.transform.GetChild(0).gameObject;
            screen.AppendLine($"{actor.character.characterName}: {(sprite.activeSelf ? "shown" : "hidden")}, x {sprite.transform.localPosition.x:0}, angle {actor.transform.localEulerAngles.y:0}, " +
                $"pose {animator.states.GetValueOrDefault(animator.GetLayerIndex("Pose"), "-")}, expression {animator.states.GetValueOrDefault(animator.GetLayerIndex("Expression"), "-")}" +
                (animator.weights.GetValueOrDefault(animator.GetLayerIndex("Talking")) > 0 ? ", talking" : ""));
        }
        return screen.Append($"fade {fade.color.a:0.00}, ambient {ambient.volume:0.00}").ToString();
    }

    private static void BuildTitleScreen() {
        title = new GameObject("TitleScreen").AddComponent<TitleScreen>();
    }

    /// <summary>
    /// The dialogue scene as the editor lays it out, with the serialized fields the scene file sets.
    /// </summary>
    private static void BuildSampleScene() {
        Canvas canvas = new GameObject("Canvas").AddComponent<Canvas>();

        actors = new List<CharacterActor>();
        foreach (Character character in data.characters) {
            GameObject actorObject = Child(canvas.transform, character.characterName);
            // A starting angle, so that a flip shows.
            actorObject.transform.localEulerAngles = new Vector3(0, 30, 0);
            // The order fixes the layer indices: Pose 0, Expression 1, Talking 2. GetLayerIndex
            // returns these.
            actorObject.AddComponent<Animator>().layers.AddRange(new[] { "Pose", "Expression", "Talking" });
            CharacterActor actor = actorObject.AddComponent<CharacterActor>();
            actor.character = character;
            Set(actor, "characterUiSprite", Child(actorObject.transform, "Sprite"));
            actors.Add(actor);
        }

        GameObject managerObject = Child(canvas.transform, "DialogueManager");
        managerObject.AddComponent<RectTransform>().sizeDelta = new Vector2(1600, 900);
        manager = managerObject.AddComponent<DialogueManager>();
        hideUI = Child(managerObject.transform, "HideUI");
        textbox = Child(hideUI.transform, "Textbox").AddComponent<TMP_Text>();
        nameBackground = Child(hideUI.transform, "NameBackground").AddComponent<Image>();
        nameText = Child(nameBackground.transform, "Name").AddComponent<TMP_Text>();
        // The queue starts empty. The manager fills it from testConvo.
        manager.currentDialogueQueue = new List<Dialogue>();
        manager.actors = actors;
        Set(manager, "hideUI", hideUI);
        Set(manager, "textboxText", textbox);
        Set(manager, "nameText", nameText);
        Set(manager, "nameBackground", nameBackground);
        // Reveal speeds in characters per second: narration lines at 80, spoken lines at 50.
        Set(manager, "narrationCharactersPerSecond", 80f);
        Set(manager, "speechCharactersPerSecond", 50f);
        Set(manager, "testConvo", data.conversation);

        // A template object with a Text child, which the ChoiceManager is given as its button
        // prefab.
        GameObject prefab = new GameObject("ChoiceButton");
        Set(prefab.AddComponent<ChoiceButton>(), "choiceText", Child(prefab.transform, "Text").AddComponent<TMP_Text>());
        ChoiceManager choiceManager = Child(canvas.transform, "ChoiceManager").AddComponent<ChoiceManager>();
        Set(choiceManager, "choiceButtonPrefab", prefab);
        Set(choiceManager, "canvas", canvas);
        // Do and Screen count and click the buttons as children of this transform.
        choices = choiceManager.transform;

        ambient = Child(canvas.transform, "Ambient").AddComponent<AudioSource>();
        // The ambient sound starts silent, and its AudioFade raises the volume when turned on.
        ambient.volume = 0;
        manager.sounds = new List<AudioFade> { ambient.gameObject.AddComponent<AudioFade>() };

        fade = Child(canvas.transform, "Fade").AddComponent<Image>();
        // Fully transparent black, so the screen starts unfaded.
        fade.color = new Color(0, 0, 0, 0);
        fade.gameObject.AddComponent<TransitionFade>();
    }

    private static GameObject Child(Transform _parent, string _name) {
        GameObject child = new GameObject(_name);
        child.transform.SetParent(_parent);
        return child;
    }

    /// <summary>
    /// Sets a serialized private field, as loading the scene file does.
    /// </summary>
    private static void Set(object _target, string _field, object _value) {
        // GetField finds only fields declared on the object's own type, not private fields of its
        // base classes. A name it does not find gives null, and the SetValue call then throws
        // NullReferenceException.
        _target.GetType().GetField(_field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(_target, _value);
    }
}
