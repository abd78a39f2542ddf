/*
 * Runs a chapter's end screen. Start reads the chapter context from UserData unless debugging,
 * loads the chapter script through ChapterScriptReader, and then walks the script in two phases.
 * Lines before the footer only have their commands run, until SetFooter flips IsFooter. Footer
 * lines then go through text replacement and the nested CommandHandler, whose SetContentText
 * stores the ending label in ContentText. That label picks the sound effect and the toggle that is
 * switched on, and the continue button becomes interactable last. Logged exceptions are shown in
 * DialogText and also unlock the button.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

[RequireComponent(typeof(ChapterScriptReader))]
public class ChapterEndController : MonoBehaviour {

    /// <summary>
    /// Start sets this to false before checking it, so the UserData branch runs and overwrites the
    /// inspector values whenever UserData.Instance exists.
    /// </summary>
    public bool DebugAllowed = false;
    public string Language;
    public string Character;
    public string StoryLine;
    public string Chapter;
    public bool BadEnding;
    public bool FirstTimeCGUnlocked;

    public BackgroundController BackgroundController;
    public LensController LensController;
    public PortraitLayerController PortraitLayerController;
    public Text DialogText;
    public Toggle[] Toggles;
    public AudioController Music;
    public AudioController SoundEffect;
    public GameObject FirstTimeCGUnlockedPanel;
    public Button ContinueButton;
    public ChapterScriptReader ChapterScriptReader;

    /// <summary>
    /// A 1-based count of consumed lines, shared by both loops so the footer loop resumes right
    /// after the line where the footer started.
    /// </summary>
    int LineNumber;
    /// <summary>
    /// Changed only through CommandHandler.SetFooter; true ends the first loop, and false ends the
    /// second.
    /// </summary>
    bool IsFooter;
    [NonSerialized]
    public string ContentText;

    private IEnumerator Start()
    {
        DebugAllowed = false;
        // Subscribed before the script loads so exceptions thrown during loading still reach
        // HandleException; OnDestroy removes the handler.
        Application.logMessageReceived += HandleException;
        // The reader is looked up in order: the inspector reference, then one on this object, then
        // a newly added one.
        if (!ChapterScriptReader)
        {
            ChapterScriptReader = GetComponent<ChapterScriptReader>();
        }
        if (!ChapterScriptReader)
        {
            ChapterScriptReader = gameObject.AddComponent<ChapterScriptReader>();
        }
        if (!DebugAllowed)
        {
            Language = "en";
            if (UserData.Instance)
            {
                // A null or empty saved language falls back to "en".
                Language = !string.IsNullOrEmpty(UserData.Instance.SaveData.Language) ? UserData.Instance.SaveData.Language : "en";
                Character = UserData.Instance.TempData.Character;
                StoryLine = UserData.Instance.TempData.StoryLine;
                Chapter = UserData.Instance.TempData.Chapter;
                BadEnding = UserData.Instance.TempData.BadEnding;
                FirstTimeCGUnlocked = UserData.Instance.TempData.FirstTimeCGUnlocked;
            }
        }

        // The script must finish loading before ChapterScriptReader.Lines is read below.
        yield return StartCoroutine(ChapterScriptReader.GetTextCoroutine(Character, StoryLine, Chapter, Language));

        ContentText = "To Be Continued";

        var coroutines = new List<YieldInstruction>();

        LineNumber = 0;
        IsFooter = false;

        var dialogParser = new DialogParser { OutputPart = DialogParser.Part.Footer };
        var textReplacementHandler = new TextReplacementHandler { GetVariableValue = GetVariableValue };
        var commandHandler = new CommandHandler { Controller = this };

        var Lines = ChapterScriptReader.Lines;
        // First phase: each command is awaited in order until one switches to the footer.
        while (!IsFooter && LineNumber < Lines.Length)
        {
            LineNumber += 1;
            var line = Lines[LineNumber - 1].Trim();
            var commands = dialogParser.ParseLine(line);
            foreach (var command in commands)
            {
                yield return StartCoroutine(command.Do(commandHandler));
                if (IsFooter)
                {
                    // Leaving here skips any remaining commands on the line that opened the
                    // footer.
                    break;
                }
            }
        }

        while (IsFooter && LineNumber < Lines.Length)
        {
            LineNumber += 1;
            var line = Lines[LineNumber - 1].Trim();
            var commands = dialogParser.ParseLine(line);
            foreach (var command in commands)
            {
                // Each footer command is awaited through the text-replacement handler first, then
                // started through CommandHandler without waiting; those coroutines are joined
                // below so footer effects can overlap.
                yield return StartCoroutine(command.Do(textReplacementHandler));
                coroutines.Add(StartCoroutine(command.Do(commandHandler)));
                if (!IsFooter)
                {
                    break;
                }
            }
        }

        // A bad ending overrides whatever label the footer set.
        if (BadEnding)
        {
            ContentText = "Bad Ending";
        }

        // The sound effect shares the label's name, except that "Great Ending" plays "Happy
        // Ending".
        var soundEffectName = ContentText;
        if (ContentText == "Great Ending")
        {
            soundEffectName = "Happy Ending";
        }
        // once = true, so the clip does not loop.
        coroutines.Add(StartCoroutine(commandHandler.SetSoundEffect(soundEffectName, true)));

        foreach (var coroutine in coroutines)
        {
            yield return coroutine;
        }

        // One-second pause before the result is revealed.
        yield return new WaitForSeconds(1);

        // The toggle whose GameObject name equals ContentText is turned on; the first match wins,
        // and no toggle changes if none match.
        foreach (var toggle in Toggles)
        {
            if (toggle.name == ContentText)
            {
                toggle.isOn = true;
                break;
            }
        }
        if (FirstTimeCGUnlocked && FirstTimeCGUnlockedPanel)
        {
            FirstTimeCGUnlockedPanel.SetActive(true);
        }
        GenericSingleton<LocalNotifications>.Instance.RefreshNotificationList(UserData.Instance.SaveData.ContinueGame);
        ContinueButton.interactable = true; 
    }

    /// <summary>
    /// Overrides only the commands the end screen reacts to; the rest use
    /// DefaultDialogCommandHandler's behaviour.
    /// </summary>
    class CommandHandler : DefaultDialogCommandHandler
    {
        public ChapterEndController Controller;

        public override void SetFooter(bool v)
        {
            Controller.IsFooter = v;
        }

        public override IEnumerator SetBackground(string backgroundName)
        {
            // An empty name clears the background by passing null; otherwise the name is mapped to
            // a path by Background.GetBackgroundPath.
            if (string.IsNullOrEmpty(backgroundName))
            {
                yield return Controller.StartCoroutine(Controller.BackgroundController.SetBackground(null));
            }
            else
            {
                yield return Controller.StartCoroutine(Controller.BackgroundController.SetBackground(Background.GetBackgroundPath(backgroundName)));
            }
        }

        public override IEnumerator SetSoundEffect(string soundEffectName, bool once)
        {
            // If the name is empty or no clip is found, nothing plays and the coroutine ends at
            // once.
            if (!string.IsNullOrEmpty(soundEffectName))
            {
                // global:: is needed because the controller's SoundEffect field hides the
                // SoundEffect type inside this nested class.
                var clip = Resources.Load<AudioClip>(global::SoundEffect.GetSoundEffectPath(soundEffectName));

                if (clip)
                {
                    Controller.SoundEffect.SetAudioClip(clip);
                    Controller.SoundEffect.GetAudioSource().loop = !once;
                    yield return Controller.StartCoroutine(Controller.SoundEffect.FadeInAudioCoroutine());
                }
            }
        }

        public override IEnumerator DoPortraitCommand(PortraitCommand portraitCommand)
        {
            // Names that Portrait.GetPortraitIndex does not know (index -1) are ignored.
            if (Portrait.GetPortraitIndex(portraitCommand.Name) != -1)
            {
                yield return Controller.StartCoroutine(Controller.PortraitLayerController.Do(portraitCommand));
            }
        }

        public override IEnumerator SetContentText(TextHolder textHolder, List<VariableReplacement> replacements)
        {
            // The replacements list is not applied here; the text is stored as it is.
            Controller.ContentText = textHolder.Text;
            yield break;
        }

    }

    /// <summary>
    /// Supplies variable values to TextReplacementHandler from the user's saved variables.
    /// </summary>
    string GetVariableValue(string name)
    {
        return UserData.Instance.GetUserVariable(name);
    }

    void OnDestroy()
    {
        Application.logMessageReceived -= HandleException;
    }

    void HandleException(string condition, string stackTrace, LogType type)
    {
        // Only exceptions are handled: the message is appended in red rich text, and the continue
        // button is enabled so the screen can still be left.
        if (type == LogType.Exception)
        {
            if (DialogText)
            {
                DialogText.text += string.Format("\n<color=red>{0}</color>", condition);
            }
            if (ContinueButton)
            {
                ContinueButton.interactable = true;
            }
        }
    }
}
