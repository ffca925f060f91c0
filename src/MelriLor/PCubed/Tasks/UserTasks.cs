using Facebook.Unity;
using MelriLor.PCubed.Services;

namespace MelriLor.PCubed.Tasks
{
    // The login workflows' steps. They share the machine's args: "user" (the User to log in with),
    // "service" (the auth service to sign in with; "guid" when absent) with its "id" and "token",
    // and "login_status" (the RequestStatus of the last login, or null when there was nothing to
    // log in with).

    /// <summary>
    /// Picks the user to log in with: args "user" (the stored one), else the current one.
    /// </summary>
    public class UserGetUserForAutoLoginTask : ServerTask
    {
        protected override void Execute(ServerTaskMachine runner)
        {
            if (!runner.Args.ContainsKey("user") && Users.CurrentUser != null)
            {
                runner.Args["user"] = Users.CurrentUser;
            }
            End(runner, true);
        }
    }

    /// <summary>
    /// Logs in as args "user"; fails at once when there is none.
    /// </summary>
    public class UserLoginTask : ServerTask
    {
        protected override void Execute(ServerTaskMachine runner)
        {
            object user;
            runner.Args["login_status"] = null;
            if (!runner.Args.TryGetValue("user", out user) || !(user is User) || ((User)user).PrimaryAuthService == null)
            {
                End(runner, false);
                return;
            }
            Users.Login((User)user, r =>
            {
                runner.Args["login_status"] = r.Status;
                End(runner, r.IsSuccessful);
            });
        }
    }

    /// <summary>
    /// Succeeds when the last login failed for its credentials (rejected token, or none at all),
    /// which new credentials can mend; other failures (offline, time-out) end the workflow.
    /// </summary>
    public class UserLoginCheckTokenFailureTask : ServerTask
    {
        protected override void Execute(ServerTaskMachine runner)
        {
            object status;
            runner.Args.TryGetValue("login_status", out status);
            End(runner, status == null || ((RequestStatus)status).PCubedError == Error.InvalidToken);
        }
    }

    /// <summary>
    /// Gets credentials of args "service" confirmed by the server (a new anonymous account for
    /// "guid"; for "facebook" without args "id" the current Facebook user's) and makes them args "user".
    /// </summary>
    public class UserAuthTask : ServerTask
    {
        protected override void Execute(ServerTaskMachine runner)
        {
            string service, id, token;
            runner.Args.TryGetTypedValue("service", "guid", out service);
            AccessToken facebook = service == "facebook" && !runner.Args.ContainsKey("id") ? AccessToken.CurrentAccessToken : null;
            runner.Args.TryGetTypedValue("id", facebook != null ? facebook.UserId : null, out id);
            runner.Args.TryGetTypedValue("token", facebook != null ? facebook.TokenString : null, out token);
            Users.Authenticate(service, id, token, (r, auth) =>
            {
                if (auth != null)
                {
                    runner.Args["user"] = new User(auth.Type, auth.ID, auth.Token);
                }
                End(runner, auth != null);
            });
        }
    }

    /// <summary>
    /// Succeeds when the logged-in user is anonymous.
    /// </summary>
    public class UserIsAnonymousUserLoggedIn : ServerTask
    {
        protected override void Execute(ServerTaskMachine runner)
        {
            End(runner, Users.IsCurrentUserAuthenticated && Users.CurrentUser.IsAnonymous);
        }
    }

    /// <summary>
    /// Adds the primary auth service of args "user" to the logged-in (anonymous) user.
    /// </summary>
    public class UserUpgradeUserTask : ServerTask
    {
        protected override void Execute(ServerTaskMachine runner)
        {
            Users.UpgradeCurrentUser(((User)runner.Args["user"]).PrimaryAuthService, r => End(runner, r.IsSuccessful));
        }
    }

    /// <summary>
    /// Creates a new account for the primary auth service of args "user".
    /// </summary>
    public class UserLoginCreateAuthenticatedUserTask : ServerTask
    {
        protected override void Execute(ServerTaskMachine runner)
        {
            Users.CreateUser(((User)runner.Args["user"]).PrimaryAuthService, r => End(runner, r.IsSuccessful));
        }
    }
}
