/// <summary>
/// Callback contract that receives the behavior name when a state's animation ends.
/// </summary>
public interface IAnimatorStateAnimationEnd
{
    void OnStateAnimationEnd(string BehaviorName);
}
