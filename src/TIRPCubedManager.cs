/*
 * Manages login to the backend service and stores the logged-in user's credentials so later
 * launches can sign in again. Start re-registers push notifications and restores the stored
 * numeric ID. WaitForPCubedConnection polls until the connection is ready or its attempts run out.
 * LoginToPCubed and LoginToPCubedWithFacebook each build a ServerTaskMachine of linked user tasks,
 * and m_currentMachine lets only one run at a time. On completion OnLoginTaskComplete clears that
 * slot, saves credentials on success and reports the result through OnPCubedLoggedIn and the
 * caller's callback.
 */
using System.Collections;
using MelriLor.PCubed.Tasks;
using System;
using System.Collections.Generic;
using MelriLor.PCubed.Services;
using UnityEngine;
using MelriLor.Core.Storage;
using MelriLor.Core;
using MelriLor.PCubed;
using MelriLor.Notifications;

public class TIRPCubedManager : MelriLor.Core.Singleton<TIRPCubedManager>
{
    /// <summary>
    /// Looks up the component on every access and returns null with an error log when it is
    /// missing; Connect, LoginToPCubed and WaitForPCubedConnection use the result directly, so the
    /// component must be on this object.
    /// </summary>
    public PCubedManager PCubedManager
    {
        get
        {
            PCubedManager pcm = GetComponent<PCubedManager>();
            if (pcm == null)
            {
                Log.Error("Please attach the PCubed Manager to this game object");
                return null;
            }

            return pcm;
        }
    }

    public RemoteConfigManager RemoteConfigManager
    {
        get { return m_remoteConfigManager; }
    }

    /// <summary>
    /// Storage keys; GetStoredUser rebuilds a user only when the type, auth ID and token keys all
    /// exist.
    /// </summary>
    private const string c_profileKeyPCubedUserType = "PCUB_user_auth_type";
    private const string c_profileKeyPCubedUserAuthID = "PCUB_user_auth_id";
    private const string c_profileKeyPCubedUserToken = "PCUB_user_auth_token";
    private const string c_profileKeyPCubedUserID = "PCUB_user_id";
    private const string c_profileKeyPCubedAnonToken = "PCUB_user_anon_token";
    private const string c_profileKeyDeviceRegisteredForPush = "DEV_push_registered";

    /// <summary>
    /// Stays 0 until Start finds a stored ID or a successful login writes one.
    /// </summary>
    public long PCubedID { get; private set; } //We store this so we don't need to ask for the current user for this information

    [SerializeField] private ConnectionConfig m_connectionConfigProduction;
    [SerializeField] private ConnectionConfig m_connectionConfigTest;

    /// <summary>
    /// Together with m_numOnlineCheckAttempts this bounds WaitForPCubedConnection; for example, 5
    /// attempts 3 s apart wait about 15 s on an online but unready connection.
    /// </summary>
    [SerializeField] private int m_secondsBetweenOnlineCheck;
    [SerializeField] private int m_numOnlineCheckAttempts;


    // Delegates

    public System.Action<bool> OnPCubedLoggedIn; //Fired after we try and a user is logged in

    /// <summary>
    /// Handed to each UserAuthTaskWithCallback created for a login machine.
    /// </summary>
    public System.Action<bool> OnUserAuthTaskCompleted; //Fired after the user auth task is complete

    /// <summary>
    /// Non-null while a login machine runs; new login calls return without effect until
    /// OnLoginTaskComplete clears it.
    /// </summary>
    private ServerTaskMachine m_currentMachine;

    private RemoteConfigManager m_remoteConfigManager;

    private void Awake()
    {
        // Created in Awake so it exists from then on.
        m_remoteConfigManager = new RemoteConfigManager(this);
    }

    public void Connect()
    {
        PCubedManager.Connect(m_connectionConfigProduction);

    }

    /// <summary>
    /// Starts up PCubed. To be called after all the PCubed components have been loaded in.
    /// </summary>
    public void Start()
    {
        bool isRegisteredForPush = false;
        // Re-registers when the stored flag reads true, and on Android regardless of the flag.
        if (((KeyValueStorage.TryGetValue(c_profileKeyDeviceRegisteredForPush, out isRegisteredForPush)) && isRegisteredForPush) || (Application.platform == RuntimePlatform.Android))
        {
            // If we're registered, re-register the device token with the server
            PushNotifications.Instance.RegisterDevice();
        }

        PCubedID = 0;
        long storedPCubedId;
        if (KeyValueStorage.TryGetValue<long>(c_profileKeyPCubedUserID, out storedPCubedId))
        {
            PCubedID = storedPCubedId;
        }
    }

    /// <summary>
    /// Waits until PCubed is connected
    /// </summary>
    public IEnumerator WaitForPCubedConnection()
    {
        //Wait 1 second for the pcubed connection to be set up
        //This is required on device as network reachability isn't instant
        if (NetworkState.CurrentState == NetworkState.Status.Offline)
        {
            yield return new WaitForSeconds(1.0f);
        }

        int connectionAttempts = 0;
        while (connectionAttempts < m_numOnlineCheckAttempts)
        {
            // Each pass ends the loop early once the connection exists and the manager is ready.
            if (CoreObjectManager.ServerConnection != null && PCubedManager.IsReady)
            {
                break;
            }

            //Wait until A) we are connected or B) it's time to run another connection check
            float timeForNextCheck = Time.realtimeSinceStartup + m_secondsBetweenOnlineCheck;

            // While offline a pass waits only one frame, so offline attempts are used up in as
            // many frames; online it waits until ready or until the interval has elapsed.
            if (NetworkState.CurrentState == NetworkState.Status.Offline)
            {
                yield return new WaitForEndOfFrame();
            }
            else
            {
                yield return new WaitUntil(() => ((CoreObjectManager.ServerConnection != null && PCubedManager.IsReady) || Time.realtimeSinceStartup >= timeForNextCheck));
            }
            // The coroutine yields no result, so callers must check readiness again afterwards.
            connectionAttempts++;
        }
    }

    /// <summary>
    /// Tries to login into PCubed
    /// </summary>
    public void LoginToPCubed(Action<bool> connectionSuccessfulCallback)
    {
        // When not ready, failure is reported at once, first to the callback and then to
        // OnPCubedLoggedIn.
        if (!PCubedManager.IsReady)
        {
            OnPCubedLoggedInEvent(false, connectionSuccessfulCallback);
            return;
        }

        // If a login is already running, this call returns without invoking its callback.
        if (m_currentMachine != null)
        {
            return;
        }
        // Sets the server's language header from the device's system language before any login
        // task runs.
        CoreObjectManager.ServerConnection.SetLanguageAcceptHeader(MelriLor.PCubed.AppIntegration.SystemLanguageHeaderMappings.GetHeaderStringFromSystemLanguage(Application.systemLanguage));

        User user = GetStoredUser();
        m_currentMachine = CreateAutoLogin(OnUserAuthTaskCompleted);

        // Without stored credentials the machine starts with no input data; otherwise the stored
        // user is passed under "user".
        if (user == null) // Start new session silently
        {
            m_currentMachine.Begin(taskMachine =>
            {
                // OnLoginTaskComplete raises OnPCubedLoggedIn before the caller's callback runs,
                // the reverse of the order in the not-ready path.
                OnLoginTaskComplete(taskMachine);

                if (connectionSuccessfulCallback != null)
                    connectionSuccessfulCallback(taskMachine.TaskResult == ServerTaskMachine.Result.Success);
            }, null, true);
        }
        else
        {
            m_currentMachine.Begin(taskMachine =>
            {
                OnLoginTaskComplete(taskMachine);

                if (connectionSuccessfulCallback != null)
                    connectionSuccessfulCallback(taskMachine.TaskResult == ServerTaskMachine.Result.Success);
            }, new Dictionary<string, object> { { "user", user } }, true);
        }
    }

    private void OnLoginTaskComplete(ServerTaskMachine loginMachine)
    {
        // Cleared first so a handler of OnPCubedLoggedIn can start another login.
        m_currentMachine = null;
        if (loginMachine.TaskResult == ServerTaskMachine.Result.Success)
        {
            WriteUserCredentials(CoreObjectManager.ServiceManager.GetService<UserService>().CurrentUser);
        }
        OnPCubedLoggedInEvent(loginMachine.TaskResult == ServerTaskMachine.Result.Success, null);
    }

    /// <summary>
    /// Tries to login into PCubed with Facebook
    /// </summary>
    public void LoginToPCubedWithFacebook(Action<bool> connectionSuccessfulCallback)
    {
        // Unlike LoginToPCubed, the in-progress check comes before the readiness check, so a call
        // during a running login returns silently even when the manager is not ready.
        if (m_currentMachine != null)
        {
            return;
        }

        if (!PCubedManager.IsReady)
        {
            OnPCubedLoggedInEvent(false, connectionSuccessfulCallback);
            return;
        }

        m_currentMachine = CreateSignInWith(OnUserAuthTaskCompleted);

        // The machine receives "facebook" under "service" as input; completion follows the same
        // path as LoginToPCubed.
        m_currentMachine.Begin(taskMachine =>
        {
            OnLoginTaskComplete(taskMachine);

            if    (connectionSuccessfulCallback != null)
                connectionSuccessfulCallback(taskMachine.TaskResult == ServerTaskMachine.Result.Success);
        }, new Dictionary<string, object> {
            { "service", "facebook" }
        }, true);
    }

    /// <summary>
    /// Invokes the direct callback first, then the OnPCubedLoggedIn event.
    /// </summary>
    private void OnPCubedLoggedInEvent(bool success, Action<bool> connectionSuccessfulCallback)
    {
        if (connectionSuccessfulCallback != null)
        {
            connectionSuccessfulCallback.Invoke(success);
        }

        if (OnPCubedLoggedIn != null)
        {
            OnPCubedLoggedIn.Invoke(success);
        }
    }

    public void RegisterForPushNotifications()
    {
        PushNotifications.Instance.RegisterDevice();
    }

    #region User Management

    private User GetStoredUser()
    {
        User storedUser = null;

        // Returns null, so the login starts a new session, unless all three keys are stored.
        if (KeyValueStorage.Contains(c_profileKeyPCubedUserType) && KeyValueStorage.Contains(c_profileKeyPCubedUserToken) && KeyValueStorage.Contains(c_profileKeyPCubedUserAuthID))
        {
            storedUser = new User(
                KeyValueStorage.GetValue(c_profileKeyPCubedUserType, string.Empty),
                KeyValueStorage.GetValue(c_profileKeyPCubedUserAuthID, string.Empty),
                KeyValueStorage.GetValue(c_profileKeyPCubedUserToken, string.Empty));

            // For a non-anonymous user with no "guid" auth service, one is added from the
            // anonymous token that WriteUserCredentials saved, falling back to GetValue's default
            // when none was saved.
            if (!storedUser.IsAnonymous)
            {
                //in case this user DOES have an anon guid comp, add it in (for lookup later)
                UserAuthService firstGuid = storedUser.AllAuthServices.Find(uas => uas.Type == "guid");
                if (firstGuid == null)
                {
                    string anonToken = KeyValueStorage.GetValue(c_profileKeyPCubedAnonToken, string.Empty);
                    storedUser.AllAuthServices.Add(new UserAuthService()
                    {
                        ID = anonToken,
                        Type = "guid",
                        Token = anonToken
                    });
                }
            }
            LogUserInfo(storedUser);
        }

        return storedUser;
    }

    private void WriteUserCredentials(User user)
    {
        // Saves the primary auth service's type, ID and token plus the numeric ID, and mirrors the
        // ID in PCubedID; Flush runs even when user is null.
        UserAuthService primaryAuthService = user != null ? user.PrimaryAuthService : null;

        if (user != null)
        {
            KeyValueStorage.SetValue(c_profileKeyPCubedUserType, primaryAuthService.Type);
            KeyValueStorage.SetValue(c_profileKeyPCubedUserAuthID, primaryAuthService.ID);
            KeyValueStorage.SetValue(c_profileKeyPCubedUserToken, primaryAuthService.Token);
            KeyValueStorage.SetValue(c_profileKeyPCubedUserID, user.PCubedID);

            PCubedID = user.PCubedID;
            // A non-anonymous user's "guid" token is kept so GetStoredUser can attach it on the
            // next launch.
            if (!user.IsAnonymous)
            {
                UserAuthService anonGuid = user.AllAuthServices.Find(uas => uas.Type == "guid");
                if (anonGuid != null)
                {
                    KeyValueStorage.SetValue(c_profileKeyPCubedAnonToken, anonGuid.Token);
                }
            }
            LogUserInfo(user);
        }

        KeyValueStorage.Flush();
    }

    private void LogUserInfo(User user)
    {
        if (user == null)
            return;
        string userInfoLog = string.Format("FB:PCubed | LoggedIn as - Alias:{0}, PrimAuthType:{1}, IsAnon:{2}, IsAuth:{3}, PCubedID: {4}", user.Alias, user.PrimaryAuthService.Type, user.IsAnonymous.ToString(), user.IsAuthenticated.ToString(), user.PCubedID.ToString());
        Log.Debug(userInfoLog);
    }
    #endregion

    #region Login Workflow Management

    /// <summary>
    /// LinkServerTask's second and third arguments name follow-up tasks. getUserTask leads to
    /// loginTask, and loginTask has null as its second argument and the token-failure check as its
    /// third. That check leads to userAuthTask and then to a separate second UserLoginTask.
    /// </summary>
    private static ServerTaskMachine CreateAutoLogin(System.Action<bool> onUserAuthFinishedCallback)
    {
        var autoLoginMachine = new ServerTaskMachine();

        UserGetUserForAutoLoginTask getUserTask = new UserGetUserForAutoLoginTask();
        UserLoginTask loginTask = new UserLoginTask();
        UserLoginCheckTokenFailureTask checkTokenFailureTask = new UserLoginCheckTokenFailureTask();
        UserAuthTask userAuthTask = new UserAuthTaskWithCallback(onUserAuthFinishedCallback);
        UserLoginTask userLoginTask = new UserLoginTask();

        autoLoginMachine.AddServerTasks(getUserTask, userAuthTask, loginTask, checkTokenFailureTask, userLoginTask);
        autoLoginMachine.LinkServerTask(getUserTask, loginTask);
        autoLoginMachine.LinkServerTask(loginTask, null, checkTokenFailureTask);
        autoLoginMachine.LinkServerTask(checkTokenFailureTask, userAuthTask);
        autoLoginMachine.LinkServerTask(userAuthTask, userLoginTask);

        return autoLoginMachine;
    }

    /// <summary>
    /// userAuthTask leads to loginTask, whose third argument is the anonymous-user check. That
    /// check names upgradeUserTask and loginGuestTask as its two follow-ups, and loginGuestTask
    /// leads to a separate second UserLoginTask.
    /// </summary>
    private static ServerTaskMachine CreateSignInWith(System.Action<bool> onUserAuthFinishedCallback)
    {
        var signInMachine = new ServerTaskMachine();

        UserAuthTask userAuthTask = new UserAuthTaskWithCallback(onUserAuthFinishedCallback);
        UserLoginTask loginTask = new UserLoginTask();
        UserIsAnonymousUserLoggedIn anonLoggedInTask = new UserIsAnonymousUserLoggedIn();
        UserUpgradeUserTask upgradeUserTask = new UserUpgradeUserTask();
        UserLoginCreateAuthenticatedUserTask loginGuestTask = new UserLoginCreateAuthenticatedUserTask();
        UserLoginTask userLoginTask = new UserLoginTask();

        signInMachine.AddServerTasks(userAuthTask, loginTask, anonLoggedInTask, upgradeUserTask, loginGuestTask, userLoginTask);
        signInMachine.LinkServerTask(userAuthTask, loginTask);
        signInMachine.LinkServerTask(loginTask, null, anonLoggedInTask);
        signInMachine.LinkServerTask(anonLoggedInTask, upgradeUserTask, loginGuestTask);
        signInMachine.LinkServerTask(loginGuestTask, userLoginTask);

        return signInMachine;
    }
    #endregion
}
