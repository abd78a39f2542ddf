/// <summary>
/// Seven numbered poses plus none, which is the zero default for an unset pose.
/// </summary>
public enum portraitPose
{
    none,
    Pose01,
    Pose02,
    Pose03,
    Pose04,
    Pose05,
    Pose06,
    Pose07
}
