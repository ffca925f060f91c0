/*
 * Exposes the inherited OpenPopup as OpenPopupWithPermission; Open only defers to the base.
 */
using MelriLor.Advertising;
using UnityEngine;

public class AdBoostPopupLauncher : PopupLauncher
{
    protected override void Open(Popup popup) {
        base.Open(popup);
    }

    public void OpenPopupWithPermission()
    {
        OpenPopup();
    }
}
