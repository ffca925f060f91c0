/*
 * Shows one modal dialog with a title, two message lines, an optional girl image and either an OK
 * button or a Yes/No pair. Both show methods fill the texts through ShowTexts, switch the button
 * groups, activate dialogScreen and store the response. OnClickYes hides the dialog and then runs
 * that response; OnClickNo only hides it. Only one response is held, so showing a new dialog
 * replaces any pending one, and Start closes the dialog at launch.
 */
using UnityEngine;

/// <summary>
/// Popup dialog can be used to display an informationa dialog message of yes/no choice
/// with an optional girl image
/// </summary>
public class PopupDialog : MonoBehaviour 
{
	public delegate void objectDelegate();

    public GameObject dialogScreen;
    public GameObject yesNoButtons;
    public GameObject OKButton;
    public GameObject girlImage;
    public ClickerButtonSound yesButtonSound;
    public UnityEngine.UI.Text titleText;
    public UnityEngine.UI.Text messageText;
    public UnityEngine.UI.Text message2Text;

    private event objectDelegate OnClickOk;

	private static PopupDialog _instance;
	public static PopupDialog Instance
	{
		get { 
			// Unity's == also treats a destroyed component as null, so the scene lookup runs again
			// after destruction.
			if (_instance == null) {
				_instance = FindObjectOfType<PopupDialog>();
			}
			return _instance; 
		}
	}

    void Start()
    {
        HideDialog();
    }

    public void ShowInfoDialog(string title, string message, string message2, objectDelegate response, bool showGirl = true)
    {
        // With no dialogScreen assigned, nothing happens and the response is never stored or
        // called.
        if (dialogScreen != null)
        {
            ShowTexts(title, message, message2);
            if (girlImage != null)
                girlImage.SetActive(showGirl);

            if (yesNoButtons != null)
                yesNoButtons.SetActive(false);

            if (OKButton != null)
                OKButton.SetActive(true);
            
            dialogScreen.SetActive(true);
            OnClickOk = response;
        }
    }

    public void ShowYesNoDialog(string title, string message, string message2, objectDelegate response, bool showGirl = true, ClickerSound soundOnYes = ClickerSound.selection)
    {
		if (dialogScreen != null)
		{
			ShowTexts(title, message, message2);
			if (girlImage != null)
				girlImage.SetActive(showGirl);

			if (yesNoButtons != null)
				yesNoButtons.SetActive(true);
			
			if (OKButton != null)
				OKButton.SetActive(false);

			// Set on every call, so a custom sound from one dialog does not carry into a later one
			// that uses the default.
			if (yesButtonSound != null) {
				yesButtonSound.sound = soundOnYes;
			}
			
			dialogScreen.SetActive(true);
			OnClickOk = response;
		}
    }

    void ShowTexts(string title, string message, string message2)
    {
        if (titleText != null)
            titleText.text = title;
        if (messageText != null)
            messageText.text = message;
        if (message2Text != null)
            message2Text.text = message2 ?? string.Empty;
    }

    public bool IsDialogShowing()
    {
        return dialogScreen != null && dialogScreen.activeSelf;
    }

    void HideDialog()
    {
        if (dialogScreen != null)
            dialogScreen.SetActive(false);

        OnClickOk = null;
    }

    /// <summary>
    /// The callback runs after HideDialog, so a dialog opened from inside it stays shown.
    /// </summary>
    public void OnClickYes()
    {
        // Copied first because HideDialog clears OnClickOk.
        objectDelegate response = OnClickOk;
        HideDialog();
        if (response != null) {
			response();
		}
    }

    public void OnClickNo()
    {
        HideDialog();
    }
}
