// Stands in for the Android runtime-permission check: this device has no runtime permissions, so every
// permission counts as granted.
public static class RequestAndroidPermissions
{
	public static bool CheckPermissions(string[] permissions)
	{
		return true;
	}
}
