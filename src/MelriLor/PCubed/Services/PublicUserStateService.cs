using System;

namespace MelriLor.PCubed.Services
{
    /// <summary>
    /// The logged-in player's public state on the server, the part other players may read.
    /// </summary>
    public class PublicUserStateService : OnlineService
    {
        public void SetCurrentUserState(string state, Action<bool> onDone)
        {
            Request request = new Request("/user/state/public", m_serviceManager.GetService<UserService>().CurrentUser, r =>
            {
                if (onDone != null)
                {
                    onDone(r.IsSuccessful);
                }
            });
            request.SetArgument("state", state);
            m_requestManager.SendRequest(request);
        }
    }
}
