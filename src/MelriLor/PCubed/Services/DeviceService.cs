using System;

namespace MelriLor.PCubed.Services
{
    /// <summary>
    /// This device's registration with the server, with its push token, for the logged-in player.
    /// </summary>
    public class DeviceService : OnlineService
    {
        public void RegisterDevice(string pushToken, Action<bool> onDone)
        {
            Request request = new Request("/device/register", m_serviceManager.GetService<UserService>().CurrentUser, r => onDone(r.IsSuccessful));
            request.SetArgument("push_token", pushToken);
            request.SetArgument("platform", UnityEngine.Application.platform.ToString());
            m_requestManager.SendRequest(request);
        }
    }
}
