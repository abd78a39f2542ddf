using UnityEngine;

/// <summary>
/// Put on an Animator state: forwards the state's callbacks, under BehaviorName, to the
/// components of the animator's object and its parents that take them, and reports once when the
/// state's animation has played to its end.
/// </summary>
public class AnimatorStateBehaviour : StateMachineBehaviour
{
    public string BehaviorName;

    private bool animationEnded;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        animationEnded = false;
        foreach (var receiver in animator.GetComponentsInParent<IAnimatorStateEnter>())
        {
            receiver.OnStateEnter(BehaviorName);
        }
    }

    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        foreach (var receiver in animator.GetComponentsInParent<IAnimatorStateUpdate>())
        {
            receiver.OnStateUpdate(BehaviorName);
        }
        if (!animationEnded && stateInfo.normalizedTime >= 1)
        {
            animationEnded = true;
            foreach (var receiver in animator.GetComponentsInParent<IAnimatorStateAnimationEnd>())
            {
                receiver.OnStateAnimationEnd(BehaviorName);
            }
        }
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        foreach (var receiver in animator.GetComponentsInParent<IAnimatorStateExit>())
        {
            receiver.OnStateExit(BehaviorName);
        }
    }

    public override void OnStateMove(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        foreach (var receiver in animator.GetComponentsInParent<IAnimatorStateMove>())
        {
            receiver.OnStateMove(BehaviorName);
        }
    }

    public override void OnStateIK(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        foreach (var receiver in animator.GetComponentsInParent<IAnimatorStateIK>())
        {
            receiver.OnStateIK(BehaviorName);
        }
    }
}
