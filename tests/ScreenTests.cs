/*
 * Plays the title, chooser, preview, store, chapter end and notification screens end to end
 * through the host, each test starting from an empty save folder. Tests set UserData's TempData
 * pick or SaveData, press buttons by name, then check the scene, visible objects, saved records
 * and log lines. Loading ChapterScene is expected to fail here, so its log line is what shows a
 * chapter was started. Store tests steer AndroidInAppPurchaseManager by letting a product through
 * or filling its inventory. Notification tests read what AndroidNotificationManager scheduled.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class TitleAndChooserTests : GameTest
{
    [Fact]
    public void Start_FadesThenLoadsTheChooser_AndTheTitleBlanksThePick()
    {
        Host.Start("TitleScene");
        Data.TempData = new ChapterSaveData { Character = "Felix", StoryLine = "Main", Chapter = "1" };
        // Entering the title through the scene command blanks the picked character.
        Run("scene TitleScene");
        Assert.Equal(string.Empty, Data.TempData.Character);

        bool changing = false;
        Find<SceneManagerHelper>("SceneManagerHelper").onChangingScene += () => changing = true;
        float before = Time.time;
        // Start raises onChangingScene and loads the chooser only after at least a second of game
        // time.
        Run("click Start");
        Assert.True(changing);
        Assert.True(Time.time - before >= 1f);
        Assert.Equal("ChooseStoryChapterScene", Scene);
    }

    [Fact]
    public void Continue_FollowsTheContinuePoint()
    {
        Host.Start("TitleScene");
        // With no continue point, Continue falls back to the chooser.
        Run("click Continue");
        Assert.Equal("ChooseStoryChapterScene", Scene);

        Run("scene TitleScene");
        Find<ContinueController>("ContinueController").SaveContinueGame("Felix", "Main", "2");
        Host.Start("TitleScene");
        // With Felix chapter 2 saved as the continue point, Continue sets TempData to that pick
        // and tries ChapterScene, so the title stays active.
        Run("click Continue");
        Assert.Equal("TitleScene", Scene);
        Assert.Equal("Felix,Main,2", Data.TempData.Key);
        Assert.Contains(Log, x => x.Contains("'ChapterScene' couldn't be loaded"));
        Find<ContinueController>("ContinueController").ClearContinueGame();
        Host.Start("TitleScene");
        Assert.Null(Data.SaveData.ContinueGame);

        // A continue point on the prologue that has already been played sends Continue to the
        // chooser instead of a chapter.
        Find<ContinueController>("ContinueController").SaveContinueGame(string.Empty, "Prologue", string.Empty);
        Data.GetChapterSaveData(string.Empty, "Prologue", string.Empty).Played = true;
        Restart("TitleScene");
        Run("click Continue");
        Assert.Equal("ChooseStoryChapterScene", Scene);
    }

    [Fact]
    public void Chooser_RestoresTheLastPick_AndRefreshesChapterButtons()
    {
        Host.Start("TitleScene");
        var first = Data.GetChapterSaveData("Felix", "Main", "1");
        first.CGUnlocked = true;
        first.FirstTimeCGUnlocked = true;
        // A TempData pick restores the chooser: the modal stays hidden, Felix is picked, and
        // chapter 2 is offered next but not yet playable.
        Data.TempData = new ChapterSaveData { Character = "Felix", StoryLine = "Main", Chapter = "1" };
        Run("scene ChooseStoryChapterScene");

        var chooser = Find<ChooseStoryChapterController>("ChooseStoryChapterController");
        Assert.False(Active("ChooseCharacterModal"));
        Assert.Equal("Felix", chooser.Character);
        Assert.Equal("2", chooser.NextChapter);
        Assert.Same(Find<Button>("Chapter2"), chooser.NextChapterButton);
        Assert.True(Find<Button>("Chapter1").interactable);
        Assert.False(Find<Button>("Chapter2").interactable);
        var icon = Find<Animator>("1");
        // The chapter's icon animator, found under the name 1, takes both CG flags from the save
        // record.
        Assert.True(icon.GetBool("CGUnlocked") && icon.GetBool("FirstTimeCGUnlocked"));

        // Starting the chooser again opens the character modal. The first-time CG flag is expected
        // to be cleared in the save by the visit above, and the icon no longer shows it.
        Host.Start("ChooseStoryChapterScene");
        Assert.True(Active("ChooseCharacterModal"));
        Assert.False(Data.GetChapterSaveData("Felix", "Main", "1").FirstTimeCGUnlocked);
        Run("click Felix", "click Main");
        Assert.False(Find<Animator>("1").GetBool("FirstTimeCGUnlocked"));
    }

    [Fact]
    public void PlayingAnOwnedChapter_SetsThePick_AndSendsTheFirstPickOnce()
    {
        Host.Start("ChooseStoryChapterScene");
        // Clicking Chapter1 twice starts the chapter twice but reports Felix's first pick only
        // once.
        Run("click Felix", "click Main", "click Chapter1", "click Chapter1");
        Assert.Equal("Felix,Main,1", Data.TempData.Key);
        Assert.Single(Log, x => x.Contains("FirstTimeCharacterRecords/Picked/Felix"));
        Assert.Equal(2, Log.Count(x => x.Contains("'ChapterScene' couldn't be loaded")));
        Host.Start("TitleScene");
        // After a restart the first chapter choice is no longer flagged.
        Assert.False(Data.SaveData.FirstTimeChapterChoose);
    }
}

public class PreviewAndStoreTests : GameTest
{
    /// <summary>
    /// Opens chapter 2's preview in English, with Mia as the player's Name variable.
    /// </summary>
    static void OpenChapter2Preview()
    {
        Host.Start("TitleScene");
        Data.SaveData.Language = "en";
        Data.SetUserVariable("Name", "Mia");
        Run("click Start", "click Felix", "click Main", "click 2");
    }

    [Fact]
    public void Preview_RendersThePreviewPart_WithThePlayersName()
    {
        OpenChapter2Preview();
        Assert.True(Active("PreviewModal"));
        // Only the Preview part is shown, with the background in full-width brackets, white name
        // tags and Mia in place of the player's name.
        Assert.Equal("＜Park＞\n<color=#FFFFFF>【Felix】</color>Mia, you came! I wasn't sure you would.\n"
            + "<color=#FFFFFF>【Mia】</color>I promised, didn't I?\nThe wind carries the smell of rain across the park.",
            Find<Text>("PreviewText").text);
        // With no chapter 2 record, the whole-story and newcomer offers show and the
        // single-chapter offer is hidden.
        Assert.True(Active("PurchaseStoryButton"));
        Assert.True(Active("PurchaseChapterNewcomerButton"));
        Assert.False(Active("PurchaseChapterButton"));

        // Clicking another chapter while the preview is open leaves the preview text as it was.
        Run("click 3");
        Assert.Contains("Mia, you came", Find<Text>("PreviewText").text);
        // Once chapter 3 has a save record, chapter 4's preview shows no text and offers only the
        // single chapter.
        Data.CreateChapterSaveData("Felix", "Main", "3");
        Run("click Close", "click 4");
        Assert.Equal(string.Empty, Find<Text>("PreviewText").text);
        Assert.False(Active("PurchaseStoryButton") || Active("PurchaseChapterNewcomerButton"));
        Assert.True(Active("PurchaseChapterButton"));
    }

    [Fact]
    public void Preview_OffersTheStoryOnly_WhenAskedTo()
    {
        OpenChapter2Preview();
        Run("click Close");
        Find<ChooseStoryChapterController>("ChooseStoryChapterController").PurchaseStoryOnly = true;
        Run("click 2");
        Assert.True(Active("PurchaseStoryButton"));
        Assert.False(Active("PurchaseChapterNewcomerButton") || Active("PurchaseChapterButton"));
    }

    [Fact]
    public void UnpaidPurchase_ShowsTheFailModal()
    {
        OpenChapter2Preview();
        // With no product let through, the purchase fails. The fail modal replaces the wait modal,
        // no chapter record is made and the failure is logged.
        Run("click PurchaseStoryButton");
        Assert.True(Active("IapFailModal"));
        Assert.False(Active("IapWaitModal"));
        Assert.Null(Data.GetChapterSaveData("Felix", "Main", "2"));
        Assert.Contains(Log, x => x.Contains("Product Purchase Failed"));
    }

    [Fact]
    public void PaidPurchase_IsRecordedAndSaved_ThenConfirmPlaysTheChapter()
    {
        OpenChapter2Preview();
        // Letting this product through makes the newcomer purchase succeed, which marks chapter 2
        // purchased and the newcomer package bought.
        AndroidInAppPurchaseManager.Instance.LetPurchaseThrough("com.md.love.loving.main.felix.ch2new");
        Run("click PurchaseChapterNewcomerButton");
        Assert.True(Active("IapSuccessModal"));
        Assert.True(Data.GetChapterSaveData("Felix", "Main", "2").Purchased);
        Assert.True(Data.SaveData.NewcomerPackageBought);

        Run("click Play");
        Assert.Equal("Felix,Main,2", Data.TempData.Key);
        Assert.Contains(Log, x => x.Contains("'ChapterScene' couldn't be loaded"));
        // Reloading from disk shows the purchase was saved, not only held in memory.
        Data.SaveData = Data.LoadData();
        Assert.True(Data.GetChapterSaveData("Felix", "Main", "2").Purchased);
    }

    [Fact]
    public void Restore_RecordsEachOwnedProduct()
    {
        Host.Start("ChooseStoryChapterScene");
        var inventory = AndroidInAppPurchaseManager.Instance.Inventory;
        // Two products are on sale but only the chapter 3 one is owned. Restore records chapter 3
        // as purchased in the save file and makes no record for chapter 4.
        inventory.Products.Add(new GoogleProductTemplate { SKU = "com.md.love.loving.main.phil.ch3" });
        inventory.Products.Add(new GoogleProductTemplate { SKU = "com.md.love.loving.main.phil.ch4" });
        inventory.Purchases.Add(new GooglePurchaseTemplate { SKU = "com.md.love.loving.main.phil.ch3" });
        Run("click Restore");
        Assert.True(Active("IapSuccessPanel"));
        Assert.True(Data.SaveData.RestoredPurchaseCalled);
        Assert.True(Data.LoadData().ChapterSaveDatas.Exists(x => x.Key == "Phil,Main,3" && x.Purchased));
        Assert.Null(Data.GetChapterSaveData("Phil", "Main", "4"));
    }
}

public class ChapterEndTests : GameTest
{
    static void EndChapter(string chapter, bool badEnding = false, bool firstTimeCg = false)
    {
        Host.Start("TitleScene");
        Data.SaveData.Language = "en";
        Data.TempData = new ChapterSaveData { Character = "Felix", StoryLine = "Main", Chapter = chapter, BadEnding = badEnding, FirstTimeCGUnlocked = firstTimeCg };
        Run("scene ChapterEndScene");
    }

    [Fact]
    public void Footer_ShowsTheResult()
    {
        EndChapter("1", firstTimeCg: true);
        var end = Find<ChapterEndController>("ChapterEndController");
        // Chapter 1's footer is expected to end happily in the classroom. Felix is centred, opaque
        // and silent, a one-shot Happy Ending sound plays at full volume, and the matching toggle
        // is on.
        Assert.Equal("Happy Ending", end.ContentText);
        Assert.Equal("Classroom", Find<Image>("Background").sprite.name);
        var felix = Find<PortraitController>("Felix-OnDemand");
        Assert.Equal(0, felix.transform.position.x, 3);
        Assert.Equal(1, felix.Dummy.GetComponent<MeshRenderer>().sharedMaterial.color.a, 3);
        Assert.False(felix.isSpeaking);
        var sound = end.SoundEffect.GetAudioSource();
        Assert.Equal("Happy Ending", sound.clip.name);
        Assert.True(sound.isPlaying && !sound.loop);
        Assert.Equal(1, sound.volume);
        Assert.True(Find<Toggle>("Happy Ending").isOn);
        Assert.True(Active("FirstTimeCGUnlockedPanel"));
        Assert.True(end.ContinueButton.interactable);
        // An empty dialog text means the footer ran with no error.
        Assert.Equal(string.Empty, end.DialogText.text);

        var background = end.BackgroundController;
        // The sprite is expected to be cleared right after the coroutine starts, with no frame
        // run.
        background.StartCoroutine(background.SetBackground(null));
        Assert.Null(background.Image.sprite);

        Run("focus off");
        Assert.Equal(9 * 2, AndroidNotificationManager.Instance.Scheduled.Count);
        Run("click ContinueButton");
        Assert.Equal("ChooseStoryChapterScene", Scene);
    }

    [Fact]
    public void BadEnding_OverridesTheFootersResult()
    {
        // A BadEnding flag in TempData wins over chapter 2's footer: the Bad Ending toggle and
        // sound are used, and To Be Continued stays off.
        EndChapter("2", badEnding: true);
        Assert.Equal("Bad Ending", Find<ChapterEndController>("ChapterEndController").ContentText);
        Assert.True(Find<Toggle>("Bad Ending").isOn);
        Assert.False(Find<Toggle>("To Be Continued").isOn);
        Assert.False(Active("FirstTimeCGUnlockedPanel"));
        Assert.Equal("Bad Ending", Find<AudioSource>("SoundEffect").clip.name);
    }

    [Theory]
    [InlineData("en")]
    [InlineData("zh-cn")]
    public void ShippedScripts_PreviewWithTheNameReplaced_AndEndWithoutErrors(string language)
    {
        // Prologue picks use an empty character and chapter. Each pick is previewed first and then
        // played to its end.
        var picks = new[] { new[] { string.Empty, "Prologue", string.Empty }, new[] { "Felix", "Main", "1" }, new[] { "Felix", "Main", "2" } };
        Host.Start("TitleScene");
        Data.SaveData.Language = language;
        Data.SetUserVariable("Name", "Mia");
        Run("scene ChooseStoryChapterScene");
        var chooser = Find<ChooseStoryChapterController>("ChooseStoryChapterController");
        foreach (var pick in picks)
        {
            (chooser.Character, chooser.StoryLine, chooser.Chapter) = (pick[0], pick[1], pick[2]);
            chooser.ShowPreview();
            Engine.RunUntilIdle();
            // Every preview must show Mia's tag and no leftover Alice or 爱丽丝, in either language.
            Assert.Contains("【Mia】", chooser.PreviewText.text);
            Assert.DoesNotContain("Alice", chooser.PreviewText.text);
            Assert.DoesNotContain("爱丽丝", chooser.PreviewText.text);
            chooser.ClosePreview();
        }
        foreach (var pick in picks)
        {
            Data.TempData = new ChapterSaveData { Character = pick[0], StoryLine = pick[1], Chapter = pick[2] };
            Run("scene ChapterEndScene");
            var end = Find<ChapterEndController>("ChapterEndController");
            Assert.Equal(string.Empty, end.DialogText.text);
            Assert.NotNull(Find<Image>("Background").sprite);
            // The ending text is also the name of the toggle that should be on.
            Assert.True(Find<Toggle>(end.ContentText).isOn);
        }
    }

    [Fact]
    public void FooterCommandThatThrows_ShowsTheErrorAndUnblocksContinue()
    {
        // A chapter 9 script is written beside the shipped ones and deleted in finally, even if
        // entering the scene throws. Its footer makes Phil jump before he has entered.
        string script = Path.Combine(Resources.Root, "Chapters", "en", "Felix_Main_9.txt");
        File.WriteAllText(script, "Footer:\n<<Phil Jump>>\nHappy Ending\nFooter End:\n");
        try
        {
            EndChapter("9");
        }
        finally
        {
            File.Delete(script);
        }
        var end = Find<ChapterEndController>("ChapterEndController");
        // The footer's exception shows in red in the dialog text, and Continue still works.
        Assert.Contains("<color=red>InvalidOperationException: Jump error: Portrait Phil not entered yet</color>", end.DialogText.text);
        Assert.True(end.ContinueButton.interactable);
    }
}

public class NotificationTests : GameTest
{
    [Fact]
    public void FocusLost_SchedulesTheContinuePointsList_AndFocusRegainedCancelsIt()
    {
        Host.Start("TitleScene");
        Data.GetChapterSaveData(string.Empty, "Prologue", string.Empty).Played = true;
        Data.SetContinueGame("Felix,Main,1");
        // With the prologue played and Felix chapter 1 as the continue point, losing focus
        // schedules 18 notifications with ids 1 to 18. Regaining focus cancels them all.
        GenericSingleton<LocalNotifications>.Instance.RefreshNotificationList(Data.SaveData.ContinueGame);
        Run("focus off");
        var scheduled = AndroidNotificationManager.Instance.Scheduled;
        Assert.Equal(3 * 6, scheduled.Count);
        Assert.Equal("Felix has something to tell you about chapter 1.", scheduled[0].Message);
        Assert.Equal(Enumerable.Range(1, 18), scheduled.Select(x => x.Id));
        Run("focus on");
        Assert.Empty(scheduled);

        Data.GetOrCreateChapterSaveData("Felix", "Main", "8b").Played = true;
        // When continuing from Felix chapter 8b, every message is expected to name Phil.
        Data.SetContinueGame("Felix,Main,8b");
        GenericSingleton<LocalNotifications>.Instance.RefreshNotificationList(Data.SaveData.ContinueGame);
        Run("focus off");
        Assert.Equal(3 * 6, scheduled.Count);
        Assert.All(scheduled, x => Assert.StartsWith("Phil ", x.Message));
    }

    [Fact]
    public void ANotificationInTheQuietWindow_MovesPastIt()
    {
        Host.Start("TitleScene");
        // A notification set for 23:40 today is expected to move to 06:40 tomorrow, seven hours
        // later. Its time is measured in seconds from now and checked to within two seconds.
        var lateEvening = System.DateTime.Today.AddHours(23).AddMinutes(40);
        GenericSingleton<LocalNotifications>.Instance.scheduleLocalNotification(lateEvening, "m", "t");
        double expected = (System.DateTime.Today.AddDays(1).AddHours(6).AddMinutes(40) - System.DateTime.Now).TotalSeconds;
        Assert.Equal(expected, AndroidNotificationManager.Instance.Scheduled.Single().Time, 2.0);
    }
}
