// Stand-in for the Android local notification plug-in, not the plug-in itself: nothing reaches a
// device. It keeps and logs what is scheduled and clears it on cancel.
using System.Collections.Generic;
using UnityEngine;

public class AndroidNotificationBuilder
{
    public AndroidNotificationBuilder(int id, string title, string message, int time)
    {
        Id = id;
        Title = title;
        Message = message;
        Time = time;
    }

    public int Id { get; private set; }
    public string Title { get; private set; }
    public string Message { get; private set; }
    /// <summary>Seconds from now.</summary>
    public int Time { get; private set; }
    public string IconName { get; private set; }
    public string LargeIcon { get; private set; }

    public void SetIconName(string name)
    {
        IconName = name;
    }

    public void SetLargeIcon(string name)
    {
        LargeIcon = name;
    }
}

public class AndroidNotificationManager
{
    public static AndroidNotificationManager Instance { get; } = new AndroidNotificationManager();

    public List<AndroidNotificationBuilder> Scheduled { get; } = new List<AndroidNotificationBuilder>();

    public void ScheduleLocalNotification(AndroidNotificationBuilder builder)
    {
        Scheduled.Add(builder);
        Debug.Log(string.Format("Notification {0} in {1} s: {2}: {3}", builder.Id, builder.Time, builder.Title, builder.Message));
    }

    public void CancelAllLocalNotifications()
    {
        Scheduled.Clear();
    }
}
