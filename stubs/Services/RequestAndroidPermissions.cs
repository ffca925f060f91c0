// Stands in for the Android runtime-permission check: answers from the device's grants (DevicePermissions).
using System.Linq;
using UnityEngine;

public static class RequestAndroidPermissions
{
	public static bool CheckPermissions(string[] permissions)
	{
		var device = (DevicePermissions)AndroidJavaObject.Device["com.unity3d.player.UnityPlayer"];
		return permissions.All(device.IsPermissionAllowed);
	}
}
