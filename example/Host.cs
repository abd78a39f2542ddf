/*
 * Builds the game's scenes in code and drives them from text commands. Start registers four scene
 * builders and a prefab factory for every portrait and lens name, creates the objects kept across
 * scenes, loads the first scene and runs frames until idle. Each scene builder creates objects
 * through Make, which always adds a RectTransform, and fills fields and button listeners the way
 * an inspector would. Run parses one command and acts on active objects of the active scene found
 * by name. It then runs frames until idle again and returns an error line, an empty string, or
 * Show's indented text of the active hierarchy.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Does Unity's part for the game's scripts: builds each scene's objects, inspector values and
/// button wiring in code, registers the prefabs, runs the frames and takes a player's commands.
/// </summary>
public static class Host
{
    /// <summary>
    /// Character names become the character buttons of the chapter chooser and the options of the
    /// portrait debug dropdown.
    /// </summary>
    static readonly string[] Characters = { "Felix", "Phil", "Ethan", "Adrian" };
    /// <summary>
    /// Each chapter id names an icon object and a child button "Chapter" plus the id, so "8a" gives
    /// icon "8a" holding button "Chapter8a".
    /// </summary>
    static readonly string[] Chapters = { "1", "2", "3", "4", "5", "6", "7", "8a", "8b" };
    /// <summary>
    /// One Toggle per ending is made on the chapter end screen, named by these strings, so toggling
    /// one needs a multi-word name such as "Great Ending".
    /// </summary>
    static readonly string[] Results = { "Great Ending", "Happy Ending", "Bad Ending", "To Be Continued" };

    /// <summary>Loads the scene with the objects that live across scenes, and runs until idle.</summary>
    public static void Start(string sceneName)
    {
        Engine.Reset();
        Engine.RegisterScene("TitleScene", TitleScene);
        Engine.RegisterScene("ChooseStoryChapterScene", ChooseStoryChapterScene);
        Engine.RegisterScene("ChapterEndScene", ChapterEndScene);
        Engine.RegisterScene("PortraitScene", PortraitScene);
        // Prefab paths are registered before the first scene loads, so anything in that scene
        // asking for a portrait or lens by path can already be served.
        for (int i = 0; i < Portrait.PortraitNames.Count; i++)
        {
            // A for loop has one variable shared by all iterations, so each lambda captures this
            // copy; without it every factory would see the final i, equal to Count.
            int index = i;
            Resources.Register("Portrait/Prefabs/_portrait/" + Portrait.PortraitNames[i], () => PortraitPrefab(Portrait.PortraitNames[index], index));
        }
        foreach (var lens in Lens.MappedNames)
        {
            Resources.Register("Lens/Prefabs/" + lens, () => LensPrefab(lens));
        }
        Engine.Build(() =>
        {
            new GameObject("UserData", typeof(UserData));
            new GameObject("IAPController", typeof(IAPController));
            new GameObject("SceneManager", typeof(SceneManager));
            new GameObject("LocalNotifications", typeof(LocalNotifications));
            new GameObject("GameTextSpeed", typeof(GameTextSpeed));
        });
        // Loading comes after scenes, prefabs and kept objects exist, and RunUntilIdle lets the
        // new scene run until nothing waits before the first command is read.
        Engine.LoadScene(sceneName);
        Engine.RunUntilIdle();
    }

    static GameObject Make(string name, GameObject parent, params Type[] components)
    {
        // RectTransform is appended to whatever types are asked for, so every object made here,
        // root or child, carries one.
        var go = new GameObject(name, components.Concat(new[] { typeof(RectTransform) }).ToArray());
        // Unity's bool test on an object: a null parent leaves the new object at the scene root.
        if (parent)
        {
            // Passing false keeps the child's local position, rotation and scale as set instead of
            // adjusting them to preserve its world position.
            go.transform.SetParent(parent.transform, false);
        }
        return go;
    }

    static Button MakeButton(string name, GameObject parent, UnityAction onClick)
    {
        // The button sits on its own new child named after it, which is the name Run's click
        // command looks for.
        var button = Make(name, parent).AddComponent<Button>();
        button.onClick.AddListener(onClick);
        return button;
    }

    static Text MakeText(string name, GameObject parent, string text = "")
    {
        var label = Make(name, parent).AddComponent<Text>();
        label.text = text;
        return label;
    }

    static void TitleScene()
    {
        var canvas = Make("Canvas", null);
        Make("ClearTempData", null).AddComponent<ClearTempData>();
        var helper = Make("SceneManagerHelper", null).AddComponent<SceneManagerHelper>();
        var continueController = Make("ContinueController", null).AddComponent<ContinueController>();
        // The continue controller changes scenes through the same helper the Start button uses.
        continueController.SceneHelper = helper;
        MakeButton("Continue", canvas, continueController.GoContinueGame);
        // The scene name must match one registered in Start.
        MakeButton("Start", canvas, () => helper.ChangeSceneByName("ChooseStoryChapterScene"));
    }

    static void ChooseStoryChapterScene()
    {
        // One object carries the scene helper and the chooser; the chooser's fields are then
        // filled one by one.
        var go = Make("ChooseStoryChapterController", null);
        var helper = go.AddComponent<SceneManagerHelper>();
        var chooser = go.AddComponent<ChooseStoryChapterController>();
        chooser.ChapterScriptReader = go.GetComponent<ChapterScriptReader>();
        chooser.SceneManagerHelper = helper;
        var canvas = Make("Canvas", null);

        var characterModal = Make("ChooseCharacterModal", canvas);
        chooser.ChooseCharacterModal = characterModal;
        // Each button picks its character and hides the modal; the lambda parameter name is
        // distinct per button, so each keeps its own name.
        chooser.CharacterButtons = Characters.Select(name => MakeButton(name, characterModal, () =>
        {
            chooser.ChooseCharacter(name);
            characterModal.SetActive(false);
        })).ToArray();
        // Only the Main story line exists; choosing it also refreshes the chapter buttons.
        chooser.StoryLineButtons = new[] { MakeButton("Main", canvas, () =>
        {
            chooser.ChooseStoryLine("Main");
            chooser.RefreshChapterButtons();
        }) };
        var chapters = Make("Chapters", canvas);
        chooser.ChapterButtons = Chapters.Select(chapter =>
        {
            // Both the icon and its inner button run this same action, always in this order:
            // choose, get current, then handle the click.
            UnityAction choose = () =>
            {
                chooser.ChooseChapter(chapter);
                chooser.GetCurrentChapter();
                chooser.OnChapterButtonClick();
            };
            // The chapter's icon takes taps even when its button is locked, for the preview.
            var icon = Make(chapter, chapters, typeof(Animator), typeof(Button));
            icon.GetComponent<Button>().onClick.AddListener(choose);
            // Only the inner buttons go into ChapterButtons; the icon buttons are not part of that
            // array.
            return MakeButton("Chapter" + chapter, icon, choose);
        }).ToArray();

        var preview = Make("PreviewModal", canvas);
        chooser.PreviewModal = preview;
        chooser.TitleText = MakeText("TitleText", preview, "Preview");
        chooser.PreviewText = MakeText("PreviewText", preview);
        chooser.PurchaseStoryButton = MakeButton("PurchaseStoryButton", preview, chooser.BuyStory);
        // The newcomer and regular purchase buttons differ only by the flag passed to BuyChapter.
        chooser.PurchaseChapterNewcomerButton = MakeButton("PurchaseChapterNewcomerButton", preview, () => chooser.BuyChapter(true));
        chooser.PurchaseChapterButton = MakeButton("PurchaseChapterButton", preview, () => chooser.BuyChapter(false));
        MakeButton("Close", preview, () =>
        {
            chooser.ClosePreview();
            preview.SetActive(false);
        });
        // Hiding the modal after its children are built makes the whole subtree inactive; Find,
        // click and Show skip inactive objects, so its buttons are unreachable until it is shown.
        preview.SetActive(false);

        var store = Make("StoreController", null).AddComponent<StoreController>();
        store.IapWaitModal = Make("IapWaitModal", canvas);
        store.IapSuccessModal = Make("IapSuccessModal", canvas);
        store.IapFailModal = Make("IapFailModal", canvas);
        // Play hides both the success modal and the preview, closes the preview in the chooser,
        // then confirms the unlock.
        MakeButton("Play", store.IapSuccessModal, () =>
        {
            store.IapSuccessModal.SetActive(false);
            preview.SetActive(false);
            chooser.ClosePreview();
            chooser.ConfirmUnlockStory();
        });
        // Several buttons are named OK; click takes the first active, interactable match, so an OK
        // inside a hidden panel is never picked.
        MakeButton("OK", store.IapFailModal, () => store.IapFailModal.SetActive(false));
        chooser.StoreController = store;

        var restore = Make("RestorePurchaseController", null).AddComponent<RestorePurchaseController>();
        restore.IapWaitPanel = Make("IapWaitPanel", canvas);
        restore.IapSuccessPanel = Make("IapSuccessPanel", canvas);
        restore.IapFailPanel = Make("IapFailPanel", canvas);
        MakeButton("OK", restore.IapSuccessPanel, () => restore.IapSuccessPanel.SetActive(false));
        MakeButton("OK", restore.IapFailPanel, () => restore.IapFailPanel.SetActive(false));
        chooser.RestorePurchaseController = restore;
        MakeButton("Restore", canvas, restore.RestorePurchase);
        MakeButton("Back", canvas, () => helper.ChangeSceneByName("TitleScene"));
        // All six store and restore modals start hidden, after the buttons inside them were added.
        foreach (var modal in new[] { store.IapWaitModal, store.IapSuccessModal, store.IapFailModal, restore.IapWaitPanel, restore.IapSuccessPanel, restore.IapFailPanel })
        {
            modal.SetActive(false);
        }
    }

    static void ChapterEndScene()
    {
        var go = Make("ChapterEndController", null);
        var helper = go.AddComponent<SceneManagerHelper>();
        var end = go.AddComponent<ChapterEndController>();
        end.ChapterScriptReader = go.GetComponent<ChapterScriptReader>();
        var canvas = Make("Canvas", null);

        var background = Make("Background", canvas);
        end.BackgroundController = background.AddComponent<BackgroundController>();
        // The Image is on the same Background object, so its sprite is what Show prints as [image
        // NAME].
        end.BackgroundController.Image = background.AddComponent<Image>();
        var lens = Make("Lens", canvas, typeof(CanvasGroup));
        end.LensController = lens.AddComponent<LensController>();
        end.LensController.Parent = lens;
        // Uses the same prefix as the lens prefabs registered in Start, so this path names the
        // prefab of the first mapped lens.
        end.LensController.LensPath = "Lens/Prefabs/" + Lens.MappedNames[0];
        // The layer controller goes on the Portraits object returned by Portraits, which is why
        // the next line's GetComponent finds the collection there.
        end.PortraitLayerController = Portraits(canvas).gameObject.AddComponent<PortraitLayerController>();
        end.PortraitLayerController.PortraitControllerCollection = end.PortraitLayerController.GetComponent<PortraitControllerCollection>();

        end.DialogText = MakeText("DialogText", canvas);
        // Toggles follow Results order and are named by each result; Run's toggle joins the middle
        // words, so "toggle Bad Ending on" reaches the third.
        end.Toggles = Results.Select(result => Make(result, canvas).AddComponent<Toggle>()).ToArray();
        end.Music = Make("Music", null).AddComponent<AudioController>();
        // IsMusic makes this controller follow the BGM setting; SoundEffect keeps the default and
        // follows SE.
        end.Music.IsMusic = true;
        end.SoundEffect = Make("SoundEffect", null).AddComponent<AudioController>();
        end.FirstTimeCGUnlockedPanel = Make("FirstTimeCGUnlockedPanel", canvas);
        end.FirstTimeCGUnlockedPanel.SetActive(false);
        end.ContinueButton = MakeButton("ContinueButton", canvas, () => helper.ChangeSceneByName("ChooseStoryChapterScene"));
        // The continue button starts non-interactable, so click refuses it and Show marks it not
        // interactable until something enables it.
        end.ContinueButton.interactable = false;
    }

    static void PortraitScene()
    {
        var canvas = Make("Canvas", null);
        var portraits = Portraits(canvas);
        var panel = Make("PortraitDebugPanel", canvas);

        // Portrait options are the character names; a change calls changePortraitDebug.
        portraits.portraitDropdown = MakeDropdown("PortraitDropdown", panel, Characters);
        portraits.portraitDropdown.onValueChanged.AddListener(value => portraits.changePortraitDebug());
        // Pose and mood dropdowns start with no options and an empty caption; only the mood
        // dropdown gets a listener here.
        portraits.poseDropdown = MakeDropdown("PoseDropdown", panel);
        portraits.MoodsDropdown = MakeDropdown("MoodsDropdown", panel);
        portraits.MoodsDropdown.onValueChanged.AddListener(value => portraits.changeMoodDebug());
        // Move options are all PortraitPosition names, including the lowest member, which
        // Portraits gives no anchor.
        portraits.moveDropdown = MakeDropdown("MoveDropdown", panel, Enum.GetNames(typeof(PortraitPosition)));

        MakeButton("FadeIn", panel, portraits.FadeIn);
        MakeButton("FadeOut", panel, portraits.FadeOut);
        MakeButton("Jump", panel, portraits.Jump);
        MakeButton("Shake", panel, portraits.Shake);
        MakeButton("MoveTo", panel, portraits.MoveTo);
        MakeButton("Remove", panel, portraits.Remove);
        MakeButton("AddToMove", panel, portraits.AddToMove);
        MakeButton("AddToFadeIn", panel, portraits.AddToFadeIn);
        MakeButton("Speak", panel, portraits.speak);
        // Each toggle passes its new bool straight to the matching portrait method.
        Make("Blush", panel).AddComponent<Toggle>().onValueChanged.AddListener(portraits.toogleBlush);
        Make("Scars", panel).AddComponent<Toggle>().onValueChanged.AddListener(portraits.toogleScars);
        Make("Bandage", panel).AddComponent<Toggle>().onValueChanged.AddListener(portraits.toogleBandage);
        Make("Glasses", panel).AddComponent<Toggle>().onValueChanged.AddListener(portraits.toogleGlasses);
    }

    static Dropdown MakeDropdown(string name, GameObject parent, params string[] options)
    {
        var dropdown = Make(name, parent).AddComponent<Dropdown>();
        // FirstOrDefault yields null when there are no options, so ?? leaves the caption empty.
        dropdown.captionText = MakeText("Label", dropdown.gameObject, options.FirstOrDefault() ?? string.Empty);
        dropdown.options.AddRange(options.Select(x => new Dropdown.OptionData(x)));
        return dropdown;
    }

    /// <summary>A portrait collection with its stage positions, left to right.</summary>
    static PortraitControllerCollection Portraits(GameObject canvas)
    {
        var layer = Make("Portraits", canvas);
        var collection = layer.AddComponent<PortraitControllerCollection>();
        collection.PortraitPrefabs = Portrait.PortraitNames.ToArray();
        var positions = Make("Positions", layer);
        // x is indexed by each position's integer value, so every PortraitPosition value must lie
        // from 0 to 8; a value of 3 puts its anchor at x = -4.
        var x = new[] { 0f, 0f, 0f, -4f, -3f, 4f, 3f, -12f, 12f };
        // GetValues lists members in value order; Skip(1) drops the lowest, which gets no anchor.
        collection.positionMaps = Enum.GetValues(typeof(PortraitPosition)).Cast<PortraitPosition>().Skip(1).Select(position =>
        {
            var anchor = (RectTransform)Make(position.ToString(), positions).transform;
            anchor.localPosition = new Vector3(x[(int)position], 0, 0);
            // Each anchor gets a 2 by 2 rect centred on its position.
            anchor.rect = new Rect(-1, -1, 2, 2);
            return new PositionRectTransform { enumPosition = position, inTransform = anchor };
        }).ToArray();
        return collection;
    }

    static GameObject PortraitPrefab(string name, int index)
    {
        var root = Make(name, null);
        var controller = root.AddComponent<PortraitController>();
        // The index is the name's place in PortraitNames, the same order Portraits copies into
        // PortraitPrefabs.
        controller.PortraitIndex = index;
        // Dummy sits under a Scale child and gets a MeshRenderer with its own new Material.
        controller.Dummy = Make("Dummy", Make("Scale", root));
        controller.Dummy.AddComponent<MeshRenderer>().sharedMaterial = new Material();
        controller.characterPoses = new[] { "Pose01", "Pose02" }.Select(poseName =>
        {
            var pose = Make(poseName, root);
            // The speak state's behaviour forwards its Animator callbacks under the name
            // "speaking" to receivers on this pose and its parents.
            pose.AddComponent<Animator>().AddState("speak", 1f, new AnimatorStateBehaviour { BehaviorName = "speaking" });
            Make("Body", pose).AddComponent<HSVMaterialBlockManipulator>();
            var moods = Make("Moods", pose).AddComponent<Moods>();
            moods.AvailableMoods = Portrait.MoodNames.Select(mood =>
            {
                var moodObject = Make("Mood_" + mood, moods.gameObject);
                // Only the Normal mood starts active; the others exist but stay hidden.
                moodObject.SetActive(mood == "Normal");
                return new MoodsMaster
                {
                    Mood = moodObject,
                    OpenEyeSprite = Make("OpenEye", moodObject).AddComponent<SpriteRenderer>(),
                    OpenMouthSprite = Make("OpenMouth", moodObject).AddComponent<SpriteRenderer>(),
                    CloseMouthSprite = Make("CloseMouth", moodObject).AddComponent<SpriteRenderer>(),
                };
            }).ToArray();
            moods.WinkSprite = Make("Wink", moods.gameObject).AddComponent<SpriteRenderer>();
            // Only Pose01 starts active, and its Animator becomes inAnimator below.
            pose.SetActive(poseName == "Pose01");
            return new PoseProperties { characterPose = pose, MoodsMaster = moods };
        }).ToArray();
        controller.inAnimator = controller.characterPoses[0].characterPose.GetComponent<Animator>();
        return root;
    }

    static GameObject LensPrefab(string name)
    {
        var root = Make(name, null);
        // The Effect child carries both the SpriteRenderer and the LensHelper.
        Make("Effect", root, typeof(SpriteRenderer)).AddComponent<LensHelper>();
        return root;
    }

    /// <summary>The first active component of this type on an object of this name.</summary>
    public static T Find<T>(string name)
    {
        // GetComponentsInChildren skips inactive objects, so hidden ones are never found; the
        // first name match in hierarchy order wins, or default when none. The cast to Component
        // requires T to be a component type.
        return UnityEngine.SceneManagement.SceneManager.GetActiveScene().GetRootGameObjects()
            .SelectMany(x => x.GetComponentsInChildren<T>()).FirstOrDefault(x => ((Component)(object)x).name == name);
    }

    /// <summary>Runs one player command, then frames until nothing waits; returns what it shows.</summary>
    public static string Run(string line)
    {
        var words = line.Split(' ');
        // rest is everything after the command word, used whole as a name by click and scene.
        string rest = string.Join(" ", words.Skip(1));
        string output = string.Empty;
        // toggle, select and menu need three or more words and an active target: toggle's name is
        // the words between first and last, the others use the second word. "toggle Great Ending
        // on" checks "Great Ending"; "select PoseDropdown" fails on length before any lookup.
        if ((words[0] == "toggle" || words[0] == "select" || words[0] == "menu") && (words.Length < 3 || Find<Component>(words[0] == "toggle" ? string.Join(" ", words.Skip(1).Take(words.Length - 2)) : words[1]) == null))
        {
            return "no active object for: " + line + "\n";
        }
        try
        {
            switch (words[0])
            {
                case "click":
                    // A disabled button with the right name counts as absent; among matches the
                    // first in hierarchy order is used.
                    var button = UnityEngine.SceneManagement.SceneManager.GetActiveScene().GetRootGameObjects()
                        .SelectMany(x => x.GetComponentsInChildren<Button>()).FirstOrDefault(x => x.name == rest && x.interactable);
                    if (button == null)
                    {
                        output = "no active, interactable button " + rest + "\n";
                    }
                    else
                    {
                        button.onClick.Invoke();
                    }
                    break;
                case "toggle":
                    // Any last word other than "on" turns the toggle off.
                    Find<Toggle>(string.Join(" ", words.Skip(1).Take(words.Length - 2))).isOn = words.Last() == "on";
                    break;
                case "select":
                    // A non-number makes int.Parse throw; the catch logs it and frames still run.
                    Find<Dropdown>(words[1]).value = int.Parse(words[2]);
                    break;
                case "focus":
                    // OnApplicationFocus receives true only for "on".
                    Engine.Broadcast("OnApplicationFocus", words[1] == "on");
                    break;
                case "menu":
                    // The menu item is every word after the object name, compared exactly with
                    // each ContextMenu's menuItem.
                    var item = string.Join(" ", words.Skip(2));
                    // Every MonoBehaviour on the found object is searched, public and non-public
                    // instance methods alike; First throws when nothing matches, and the catch
                    // logs it.
                    var method = Find<MonoBehaviour>(words[1]).gameObject.GetComponents<MonoBehaviour>()
                        .SelectMany(x => x.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                            .Where(m => m.GetCustomAttributes<ContextMenu>().Any(a => a.menuItem == item)).Select(m => new { x, m }))
                        .First();
                    // Invoked with no arguments; an exception inside arrives wrapped in
                    // TargetInvocationException.
                    method.m.Invoke(method.x, null);
                    break;
                case "scene":
                    UnityEngine.SceneManagement.SceneManager.LoadScene(rest);
                    break;
                case "show":
                    break;
                default:
                    // Unknown commands return at once, without running frames.
                    return "unknown command: " + line + "\n";
            }
        }
        catch (Exception e)
        {
            // The reflection wrapper is removed so the log shows the invoked method's own
            // exception.
            Debug.LogException(e is TargetInvocationException ? e.InnerException : e);
        }
        // Frames run after every known command, failed or not, so later commands and show see the
        // settled state.
        Engine.RunUntilIdle();
        // Only show returns the screen; other commands return click's error line or an empty
        // string.
        return words[0] == "show" ? Show() : output;
    }

    /// <summary>The screen as text: the active objects and what their UI shows.</summary>
    public static string Show()
    {
        // The text opens with the active scene's name in brackets.
        var text = new StringBuilder("[" + UnityEngine.SceneManagement.SceneManager.GetActiveScene().name + "]\n");
        foreach (var root in UnityEngine.SceneManagement.SceneManager.GetActiveScene().GetRootGameObjects())
        {
            Show(root.transform, 0, text);
        }
        return text.ToString();
    }

    static void Show(Transform transform, int depth, StringBuilder text)
    {
        var go = transform.gameObject;
        // An inactive object is left out together with all its children.
        if (!go.activeInHierarchy)
        {
            return;
        }
        // Two spaces per level: a button directly under Canvas prints as two spaces, its name and
        // " [button]".
        text.Append(new string(' ', depth * 2)).Append(go.name);
        foreach (var component in go.GetComponents<Component>())
        {
            switch (component)
            {
                case Text label:
                    // Newlines are written as a backslash and n so each object stays on one line.
                    text.Append(" \"").Append(label.text.Replace("\n", "\\n")).Append('"');
                    break;
                case Button button:
                    text.Append(button.interactable ? " [button]" : " [button, not interactable]");
                    break;
                case Toggle toggle:
                    text.Append(toggle.isOn ? " [on]" : " [off]");
                    break;
                case Image image:
                    text.Append(" [image ").Append(image.sprite ? image.sprite.name : "none").Append(']');
                    break;
                case Animator animator:
                    text.Append(" {").Append(animator.ToString()).Append('}');
                    break;
            }
        }
        text.Append('\n');
        for (int i = 0; i < transform.childCount; i++)
        {
            Show(transform.GetChild(i), depth + 1, text);
        }
    }
}
