/*
 * Animator state hooks that make a DoomsdayScreenController's InputShield non-interactable when a
 * state is entered and interactable again when it is left, each only if that state's flag is
 * ticked. Animators without that controller are ignored.
 */
using UnityEngine;

public class DoomsdayScreenBehaviour : StateMachineBehaviour
{
	public bool DisableInputOnEnter = false;
	public bool EnableInputOnExit = false;
	
	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		DoomsdayScreenController doomsdayScreen = animator.GetComponent<DoomsdayScreenController>();
		if (doomsdayScreen != null && DisableInputOnEnter)
		{
			doomsdayScreen.InputShield.interactable = false;
		}
	}
	
	
	public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		DoomsdayScreenController doomsdayScreen = animator.GetComponent<DoomsdayScreenController>();
		if (doomsdayScreen != null && EnableInputOnExit)
		{
			doomsdayScreen.InputShield.interactable = true;
		}
	}
}
