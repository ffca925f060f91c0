// Stands in for the Android device's runtime permissions: the Java side of the Unity activity that
// PermissionsPlatform calls. A permission asked for is granted, as by a player who taps Allow, and the
// answer goes back to the listener object by message, as the device does.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class DevicePermissions
{
	[ModuleInitializer]
	internal static void Install()
	{
		AndroidJavaObject.Device["com.unity3d.player.UnityPlayer"] = new DevicePermissions();
	}

	readonly HashSet<string> m_granted = new HashSet<string>();
	string m_listener;

	public DevicePermissions currentActivity { get { return this; } }

	public void SetPermissionsListener(string objectName) { m_listener = objectName; }

	public bool IsPermissionAllowed(string permission) { return m_granted.Contains(permission); }

	public bool ShouldShowRequestPermissionRationale(string permission) { return false; }

	public void RequestPermissions(string[] permissions)
	{
		m_granted.UnionWith(permissions);
		AndroidJavaObject.UnitySendMessage(m_listener, "OnPermissionsRequestReturned", "True");
	}
}
