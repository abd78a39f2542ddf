/// <summary>
/// Callback contract that receives the behavior name when an animator state is entered.
/// </summary>
public interface IAnimatorStateEnter
{
    void OnStateEnter(string BehaviorName);
}
