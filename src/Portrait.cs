using System;
using System.Collections.Generic;

/// <summary>
/// A portrait on stage as the dialog sees it. Indices follow PortraitControllerCollection: the
/// portrait names in PortraitPrefabs order, poses from Pose01 and moods in MoodNames order.
/// </summary>
public class Portrait
{
    public static readonly List<string> PortraitNames = new List<string> { "Felix", "Phil", "Ethan", "Adrian" };
    public static readonly List<string> MoodNames = new List<string> { "Normal", "Happy", "Sad", "Angry", "Surprised", "Wink" };

    public string Name;
    public string Pose;
    public string Mood;
    public List<string> Equipped = new List<string>();
    public PortraitAction Action;
    public int ActionProgress;
    public PortraitPosition Position;

    /// <summary>
    /// -1 for a name that has no portrait, such as the player's.
    /// </summary>
    public static int GetPortraitIndex(string name)
    {
        return PortraitNames.IndexOf(name);
    }

    public int PortraitIndex
    {
        get { return GetPortraitIndex(Name); }
    }

    public int PoseIndex
    {
        get
        {
            portraitPose pose;
            if (!string.IsNullOrEmpty(Pose) && Enum.TryParse(Pose, out pose) && pose != portraitPose.none)
            {
                return (int)pose - 1;
            }
            return 0;
        }
    }

    public int MoodIndex
    {
        get { return Math.Max(MoodNames.IndexOf(Mood), 0); }
    }
}
