/*
 * Routes the "continue" action from a saved resume point. SaveContinueGame stores
 * "character,storyLine,chapter" in the save and writes it to disk, and ClearContinueGame empties
 * it. GoContinueGame reads that value back, loads it into UserData.TempData and opens the chapter
 * scene, or opens the chapter chooser when there is nothing to resume.
 */
using UnityEngine;

public class ContinueController : MonoBehaviour {

    public SceneManagerHelper SceneHelper;

    public void GoContinueGame()
    {
		var saveData = UserData.Instance.SaveData;

        if (saveData != null)
        {
            var continueGame = saveData.ContinueGame;

            Debug.Log (continueGame);

            // A resume point in the prologue whose record is already Played goes to the chooser
            // rather than replaying it. An unplayed prologue falls through to the branch that
            // loads the chapter.
            if (!string.IsNullOrEmpty(continueGame) && continueGame.Contains("Prologue"))
            {
                ChapterSaveData chapterSaveData = UserData.Instance.GetChapterSaveData(string.Empty, "Prologue", string.Empty);

                if (chapterSaveData != null && chapterSaveData.Played)
                {
                    SceneHelper.ChangeSceneByName("ChooseStoryChapterScene");

                    return;
                }
            }

            // Null or empty means ClearContinueGame ran or nothing was ever saved.
            if (string.IsNullOrEmpty(continueGame)){
                SceneHelper.ChangeSceneByName("ChooseStoryChapterScene");

            }else{
                // TempData must be filled before the scene change, so the chapter scene finds the
                // chapter to load.
                PushContinueGame(continueGame);

                Debug.Log ("Continue the Game & Go ChapterScene");

                SceneHelper.ChangeSceneByName("ChapterScene");
            }
        }
    }

	/// <summary>
	/// Reverses SaveContinueGame: "A,Main,3" becomes Character "A", StoryLine "Main", Chapter "3".
	/// It expects at least three comma-separated parts.
	/// </summary>
	private void PushContinueGame(string continueGame)
    {
        string[] splits = continueGame.Split(',');

        UserData.Instance.TempData = new ChapterSaveData
        {
            Character = splits[0],
            StoryLine = splits[1],
            Chapter = splits[2]
        };
    }

	public void SaveContinueGame(string character, string storyLine, string chapter)
	{
		if (UserData.Instance != null)
		{
			// Commas inside the arguments would shift the fields when PushContinueGame splits
			// them.
			var continueGame = string.Format("{0},{1},{2}", character, storyLine, chapter);
			UserData.Instance.SetContinueGame(continueGame);

			UserData.Instance.Save();


		}

	}

	public void ClearContinueGame()
	{
		if (UserData.Instance != null)
		{
			UserData.Instance.SetContinueGame(null);
			UserData.Instance.Save();
		}
	}
}
