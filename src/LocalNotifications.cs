/*
 * Chooses which entries of a NotificationData asset apply to the player's current chapter and
 * schedules them as Android local notifications while the app is out of focus.
 * RefreshNotificationList turns the character, chapter and played state into a numeric ID range
 * and stores the matching entries in releventNotificationDatas. Losing focus calls
 * scheduleAllNotifications, which spreads those entries over future times; regaining focus cancels
 * them all. Each time is pushed past a night clear zone, and the zone is moved forward by later
 * scheduling calls.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class LocalNotifications : GenericSingleton<LocalNotifications>
{

    public int NumberOfCharacters = 3;
    public int NumberOfChapter = 8;
    public int NumberOfNotificationPerChapter = 3;
    public int NumberOfNoficationOnEndings = 6;
    /// <summary>
    /// GetPortraitIndex returns the 1-based position, so the second name gives 2 and an ID base of
    /// 20000; unknown names also give 1.
    /// </summary>
    public static string[] MappedPortraits = { "Felix", "Phil", "Ethan" };
    private NotificationData nData;
    private List<NotificationList> notifications;
    private List<NotificationDataStruct> releventNotificationDatas;
    private bool testMode;
    /// <summary>
    /// The initial clear zone runs from 23:00 today to 06:00 tomorrow, fixed when the object is
    /// created.
    /// </summary>
    private DateTime clearZoneStartTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 23, 0, 0);
    private DateTime clearZoneEndTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 6, 0, 0).AddDays(1);
    /// <summary>
    /// Each notification takes the next ID; CancelAllNotifications resets the counter, so IDs
    /// restart at 1.
    /// </summary>
    private int notificationID = 0;

    public static int GetPortraitIndex(string name)
    {
        for (int i = 0; i < MappedPortraits.Length; i++)
       {
            if (MappedPortraits[i] == name)
            {
                return i+1;
            }
       }
        return 1;
    }

    private void Awake()
    {
        DontDestroyOnLoad(gameObject);
        // Persists across scenes; Init cancels leftover notifications and loads the
        // "Notificationdata" asset.
        Init(NumberOfCharacters, NumberOfChapter, NumberOfNotificationPerChapter, NumberOfNoficationOnEndings, testMode);
    }

    public void Init(int nCharacters, int nChapters, int nNotifyPerChapter, int nNotifyOnEndings, bool quickTestMode)
    {
        NumberOfCharacters = nCharacters;
        NumberOfChapter = nChapters;
        NumberOfNotificationPerChapter = nNotifyPerChapter;
        NumberOfNoficationOnEndings = nNotifyOnEndings;
        testMode = quickTestMode;
        CancelAllNotifications();
        MDCustomAssetDatabase.LoadAsset<NotificationData>(out nData, "Notificationdata");
    }

    public void scheduleLocalNotification(DateTime time, string message = "Notification Message!!", string title = "Title")
    {
        // Shifts the time out of the clear zone, then schedules it as a delay in whole seconds,
        // rounded up from now.
        DateTime validTime = CheckAndReturnValidTimeForNotification(time, true);
        notificationID += 1;
        AndroidNotificationBuilder androidNotification = new AndroidNotificationBuilder(
        notificationID,                 //Notification ID
        title,                          //Title
        message,  //Body
        (int)Math.Ceiling(validTime.Subtract(DateTime.Now).TotalSeconds)
        );
        androidNotification.SetIconName("icon_heart");
        androidNotification.SetLargeIcon("icon_180");
        
        AndroidNotificationManager.Instance.ScheduleLocalNotification(androidNotification);
        Debug.Log("Valid Time: " + (int)Math.Ceiling(validTime.Subtract(DateTime.Now).TotalSeconds));
    }

    public void simplifiedLocalNotification(int minutesfromNow, int hoursFromNow = 0, string message = "Notification Message!!", string title = "Title")
    {
        DateTime newDate = DateTime.Now.AddMinutes(minutesfromNow);
        newDate = newDate.AddHours(hoursFromNow);
        scheduleLocalNotification(newDate, message, title);
    }

    public void simplifiedLocalNotification(NotificationList lNotification)
    {
        scheduleLocalNotification(lNotification.triggerTime, lNotification.androidNotification.Message, lNotification.androidNotification.Title);
    }

    private void RefreshNotificationList(uint StartID, uint EndID)
    {
        // When nData is null, the list is left as it was.
        if (nData != null)
        {
            if (releventNotificationDatas != null)
            {
                releventNotificationDatas.Clear();
            }
            else
            {
                releventNotificationDatas = new List<NotificationDataStruct>();
            }

            // The list becomes whatever GetFromIDRange returns for the inclusive-looking start and
            // end IDs.
            releventNotificationDatas = nData.GetFromIDRange(StartID, EndID);
        }
        else
        {
            return;
        }

    }

    /// <summary>
    /// Builds IDs as portrait*10000 + chapter*100 + slot. Example with defaults: second name,
    /// prologue played, ChapterID "3" gives 20000 + (3+1)*100 = 20400, so the range is 20401 to
    /// 20403. For "8b", the chapter part is clamped to 800 and the offset is 4, giving 20804 to
    /// 20806. A played "8b" switches to the next portrait at chapter 100, slots 1 to 3.
    /// </summary>
    public void RefreshNotificationList(string PortraitName, string ChapterID, bool isPlayed = false)
    {
        if (nData == null)
        {
            return;
        }

        if (releventNotificationDatas != null)
        {
            releventNotificationDatas.Clear();
        }
        else
        {
            releventNotificationDatas = new List<NotificationDataStruct>();
        }

        bool isPrologue = false;
        bool isProloguePlayed = false;
        bool isEnding = false;
        
        #region IDfinetuning
        int portraitMultiplier = GetPortraitIndex(PortraitName) * 10000;
        if (UserData.Instance)
        {
            ChapterSaveData newData = UserData.Instance.GetChapterSaveData(string.Empty, "Prologue", string.Empty);
            isProloguePlayed = newData != null && newData.Played;
        } 
        // Until the prologue is played the chapter part is 0; FirstOrDefault gives 0 when
        // ChapterID holds no number.
        int chapterMultiplier = isProloguePlayed ? Mathf.Clamp(myUtilities.getIntFromString(ChapterID).FirstOrDefault() + 1, 0, 8) * 100 : 0;
        int offset = 1;
        if (myUtilities.getIntFromString(ChapterID).FirstOrDefault() == 7)
        {
            isEnding = true;
        }
        else if(myUtilities.getIntFromString(ChapterID).FirstOrDefault() > 7)
        {
            isEnding = true;
            offset = 4;
            if(ChapterID == "8b" && isPlayed)
            {
                isEnding = false;
                portraitMultiplier = myUtilities.LimitToRange(GetPortraitIndex(PortraitName) + 1, 1, NumberOfCharacters) * 10000;
                chapterMultiplier = 100;
                offset = 1;
            }
        }
        uint StartingID = (uint)(portraitMultiplier + chapterMultiplier + offset);
        uint EndingID = (uint)(portraitMultiplier + chapterMultiplier + (isEnding? NumberOfNoficationOnEndings : NumberOfNotificationPerChapter)) ;

        //Prologue
        if (myUtilities.getIntFromString(ChapterID).FirstOrDefault() <= 0)
        {
            EndingID = (uint)(NumberOfCharacters * 10000 + chapterMultiplier + NumberOfNotificationPerChapter);
            isPrologue = true;
        }
        #endregion

        if (isPrologue)
        {
            // Trace with defaults, prologue not played, first name: StartingID 10001 gives i =
            // 10000, 20000, 30000 and j = 1 to 3, so IDs 10001-10003, 20001-20003 and 30001-30003
            // are added, three per character.
            for (int i = ((int)StartingID-1); i <= NumberOfCharacters * ((int)StartingID-1); i+=10000)
            {
                for (int j = 1; j <= NumberOfNotificationPerChapter; j+=1)
                {
                    releventNotificationDatas.Add(nData.GetFromId((uint)(i + j)));
                }
            }
        }
        else
        {
            RefreshNotificationList(StartingID,EndingID);
        }
        
    }

    /// <summary>
    /// continueGameData is "character,storyline,chapter" and needs all three fields; when it is
    /// empty, the defaults send an empty chapter into the prologue branch.
    /// </summary>
    public void RefreshNotificationList(string continueGameData)
    {
        string[] continueGameArray = { string.Empty, "Prologue", string.Empty };
        if(!string.IsNullOrEmpty(continueGameData))
        {
            continueGameArray = continueGameData.Split(',');
        }
        bool isPlayed = false;
        ChapterSaveData newData = new ChapterSaveData()
        {
            Character = continueGameArray[0],
            StoryLine = continueGameArray[1],
            Chapter = continueGameArray[2]
        };
        if (UserData.Instance)
        {
            ChapterSaveData chapterSaveData = UserData.Instance.GetChapterSaveData(newData.Character, newData.StoryLine, newData.Chapter);
            isPlayed = chapterSaveData != null && chapterSaveData.Played;
        }
        RefreshNotificationList(newData.Character, newData.Chapter, isPlayed);
    }

    public void CancelAllNotifications()
    {
        AndroidNotificationManager.Instance.CancelAllLocalNotifications();
        Debug.Log("Notification cleared");
        notificationID = 0;
    }

    protected void OnApplicationFocus(bool focus)
    {
        
        if (focus)
        {
            CancelAllNotifications();
        }
        else
        {
            // Four base repeats, scaled by the entry count in scheduleAllNotifications.
            scheduleAllNotifications(4);
        }
    }

    public void scheduleAllNotifications(int repeat = 1)
    {
        if (releventNotificationDatas == null || releventNotificationDatas.Count < 1)
        {
            return;
        }
        notifications = new List<NotificationList>();
        DateTime localTempTime = DateTime.Now;
        DateTime finalNotificationTimes = localTempTime;
        // Repeats are scaled down by entry count and clamped to 1 to 10, for example 3 entries
        // give 4/0.6 = 6.67, so 6 cycles, and 9 entries give 2.
        repeat = (int)Mathf.Clamp(repeat / (releventNotificationDatas.Count * 0.2f),1,10);
        for (int r = 1; r <= repeat; r++)
            {
            for (int i = 0; i < releventNotificationDatas.Count; i++)
            {
                if (!testMode)
                {
                    // Times accumulate across entries and cycles: the minute part is 20/(i+1)^i,
                    // giving 20 for i=0, 10 for i=1 and about 2.2 for i=2, plus 2 hours times
                    // LimitToRange(i,0,1). Test mode uses minutes and seconds instead.
                    finalNotificationTimes = finalNotificationTimes.AddHours(2 * myUtilities.LimitToRange(i,0,1)).AddMinutes(20f / Mathf.Pow(i + 1, i));
                }
                else
                {
                    finalNotificationTimes = finalNotificationTimes.AddMinutes(2 * myUtilities.LimitToRange(i, 0, 1)).AddSeconds(20f / Mathf.Pow(i + 1, i));
                }

                // Every notification uses Application.productName as its title.
                notifications.Add(new NotificationList(releventNotificationDatas[i].nID, finalNotificationTimes, releventNotificationDatas[i].nContent, Application.productName));

            }
        }
        foreach (NotificationList notification in notifications)
        {
            simplifiedLocalNotification(notification);
        }
        Debug.Log("Notification scheduled: " + notifications.Count);
    }

    public void SetClearZone(int startTime, int endTime, DateTime notificationRequestTime)
    {
        // The zone is moved only once the request time reaches the current zone's end.
        if (notificationRequestTime.CompareTo(clearZoneEndTime) < 0)
        {
            return;
        }
        // The times are HHMM integers: 2330 gives 23:30 on the request day, and 600 gives 06:00 on
        // the next day; hours and minutes are clamped.
        clearZoneStartTime = new DateTime(notificationRequestTime.Year, notificationRequestTime.Month, notificationRequestTime.Day,
           Mathf.Clamp(startTime / 100, 0, 23), Mathf.Clamp(startTime % 100, 0, 59), 0);
        clearZoneEndTime = new DateTime(notificationRequestTime.Year, notificationRequestTime.Month, notificationRequestTime.Day,
             Mathf.Clamp(endTime / 100, 0, 23), Mathf.Clamp(endTime % 100, 0, 59), 0).AddDays(1);
    }

    private DateTime CheckAndReturnValidTimeForNotification(DateTime inDateTime, bool alsoSetCleanZone = false)
    {
        DateTime validTime = new DateTime();
        // A time strictly inside the zone is pushed past its end by the same amount: with a 23:30
        // to 06:00 zone, 00:15 is 45 minutes in, so it becomes 06:45.
        if (inDateTime.CompareTo(clearZoneStartTime) > 0 && inDateTime.CompareTo(clearZoneEndTime) < 0)
        {
            System.TimeSpan extraTimeToAdd = inDateTime.Subtract(clearZoneStartTime);
            validTime = clearZoneEndTime.Add(extraTimeToAdd);
        }
        else
        {
            validTime = inDateTime;
        }
        if (alsoSetCleanZone)
        {
            SetClearZone(2330, 600, inDateTime);
        }
        return validTime;
    }
}
