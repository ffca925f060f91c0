using System;
using System.Collections.Generic;

namespace MelriLor.PCubed.Services
{
    /// <summary>
    /// The player's PCubed account: credentials checked with the server, the logged-in user and its
    /// session.
    /// </summary>
    public class UserService : OnlineService
    {
        public User CurrentUser { get; private set; }
        public bool IsCurrentUserAuthenticated { get { return CurrentUser != null && CurrentUser.IsAuthenticated; } }

        /// <summary>
        /// Raised with the user after each login.
        /// </summary>
        public event Action<User> LoginChanged;

        /// <summary>
        /// Checks credentials of an auth service with the server; for "guid" the server issues a new
        /// anonymous account. Calls back with the confirmed credentials, or null.
        /// </summary>
        public void Authenticate(string type, string id, string token, Action<Request, UserAuthService> onDone)
        {
            Request request = CreateRequest("/user/auth", null, type, id, token, r =>
            {
                IDictionary<string, object> authTree;
                UserAuthService auth = new UserAuthService();
                bool ok = r.IsSuccessful && r.ResponseData.TryGetTypedValue("auth", out authTree) && auth.LoadFromDictionary(authTree);
                onDone(r, ok ? auth : null);
            });
            m_requestManager.SendRequest(request);
        }

        /// <summary>
        /// Logs in with the user's primary auth service; on success the user takes the server's
        /// account data and session and becomes CurrentUser.
        /// </summary>
        public void Login(User user, Action<Request> onDone)
        {
            UserAuthService auth = user.PrimaryAuthService;
            m_requestManager.SendRequest(CreateRequest("/user/login", null, auth.Type, auth.ID, auth.Token, r =>
            {
                string sessionId;
                if (r.IsSuccessful && LoadUser(user, r) && r.ResponseData.TryGetTypedValue("session_id", out sessionId))
                {
                    user.SessionID = sessionId;
                    CurrentUser = user;
                    if (LoginChanged != null)
                    {
                        LoginChanged(user);
                    }
                }
                onDone(r);
            }));
        }

        /// <summary>
        /// Adds an auth service to the logged-in user and makes it the primary one.
        /// </summary>
        public void UpgradeCurrentUser(UserAuthService auth, Action<Request> onDone)
        {
            m_requestManager.SendRequest(CreateRequest("/user/upgrade", CurrentUser, auth.Type, auth.ID, auth.Token, r =>
            {
                if (r.IsSuccessful)
                {
                    LoadUser(CurrentUser, r);
                }
                onDone(r);
            }));
        }

        /// <summary>
        /// Creates a new account whose primary auth service is the one given.
        /// </summary>
        public void CreateUser(UserAuthService auth, Action<Request> onDone)
        {
            m_requestManager.SendRequest(CreateRequest("/user/create", null, auth.Type, auth.ID, auth.Token, onDone));
        }

        private static bool LoadUser(User user, Request r)
        {
            IDictionary<string, object> userTree;
            return r.ResponseData.TryGetTypedValue("user", out userTree) && user.Load(userTree);
        }

        private static Request CreateRequest(string url, User user, string type, string id, string token, Action<Request> onDone)
        {
            Request request = new Request(url, user, onDone);
            request.RequiresSession = user != null;
            request.SetArgument("type", type);
            request.SetArgument("id", id);
            request.SetArgument("token", token);
            return request;
        }
    }
}
