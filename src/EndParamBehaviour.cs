using UnityEngine;

/// <summary>
/// EndParamBehaviour
/// This class is in charge of restoring the boolean of the Animator parameter on exit of a state
/// </summary>
// ReSharper disable once CheckNamespace
public class EndParamBehaviour : StateMachineBehaviour
{
    /// <summary>
    /// The name must match a bool parameter on the Animator. It is cleared whenever the state
    /// holding this behaviour exits.
    /// </summary>
    public string parameter = "IsAttacking";

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        animator.SetBool(parameter, false);
    }
}
