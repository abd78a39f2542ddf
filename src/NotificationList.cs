using System;

/// <summary>
/// A notification to schedule: its time and the plug-in's builder holding title and message.
/// </summary>
public class NotificationList
{
    public DateTime triggerTime;
    public AndroidNotificationBuilder androidNotification;

    public NotificationList(uint id, DateTime triggerTime, string message, string title)
    {
        this.triggerTime = triggerTime;
        androidNotification = new AndroidNotificationBuilder((int)id, title, message,
            (int)Math.Ceiling(triggerTime.Subtract(DateTime.Now).TotalSeconds));
    }
}
