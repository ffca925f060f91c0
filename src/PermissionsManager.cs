using UnityEngine;
using MelriLor.Core;

/// <summary>
/// Permissions manager.
/// Checks and requests runtime permissions on supported platforms.
/// </summary>
public class PermissionsManager : Singleton<PermissionsManager> 
{
	#region Public class function

	#region types

	/// <summary>
	/// Permission.
	/// (android.permission).
	/// </summary>
    public enum Permission
    {
        /// <summary>
        /// Member names are appended to "android.permission.", so each must match an Android
        /// permission constant exactly. Renaming a member changes the string that is requested.
        /// </summary>
        WRITE_EXTERNAL_STORAGE,
        READ_EXTERNAL_STORAGE,
    };

    #endregion

    #region Actions

    /// <summary>
    /// Occurs when permissions request returned.
    /// Passes back a result of whether the permission was accepted or not.
    /// </summary>
    public static event System.Action<bool> PermissionsRequestReturned;

    #endregion

    #endregion

    #region Private Class Properties

    /// <summary>
    /// Set in Start. Calling any public method before Start has run throws.
    /// </summary>
    PermissionsPlatform m_permissionsPlatform;

    #endregion

    #region Public Class Methods

	/// <summary>
	/// Determines if a permission is allowed.
	/// </summary>
	/// <returns><c>true</c> if this permission is allowed; otherwise, <c>false</c>.</returns>
	/// <param name="permissions">Permission list.</param>
    public bool IsPermissionAllowed(params Permission[] permissions)
    {
        // True only if every listed permission is granted. An empty list gives true.
        for (int i = 0; i < permissions.Length; ++i)
        {
            if (!m_permissionsPlatform.IsPermissionAllowed(this.PermissionToString(permissions[i])))
            {
                return false;
            }
        }
        return true;
    }

	/// <summary>
    /// Determines if the "Should show request permission rationale" message should show for given permissions
	/// </summary>
	/// <returns><c>true</c> if should show request permission rationale for the specified permissions; otherwise, <c>false</c>.</returns>
	/// <param name="permissions">Permission list.</param>
    public bool ShouldShowRequestPermissionRationale(params Permission[] permissions)
    {
        // True if any listed permission needs a rationale. An empty list gives false.
        for (int i = 0; i < permissions.Length; ++i)
        {
            if (m_permissionsPlatform.ShouldShowRequestPermissionRationale(this.PermissionToString(permissions[i])))
            {
                return true;
            }
        }
        return false;
    }

	/// <summary>
	/// Requests runtime permissions.
	/// </summary>
	/// <param name="permissions">Permission list.</param>
    public void RequestPermissions(params Permission[] permissions)
    {
        // Returns at once, and this call reports no result itself.
        m_permissionsPlatform.RequestPermissions(this.PermissionsToStrings(permissions));
    }

    /// <summary>
    /// This function broadcasts the permission result.
    /// </summary>
    /// <param name="result"></param>
    public void OnPermissionsRequestReturned(string result)
    {
        // Receives the platform's reply as text. Any value that bool.TryParse rejects counts as a
        // refusal, and "True" or "false" parse in any letter case. With no subscribers, the reply
        // is dropped.
        if (PermissionsRequestReturned != null)
        {
            bool output = false;
            if (bool.TryParse(result, out output))
            {
                PermissionsRequestReturned(output);
            }
            else
            {
                PermissionsRequestReturned(false);
            }
        }
    }

    #endregion

    #region Private Class Methods

    private void Start()
    {
        // Registers this game object's name as the listener.
        m_permissionsPlatform = new PermissionsPlatform(this.name);
    }

	/// <summary>
	/// Permission to string.
	/// </summary>
	/// <returns>The to string.</returns>
	/// <param name="permission">Permission.</param>
    private string PermissionToString(Permission permission)
    {
        return "android.permission." + permission.ToString();
    }

	/// <summary>
	/// Permissions to strings.
    /// Converts Permission list to it's equivalent platform strings.
	/// </summary>
	/// <returns>The to strings.</returns>
	/// <param name="permissions">Permission list.</param>
    private string[] PermissionsToStrings(Permission[] permissions)
    {
        string[] outputPermissions = new string[permissions.Length];
        for (int i = 0; i < permissions.Length; ++i)
            outputPermissions[i] = this.PermissionToString(permissions[i]);
        return outputPermissions;
    }

    #endregion
}
