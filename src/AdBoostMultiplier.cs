/*
 * Drives the boost multiplier readout every frame and keeps the two ad toggles consistent when a
 * drone boost ends. Update reads AdBoostManager and lets ExtraMultiplier override
 * CurrentMultiplier when it is above 1. It then chooses between the normal widgets and the Ivi
 * widgets by whether that extra boost is live. Update also latches m_droneBoostActiveLastFrame,
 * which UpdateAdButtons consumes when onExtraMultiplierChanged fires with the extra multiplier
 * back at 1. If the spin controller is mid-spin, the toggle swap is deferred to a coroutine that
 * waits for the spin to finish.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AdBoostMultiplier : MonoBehaviour
{
    public GameObject CurrentMultiplierContainer;
    public Text CurrentMultiplierText;

    public GameObject RemainingTimeContainer;
    public Text RemainingTimeText;

    public GameObject InactiveMultiplierContainer;

    public GameObject IviContainer;

    public GameObject IviCurrentMultiplierContainer;
    public Text IviCurrentMultiplierText;

    public GameObject IviRemainingTimeContainer;
    public Text IviRemainingTimeText;

    /// <summary>
    /// Value placed in the size rich-text tag around the trailing x of both multiplier labels.
    /// </summary>
    public int XSize = 40;

    public DCToggle NormalAdToggle;
    public DCToggle DroneBoostToggle;
    public AdBoostController AdBoostController;
    /// <summary>
    /// Set by Update on any frame where ExtraMultiplier exceeds 1 and cleared only in
    /// UpdateAdButtons, so it records that a drone boost was seen since the last button update
    /// rather than strictly on the previous frame.
    /// </summary>
    private bool m_droneBoostActiveLastFrame = false;
    /// <summary>
    /// Set just before the deferred coroutine starts and cleared when that coroutine performs the
    /// swap.
    /// </summary>
    private bool m_delayedToggleChange = false;

    public void UpdateAdButtons()
    {
        // Acts only when all three references are assigned, a drone boost was seen and the extra
        // multiplier is back at 1; the latch is cleared even when the drone toggle is off, so each
        // ending is handled once.
        if (NormalAdToggle != null && DroneBoostToggle != null && AdBoostController != null && m_droneBoostActiveLastFrame && AdBoostManager.Instance.ExtraMultiplier == 1)
        {
            m_droneBoostActiveLastFrame = false;
            if (DroneBoostToggle.isOn)
            {
                // Changing toggles mid-spin is postponed; otherwise the selection moves back to
                // the normal ad toggle at once.
                if (AdBoostController.IsSpinning)
                {
                    m_delayedToggleChange = true;
                    StartCoroutine(DelayedUpdateAdButtonsEnumerable());
                }
                else
                {
                    DroneBoostToggle.SetIsOnStateSilently(false);
                    NormalAdToggle.SetIsOnStateSilently(true);
                }
            }
        }
    }

    private IEnumerator DelayedUpdateAdButtonsEnumerable()
    {
        if (m_delayedToggleChange)
        {
            // The wait is skipped when the remaining extra time is negative, so the swap then
            // happens on the coroutine's first run even during a spin.
            if (AdBoostManager.Instance.ExtraBoostTimeRemaining >= 0)
            {
                yield return new WaitWhile(() => AdBoostController.IsSpinning);
            }

            m_delayedToggleChange = false;
            DroneBoostToggle.SetIsOnStateSilently(false);
            NormalAdToggle.SetIsOnStateSilently(true);
        }
    }

    private void Awake()
    {
        // Subscribes so UpdateAdButtons runs whenever the extra multiplier changes.
        AdBoostManager.Instance.onExtraMultiplierChanged += UpdateAdButtons;
    }

    private void Update()
    {
        // Example: CurrentMultiplier 2 with ExtraMultiplier 3 gives 3; with ExtraMultiplier 1 the
        // value stays 2.
        int multiplier = AdBoostManager.Instance.CurrentMultiplier;
        if (AdBoostManager.Instance.ExtraMultiplier > 1)
        {
            multiplier = AdBoostManager.Instance.ExtraMultiplier;
        }

        bool active = multiplier > 1;
        // The drone view also needs an assigned Ivi text, so an instance without the Ivi widgets
        // keeps showing the normal ones during a drone boost.
        bool droneBoostActive = AdBoostManager.Instance.ExtraMultiplier > 1 && IviCurrentMultiplierText != null;

        if (AdBoostManager.Instance.ExtraMultiplier > 1)
        {
            m_droneBoostActiveLastFrame = true;
        }

        if (CurrentMultiplierText != null)
        {
            // Visible only once the pressure gauge screen is unlocked, with a boost above 1 and no
            // drone boost; the Ivi label uses the same test with droneBoostActive reversed.
            CurrentMultiplierText.gameObject.SetActive(
                TutorialManager.Instance.IsUnlocked(TutorialManager.Unlockable.PressureGaugeScreen)
                && multiplier > 1 && !droneBoostActive);
            // A multiplier of 0 or less prints as 1; for 3 with XSize 40 the text is
            // "3<size=40>x</size>".
            CurrentMultiplierText.text = string.Format("{0}<size={1}>x</size>", multiplier > 0 ? multiplier : 1, XSize);
        }

        if (IviCurrentMultiplierText != null)
        {
            IviCurrentMultiplierText.gameObject.SetActive(
                TutorialManager.Instance.IsUnlocked(TutorialManager.Unlockable.PressureGaugeScreen)
                && multiplier > 1 && droneBoostActive);
            IviCurrentMultiplierText.text = string.Format("{0}<size={1}>x</size>", multiplier > 0 ? multiplier : 1, XSize);
        }

        if (CurrentMultiplierContainer != null)
        {
            CurrentMultiplierContainer.SetActive(active);
        }

        if (RemainingTimeContainer != null)
        {
            RemainingTimeContainer.SetActive(active);
        }

        if (RemainingTimeText != null)
        {
            // Shows the extra boost's remaining time during a drone boost and the normal boost's
            // time otherwise.
            RemainingTimeText.text = ClickerHelpers.DoubleToTime(droneBoostActive ? AdBoostManager.Instance.ExtraBoostTimeRemaining : AdBoostManager.Instance.BoostTimeRemaining);
        }

        if (IviContainer != null)
        {
            IviContainer.SetActive(droneBoostActive);
        }

        if (IviCurrentMultiplierContainer != null)
        {
            IviCurrentMultiplierContainer.SetActive(active && droneBoostActive);
        }

        if (IviRemainingTimeContainer != null)
        {
            IviRemainingTimeContainer.SetActive(active && droneBoostActive);
        }

        if (IviRemainingTimeText != null)
        {
            IviRemainingTimeText.text = ClickerHelpers.DoubleToTime(droneBoostActive ? AdBoostManager.Instance.ExtraBoostTimeRemaining : AdBoostManager.Instance.BoostTimeRemaining);
        }

        if (InactiveMultiplierContainer != null)
        {
            // Complement of the active containers, so when both are assigned one of the two groups
            // is visible.
            InactiveMultiplierContainer.SetActive(!active);
        }

        if (CurrentMultiplierContainer != null)
        {
            CurrentMultiplierContainer.SetActive(active);
        }
    }
}
