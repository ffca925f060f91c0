/*
 * Animator state behaviour that restores game input when its state is entered, exited or both, as
 * chosen by two flags. It undoes the input block and the non-interactable canvas set by the red
 * button's second press.
 */
using UnityEngine;

public class DoomsdaySequenceBehaviour : StateMachineBehaviour
{
    /// <summary>
    /// Each flag enables the same unblocking step, at state exit or at state entry.
    /// </summary>
    public bool UnblockInputOnExit;
    public bool UnblockInputOnEnter;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (UnblockInputOnEnter)
        {
            ClickerGameController.Instance._clickerUIController.UnblockInput();
            ClickerGameController.Instance.GetComponent<CanvasGroup>().interactable = true;
        }
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (UnblockInputOnExit)
        {
            ClickerGameController.Instance._clickerUIController.UnblockInput();
            ClickerGameController.Instance.GetComponent<CanvasGroup>().interactable = true;
        }
    }
}
