/// <summary>
/// Forwards runtime permission calls by Java method name to the current Unity activity, fetched
/// from UnityPlayer's currentActivity. The constructor registers the named object as the listener
/// for results. Each check takes one full permission string. RequestPermissions wraps the string
/// array in an object array, so Java receives it as a single array argument.
/// </summary>
public class PermissionsPlatform
{
    private UnityEngine.AndroidJavaObject m_unityActivity;

    public PermissionsPlatform(string messageObject)
    {
        UnityEngine.AndroidJavaClass jcPlayer = new UnityEngine.AndroidJavaClass("com.unity3d.player.UnityPlayer");
        m_unityActivity = jcPlayer.GetStatic<UnityEngine.AndroidJavaObject>("currentActivity");
        this.SetListenerEventObject(messageObject);
    }

    public void SetListenerEventObject(string name)
    {
        m_unityActivity.Call("SetPermissionsListener", new object[] { name });
    }

    public bool IsPermissionAllowed(string permission)
    {
        return m_unityActivity.Call<bool>("IsPermissionAllowed", new object[] { permission });
    }

    public bool ShouldShowRequestPermissionRationale(string permission)
    {
        return m_unityActivity.Call<bool>("ShouldShowRequestPermissionRationale", new object[] { permission });
    }

    public void RequestPermissions(string[] permissions)
    {
        m_unityActivity.Call("RequestPermissions", new object[] { permissions });
    }
}
