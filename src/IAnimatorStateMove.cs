/// <summary>
/// Callback contract that receives the behavior name on an animator state's move step.
/// </summary>
public interface IAnimatorStateMove
{
    void OnStateMove(string BehaviorName);
}
