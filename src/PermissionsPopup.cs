using MelriLor.Core;
using UnityEngine;

/// <summary>
/// Explains, once, why the game wants to store its video ads, before the device asks for the
/// storage permission. Tutorials wait while it is open. Both answers are reported.
/// </summary>
public class PermissionsPopup : MonoBehaviour
{
	private const string AskedKey = "PermissionsPopupShown";

	private static PermissionsPopup _instance;
	public static PermissionsPopup Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = FindObjectOfType<PermissionsPopup>();
			}
			return _instance;
		}
	}

	public Popup Popup;

	void Start()
	{
		if (PlayerPrefs.GetInt(AskedKey, 0) == 0
		    && !RequestAndroidPermissions.CheckPermissions(new[] { "android.permission.WRITE_EXTERNAL_STORAGE" }))
		{
			PlayerPrefs.SetInt(AskedKey, 1);
			Popup.OpenPopup();
		}
	}

	public void OnAllowClicked()
	{
		Popup.ClosePopup();
		PermissionsManager.PermissionsRequestReturned += OnPermissionsReturned;
		Singleton<PermissionsManager>.Instance.RequestPermissions(PermissionsManager.Permission.WRITE_EXTERNAL_STORAGE);
	}

	public void OnDenyClicked()
	{
		Popup.ClosePopup();
		ClickerAnalytics.Instance.ReportPermissions(false, false);
	}

	private void OnPermissionsReturned(bool allowed)
	{
		PermissionsManager.PermissionsRequestReturned -= OnPermissionsReturned;
		ClickerAnalytics.Instance.ReportPermissions(true, allowed);
	}
}
