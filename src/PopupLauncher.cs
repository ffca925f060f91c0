/*
 * Finds a popup by PopupName through the PopupManager and opens, closes or toggles it. Each method
 * does nothing when the name is not found. Closing also closes each popup named in
 * OtherPopsToClose; opening does not. Open and Close are virtual so subclasses can change either
 * step.
 */
using UnityEngine;

public class PopupLauncher : MonoBehaviour
{
    public string PopupName;
    public DCToggle Button;
    public string[] OtherPopsToClose;

    /// <summary>
    /// Returns the popup found, or null when no popup has that name.
    /// </summary>
    public Popup OpenPopup()
    {
        Popup pop = GetPopup();
        if (pop != null)
        {
            Open(pop);
        }
        return pop;
    }

    public void OpenPopupNoReturn()
    {
        Popup pop = GetPopup();
        if (pop != null)
        {
            Open(pop);
        }
    }

    public void TogglePopup()
    {
        Popup pop = GetPopup();
        if (pop != null)
        {
            // isActiveAndEnabled also needs active parents, so a popup under an inactive parent is
            // opened, not closed.
            if (pop.isActiveAndEnabled)
            {
                Close(pop);
            }
            else
            {
                Open(pop);
            }
        }
    }

    public void ShowPopup(bool show)
    {
        Popup pop = GetPopup();
        if (pop != null)
        {
            if (show)
            {
                Open(pop);
            }
            else
            {
                Close(pop);
            }
        }
    }

    protected virtual void Open(Popup popup)
    {
        popup.OpenPopup();
    }

    protected virtual void Close(Popup popup)
    {
        popup.ClosePopup();
        CloseOtherPops();
    }

    public Popup GetPopup()
    {
        return PopupManager.Instance.Get(PopupName);
    }

    private void CloseOtherPops()
    {
        if (OtherPopsToClose != null)
        {
            for (int i = 0; i < OtherPopsToClose.Length; i++)
            {
                Popup pop = PopupManager.Instance.Get(OtherPopsToClose[i]);
                if (pop != null)
                {
                    pop.ClosePopup();
                }
            }
        }
    }
}
