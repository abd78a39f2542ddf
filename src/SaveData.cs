/*
 * Serializable records that are written to the save file. SaveData holds the settings, the resume
 * point, purchases, user variables and one ChapterSaveData per chapter. Each chapter record is
 * identified by a key that joins character, story line and chapter with commas.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class SaveData
{
	public string Language;
	public List<ChapterSaveData> ChapterSaveDatas;
	public bool BGMOn;
	public bool SEOn;
	public int TextSpeed;
    public bool FirstTimeChapterChoose = true;
    public bool NewcomerPackageBought;
	public string ContinueGame;
	public List<string> StoreItems;
    public List<UserVariable> UserVariables;

    /// <summary>
    /// Not written to the file, so it is false again after every load.
    /// </summary>
    [NonSerialized]
    public bool RestoredPurchaseCalled;
}

[Serializable]
public class ChapterSaveData
{
	/// <summary>
	/// Stored with the record so the key survives a save and load.
	/// </summary>
	[UnityEngine.SerializeField]
	private string _Key;

    public string Character;
    public string StoryLine;
	public string Chapter;
	public bool Unlocked;
    public bool Purchased;
    public bool Played;
    public int MostRecentChapterScore;
    public int HighestChapterScore;
    public bool CGUnlocked;
    public bool FirstTimeCGUnlocked;
    public bool CGRead;
    public List<ChoiceRecords> ChoiceRecords;

    [NonSerialized]
    public bool BadEnding;

    /// <summary>
    /// Built on the first read and cached. If Character, StoryLine or Chapter change afterwards,
    /// the key stays old until CreateKey runs.
    /// </summary>
    public string Key 
    {
        get
        {
            if (string.IsNullOrEmpty(_Key))
            {
                _Key = GetKey(Character, StoryLine, Chapter);
            }
            return _Key;
        }
	}

	public void CreateKey()
	{
		_Key = GetKey(Character, StoryLine, Chapter);
	}

	/// <summary>
	/// The prologue uses empty character and chapter, so its key is ",Prologue,".
	/// </summary>
	public static string GetKey(string character, string storyLine, string chapter)
    {
        return string.Format("{0},{1},{2}", character, storyLine, chapter);
    }
}
