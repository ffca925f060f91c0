/*
 * Turns the toggle's call-to-action on only while the ad boost multiplier is exactly 1. It
 * subscribes to changes only while enabled and refreshes at once on enable.
 */
using UnityEngine;
using UnityEngine.UI;

public class MultiplierButtonCTA : MonoBehaviour
{
    private DCToggle m_toggle;

    void OnEnable()
    {
        m_toggle = GetComponent<DCToggle>();

        AdBoostManager.Instance.onMultiplierChanged += OnMultiplierChanged;

        OnMultiplierChanged();
    }

    void OnDisable()
    {
        AdBoostManager.Instance.onMultiplierChanged -= OnMultiplierChanged;
    }

    void OnMultiplierChanged()
    {
        if (m_toggle != null)
        {
            m_toggle.CallToActionEnabled = AdBoostManager.Instance.CurrentMultiplier == 1;
        }
    }
}
