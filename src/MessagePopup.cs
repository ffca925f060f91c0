/*
 * Shared yes/no dialog. Static ShowMessage fills in the title and message and localizes the button
 * labels, with Misc_Yes and Misc_No as defaults. It shows the No button only for two-button
 * messages, stores the callbacks on the singleton and opens the popup. Each press handler closes
 * the popup and clears both callbacks before running the chosen one, so a stored callback runs at
 * most once.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class MessagePopup : SingletonInstance<MessagePopup>
{
    public Popup Popup;
    public Text TitleText;
    public Text MessageText;
    public GameObject NoButton;
    public GameObject YesButton;
    public Text[] YesText;
    public Text[] NoText;

    Action m_onYesAction;
    Action m_onNoAction;

    public static void ShowOfflineMessage()
    {
        ShowMessage("Dialog_Offline_Message", "Dialog_Offline_Title", false, "Misc_Ok");
    }

    public static void ShowErrorMessage(string error, string title)
    {
        ShowMessage(error, title, false, "Misc_Ok");
    }

    public static void ShowMessage(string message, string title, bool show2Buttons, string yesText = null, string noText = null, Action onYes = null, Action onNo = null)
    {
        SingletonInstance<MessagePopup>.Instance.MessageText.SetText(message);
        SingletonInstance<MessagePopup>.Instance.TitleText.SetText(title);

        var localization = LocalizationManager.Instance;

        if (string.IsNullOrEmpty(yesText))
        {
            yesText = "Misc_Yes";
        }
        // The key is also the fallback, so an unknown key is shown as written.
        yesText = localization.GetLocalizedText(yesText, yesText);

        // Several Text components can show the label, and all get the same string.
        foreach(var text in SingletonInstance<MessagePopup>.Instance.YesText)
        { text.text = yesText; }

        SingletonInstance<MessagePopup>.Instance.NoButton.SetActive(show2Buttons);
        SingletonInstance<MessagePopup>.Instance.YesButton.SetActive(true);

        if (show2Buttons)
        {
            // No labels are only rewritten for two-button messages; otherwise they keep earlier
            // text behind the hidden button.
            if (string.IsNullOrEmpty(noText))
            {
                noText = "Misc_No";
            }
            noText = localization.GetLocalizedText(noText, noText);

            foreach (var text in SingletonInstance<MessagePopup>.Instance.NoText)
            { text.text = noText; }
        }

        // Replaces any callbacks left by an earlier message that was never answered.
        SingletonInstance<MessagePopup>.Instance.m_onYesAction = onYes;
        SingletonInstance<MessagePopup>.Instance.m_onNoAction = onNo;

        SingletonInstance<MessagePopup>.Instance.Popup.OpenPopup();
    }

    /// <summary>
    /// Hides both buttons and leaves any stored callbacks as they were.
    /// </summary>
    public static void ShowMessageNoButtons(string message, string title)
    {
        SingletonInstance<MessagePopup>.Instance.MessageText.SetText(message);
        SingletonInstance<MessagePopup>.Instance.TitleText.SetText(title);

        SingletonInstance<MessagePopup>.Instance.NoButton.SetActive(false);
        SingletonInstance<MessagePopup>.Instance.YesButton.SetActive(false);

        SingletonInstance<MessagePopup>.Instance.Popup.OpenPopup();
    }

    public void OnYesPressed()
    {
        Popup.ClosePopup();
        // Copied and cleared before invoking, so a callback that shows a new message keeps that
        // message's callbacks.
        Action onYes = m_onYesAction;
        m_onYesAction = null;
        m_onNoAction = null;
        if (onYes != null)
        {
            onYes();
        }
    }

    public void OnNoPressed()
    {
        Popup.ClosePopup();
        Action onNo = m_onNoAction;
        m_onYesAction = null;
        m_onNoAction = null;
        if (onNo != null)
        {
            onNo();
        }
    }
}
