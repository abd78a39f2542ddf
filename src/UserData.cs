/*
 * Keeps one persistent object that owns the player's SaveData. It loads the data from a binary
 * file at start, or creates defaults, and writes it back only when Save runs. Chapter records are
 * found and created by key, with the prologue always normalized to an empty character and chapter.
 * Finishing a chapter merges its score and choice counts into the record and unlocks the next
 * chapters and endings. The object also turns store product ids into purchases, raises events when
 * settings change and keeps named user variables. Awake must run first because it sets the file
 * path that every file operation uses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

[Serializable]
public class UserData : MonoBehaviour
{
	/// <summary>
	/// The in-memory state read by every accessor. Changes reach disk only through Save.
	/// </summary>
	public SaveData SaveData;
	/// <summary>
	/// Progress of the chapter being played. ContinueController fills it before opening the chapter
	/// scene.
	/// </summary>
	public ChapterSaveData TempData;
	public static UserData Instance;
	private string saveFileName;
	public event Action<float> BGMVolumeChanged;
	public event Action<float> SEVolumeChanged;
	public event Action<float> TextSpeedChanged;
	/// <summary>
	/// The first instance survives scene loads. Any later copy destroys its own object and returns
	/// before the setup below, so tracking and the file path are set up once.
	/// </summary>
	void Awake() 
	{
		Input.multiTouchEnabled = false;

		if(Instance == null )
		{
			DontDestroyOnLoad(gameObject);
			Instance = this; 
			
		}else if(Instance != this)
		{
			Destroy(gameObject);
			return;   
		}

		SA_Singleton<AndroidGoogleAnalytics>.Instance.StartTracking();
		SA_Singleton<AndroidGoogleAnalytics>.Instance.SetLogLevel(GPLogLevel.VERBOSE);

		if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			Environment.SetEnvironmentVariable("MONO_REFLECTION_SERIALIZER", "yes");
		}

		// Set only here, so LoadData, Save and DeleteSave depend on Awake having run.
		saveFileName = Application.persistentDataPath + "/playerInfo_v1.0.1.dat";
		Debug.Log("saveFileName = " + saveFileName);
	}
	
	// Use this for initialization
	void Start () 
	{
		// A missing file gives null from LoadData, and CreateData always returns a new object, so
		// a first launch starts from the defaults.
		SaveData = LoadData() ?? CreateData() ?? SaveData;
		// Keeps a TempData that was assigned before Start; otherwise starts with an empty record.
		TempData = TempData ?? new ChapterSaveData();

	}



    [ContextMenu("Create Data")]
	public void TestCreateData()
	{
		SaveData = CreateData();
    }

    /// <summary>
    /// Builds default settings and seeds the prologue and chapter 1 of the main story for four
    /// characters, each unlocked and purchased. The records are added to the new object passed in,
    /// not to the SaveData field, which may still be null here.
    /// </summary>
    public SaveData CreateData()
    {

        SaveData saveData = new SaveData
        {
            BGMOn = true,
            SEOn = true,
            TextSpeed = 0,
			Language = "zh-cn",
            NewcomerPackageBought = false,
            ChapterSaveDatas = new List<ChapterSaveData>(),
        };

        ChapterSaveData chapterSaveData;

        {
            chapterSaveData = CreateChapterSaveData(saveData, string.Empty, "Prologue", string.Empty);
            chapterSaveData.Unlocked = true;
            chapterSaveData.Purchased = true;
        }

        {
            chapterSaveData = CreateChapterSaveData(saveData, "Felix", "Main", "1");
            chapterSaveData.Unlocked = true;
            chapterSaveData.Purchased = true;
        }

        {
            chapterSaveData = CreateChapterSaveData(saveData, "Phil", "Main", "1");
            chapterSaveData.Unlocked = true;
            chapterSaveData.Purchased = true;
        }


        {
            chapterSaveData = CreateChapterSaveData(saveData, "Ethan", "Main", "1");
            chapterSaveData.Unlocked = true;
            chapterSaveData.Purchased = true;
        }

        {
            chapterSaveData = CreateChapterSaveData(saveData, "Adrian", "Main", "1");
            chapterSaveData.Unlocked = true;
            chapterSaveData.Purchased = true;
        }

        return saveData;

    }

	[ContextMenu("Load Data")]
	public void TestLoadData()
	{
		SaveData = LoadData();
	}
	/// <summary>
	/// Returns null when no file exists. Deserialization goes through SaveDataBinder, so a stored
	/// type outside its allowed set throws SerializationException to the caller.
	/// </summary>
	public SaveData LoadData()
	{
		if(File.Exists(saveFileName))
		{
			using (FileStream fs = File.Open(saveFileName, FileMode.Open))
			{
                BinaryFormatter bf = new BinaryFormatter();
                bf.Binder = new SaveDataBinder();
                SaveData saveData = (SaveData)bf.Deserialize(fs);
				Debug.Log("load successful");
				return saveData;
			}
		}
		else
		{
			Debug.LogWarning("file does not exist");
			return null;
		}
	}

	[ContextMenu("Save Data")]
	public void Save()
	{
		// File.Create replaces any existing file with the whole current SaveData.
		using (FileStream fs = File.Create(saveFileName))
		{
			var bf = new BinaryFormatter();
			bf.Serialize(fs, SaveData);
			Debug.Log("save successful");
		}
	}

	[ContextMenu("Delete Save")]
	public void DeleteSave()
	{
		if(File.Exists(saveFileName))
		{
			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				File.Delete("/private" + saveFileName);
			}
			else
			{
				File.Delete(saveFileName);

			}
			Debug.Log("save file deleted");
		}
	}

	[ContextMenu("Test Update Chapter Progress")]
	public void TestUpdateChapterProgress()
	{
		UpdateChapterProgress(TempData);
	}
	/// <summary>
	/// Reloads from disk first when a save exists, so unsaved in-memory changes are replaced by the
	/// stored state before the language is written.
	/// </summary>
	public void changeLanguage(string Language){
		SaveData = LoadData() ?? SaveData;
		SaveData.Language = Language;
		Save();
	}

	/// <summary>
	/// Looks the record up first and creates it only if missing, so repeated calls return the same
	/// record instead of adding another with that key.
	/// </summary>
	public ChapterSaveData GetOrCreateChapterSaveData(string character, string storyLine, string chapter, bool log=false)
	{
		return GetChapterSaveData(character, storyLine, chapter, log) ?? CreateChapterSaveData(character, storyLine, chapter, log);
	}

    public ChapterSaveData GetChapterSaveData(string character, string storyLine, string chapter, bool log = false)
    {
        ChapterSaveData chapterSaveData = null;

		if(SaveData != null)
		{
            // Any prologue lookup is normalized. ("X", "Prologue", "3") searches for the key
            // ",Prologue,".
            if (storyLine == "Prologue")
            {
                character = string.Empty;
                chapter = string.Empty;
            }

            string key = ChapterSaveData.GetKey(character, storyLine, chapter);

            // Linear scan where the first match wins. ChapterSaveDatas must not be null.
            foreach (ChapterSaveData x in SaveData.ChapterSaveDatas)
            {
                if (x.Key == key)
                {
                    chapterSaveData = x;
                    break;
                }
            }
		}

		if(log)
		{
			Debug.LogFormat("GetChapterSaveData({0}, {1}, {2})={3}", character, storyLine, chapter, chapterSaveData == null ? "null" : "okay");
		}
		return chapterSaveData;
    }

    public ChapterSaveData CreateChapterSaveData(string character, string storyLine, string chapter, bool log=false)
    {
        var saveData = SaveData;
        return CreateChapterSaveData(saveData, character, storyLine, chapter, log);
    }

    /// <summary>
    /// Appends without checking for an existing key; a direct call with a known key adds a second
    /// record that lookups never reach. Returns null when saveData is null.
    /// </summary>
    public ChapterSaveData CreateChapterSaveData(SaveData saveData, string character, string storyLine, string chapter, bool log=false)
	{
        ChapterSaveData chapterSaveData = null;

        if (saveData != null)
        {
            if (storyLine == "Prologue")
            {
                character = string.Empty;
                chapter = string.Empty;
            }

            chapterSaveData = new ChapterSaveData
            {
                Character = character,
                StoryLine = storyLine,
                Chapter = chapter
            };
            // Fixes the key now so it is stored in the save file.
            chapterSaveData.CreateKey();

            saveData.ChapterSaveDatas.Add(chapterSaveData);
        }

        if (log)
        {
            Debug.LogFormat("CreateChapterSaveData({0}, {1}, {2})={3}", character, storyLine, chapter, chapterSaveData == null ? "null" : "okay");
        }
        return chapterSaveData;

    }

    /// <summary>
    /// Copies the ending and first-time CG flags into TempData, then merges the finished chapter
    /// into its stored record, creating it if needed. Nothing is written to disk here.
    /// </summary>
    public void UpdateChapterProgress(ChapterSaveData tempData)
	{
		TempData.BadEnding = tempData.BadEnding;
		TempData.FirstTimeCGUnlocked = tempData.FirstTimeCGUnlocked;

		var toPersist = GetOrCreateChapterSaveData(tempData.Character, tempData.StoryLine, tempData.Chapter);

        if (toPersist != null)
        {
            UpdateChapterProgress(toPersist, tempData.BadEnding, tempData.CGUnlocked, tempData.FirstTimeCGUnlocked, tempData.MostRecentChapterScore, tempData.ChoiceRecords);
        }
	}

	/// <summary>
	/// Examples: "3" gives "4". "7" gives "8a" when chapters 1 to 7 all have CGUnlocked, otherwise
	/// "8b". The prologue, an empty chapter, "8a" and "8b" give null. Any other chapter must be an
	/// integer string for int.Parse.
	/// </summary>
	public string GetNextChapterForAutoStart(string character, string storyLine, string chapter)
	{
		string nextChapter = null;

		if(storyLine == "Prologue")
		{
			nextChapter = null;
		}
		else if(string.IsNullOrEmpty(chapter))
		{
			nextChapter = null;
		}
		else if(chapter == "8a" || chapter == "8b")
		{
			nextChapter = null;
		}
		else if(chapter == "7")
		{
			bool greatEnding = CanUnlockGreatEnding(character, storyLine);
			nextChapter = greatEnding ? "8a" : "8b";
		}
		else
		{
			int chapterNumber = int.Parse(chapter);
			nextChapter = (chapterNumber + 1).ToString();
		}

		return nextChapter;
	}

	/// <summary>
	/// True only if records for chapters "1" to "7" all exist and all have CGUnlocked.
	/// </summary>
	private bool CanUnlockGreatEnding(string character, string storyLine)
	{
		for (int i = 1; i <= 7; i++)
		{
			var x = GetChapterSaveData (character, storyLine, i.ToString ());
			if (x == null || !x.CGUnlocked)
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Needs both endings and all seven chapters to have CGUnlocked.
	/// </summary>
	private bool CanUnlockBonusCg(string character, string storyLine)
	{
		var end8a = GetChapterSaveData(character, storyLine, "8a");
		if(end8a == null || !end8a.CGUnlocked)
		{
			return false;
		}

		var end8b = GetChapterSaveData(character, storyLine, "8b");
		if(end8b == null || !end8b.CGUnlocked)
		{
			return false;
		}

		for (int i = 1; i <= 7; i++)
		{
			var x = GetChapterSaveData(character, storyLine, i.ToString());
			if (x == null || !x.CGUnlocked)
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Choice counts are merged even after a bad ending; every other update needs a good ending.
	/// MostRecentChapterScore is always overwritten while the highest score keeps the maximum: with
	/// a highest of 80 and a score of 60, the values become 60 and 80. CG flags are only ever set,
	/// never cleared.
	/// </summary>
	private void UpdateChapterProgress(ChapterSaveData toPersist,
		bool badEnding,
		bool cgUnlocked,
		bool firstTimeCgUnlocked,
		int score,
		List<ChoiceRecords> choiceRecords)
	{
		if (choiceRecords != null)
		{
			UpdateChoiceRecords(toPersist, choiceRecords);
        }
        
		if (!badEnding)
		{
			toPersist.Played = true;

			toPersist.MostRecentChapterScore = score;
			if (score > toPersist.HighestChapterScore)
			{
				toPersist.HighestChapterScore = score;
			}

			if (cgUnlocked)
			{
				toPersist.CGUnlocked = true;
			}

			if (firstTimeCgUnlocked)
			{
				toPersist.FirstTimeCGUnlocked = true;
			}

			var character = toPersist.Character;
			var storyLine = toPersist.StoryLine;
			var chapter = toPersist.Chapter;

            if (storyLine != "Prologue")
            {
                // Chapter 7 unlocks only "8b" here, and "8a" is unlocked by the great-ending check
                // below. A number n unlocks n+1, so "6" unlocks "7".
                if (chapter == "8a" || chapter == "8b")
                {
                }
                else if (chapter == "7")
                {
                    var nextChapter = GetOrCreateChapterSaveData(character, storyLine, "8b");
                    nextChapter.Unlocked = true;
                }
                else
                {
                    var chapterNumber = int.Parse(chapter);
                    var nextChapter = GetOrCreateChapterSaveData(character, storyLine, (chapterNumber + 1).ToString());
                    nextChapter.Unlocked = true;
                }

                // Runs after this chapter's CGUnlocked was set above, so finishing chapter 7 with
                // its CG can unlock "8a" in the same call.
                if (CanUnlockGreatEnding(character, storyLine))
                {
                    var end8a = GetOrCreateChapterSaveData(character, storyLine, "8a");
                    end8a.Unlocked = true;
                }

                if (CanUnlockBonusCg(character, storyLine))
                {
                    var bonusCg = GetOrCreateChapterSaveData(character, storyLine, "Bonus");
                    bonusCg.Unlocked = true;
                    bonusCg.CGUnlocked = true;
                }

            }
		}
	}

	/// <summary>
	/// Pads the stored list to the incoming length, then adds the counts slot by slot: stored
	/// [1,0,2] plus incoming [0,1,0] gives [1,1,2]. Padded entries have three slots.
	/// </summary>
	private void UpdateChoiceRecords(ChapterSaveData toPersist, List<ChoiceRecords> choiceRecords)
	{
		if (toPersist.ChoiceRecords == null)
		{
			toPersist.ChoiceRecords = new List<ChoiceRecords>();
		}

		EnsureEnough(toPersist.ChoiceRecords, choiceRecords.Count);
		for (int i = 0; i < choiceRecords.Count; i++)
		{
            for (int c = 0; c < choiceRecords[i].Choices.Length; c++)
            {
                toPersist.ChoiceRecords[i].Choices[c] += choiceRecords[i].Choices[c];
            }

		}
	}

	/// <summary>
	/// Increments one answer count, padding the list so the question index exists. An empty list
	/// with index 2 and choice 1 grows to three entries, and the third becomes [0,1,0].
	/// </summary>
	public void ChooseAnswer(List<ChoiceRecords> choiceRecords, int multipleChoiceIndex, int choice)
	{
		int requiredCount = multipleChoiceIndex + 1;

		EnsureEnough(choiceRecords, requiredCount);

		choiceRecords[multipleChoiceIndex].Choices[choice]++;
	}

	/// <summary>
	/// Only appends zeroed three-slot records until Count reaches requiredCount. It never shrinks
	/// the list or changes existing entries.
	/// </summary>
	public void EnsureEnough(List<ChoiceRecords> choiceRecords, int requiredCount)
    {
        if (choiceRecords.Capacity < requiredCount)
        {
            choiceRecords.Capacity = requiredCount;
        }

        for (var i = choiceRecords.Count; i < requiredCount; i++)
		{
			choiceRecords.Add(new ChoiceRecords
			{
				Choices = new[] { 0, 0, 0 }
			});
		}
	}

	/// <summary>
	/// Changes memory only; the caller saves.
	/// </summary>
	public void SetContinueGame(string ContinueGame)
	{
		SaveData.ContinueGame = ContinueGame;
		Debug.Log ("ContinueGame change = " + SaveData.ContinueGame);
	}

	public bool AnyNewCG()
	{
		foreach (var x in SaveData.ChapterSaveDatas)
		{
			if (IsNewCG(x))
			{
				return true;
			}
		}
		return false;
	}

	public bool AnyNewCG(string character, string storyLine)
	{
		foreach (var x in SaveData.ChapterSaveDatas)
		{
			if (x != null && x.Character == character && x.StoryLine == storyLine && IsNewCG(x))
			{
				return true;
			}
		}
		return false;
	}

	public bool IsNewCG(string character, string storyLine, string chapter)
	{
		var chapterData = GetChapterSaveData(character, storyLine, chapter);
		return IsNewCG(chapterData);
	}

	/// <summary>
	/// New means unlocked, CG unlocked and not yet viewed. A null record is not new.
	/// </summary>
	public bool IsNewCG(ChapterSaveData chapterData)
	{
		return chapterData != null && chapterData.Unlocked && chapterData.CGUnlocked && !chapterData.CGRead;
	}

	/// <summary>
	/// Creates the record if it is missing, and does not save.
	/// </summary>
	public void SetCGRead(string character, string storyLine, string chapter)
	{
		var chapterData = GetOrCreateChapterSaveData(character, storyLine, chapter);
		chapterData.CGRead = true;
	}

    public bool GetBGMOn()
    {
        return SaveData.BGMOn;
    }

    public bool GetSEOn()
    {
        return SaveData.SEOn;
    }

    public int GetTextSpeed()
    {
        return SaveData.TextSpeed;
    }

	public void SetBGMon(bool bgm)
	{
		SaveData.BGMOn = bgm;
		Debug.Log("BGMOn change = " + SaveData.BGMOn);
		RaiseBGMVolumeChanged();
	}

	/// <summary>
	/// Listeners get 1 when the setting is on and 0 when it is off.
	/// </summary>
	public void RaiseBGMVolumeChanged()
	{
        if (BGMVolumeChanged != null)
        {
            BGMVolumeChanged(SaveData.BGMOn ? 1f : 0f);
        }
	}

	public void SetSEon(bool se)
	{
		SaveData.SEOn = se;
		Debug.Log("SEOn change = " + SaveData.SEOn);
		RaiseSEVolumeChanged();
	}

	public void RaiseSEVolumeChanged()
	{
        if (SEVolumeChanged != null)
        {
            SEVolumeChanged(SaveData.SEOn ? 1f : 0f);
        }
	}

	public void SetTextSpeed(int textSpeed)
	{
		SaveData.TextSpeed = textSpeed;
		Debug.Log ("TextSpeed change = " + SaveData.TextSpeed);
		RaiseTextSpeedChanged();
	}

	/// <summary>
	/// Needs a GameTextSpeed instance, which converts the stored level into the value sent to
	/// listeners.
	/// </summary>
	public void RaiseTextSpeedChanged()
	{
        if (TextSpeedChanged != null && GameTextSpeed.Instance != null)
		{
			TextSpeedChanged(GameTextSpeed.Instance.GetSpeed(SaveData.TextSpeed));
		}
	}



	/// <summary>
	/// The fixed prefix, then story line, character and "All", all lowercased.
	/// </summary>
	public string GetStoryIapProductId(string character, string storyLine)
	{
		var productId = string.Format("com.MD.LOVE.LOVING.{0}.{1}.All", storyLine, character);
		productId = productId.ToLower();
		return productId;
	}

	/// <summary>
	/// Chapter 7 has one id covering it and both endings. Newcomer chapter 2 has its own id, with a
	/// separate variant for one character. Every other chapter uses "Ch" plus its value.
	/// PurchaseProduct parses these ids back.
	/// </summary>
	public string GetChapterIapProductId(string character, string storyLine, string chapter, bool newcomer=false)
	{
		string productId;
		if (chapter == "7")
		{
			productId = string.Format("com.MD.LOVE.LOVING.{0}.{1}.Ch7andendings", storyLine, character);
		}
		else if(chapter == "2" && newcomer)
		{
			if (character == "Ethan")
			{
				productId = string.Format("com.MD.LOVE.LOVING.{0}.{1}.Ch2NEW2", storyLine, character);
			}
			else
			{
				productId = string.Format("com.MD.LOVE.LOVING.{0}.{1}.Ch2NEW", storyLine, character);
			}
		}
		else
		{
			productId = string.Format("com.MD.LOVE.LOVING.{0}.{1}.Ch{2}", storyLine, character, chapter);
		}
		productId = productId.ToLower();
		return productId;
	}

	/// <summary>
	/// Drops as many leading characters as the fixed prefix has, splits the rest on '.' and
	/// capitalizes only the first letter. Example: "main.x.ch3" gives story line Main, character X
	/// and chapter 3.
	/// </summary>
	public void PurchaseProduct(string productId)
	{
		Debug.Log("<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<< "+ productId + " >>>>>>>>>>>>>>>>>>>>>>>>>>>>> ");
		var partOfProductId = productId.Remove(0, "com.MD.LOVE.LOVING.".Length);
		var splits = partOfProductId.Split('.');

		var storyLine = Capitalize(splits[0]);
		var character = Capitalize(splits[1]);
		var chapter = splits[2].ToLower();

		Debug.LogFormat("character={0} storyLine={1} chapter={2}", character, storyLine, chapter);

		if (chapter == "all")
		{
			PurchaseStory(character, storyLine);
		}
		else if (chapter == "ch2new" || chapter == "ch2new2")
		{
			PurchaseChapter(character, storyLine, "2", true);
		}
		else if (chapter == "ch7andendings")
		{
			PurchaseChapter(character, storyLine, "7");
			PurchaseChapter(character, storyLine, "8a");
			PurchaseChapter(character, storyLine, "8b");
		}
		else
		{
			// "ch3" becomes "3", and the number parse also turns "ch03" into "3".
			var chapterNumber = int.Parse(chapter.Remove(0, "ch".Length)); //Ch1 
			PurchaseChapter(character, storyLine, chapterNumber.ToString());
		}
	}

	private string Capitalize(string word)
	{
		return string.Format("{0}{1}", word.Substring(0, 1).ToUpper(), word.Substring(1));
	}

	/// <summary>
	/// Marks chapters 1 to 7 and both endings purchased, creating missing records. It does not
	/// unlock or save.
	/// </summary>
	public void PurchaseStory(string character, string storyLine)
	{
		Debug.LogFormat("PurchaseStory({0}, {1})", character, storyLine);
		for(int i=1; i<=7; i++)
		{
			var chapter = GetOrCreateChapterSaveData(character, storyLine, i.ToString(), true);
			chapter.Purchased = true;
		}

		{
			var chapter = GetOrCreateChapterSaveData(character, storyLine, "8a", true);
			chapter.Purchased = true;
		}

		{
			var chapter = GetOrCreateChapterSaveData(character, storyLine, "8b", true);
			chapter.Purchased = true;
		}
	}

	public void PurchaseChapter(string character, string storyLine, string chapter, bool newcomer=false)
	{
		Debug.LogFormat("PurchaseChapter({0}, {1}, {2}) {3}", character, storyLine, chapter, newcomer);
		var chapterData = GetOrCreateChapterSaveData(character, storyLine, chapter, true);
		// NewcomerPackageBought is set only for the newcomer chapter-2 id. Nothing here writes to
		// disk.
		chapterData.Purchased = true;
		if(newcomer)
		{
			SaveData.NewcomerPackageBought = true;
		}
	}

	public bool HasStoreItem(string productId)
	{
		if (SaveData.StoreItems != null)
			foreach (var storeItem in SaveData.StoreItems)
				if (productId.Equals (storeItem))
					return true;

		return false;
	}
	/// <summary>
	/// Adds only ids not already present and saves at once, unlike the purchase methods.
	/// </summary>
	public void StoreItem(string productId)
	{
		if (SaveData.StoreItems == null) {
			SaveData.StoreItems = new List<string> ();
		} 

		if (!HasStoreItem (productId))
		{
			Instance.SaveData.StoreItems.Add (productId);
			Instance.Save ();
			Debug.Log ("SaveData.StoreItems successed add " + productId);
		}
	}

    public string GetUserVariable(string name)
    {
        if (SaveData == null)
        {
            return null;
        }

        return GetUserVariable(SaveData.UserVariables, name);
    }

    /// <summary>
    /// Returns the value of the first entry with the name, or null when the list or the name is
    /// missing.
    /// </summary>
    public string GetUserVariable(List<UserVariable> Variables, string name)
    {
        if (Variables != null)
        {
            UserVariable variable = Variables.Find(x => x.Name == name);
            if (variable != null)
            {
                return variable.Value;
            }
        }

        return null;
    }

    public void SetUserVariable(string name, string value)
    {
        if (SaveData != null)
        {
            SetUserVariable(ref SaveData.UserVariables, name, value);
        }
    }

    /// <summary>
    /// Replaces the first entry with the name or appends a new one. The list is passed by ref, so a
    /// null list is created and assigned back to the caller's field.
    /// </summary>
    public void SetUserVariable(ref List<UserVariable> variables, string name, string value)
    {
        UserVariable pair = new UserVariable { Name = name, Value = value };
        if (variables == null)
        {
            variables = new List<UserVariable>();
        }

        int index = variables.FindIndex(x => x.Name == name);

        if (index != -1)
        {
            variables[index] = pair;
        }
        else
        {
            variables.Add(pair);
        }

    }

    public void UpdateVariables(List<UserVariable> TempVariables)
    {
        if(SaveData != null)
        {
            MergeVariables(ref SaveData.UserVariables, TempVariables);
        }
    }

    /// <summary>
    /// A null source does nothing. A null target gets a new list with the source entries. Otherwise
    /// each source entry is set by name, so a later duplicate in the source wins.
    /// </summary>
    public void MergeVariables(ref List<UserVariable> target, List<UserVariable> source)
    {
        if (source != null)
        {
            if (target == null)
            {
                target = new List<UserVariable>(source);
            }
            else
            {
                foreach (UserVariable changedVariable in source)
                {
                    SetUserVariable(ref target, changedVariable.Name, changedVariable.Value);
                }
            }
        }
    }

    /// <summary>
    /// Restricts which types the save file may create during deserialization. Names that do not
    /// resolve, or resolve to a disallowed type, throw SerializationException.
    /// </summary>
    private sealed class SaveDataBinder : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            Type type = Type.GetType(typeName + ", " + assemblyName);
            if (type == null || !IsAllowed(type))
            {
                throw new SerializationException("Unexpected type in save file: " + typeName);
            }
            return type;
        }

        /// <summary>
        /// Arrays are checked by element type. Generic types need every argument allowed and then a
        /// definition that is List&lt;&gt;. List&lt;ChapterSaveData&gt; and int[] pass; a
        /// Dictionary of strings to ints fails.
        /// </summary>
        private static bool IsAllowed(Type type)
        {
            if (type.IsArray)
            {
                return IsAllowed(type.GetElementType());
            }

            if (type.IsGenericType)
            {
                foreach (Type argument in type.GetGenericArguments())
                {
                    if (!IsAllowed(argument))
                    {
                        return false;
                    }
                }
                type = type.GetGenericTypeDefinition();
            }

            return type.Assembly == typeof(SaveData).Assembly
                || type.IsPrimitive
                || type.IsEnum
                || type == typeof(string)
                || type == typeof(List<>);
        }
    }
}
