/// <summary>
/// Callback contract that receives the behavior name when an animator state is exited.
/// </summary>
public interface IAnimatorStateExit
{
    void OnStateExit(string BehaviorName);
}
