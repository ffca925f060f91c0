// Stands in for the Android device's runtime permissions: the Java side of the Unity activity that
// PermissionsPlatform calls, and the grants that RequestAndroidPermissions checks. A permission asked for is
// granted, as by a player who taps Allow, and the answer goes back to the listener object by message, as the
// device does. The grants last in persistentDataPath/permissions.txt, one a line, as a device keeps them.
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public class DevicePermissions
{
	[ModuleInitializer]
	internal static void Install()
	{
		AndroidJavaObject.Device["com.unity3d.player.UnityPlayer"] = new DevicePermissions();
	}

	static string FilePath { get { return Path.Combine(Application.persistentDataPath, "permissions.txt"); } }

	string m_listener;

	public DevicePermissions currentActivity { get { return this; } }

	public void SetPermissionsListener(string objectName) { m_listener = objectName; }

	public bool IsPermissionAllowed(string permission)
	{
		return File.Exists(FilePath) && File.ReadAllLines(FilePath).Contains(permission);
	}

	public bool ShouldShowRequestPermissionRationale(string permission) { return false; }

	public void RequestPermissions(string[] permissions)
	{
		File.AppendAllLines(FilePath, permissions.Where(p => !IsPermissionAllowed(p)));
		AndroidJavaObject.UnitySendMessage(m_listener, "OnPermissionsRequestReturned", "True");
	}
}
