/*
 * Looks up the popup registered as "Investors" on the required PopupManager when this object
 * wakes.
 */
using UnityEngine;

[RequireComponent(typeof(PopupManager))]
public class DoomsdayScreenPreloader : MonoBehaviour
{
    void Awake()
    {
        Popup mutantsPopup = GetComponent<PopupManager>().Get("Investors");
        if (mutantsPopup != null)
        {
        }
    }
}
