namespace MelriLor.PCubed
{
    /// <summary>
    /// Request results. The server's error "code" field carries these numbers; None is success.
    /// </summary>
    public enum Error
    {
        None = 0,
        Unknown = 1,
        HTTPUnhandled = 2,
        PCubedTimeOut = 3,
        ServiceUnavailable = 4,
        OldAppVersion = 100,
        InvalidSession = 101,
        InvalidToken = 102,
    }

    public enum NetworkLogLevel
    {
        Off,
        Full,
    }

    public delegate void HandleRequestError(Request request);

    /// <summary>
    /// Sends requests to the server and completes them; UpdateRequests is polled once a frame.
    /// </summary>
    public interface IRequestManager
    {
        bool IsReady { get; }
        void SendRequest(Request request);
        void UpdateRequests();
        void SetLanguageAcceptHeader(string content);
    }

    /// <summary>
    /// Callbacks by server error and by HTTP status, run after every completed request.
    /// </summary>
    public interface IRequestErrorHandler
    {
        void HandleErrors(Request request);
        void AddErrorHandler(Error errorCode, HandleRequestError handler);
        void AddErrorHandler(int httpStatusCode, HandleRequestError handler);
        void RemoveErrorHandler(Error errorCode, HandleRequestError handler);
        void RemoveErrorHandler(int httpStatusCode, HandleRequestError handler);
    }

    public interface IOnlineServiceManager
    {
        T GetService<T>() where T : OnlineService;
    }

    /// <summary>
    /// Base of the server services: Start hands over the request manager that sends their requests.
    /// </summary>
    public class OnlineService
    {
        protected IRequestManager m_requestManager;
        protected IOnlineServiceManager m_serviceManager;

        public virtual void Start(IRequestManager requestManager, IOnlineServiceManager serviceManager)
        {
            m_requestManager = requestManager;
            m_serviceManager = serviceManager;
        }
    }

    /// <summary>
    /// The shared objects of the PCubed stack, set by PCubedManager.Initialise; null until then.
    /// </summary>
    public static class CoreObjectManager
    {
        public static IOnlineServiceManager ServiceManager { get; set; }
        public static IRequestManager ServerConnection { get; set; }
        public static WWWDownloader Downloader { get; set; }
    }
}
