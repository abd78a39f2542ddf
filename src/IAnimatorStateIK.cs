/// <summary>
/// Callback contract that receives the behavior name on an animator state's IK pass.
/// </summary>
public interface IAnimatorStateIK
{
    void OnStateIK(string BehaviorName);
}
