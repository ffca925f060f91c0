/*
 * Manages the connection to the PCubed server for a Unity scene. On first enable it registers
 * itself with CoreObjectManager, builds a WWWRequestManager signed with an HMAC-SHA1 key taken
 * from the connection config, and creates and starts the built-in online services. Each frame,
 * Update watches NetworkState; while automatic connection is on and the manager is not ready, it
 * sends a /handshake request no sooner than the retry wait allows. A successful handshake sets
 * IsReady and replaces the config's server URL with the returned address. SendRequest refuses work
 * until then, and every finished request comes back through HandleErrors to handlers registered
 * per PCubed error code and per HTTP status code.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using MelriLor.Core;
using MelriLor.PCubed.Services;
using MelriLor.PCubed.AppIntegration;

namespace MelriLor.PCubed
{
    /// <summary>
    /// One component serves as request error dispatcher, service registry and server connection.
    /// Initialise hands this same instance to every service as both its request manager and its
    /// service manager.
    /// </summary>
    [DisallowMultipleComponent]
    public class PCubedManager : MonoBehaviour, IRequestErrorHandler, IRequestManager, IOnlineServiceManager
    {
        /// <summary>
        /// The parameterless Connect uses this only when ProjectConfig supplies no
        /// ConnectionConfig. Connect(config) replaces it, and a successful handshake rewrites its
        /// ServerURL.
        /// </summary>
        [Tooltip("Only for local play - overridden in builds")]
        [SerializeField] private ConnectionConfig m_connectionConfig;
        /// <summary>
        /// Copied onto the request manager every Update, so a change made in the Inspector takes
        /// effect on the next frame.
        /// </summary>
        [SerializeField] private NetworkLogLevel m_logLevel;
        /// <summary>
        /// When left empty, Initialise adds a ForceUpgradeHandler with placeholder text. Either way
        /// its HandleUpgradeError is registered for Error.OldAppVersion.
        /// </summary>
        [SerializeField] private ForceUpgradeHandler m_upgradeHandler;

        /// <summary>
        /// Seconds after a failed handshake before Update may try again, measured on
        /// Time.realtimeSinceStartup. For example, a failure at 42.0 s with the default of 10
        /// allows the next attempt after 52.0 s.
        /// </summary>
        [SerializeField] private float m_reconnectRetryWait = 10;
        /// <summary>
        /// Seconds a request may run before WWWRequestManager completes it with PCubedTimeOut. It
        /// is pushed to the request manager when the manager is created and again every Update.
        /// </summary>
        [SerializeField] private float m_requestTimeout = 15;
        /// <summary>
        /// Cleared by ForceDisconnect and set again by Connect(config). While it is false, Update
        /// never starts a handshake.
        /// </summary>
        [SerializeField] private bool m_connectAutomatically = true;

        /// <summary>
        /// Replaced whenever Connect is given a different config object. Update calls into it
        /// without a null check, so it must exist before the first Update; Initialise, run from
        /// OnEnable, creates it.
        /// </summary>
        private WWWRequestManager m_requestManager = null;
        private List<OnlineService> m_services = new List<OnlineService>();
        private bool m_isReady = false;
        private bool m_isInitialised = false;
        /// <summary>
        /// The NetworkState seen on the previous frame, used to detect a drop to Offline between
        /// frames.
        /// </summary>
        private NetworkState.Status m_networkReachability = NetworkState.Status.Offline;
        /// <summary>
        /// The handshake in flight, or null once its callback has run. It stops a second handshake
        /// from being sent while one is pending.
        /// </summary>
        private Request m_handshakeRequest = null;

        /// <summary>
        /// Handler lists per PCubed error code. A list is created on the first add and stays in
        /// place, even when empty, after removals.
        /// </summary>
        private Dictionary<Error, List<HandleRequestError>> m_pCubedErrorHandlers = new Dictionary<Error, List<HandleRequestError>>();
        private Dictionary<int, List<HandleRequestError>> m_httpErrorHandlers = new Dictionary<int, List<HandleRequestError>>();

        private string m_languageAcceptHeader;

        public event Action<PCubedManager, bool> ReadyStateChanged;
        public event Action<PCubedManager> Initialised;

        /// <summary>
        /// Starts at float.MinValue so the first handshake is never held back.
        /// </summary>
        private float m_nextReConnectTime = float.MinValue;

        #region IRequestManager
        /// <summary>
        /// Polling of real traffic happens through m_requestManager.UpdateRequests in Update.
        /// </summary>
        void IRequestManager.UpdateRequests()
        {
            //Does nothing, as it's managing errors that we are being asked to do
        }
        #endregion

        #region IRequestErrorHandler
        /// <summary>
        /// Called by the request manager after each request completes. PCubed-code handlers run
        /// first and HTTP-status handlers second, so one request can reach both sets. For example,
        /// a response with code OldAppVersion and a 403 status line runs the OldAppVersion list and
        /// then the 403 list.
        /// </summary>
        void IRequestErrorHandler.HandleErrors(Request request)
        {
            // A request completed with a null status has no codes to dispatch on.
            if (request.Status == null)
            {
                return;
            }

            List<HandleRequestError> pcubedHandlers;
            if (m_pCubedErrorHandlers.TryGetValue (request.Status.PCubedError, out pcubedHandlers))
            {
                // Handlers run in the order they were registered.
                for (int i=0 ; i<pcubedHandlers.Count ; ++i)
                {
                    pcubedHandlers[i].Invoke(request);
                }
            }

            List<HandleRequestError> httpHandlers;
            if (m_httpErrorHandlers.TryGetValue (request.Status.HttpStatusCode, out httpHandlers))
            {
                for (int i=0 ; i<httpHandlers.Count ; ++i)
                {
                    httpHandlers[i].Invoke(request);
                }
            }
        }

        /// <summary>
        /// The list is created on first use. Adding the same delegate twice makes it run twice for
        /// each matching request.
        /// </summary>
        void IRequestErrorHandler.AddErrorHandler(Error errorCode, HandleRequestError handler)
        {
            List<HandleRequestError> list;
            if (!m_pCubedErrorHandlers.TryGetValue (errorCode, out list))
            {
                list = new List<HandleRequestError>();
                m_pCubedErrorHandlers[errorCode] = list;
            }

            list.Add (handler);
        }

        void IRequestErrorHandler.AddErrorHandler(int httpStatusCode, HandleRequestError handler)
        {
            List<HandleRequestError> list;
            if (!m_httpErrorHandlers.TryGetValue (httpStatusCode, out list))
            {
                list = new List<HandleRequestError>();
                m_httpErrorHandlers[httpStatusCode] = list;
            }
            
            list.Add (handler);
        }

        /// <summary>
        /// List.Remove drops only the first matching delegate, so a handler added twice needs two
        /// removals. A code with no list is ignored.
        /// </summary>
        void IRequestErrorHandler.RemoveErrorHandler(Error errorCode, HandleRequestError handler)
        {
            List<HandleRequestError> list;
            if (m_pCubedErrorHandlers.TryGetValue (errorCode, out list))
            {
                list.Remove (handler);
            }
        }

        void IRequestErrorHandler.RemoveErrorHandler(int httpStatusCode, HandleRequestError handler)
        {
            List<HandleRequestError> list;
            if (m_httpErrorHandlers.TryGetValue (httpStatusCode, out list))
            {
                list.Remove(handler);
            }
        }
        #endregion

        #region MonoBehaviour
        /// <summary>
        /// The order matters each frame. First detect a drop to offline, then decide whether to
        /// reconnect, then poll the request manager so that completed handshakes and timeouts are
        /// processed.
        /// </summary>
        private void Update()
        {
            //If our state is bad then we are not ready
            if (m_networkReachability != NetworkState.Status.Offline && NetworkState.CurrentState == NetworkState.Status.Offline)
            {
                // Only the transition from online to offline clears readiness. Staying offline on
                // later frames does not touch IsReady here.
                IsReady = false;
            }
            //Find out if the network state has changed
            m_networkReachability = NetworkState.CurrentState;

            // Reconnects only when automatic connection is allowed, the manager is not ready, the
            // network is online, no handshake is pending and the retry wait has passed.
            if (m_connectAutomatically && !IsReady && m_networkReachability != NetworkState.Status.Offline)
            {
                if (m_handshakeRequest == null || m_handshakeRequest.IsComplete)
                {
                    if (Time.realtimeSinceStartup > m_nextReConnectTime)
                    {
                        Connect ();
                    }
                }
            }

            // These settings are reapplied every frame so that Inspector or RequestTimeout changes
            // reach the current request manager, including one just recreated by Connect.
            m_requestManager.LogLevel = m_logLevel;
            m_requestManager.RequestTimeout = m_requestTimeout;
            m_requestManager.UpdateRequests();
        }

        private void OnEnable()
        {
            // Only the first enable initialises: enabling again keeps the services, handlers and request manager.
            if (!m_isInitialised)
            {
                Initialise ();
            }
        }
        #endregion

        //=========================================================================================================
        #region public interface (lots)
        public bool IsReady
        {
            get { return m_isReady; }
            // ReadyStateChanged is raised only on an actual change, so repeated false assignments
            // from Update or ForceDisconnect fire nothing.
            set
            {
                bool changed = value != m_isReady;
                m_isReady = value;

                if (changed && ReadyStateChanged != null)
                {
                    ReadyStateChanged (this, m_isReady);
                }
            }
        }

        public float RequestTimeout
        {
            get { return m_requestTimeout; }
            set { m_requestTimeout = value; }
        }

        /// <summary>
        /// Turns off automatic reconnection and drops readiness. Recording the network as Offline
        /// keeps Update from treating the next frame as a fresh drop. Connect(config) turns
        /// automatic connection back on.
        /// </summary>
        public void ForceDisconnect()
        {
            m_connectAutomatically = false;
            m_networkReachability = NetworkState.Status.Offline;
            IsReady = false;
        }

        public void Connect ()
        {
            //See if we have had a connection config injected by IPlugins
            //Current version of the CoreManager can mean we're starting this connection two frames in to the application lifetime
            //Which means that we have to manually inject in this fashion - cos the CoreManager might not always have got our startup call!
            ConnectionConfig injectedConfig = ProjectConfig.Instance.GetConfig<ConnectionConfig>();
            // A config from ProjectConfig takes priority over the serialized one.
            Connect (injectedConfig != null ? injectedConfig : m_connectionConfig );
        }

        /// <summary>
        /// Does nothing when already ready; the assert reports that case. Otherwise it re-enables
        /// automatic connection, rebuilds the request manager only when needed, and starts a
        /// handshake unless one is pending.
        /// </summary>
        public void Connect (ConnectionConfig newConfig)
        {
            if (newConfig == null)
            {
                Log.Error("Attempting to connect with ConnectionConfig of null");
                return;
            }
            UnityEngine.Debug.Assert (!IsReady);
            UnityEngine.Debug.Log (string.Format("Connecting with ConnectionConfig:{0}", newConfig.name));

            if (!IsReady)
            {
                //We can only connect if we want to every time,
                //but if we set this we will keep connecting every time
                m_connectAutomatically = true;

                // This compares references. The same config object keeps the existing request
                // manager. A different object gets a fresh manager and a hasher built from its
                // secret.
                if (m_connectionConfig != newConfig || m_requestManager == null)
                {
                    m_connectionConfig = newConfig;
                    CreateRequestManager();
                }

                DoHandshake();
            }
        }

        //You shouldn't really be using this function directly, but it's left public for special cases
        public void SendRequest (Request r)
        {
            // Before the handshake succeeds, the request is completed at once with
            // ServiceUnavailable. Its callback runs synchronously here, and the request never
            // reaches the error handlers.
            if (!IsReady)
            {
                r.Complete(new RequestStatus(Error.ServiceUnavailable, "SERVER NOT READY!"), null);
                return;
            }

            m_requestManager.SendRequest (r);
        }

        /// <summary>
        /// The value is stored as well as applied so that CreateRequestManager can reapply it.
        /// WWWRequestManager keeps its headers in a static dictionary, so the value is shared by
        /// every instance.
        /// </summary>
        public void SetLanguageAcceptHeader(string content)
        {
            m_languageAcceptHeader = content;
            m_requestManager.SetLanguageAcceptHeader(content);
        }

        public void SetLanguageAcceptHeader(SystemLanguage language)
        {
            SetLanguageAcceptHeader (SystemLanguageHeaderMappings.GetHeaderStringFromSystemLanguage(language));
        }

        /// <summary>
        /// A linear search that returns the first service assignable to T, so asking for a base
        /// type gives whichever matching service was added first. Returns null when none matches.
        /// </summary>
        public T GetService<T>() where T : OnlineService
        {
            for (int i=0 ; i<m_services.Count ; ++i)
            {
                T potential = m_services[i] as T;
                if (potential != null)
                {
                    return potential;
                }
            }

            return null;
        }

        public void AddService<T>(T service) where T : OnlineService
        {
            // Services added before Initialise are started by its loop, and those added after are
            // started here.
            bool serviceManagerStarted = m_isInitialised;

            m_services.Add (service);

            if (serviceManagerStarted)
            {
                service.Start(this, this);
            }
        }
        #endregion

        //=========================================================================================================
        #region setup
        private static readonly byte[] c_controlBytes = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

        /// <summary>
        /// Runs once, from OnEnable. Registration and the request manager come before the services
        /// because services start with this instance as their request manager. Initialised fires
        /// before the Start loop, so a service added from an Initialised handler is still started
        /// by that loop.
        /// </summary>
        private void Initialise()
        {
            //Store this 
            CoreObjectManager.ServiceManager = this;
            CoreObjectManager.ServerConnection = this;

            // Reuses a WWWDownloader already on this GameObject, or adds one.
            CoreObjectManager.Downloader = GetComponent<WWWDownloader>() ?? gameObject.AddComponent<WWWDownloader>();

            // Needs m_connectionConfig to be set, because the hasher reads its secret bytes.
            CreateRequestManager ();

            //Setup services
            m_services.Add (new UserService());
            m_services.Add (new LeaderboardService());
            m_services.Add (new MessagingService());
            m_services.Add (new PublicUserStateService());
            m_services.Add (new RewardService());
            m_services.Add (new PrivateUserStateService());
            m_services.Add (new TimeService());
            m_services.Add (new RemoteConfigService());
            m_services.Add (new AWSServicesService());
            m_services.Add (new BlobService());
            m_services.Add (new DeviceService());

            //If we don't have an upgrade handler, it's fallback time
            if (m_upgradeHandler == null)
            {
                m_upgradeHandler = gameObject.AddComponent<ForceUpgradeHandler>();
                m_upgradeHandler.Title = "APP MUST SET";
                m_upgradeHandler.Body = "APP MUST SET";
                m_upgradeHandler.Button = "APP MUST SET";
                m_upgradeHandler.URL = "http://melrilor.com";
            }

            //Add us in as an error handler now, later on any service could do this too
            //You should be adding error handlers in a specific order as we are take the raw message and adding some native data to it
            //Generally you should be doing your processin at the start-
            (this as IRequestErrorHandler).AddErrorHandler(Error.OldAppVersion, m_upgradeHandler.HandleUpgradeError);

            if (Initialised != null)
            {
                Initialised (this);
            }

            // Services start in the order they were added above. During Start they can find any
            // built-in service through GetService, whether or not it has started yet.
            foreach (OnlineService service in m_services)
            {
                service.Start (this, this);
            }
            m_isInitialised = true;
        }

        /// <summary>
        /// Builds a new manager from the current config and a new hasher, carrying over the timeout
        /// and any stored Accept-Language value.
        /// </summary>
        private void CreateRequestManager()
        {
            m_requestManager = new WWWRequestManager(m_connectionConfig, GetHasher(), this);
            m_requestManager.RequestTimeout = m_requestTimeout;
            
            if (!string.IsNullOrEmpty(m_languageAcceptHeader))
            {
                m_requestManager.SetLanguageAcceptHeader(m_languageAcceptHeader);
            }
        }

        /// <summary>
        /// Turns the config's secret bytes into an HMAC-SHA1 key. Each byte is XORed with the
        /// control byte at the same index, and the result is written as lowercase hex. That hex
        /// text, not the raw bytes, is encoded to form the key. For example, unmasked bytes 0x0A
        /// 0xFF become the text "0aff".
        /// </summary>
        private HashAlgorithm GetHasher()
        {
            //Undo the bitmask
            byte[] appSecretArr32 = new byte[m_connectionConfig.AppSecretBytes.Bytes.Length];
            for (int i=0 ; i < m_connectionConfig.AppSecretBytes.Bytes.Length && i < c_controlBytes.Length ; ++i)
            {
                appSecretArr32[i] = (byte)(m_connectionConfig.AppSecretBytes.Bytes[i] ^ c_controlBytes[i]);
            }

            string appSecretString = string.Empty;
            for(int i = 0; i < appSecretArr32.Length; i++)
            {
                appSecretString += string.Format("{0}", appSecretArr32[i].ToString("x2"));
            }

            // The text holds only hex digits, which are ASCII, so any ASCII-compatible default
            // encoding yields the same key bytes.
            return new HMACSHA1(System.Text.Encoding.Default.GetBytes(appSecretString));
        }
        #endregion

        //=========================================================================================================
        #region intialisation network functions
        private void DoHandshake()
        {
            // Handshakes bypass SendRequest, which would reject them while the manager is not
            // ready.
            if (!IsReady)
            {
                if (m_handshakeRequest == null || m_handshakeRequest.IsComplete)
                {
                    // The handshake carries no user, so RequiresSession is cleared to avoid the
                    // missing-session error log.
                    m_handshakeRequest = new Request("/handshake");
                    m_handshakeRequest.RequiresSession = false;
                    m_handshakeRequest.SetCompleteCallback(OnHandshakeCompleted);
                    m_requestManager.SendRequest(m_handshakeRequest);
                }
            }
        }

        /// <summary>
        /// Success needs a response that holds a typed "address", which becomes the base URL for
        /// every later request. On any failure the retry time is pushed out. Clearing
        /// m_handshakeRequest afterwards lets Update or Connect start a new handshake.
        /// </summary>
        private void OnHandshakeCompleted(Request r)
        {
            string address = null;
            if (r.IsSuccessful && r.ResponseData != null && Helpers.TryGetTypedValue(r.ResponseData, "address", out address))
            {
                IsReady = true;
                m_connectionConfig.ServerURL = address;
            }
            else
            {
                m_nextReConnectTime = Time.realtimeSinceStartup + m_reconnectRetryWait;
            }

            m_handshakeRequest = null;
        }
        #endregion
    }
}
