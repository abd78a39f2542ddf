/// <summary>
/// Callback contract that receives the behavior name on each animator state update.
/// </summary>
public interface IAnimatorStateUpdate
{
    void OnStateUpdate(string BehaviorName);
}
