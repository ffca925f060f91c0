/*
 * Opens and closes a popup with an optional entry, exit or reopen animation, blocking input when
 * each transition starts and unblocking it in the matching completion handler. A legacy Animation
 * clip gets a coroutine that calls the handler after the clip length. With neither component, the
 * handler runs at once. On the Animator path nothing here calls the completion handler, so input
 * stays blocked until something calls the public method. Opening an active popup takes the reopen
 * path. Otherwise the popup activates, may slide the main screen out, and moves to the last
 * sibling. Closing is guarded by Closing and slides the main screen back.
 */
using UnityEngine;
using System;
using System.Collections;

public class Popup : MonoBehaviour, ITransitionAnimationHandler
{
    public PopupManager PopupManager { get; private set; }
    public bool Closing { get; private set; }
    public Animator Animator;
    public Animation Animation;
    public string OnEnterAnimation;
    public string OnExitAnimation;
    public string OnReopenAnimation;
    public Action OnEnterAnimationStart;
    public Action OnEnterAnimationEnd;
    public Action OnExitAnimationStart;
    public Action OnExitAnimationEnd;
    public Action OnReopenAnimationStart;
    public Action OnReopenAnimationEnd;
    public bool HideMainScreen = true;

    void OnEnable()
    {
        // Looked up on every enable, so a new parent is picked up.
        PopupManager = GetComponentInParent<PopupManager>();
        Closing = false;
    }

    public void OpenPopup()
    {
        // An already active popup replays its reopen transition instead of entering again.
        if (gameObject.activeSelf)
        {
            ClickerGameController.Instance._clickerUIController.BlockInput();
            if (OnReopenAnimationStart != null)
            {
                OnReopenAnimationStart();
            }

            if (Animator != null && !string.IsNullOrEmpty(OnReopenAnimation))
            {
                Animator.Play(OnReopenAnimation);
            }
            else if (Animation != null && !string.IsNullOrEmpty(OnReopenAnimation))
            {
                Animation.Play(OnReopenAnimation);
                AnimationClip clip = Animation.GetClip(OnReopenAnimation);
                // The wait uses scaled time, so the time scale changes when the handler fires.
                StartCoroutine( LegacyAnimationEndEvent( OnReopenAnimationComplete, clip.length ) );
            }
            else
            {
                OnReopenAnimationComplete();
            }
        }
        else
        {
            gameObject.SetActive(true);
            ClickerGameController.Instance._clickerUIController.BlockInput();
            if (HideMainScreen)
            {
                ClickerGameController.Instance._clickerUIController.MainScreenAnimation.PlayExitAnimation();
            }
            if (OnEnterAnimationStart != null)
            {
                OnEnterAnimationStart();
            }

            if (Animator != null && !string.IsNullOrEmpty(OnEnterAnimation))
            {
                Animator.Play(OnEnterAnimation);
            }
            else if (Animation != null && !string.IsNullOrEmpty(OnEnterAnimation))
            {
                Animation.Play(OnEnterAnimation);
                AnimationClip clip = Animation.GetClip(OnEnterAnimation);
                StartCoroutine( LegacyAnimationEndEvent( OnEnterAnimationComplete, clip.length ) );
            }
            else
            {
                this.OnEnterAnimationComplete();
            }

            // As the last sibling it draws above the other popups under the same parent.
            transform.SetAsLastSibling();
        }
    }

    IEnumerator LegacyAnimationEndEvent( Action endEvent, float delay )
    {
        yield return new WaitForSeconds(delay);

        if ( endEvent != null )
            endEvent();
    }

    public virtual void OnEnterAnimationComplete()
    {
        gameObject.SetActive(true);
        ClickerGameController.Instance._clickerUIController.UnblockInput();

        if (OnEnterAnimationEnd != null)
        {
            OnEnterAnimationEnd();
        }
    }

    public virtual void OnReopenAnimationComplete()
    {
        ClickerGameController.Instance._clickerUIController.UnblockInput();

        if (OnReopenAnimationEnd != null)
        {
            OnReopenAnimationEnd();
        }
    }

    public void ClosePopup()
    {
        if (!gameObject.activeSelf)
        {
            return;
        }

        // A second call during the exit transition returns here, so the block, the main-screen
        // enter and the exit callbacks happen once per close.
        if (Closing)
        {
            return;
        }
        Closing = true;
        ClickerGameController.Instance._clickerUIController.BlockInput();
        if (HideMainScreen)
        {
            // Mirrors the exit slide in OpenPopup, keeping the main screen's hide count balanced.
            ClickerGameController.Instance._clickerUIController.MainScreenAnimation.PlayEnterAnimation();
        }

        if (OnExitAnimationStart != null)
        {
            OnExitAnimationStart();
        }

        if (Animator != null && !string.IsNullOrEmpty(OnExitAnimation))
        {
            Animator.Play(OnExitAnimation);
        }
        else if (Animation != null && !string.IsNullOrEmpty(OnExitAnimation))
        {
            Animation.Play(OnExitAnimation);
            AnimationClip clip = Animation.GetClip(OnExitAnimation);
            StartCoroutine( LegacyAnimationEndEvent( OnExitAnimationComplete, clip.length ) );
        }
        else
        {
            OnExitAnimationComplete();
        }
    }

    public virtual void OnExitAnimationComplete()
    {
        gameObject.SetActive(false);
        // Cleared here so the popup can be closed again after it reopens.
        Closing = false;
        ClickerGameController.Instance._clickerUIController.UnblockInput();

        if (OnExitAnimationEnd != null)
        {
            OnExitAnimationEnd();
        }
    }
}
