using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using MelriLor.Core;
using UnityEngine;

namespace MelriLor.PCubed
{
    public class WWWRequestManager : IRequestManager
    {
        /// <summary>
        /// The key under which WWW exposes the HTTP status line in responseHeaders.
        /// </summary>
        private const string c_statusHeaderKey = "STATUS";
        private const string c_acceptLanguageHeaderKey = "Accept-Language";

        public NetworkLogLevel LogLevel { get; set; }
        public bool IsReady { get { return true; } }
        public float RequestTimeout { get; set; }

        private ConnectionConfig m_connectionConfig;
        private HashAlgorithm m_hasher;

        private IRequestErrorHandler m_errorHandler;

        private RandomNumberGenerator m_random = RandomNumberGenerator.Create();
        /// <summary>
        /// Static, so an Accept-Language set through one instance applies to every instance and
        /// every later request. The JSON content-type is always sent.
        /// </summary>
        private static Dictionary<string, string> s_headers = new Dictionary<string, string>() { { "content-type", "application/json" } };
        /// <summary>
        /// Cached once so RemoveAll does not need a new delegate each frame.
        /// </summary>
        private System.Predicate<KeyValuePair<Request, WWW>> m_completionCheckAndProcessPredicate;

        private List<KeyValuePair<Request, WWW>> m_activeRequests = new List<KeyValuePair<Request, WWW>>();
      
        public WWWRequestManager (ConnectionConfig config, HashAlgorithm hashingAlgo, IRequestErrorHandler errorHandler)
        {
            LogLevel = NetworkLogLevel.Off;
            m_connectionConfig = config;
            m_hasher = hashingAlgo;
            m_errorHandler = errorHandler;
            
            m_completionCheckAndProcessPredicate = ProcessPossiblyCompletedResponse;
        }

        public void SendRequest(Request r)
        {
            // ServerURL is read on every send, so once a handshake replaces it, all later requests
            // go to the new base.
            string json = MiniJsonEL.Json.Serialize(BuildRequestDataDict(r));
            string url = m_connectionConfig.ServerURL + r.URL;

            // Supplying a body makes WWW issue a POST.
            WWW newWWW = new WWW (url, System.Text.Encoding.UTF8.GetBytes(json), s_headers);
            m_activeRequests.Add(new KeyValuePair<Request, WWW>(r, newWWW));
            // Begin runs after queuing and starts the timeout clock.
            r.Begin ();
            if (LogLevel > NetworkLogLevel.Off)
            {
                Log.Info(string.Format("WWWRequestManager Sending Request: {0}", url));
                if (LogLevel == NetworkLogLevel.Full)
                {
                    Log.Debug(string.Format("JSON Request: {0}", json));
                }
            }
        }

        public void UpdateRequests()
        {
            //Remove any requests that are complete, ProcessPossiblyCompleteResponse will return true and effectively be our Where function
            m_activeRequests.RemoveAll (m_completionCheckAndProcessPredicate);
        }

        /// <summary>
        /// A null or empty value removes the header.
        /// </summary>
        public void SetLanguageAcceptHeader(string content)
        {
            if (string.IsNullOrEmpty (content))
            {
                if (s_headers.ContainsKey (c_acceptLanguageHeaderKey))
                {
                    s_headers.Remove (c_acceptLanguageHeaderKey);
                }
            }
            else
            {
                s_headers[c_acceptLanguageHeaderKey] = content;
            }
        }

        /// <summary>
        /// Falls back to "1.0" when the app version is unknown.
        /// </summary>
        private string GetAppVersion()
        {
            string version = Parameters.AppVersion;
            if (version == Parameters.UnknownParamString)
            {
                return "1.0";
            }
            return version;
        }

        /// <summary>
        /// Produces {msg: {arguments, app_version, nonce, session_id}, key: AppKey, hash}. The hash
        /// is the HMAC of msg serialized on its own, separately from the full body.
        /// </summary>
        private Dictionary<string,object> BuildRequestDataDict (Request r)
        {
            //Add the payload
            Dictionary<string, object> message = new Dictionary<string, object>(r.RequestData);
            message["app_version"] = GetAppVersion();
            // 32 random bytes become 64 lowercase hex characters.
            message["nonce"] = CreateRandomNonce(32);

            if (r.User == null && r.RequiresSession)
            {
                Log.Error("A request has been created with no user, but requires session is set to True. This request will likely fail");
            }
            if (r.User != null)
            {
                message["session_id"] = r.User.SessionID;
            }

            Dictionary<string, object> request = new Dictionary<string, object>();
            request["msg"] = message;
            request["key"] = m_connectionConfig.AppKey;
            if (r.VerifyMessage)
            {
                request["hash"] = CreateHash(message);
            }

            return request;
        }

        /// <summary>
        /// Returns the digest as lowercase hex. With the HMAC-SHA1 hasher from PCubedManager, 20
        /// bytes give 40 characters.
        /// </summary>
        private string CreateHash(Dictionary<string, object> message)
        {
            string messageString = MiniJsonEL.Json.Serialize(message);
            byte[] messageBytes = System.Text.Encoding.UTF8.GetBytes(messageString);

            //Hash!
            byte[] hash = m_hasher.ComputeHash(messageBytes);

            string newString = string.Empty;
            for (int i = 0; i < hash.Length; i++)
            {
                newString += string.Format("{0:X2}", hash[i]);
            }

            return newString.ToLower();
        }

        private string CreateRandomNonce(int length)
        {
            byte[] randomBytes = new byte[length];
            m_random.GetBytes(randomBytes);

            string randomString = string.Empty;
            for (int i = 0; i < length; ++i)
            {
                randomString += string.Format("{0:X2}", randomBytes[i]);
            }
            return randomString.ToLower();
        }
        
        /// <summary>
        /// Predicate for RemoveAll. It completes the request and returns true once the WWW is done,
        /// reports an error, or RunTime exceeds RequestTimeout; returning false keeps the request
        /// queued. A timeout before completion gives PCubedTimeOut with no data. A clean response
        /// gives None or the body's error object. A transport error gives Unknown with the WWW
        /// error text.
        /// </summary>
        private bool ProcessPossiblyCompletedResponse (KeyValuePair<Request, WWW> kvp)
        {
            Request request = kvp.Key;
            WWW download = kvp.Value;
            bool hasError = !string.IsNullOrEmpty(download.error);
            bool isDone = download.isDone || hasError;
            // With the default 15 s, a request begun at 100.0 s times out on the first poll after
            // 115.0 s.
            bool isTimedOut = request.RunTime > RequestTimeout;
            if (isDone || isTimedOut)
            {
                IDictionary<string, object> dataTree = null;
                RequestStatus responseStatus = null;

                if (!isDone && isTimedOut)
                {
                    responseStatus = new RequestStatus(Error.PCubedTimeOut, "Timed out PCubed side");
                }
                else if (!hasError)
                {
                    // A body that is not a JSON object leaves dataTree null and still counts as
                    // success.
                    dataTree = MiniJsonEL.Json.Deserialize(download.text) as IDictionary<string, object>;
                    if (dataTree != null && dataTree.ContainsKey("error"))
                    {
                        responseStatus = new RequestStatus(dataTree["error"] as IDictionary<string, object>);
                    }
                    else
                    {
                        responseStatus = new RequestStatus(Error.None, string.Empty);
                    }
                }
                else
                {
                    responseStatus = new RequestStatus(download.error);
                }

                string headerStatus;
                //If we are done but that's not because we timed out, we can grab some extra info from the headers
                if (isDone && !hasError && download.responseHeaders.TryGetValue(c_statusHeaderKey, out headerStatus))
                {
                    // The status line refines the result. For example, a 500 status with no error
                    // object in the body becomes HTTPUnhandled.
                    responseStatus.SetStatusFromHeader (headerStatus);
                }

                // The request's own callback runs before the error handlers.
                request.Complete(responseStatus, dataTree);

                if (m_errorHandler != null)
                {
                    m_errorHandler.HandleErrors(request);
                }

                if (LogLevel > NetworkLogLevel.Off)
                {
                    Log.Info(string.Format("WWWRequestManager Response Received: {0}, Time: {1}", download.url, request.RunTime));
                    Log.Info(string.Format("Final request: {0}", request));
                    if (isDone && hasError)
                    {
                        Log.Info(string.Format("Error: {0}", download.error));
                    }
                    if (isDone && LogLevel == NetworkLogLevel.Full && !hasError)
                    {
                        Log.Info(string.Format("JSON Response: {0}", download.text));
                    }
                }

                if (!isDone && isTimedOut)
                {
                    // Only an unfinished WWW that has timed out is disposed here.
                    download.Dispose();
                }

                return true;
            }

            return false;
        }
    }
}
