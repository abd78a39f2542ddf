/*
 * Tests the game's user data store, driven through the static Data API and the scene host. They
 * cover first-start defaults, saving and reloading the save file, chapter progress and unlocks,
 * choice and variable records, CG read flags, purchases and audio settings. Each test starts a
 * scene through Host before touching Data. State is then read back either from Data.SaveData in
 * memory or by reloading the file with Data.LoadData. Finish and Chapter are fixed to Felix's Main
 * storyline, so the chapter tests only touch that story.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using Xunit;

/// <summary>
/// A serializable type from outside the game's save model, written to the save file so that loading
/// it can be shown to fail.
/// </summary>
[Serializable]
public class Foreign
{
    public int Value;
}

public class UserDataTests : GameTest
{
    /// <summary>
    /// Every call carries one choice record with the first option picked once. Repeated calls
    /// therefore show whether records are summed: scores 5 then 3 for chapter 1 give {2,0,0}.
    /// </summary>
    static void Finish(string chapter, bool cg = true, int score = 0, bool badEnding = false)
    {
        Data.UpdateChapterProgress(new ChapterSaveData
        {
            Character = "Felix", StoryLine = "Main", Chapter = chapter, CGUnlocked = cg, MostRecentChapterScore = score, BadEnding = badEnding,
            ChoiceRecords = new List<ChoiceRecords> { new ChoiceRecords { Choices = new[] { 1, 0, 0 } } },
        });
    }

    /// <summary>
    /// Returns null for a chapter whose record has not been created yet, which the tests use to
    /// show it is still locked.
    /// </summary>
    static ChapterSaveData Chapter(string chapter)
    {
        return Data.GetChapterSaveData("Felix", "Main", chapter);
    }

    [Fact]
    public void FirstStart_HasDefaults_AndSavesLoadAndDeleteRoundTrip()
    {
        Host.Start("TitleScene");
        Assert.Equal("zh-cn", Data.SaveData.Language);
        Assert.True(Data.GetBGMOn() && Data.GetSEOn() && Data.SaveData.FirstTimeChapterChoose);
        // Chapter 1 starts purchased for all four characters. Any Prologue lookup reports
        // unlocked, whatever character and chapter are passed.
        Assert.All(new[] { "Felix", "Phil", "Ethan", "Adrian" }, c => Assert.True(Data.GetChapterSaveData(c, "Main", "1").Purchased));
        Assert.True(Data.GetChapterSaveData("ignored", "Prologue", "ignored").Unlocked);
        // Nothing is on disk yet; changeLanguage writes the file, as LoadData then reads "en"
        // back.
        Assert.False(File.Exists(SaveFile));
        Data.changeLanguage("en");
        Assert.Equal("en", Data.LoadData().Language);
        Run("click Start");
        Assert.Equal("ChooseStoryChapterScene", Scene);

        Data.SetUserVariable("Name", "Mia");
        Data.StoreItem("com.md.love.loving.main.felix.all");
        // Restarting the scene shows that the variable and the stored item were persisted, not
        // only held in memory.
        Host.Start("TitleScene");
        Assert.Equal("Mia", Data.GetUserVariable("Name"));
        Assert.True(Data.HasStoreItem("com.md.love.loving.main.felix.all"));

        Data.changeLanguage("en");
        Assert.Equal("en", Data.LoadData().Language);

        // The editor menu commands run in turn: delete removes the file, load without a file
        // leaves SaveData null, and create rebuilds defaults with five chapter records.
        Run("menu UserData Delete Save");
        Assert.False(File.Exists(SaveFile));
        Run("menu UserData Load Data");
        Assert.Null(Data.SaveData);
        Run("menu UserData Create Data");
        Assert.Equal(5, Data.SaveData.ChapterSaveDatas.Count);
    }

    [Fact]
    public void Load_RefusesATypeFromOutsideTheGame()
    {
        Host.Start("TitleScene");
        using (var file = File.Create(SaveFile))
        {
            new BinaryFormatter().Serialize(file, new Foreign { Value = 1 });
        }
        // The file holds a type the game does not own, so LoadData throws instead of returning it.
        Assert.Throws<SerializationException>(() => Data.LoadData());
    }

    [Fact]
    public void ChapterProgress_UnlocksTheNextChapter_TheEndingsAndTheBonus()
    {
        Host.Start("TitleScene");
        // TempData gets an object first; the bad-ending result is read back from it below.
        Data.TempData = new ChapterSaveData();
        Finish("1", score: 5);
        Finish("1", score: 3);
        Assert.True(Chapter("1").Played && Chapter("1").CGUnlocked && Chapter("2").Unlocked);
        // The most recent score follows the last call (3), while the highest keeps the larger of 5
        // and 3.
        Assert.Equal((3, 5), (Chapter("1").MostRecentChapterScore, Chapter("1").HighestChapterScore));
        Assert.Equal(new[] { 2, 0, 0 }, Chapter("1").ChoiceRecords[0].Choices);
        Assert.Equal("2", Data.GetNextChapterForAutoStart("Felix", "Main", "1"));
        // From chapter 7, auto-start picks 8b until 8a exists; after chapter 7 is finished with
        // its CG it returns 8a.
        Assert.Equal("8b", Data.GetNextChapterForAutoStart("Felix", "Main", "7"));

        // A bad ending sets the flag on TempData but leaves chapter 2 unplayed and unlocks nothing
        // after it. The chapter's choice record holds only this call's single pick.
        Finish("2", badEnding: true);
        Assert.True(Data.TempData.BadEnding);
        Assert.False(Chapter("2").Played);
        Assert.Null(Chapter("3"));
        Assert.Equal(new[] { 1, 0, 0 }, Chapter("2").ChoiceRecords[0].Choices);

        foreach (var chapter in new[] { "2", "3", "4", "5", "6" })
        {
            Finish(chapter);
        }
        // Finishing chapter 7 without its CG unlocks only 8b; finishing it again with the CG also
        // unlocks 8a.
        Finish("7", cg: false);
        Assert.True(Chapter("8b").Unlocked);
        Assert.Null(Chapter("8a"));
        Finish("7");
        Assert.True(Chapter("8a").Unlocked);
        Assert.Equal("8a", Data.GetNextChapterForAutoStart("Felix", "Main", "7"));
        // A final chapter and the Prologue have no next chapter, so auto-start gives null.
        Assert.Null(Data.GetNextChapterForAutoStart("Felix", "Main", "8a"));
        Assert.Null(Data.GetNextChapterForAutoStart(string.Empty, "Prologue", string.Empty));

        Finish("8a");
        // Bonus appears only after both endings are finished, and it arrives unlocked with its CG
        // already unlocked.
        Assert.Null(Chapter("Bonus"));
        Finish("8b");
        Assert.True(Chapter("Bonus").Unlocked && Chapter("Bonus").CGUnlocked);
    }

    [Fact]
    public void ChoicesVariablesAndCgRecords()
    {
        Host.Start("TitleScene");
        var records = new List<ChoiceRecords>();
        // The list grows up to question index 1 and option 2 of that question is counted. An empty
        // list thus becomes two records with only [1][2] set to one.
        Data.ChooseAnswer(records, 1, 2);
        Assert.Equal(new[] { new[] { 0, 0, 0 }, new[] { 0, 0, 1 } }, records.Select(x => x.Choices));

        Data.SetUserVariable("Club", "Art");
        Data.SetUserVariable("Club", "Drama");
        // Setting a name twice keeps one entry. UpdateVariables overwrites existing names in place
        // and appends new ones, giving Club before Mood.
        Data.UpdateVariables(new List<UserVariable> { new UserVariable { Name = "Mood", Value = "Happy" }, new UserVariable { Name = "Club", Value = "Music" } });
        Assert.Equal(new[] { "Club=Music", "Mood=Happy" }, Data.SaveData.UserVariables.Select(x => x.Name + "=" + x.Value));
        // An unknown variable name gives null, not an exception.
        Assert.Null(Data.GetUserVariable("Missing"));

        // A CG counts as new once its chapter has it unlocked and until SetCGRead marks it. The
        // check can be narrowed to one character and storyline.
        Assert.False(Data.AnyNewCG());
        Chapter("1").CGUnlocked = true;
        Assert.True(Data.IsNewCG("Felix", "Main", "1") && Data.AnyNewCG("Felix", "Main") && !Data.AnyNewCG("Phil", "Main"));
        Data.SetCGRead("Felix", "Main", "1");
        Assert.False(Data.AnyNewCG());
    }

    [Fact]
    public void ProductIds_AndPurchases()
    {
        Host.Start("TitleScene");
        Assert.Equal("com.md.love.loving.main.felix.all", Data.GetStoryIapProductId("Felix", "Main"));
        Assert.Equal("com.md.love.loving.main.felix.ch7andendings", Data.GetChapterIapProductId("Felix", "Main", "7"));
        // The optional flag switches chapter 2 to a separate variant product id.
        Assert.Equal("com.md.love.loving.main.ethan.ch2new2", Data.GetChapterIapProductId("Ethan", "Main", "2", true));
        Assert.Equal("com.md.love.loving.main.phil.ch2", Data.GetChapterIapProductId("Phil", "Main", "2"));

        // The whole-story product marks every main chapter purchased but creates no Bonus record.
        Data.PurchaseProduct("com.md.love.loving.main.phil.all");
        Assert.All(new[] { "1", "2", "3", "4", "5", "6", "7", "8a", "8b" }, c => Assert.True(Data.GetChapterSaveData("Phil", "Main", c).Purchased));
        Assert.Null(Data.GetChapterSaveData("Phil", "Main", "Bonus"));
        // The chapter 7 product also covers both endings. The chapter 2 variant also sets
        // NewcomerPackageBought.
        Data.PurchaseProduct("com.md.love.loving.main.felix.ch7andendings");
        Assert.True(Chapter("7").Purchased && Chapter("8a").Purchased && Chapter("8b").Purchased);
        Data.PurchaseProduct("com.md.love.loving.main.ethan.ch2new2");
        Assert.True(Data.GetChapterSaveData("Ethan", "Main", "2").Purchased && Data.SaveData.NewcomerPackageBought);
        Data.PurchaseProduct("com.md.love.loving.main.adrian.ch5");
        Assert.True(Data.GetChapterSaveData("Adrian", "Main", "5").Purchased);
    }

    [Fact]
    public void Settings_RaiseTheirEvents_AndTheAudioFollows()
    {
        // ChapterEndScene holds the Music and SoundEffect sources looked up below.
        Host.Start("ChapterEndScene");
        float speed = 0;
        // The handler receives GameTextSpeed's value for the chosen level, while GetTextSpeed
        // keeps returning the level itself (2).
        Data.TextSpeedChanged += value => speed = value;
        Data.SetBGMon(false);
        Data.SetSEon(false);
        Data.SetTextSpeed(2);
        Assert.Equal(0, Find<AudioSource>("Music").volume);
        Assert.Equal(0, Find<AudioSource>("SoundEffect").volume);
        Assert.Equal(GameTextSpeed.Instance.GetSpeed(2), speed);
        Assert.False(Data.SaveData.BGMOn || Data.SaveData.SEOn);
        Assert.Equal(2, Data.GetTextSpeed());
        // Turning sound effects back on restores the source to full volume, 1.
        Data.SetSEon(true);
        Assert.Equal(1, Find<AudioSource>("SoundEffect").volume);
    }

    [Fact]
    public void SceneHelper_ChangesByIndex_GoesBack_Reloads_AndStartsAGame()
    {
        Host.Start("TitleScene");
        // Index 2 loads ChapterEndScene. Scene changes only complete once the engine runs until
        // idle.
        Find<SceneManagerHelper>("SceneManagerHelper").ChangeScene(2);
        Engine.RunUntilIdle();
        Assert.Equal("ChapterEndScene", Scene);
        // Going back from ChapterEndScene returns to TitleScene, so the helper knows the previous
        // scene.
        Find<SceneManagerHelper>("ChapterEndController").LoadLastScene();
        Engine.RunUntilIdle();
        Assert.Equal("TitleScene", Scene);
        var continueController = Find<ContinueController>("ContinueController");
        Find<SceneManagerHelper>("SceneManagerHelper").ReloadScene();
        Engine.RunUntilIdle();
        Assert.Equal("TitleScene", Scene);
        // Reloading yields a new ContinueController instance, showing the scene was rebuilt rather
        // than kept.
        Assert.NotSame(continueController, Find<ContinueController>("ContinueController"));
        var helper = Find<SceneManagerHelper>("SceneManagerHelper");
        // overrideSceneName takes the place of StartGame's argument, and one frame is enough for
        // the change.
        helper.overrideSceneName = "PortraitScene";
        helper.StartGame("ignored");
        Engine.RunFrame();
        Assert.Equal("PortraitScene", Scene);
    }

    [Fact]
    public void DebugStoreStates_CompleteAtOnce_AndRestoreNonConsumables()
    {
        Host.Start("ChooseStoryChapterScene");
        // In this environment the factory's debug state is the Google Play one.
        Assert.IsType<GooglePlayIapDebugState>(new IapStateFactory().CreateDebugIapState());
        var restored = new List<string>();
        IAPController.Instance.OnSuccessfulRestorePerProduct += restored.Add;
        var android = new GooglePlayIapDebugState();
        // A debug purchase completes at once: the chapter is marked purchased and the success
        // modal is shown.
        android.BuyProduct("com.md.love.loving.main.felix.ch4");
        Assert.True(Chapter("4").Purchased);
        Assert.True(Active("IapSuccessModal"));

        // Restore reports only non-consumables, Android first and then iOS; the consumable coins
        // product is skipped.
        AndroidInAppPurchaseManager.Instance.Inventory.Products.Add(new GoogleProductTemplate { SKU = "com.md.love.loving.main.felix.ch5", ProductType = AN_InAppType.NonConsumable });
        AndroidInAppPurchaseManager.Instance.Inventory.Products.Add(new GoogleProductTemplate { SKU = "coins", ProductType = AN_InAppType.Consumable });
        IOSInAppPurchaseManager.Instance.Products.Add(new IOSProductTemplate { Id = "com.md.love.loving.main.felix.ch6", ProductType = ISN_InAppType.NonConsumable });
        android.RestorePurchases();
        new IosIapDebugState().RestorePurchases();
        Assert.Equal(new[] { "com.md.love.loving.main.felix.ch5", "com.md.love.loving.main.felix.ch6" }, restored);
        // Restoring also marks the restored chapter purchased and sets RestoredPurchaseCalled.
        Assert.True(Chapter("6").Purchased && Data.SaveData.RestoredPurchaseCalled);
    }
}
