// Stand-in for the Android analytics plug-in, not the plug-in itself: nothing is sent anywhere;
// each call is logged.
using UnityEngine;

public class SA_Singleton<T> where T : new()
{
    public static T Instance { get; } = new T();
}

public enum GPLogLevel
{
    SILENT,
    ERROR,
    WARNING,
    VERBOSE
}

public class AndroidGoogleAnalytics
{
    public void StartTracking()
    {
        Debug.Log("Analytics: tracking started");
    }

    public void SetLogLevel(GPLogLevel logLevel)
    {
        Debug.Log("Analytics: log level " + logLevel);
    }

    public void SendEvent(string category, string action, string label, long value)
    {
        Debug.Log(string.Format("Analytics: event {0}/{1}/{2}/{3}", category, action, label, value));
    }
}
