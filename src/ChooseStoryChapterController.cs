/*
 * Drives the character, story line and chapter selection screen. On start it restores the
 * selection kept in the user data's temporary record and invokes the matching buttons' click
 * handlers to reopen those menus. It then works out the following chapter and its button. Once
 * GetCurrentChapter has filled ChapterData, OnChapterButtonClick either stores the selection and
 * loads the chapter scene, or plays the chapter script through a preview handler to build an
 * excerpt and show purchase offers. Purchases go to StoreController with product ids looked up
 * from user data.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(ChapterScriptReader))]
public class ChooseStoryChapterController : MonoBehaviour {
	public bool AutoClickNextChapterButton = false;
	
	public string Language;
	public string Character;
	public string StoryLine;
	public string Chapter;
	/// <summary>
	/// When set, the preview shows only the whole-story purchase button and hides both chapter
	/// purchase buttons.
	/// </summary>
	public bool PurchaseStoryOnly = false;
	/// <summary>
	/// Save record of the selected chapter as read by GetCurrentChapter; null sends
	/// OnChapterButtonClick to the preview instead of the chapter.
	/// </summary>
	public ChapterSaveData ChapterData;
	
	/// <summary>
	/// Matched against each chapter button's parent object name; ConfirmUnlockStory overwrites it
	/// with the selected chapter.
	/// </summary>
	public string NextChapter;
	public ChapterSaveData NextChapterData;

	public GameObject ChooseCharacterModal;
	/// <summary>
	/// Character and story line buttons are matched by their own object names, chapter buttons by
	/// their parent's name.
	/// </summary>
	public Button[] CharacterButtons;
	public Button[] StoryLineButtons;
	public Button[] ChapterButtons;

	public GameObject PreviewModal;
	public Text TitleText;
	public Text PreviewText;
	public Button PurchaseStoryButton;
	public Button PurchaseChapterNewcomerButton;
	public Button PurchaseChapterButton;
	public StoreController StoreController;
	public RestorePurchaseController RestorePurchaseController;
	
	public Button CharacterButton;
	public Button StoryLineButton;
	public Button NextChapterButton;

	public ChapterScriptReader ChapterScriptReader;

	public SceneManagerHelper SceneManagerHelper;
	
	/// <summary>
	/// Set when a preview starts and cleared only by ClosePreview; while it is set, ShowPreview
	/// starts nothing.
	/// </summary>
	private Coroutine previewCoroutine;
	/// <summary>
	/// Count of script lines already consumed by ShowPreviewCoroutine, shared by both of its loops.
	/// </summary>
	private int LineNumber;
	/// <summary>
	/// Switched through PreviewHandler.SetPreview while the script runs, marking the section whose
	/// text ends up in the preview.
	/// </summary>
	private bool IsPreview;

	// Use this for initialization
	void Start () {
		// Falls back to the sibling component that RequireComponent asks for, and adds one if it
		// is still missing.
		if(!ChapterScriptReader) {
			ChapterScriptReader = GetComponent<ChapterScriptReader>();
		}
		if(!ChapterScriptReader) {
			ChapterScriptReader = gameObject.AddComponent<ChapterScriptReader>();
		}

		// Stays "en" when there is no user data or its saved language is empty.
		Language = "en";
		if(UserData.Instance) {
			Language = !string.IsNullOrEmpty(UserData.Instance.SaveData.Language) ? UserData.Instance.SaveData.Language : "en";
			// Restores the selection that GoToChapterCutscene stored; ClearTempData empties these
			// fields.
			Character = UserData.Instance.TempData.Character;
			StoryLine = UserData.Instance.TempData.StoryLine;
			Chapter = UserData.Instance.TempData.Chapter;
		}
		
		// The character button must be resolved before ShowChooseCharacter decides on the modal,
		// and invoking its click replays the scene's handlers as if it had been tapped.
		GetCharacterButton();
		ShowChooseCharacter();
		
		if(CharacterButton) {
			CharacterButton.onClick.Invoke();
		}
		
		GetStoryLineButton();
		if(StoryLineButton) {
			StoryLineButton.onClick.Invoke();
		}
		
		// Name, save data and button are derived in this order because each step reads the field
		// set by the one before.
		GetNextChapter();
		GetNextChapterData();
		GetNextChapterButton();
		if(NextChapterButton) {
			if(ShouldAutoClickNextChapterButton()) {
				NextChapterButton.onClick.Invoke();
			}
		}
	}
	
	bool ShouldAutoClickNextChapterButton() {
		return AutoClickNextChapterButton && NextChapterData != null && NextChapterData.Unlocked && !NextChapterData.Played && false; // NOTE: disable use case now
	}
	
	[ContextMenu("Get Character Button")]
	public void GetCharacterButton() {
		// Cleared first, so an empty or unmatched Character leaves it null and ShowChooseCharacter
		// opens the modal.
		CharacterButton = null;
		foreach(var button in CharacterButtons) {
			if(button.name == Character) {
				CharacterButton = button;
				break;
			}
		}
	}

	[ContextMenu("Show Choose Character")]
	public void ShowChooseCharacter() {
		if(CharacterButton) {
			ChooseCharacterModal.SetActive(false);
		} else {
			ChooseCharacterModal.SetActive(true);
		}
	}
	
	[ContextMenu("Get Story Line Button")]
	public void GetStoryLineButton() {
		StoryLineButton = null;
		foreach(var button in StoryLineButtons) {
			if(button.name == StoryLine) {
				StoryLineButton = button;
				break;
			}
		}
	}
	
	[ContextMenu("Get Next Chapter")]
	public void GetNextChapter() {
		if(UserData.Instance) {
			NextChapter = UserData.Instance.GetNextChapterForAutoStart(Character, StoryLine, Chapter);
		}
	}
	
	[ContextMenu("Get Next Chapter Data")]
	public void GetNextChapterData() {
		// Skips the lookup when there is no next chapter name, leaving any earlier NextChapterData
		// in place.
		if(UserData.Instance && !string.IsNullOrEmpty(NextChapter)) {
			NextChapterData = UserData.Instance.GetChapterSaveData(Character, StoryLine, NextChapter, false);
		}
	}
	
	[ContextMenu("Get Next Chapter Button")]
	public void GetNextChapterButton() {
		// The field is not reset before the loop, so with no match the earlier button is kept.
		foreach(var button in ChapterButtons) {
			if(button.transform.parent.name == NextChapter) {
				NextChapterButton = button;
				break;
			}
		}
	}
	
	[ContextMenu("Refresh Chapter Buttons")]
	public void RefreshChapterButtons() {
		var hasChanged = false;
		foreach(var chapterButton in ChapterButtons) {
			// The parent gives the chapter name and also carries the Animator that drives the
			// chapter icon.
			var chapterRoot = chapterButton.transform.parent;
			var chapter = chapterRoot.name;
			var chapterData = UserData.Instance.GetChapterSaveData(Character, StoryLine, chapter, false);
			// A chapter without a save record counts as locked, and its button is disabled.
			var unlocked = chapterData != null && chapterData.Unlocked;
			chapterButton.interactable = unlocked;
			if(unlocked) {
				var chapterIcon = chapterRoot.GetComponent<Animator>();
				chapterIcon.SetBool("CGUnlocked", chapterData.CGUnlocked);
				chapterIcon.SetBool("FirstTimeCGUnlocked", chapterData.FirstTimeCGUnlocked);
				// The first-time flag is cleared after it reaches the animator, so the unlock
				// animation plays once; the save is written once at the end, and only if some flag
				// was cleared.
				if(chapterData.FirstTimeCGUnlocked) {
					chapterData.FirstTimeCGUnlocked = false;
					hasChanged = true;
				}
			}
		}
		if(hasChanged) {
			UserData.Instance.Save();
		}
	}
	
	[ContextMenu("Test First Time CG Unlocked Animattion")]
	public void TestFirstTimeCGUnlocked() {
		foreach(var chapterButton in ChapterButtons) {
			var chapterRoot = chapterButton.transform.parent;
			var chapterIcon = chapterRoot.GetComponent<Animator>();
			// Turning the icon off and on restarts its Animator before both flags are forced true,
			// so every chapter replays the unlock animation whatever its save state.
			chapterIcon.gameObject.SetActive(false);
			chapterIcon.gameObject.SetActive(true);
			chapterIcon.SetBool("CGUnlocked", true);
			chapterIcon.SetBool("FirstTimeCGUnlocked", true);
		}
	}
	
	public void ChooseCharacter(string character) {
		Character = character;
	}
	
	public void ChooseStoryLine(string storyLine) {
		StoryLine = storyLine;
	}
	
	public void ChooseChapter(string chapter) {
		Chapter = chapter;
	}
	
	[ContextMenu("Get Current Chapter")]
	public void GetCurrentChapter() {
		ChapterData = UserData.Instance.GetChapterSaveData(Character, StoryLine, Chapter, false);
	}
	
	[ContextMenu("Preview or Go to Chapter")]
	public void OnChapterButtonClick() {
		if(ChapterData != null) {
			GoToChapterCutscene();
		} else {
			ShowPreview();
		}
	}
	
	[ContextMenu("Go to Chapter Cutscene")]
	public void GoToChapterCutscene() {
		if(UserData.Instance) {
			// Replaces the temporary record with the current selection, which Start reads back the
			// next time this controller starts.
			UserData.Instance.TempData = new ChapterSaveData {
				Character = Character,
				StoryLine = StoryLine,
				Chapter = Chapter,
			};
			
			// The first-pick analytics event is sent once, because the flag is cleared and saved
			// right after it.
			if(UserData.Instance.SaveData != null && UserData.Instance.SaveData.FirstTimeChapterChoose) {
				SA_Singleton<AndroidGoogleAnalytics>.Instance.SendEvent("FirstTimeCharacterRecords", "Picked", Character, 1);
				UserData.Instance.SaveData.FirstTimeChapterChoose = false;
				UserData.Instance.Save();
			}
			
			SA_Singleton<AndroidGoogleAnalytics>.Instance.SendEvent("LevelRecods","Playing ",Character+","+StoryLine+","+Chapter, 2);
		}
		
		// The scene change happens even without user data, after the helper's fade delay.
		SceneManagerHelper.ChangeSceneByName("ChapterScene");
	}
	
	[ContextMenu("Show Preview")]
	public void ShowPreview() {
		if(previewCoroutine == null) {
			previewCoroutine = StartCoroutine(ShowPreviewCoroutine());
		}
	}
	
	public void ClosePreview() {
		previewCoroutine = null;
	}

	/// <summary>
	/// Reuses the text-collecting log handler, but lets the script's preview command switch the
	/// controller's IsPreview flag.
	/// </summary>
	class PreviewHandler : CommandLogHandler {
		public ChooseStoryChapterController Controller;
		
		public override void SetPreview(bool v) {
			Controller.IsPreview = v;
		}
	}
	
	IEnumerator ShowPreviewCoroutine() {
		PreviewText.text = string.Empty;
		
		// Waits for the reader to load the chapter script in the current language into its Lines
		// array.
		yield return StartCoroutine(ChapterScriptReader.GetTextCoroutine(Character, StoryLine, Chapter, Language));
		
		LineNumber = 0;
		IsPreview = false;
		
		var dialogParser = new DialogParser {
			OutputPart = DialogParser.Part.Preview,
		};
		var textReplacementHandler = new TextReplacementHandler {
			GetVariableValue = GetVariableValue,
		};
		var handler = new PreviewHandler {
			Controller = this,
		};
		
		var Lines = ChapterScriptReader.Lines;
		// First pass: each parsed command goes through the preview handler only, stopping mid-line
		// as soon as one turns IsPreview on.
		while(!IsPreview && LineNumber < Lines.Length) {
			// Incremented before indexing, so after a break the second loop resumes at the line
			// after the one where the preview began.
			LineNumber++;
			
			var line = Lines[LineNumber - 1].Trim();
			
			var commands = dialogParser.ParseLine(line);
			foreach(var command in commands) {
				if(IsPreview) {
					break;
				} else {
					yield return StartCoroutine(command.Do(handler));
				}
			}
		}
		// Second pass: each command first goes through text replacement with user variables, then
		// through the handler, until a command turns IsPreview off or the script ends.
		while(IsPreview && LineNumber < Lines.Length) {
			LineNumber++;
			
			var line = Lines[LineNumber - 1].Trim();
			
			var commands = dialogParser.ParseLine(line);
			foreach(var command in commands) {
				yield return StartCoroutine(command.Do(textReplacementHandler));
				yield return StartCoroutine(command.Do(handler));
				
				if(!IsPreview) {
					break;
				}
			}
		}
		
		Debug.Log("handler text: " + handler.CurrentText);
		
		// CurrentText holds every line the handler logged, joined with newlines.
		PreviewText.text = handler.CurrentText;
		
		// Without user data the purchase buttons keep their current visibility.
		if(UserData.Instance) {
			if(PurchaseStoryOnly) {
				PurchaseStoryButton.gameObject.SetActive(true);
				PurchaseChapterNewcomerButton.gameObject.SetActive(false);
				PurchaseChapterButton.gameObject.SetActive(false);
			} else {
				// Whether chapter "3" has a save record decides if the whole-story offer is still
				// shown.
				var data = UserData.Instance.GetChapterSaveData(Character, StoryLine, "3", false);
				var chapter3Purchased = data != null;
				PurchaseStoryButton.gameObject.SetActive(!chapter3Purchased);
				// The newcomer offer replaces the regular one only for chapter "2" while the
				// newcomer package is unbought, so exactly one of the two chapter buttons is
				// visible.
				var newcomer = (Chapter == "2" && !UserData.Instance.SaveData.NewcomerPackageBought);
				PurchaseChapterNewcomerButton.gameObject.SetActive(newcomer);
				PurchaseChapterButton.gameObject.SetActive(!newcomer);
			}
		}
		
		PreviewModal.SetActive(true);
	}
	
	string GetVariableValue(string name) {
		return UserData.Instance.GetUserVariable(name);
	}
	
	public void BuyStory() {
		// The purchase result comes back through StoreController's IAP event handlers, not through
		// this method.
		var productId = UserData.Instance.GetStoryIapProductId(Character, StoryLine);
		StoreController.BuyProduct(productId);
	}
	
	public void BuyChapter(bool newcomer) {
		var productId = UserData.Instance.GetChapterIapProductId(Character, StoryLine, Chapter, newcomer);
		StoreController.BuyProduct(productId);
	}
	
	public void ConfirmUnlockStory() {
		// force go to chapter selected
		NextChapter = Chapter;
		
		// Finds the button for the selected chapter and invokes its click, going through the same
		// scene wiring as a tap.
		GetNextChapterButton();
		if(NextChapterButton) {
			NextChapterButton.onClick.Invoke();
		}
	}
}
