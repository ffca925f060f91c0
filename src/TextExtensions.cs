using UnityEngine.UI;

public static class TextExtensions
{
	/// <summary>
	/// Shows the localized text of a key; text that is no key is shown as it is.
	/// </summary>
	public static void SetText(this Text label, string keyOrText)
	{
		label.text = LocalizationManager.Instance.GetLocalizedText(keyOrText, keyOrText);
	}
}
