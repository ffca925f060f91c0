/*
 * Describes one server call and its outcome. A Request collects arguments, is started with Begin,
 * and is finished once by Complete. Complete records the RequestStatus and the response and runs
 * the completion callback; later calls are ignored. RequestStatus carries the PCubed error code,
 * the HTTP status and a description. It is built from a server error object or a plain message,
 * and can then be refined from the HTTP status line.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MelriLor.PCubed
{
    public class RequestStatus
    {
        /// <summary>
        /// Stays 0 unless SetStatusFromHeader parses a code.
        /// </summary>
        public int HttpStatusCode;
        public Error PCubedError;
        public string Description;

        public RequestStatus(Error error, string description)
        {
            PCubedError = error;
            Description = description;
        }

        public RequestStatus(string description)
            : this (Error.Unknown, description)
        {
        }

        /// <summary>
        /// Reads a server error object. A "code" that is a defined Error value is used as it is,
        /// and any other number maps to Unknown. If the code lookup fails, PCubedError keeps the
        /// enum's default value. The description comes from "message".
        /// </summary>
        public RequestStatus(IDictionary<string, object> dict)
        {
            int errorCode = 0;
            if (Helpers.TryGetTypedValue<int> (dict, "code", 1000, out errorCode))
            {   
                if (Enum.IsDefined(typeof(Error), errorCode))
                {
                    PCubedError = (Error) errorCode;
                }
                else
                {
                    PCubedError = Error.Unknown;
                }
            }

            Helpers.TryGetTypedValue(dict, "message", out Description);
        }

        private static readonly char[] s_headerSplit = new char[] { ' ' };
        /// <summary>
        /// Expects a status line such as "HTTP/1.1 404 Not Found". The second space-separated token
        /// is parsed as the code, which is left at 0 when unparsable. A code of 400 or more turns
        /// an Error.None status into HTTPUnhandled, while any more specific error already set is
        /// kept.
        /// </summary>
        public void SetStatusFromHeader(string header)
        {
            string[] split = header.Split (s_headerSplit);
            if (split.Length > 1)
            {
                int.TryParse (split[1], out HttpStatusCode);

                if (HttpStatusCode >= 400 && PCubedError == Error.None)
                {
                    PCubedError = Error.HTTPUnhandled;
                }
            }
        }

        public override string ToString()
        {
            return string.Format("[RequestStatus: HttpStatusCode={0}, PCubedError={1}, Description={2}]", HttpStatusCode, PCubedError, Description);
        }
    }

    public class Request
    {
        public string URL { get; private set; }
        public RequestStatus Status { get; private set; }
        public bool IsComplete { get; private set; }
        /// <summary>
        /// True only after Complete; a null status counts as success.
        /// </summary>
        public bool IsSuccessful { get { return IsComplete && (Status == null || Status.PCubedError == Error.None); } }
        public User User { get; private set; }
        public float StartTime { get; private set; }
        public float EndTime { get; private set; }
        /// <summary>
        /// A finished request reports end minus start, a running one reports the time since Begin,
        /// and one never begun reports 0. For example, Begin at 10.0 s and a check at 12.5 s give
        /// 2.5.
        /// </summary>
        public float RunTime
        {
            get
            {
                if (EndTime > StartTime)
                {
                    return EndTime - StartTime;
                }
                if (StartTime > 0f)
                {
                    return Time.realtimeSinceStartup - StartTime;
                }
                return 0f;
            }
        }

        /// <summary>
        /// When false, WWWRequestManager sends the message without a hash.
        /// </summary>
        public bool VerifyMessage { get { return m_verifyMessage; } set { m_verifyMessage = value; } }
        private bool m_verifyMessage = true;

        /// <summary>
        /// Only controls the warning logged when no User is set. The session id is sent whenever a
        /// User is present.
        /// </summary>
        public bool RequiresSession { get { return m_requiresSession; } set { m_requiresSession = value; } }
        private bool m_requiresSession = true;

        public IDictionary<string, object> ResponseData { get { return m_responseData; } }
        public IDictionary<string, object> RequestData { get { return m_requestData; } }

        private Action<Request> m_onCompleteCallback;
        private IDictionary<string, object> m_responseData;
        private Dictionary<string, object> m_requestData = new Dictionary<string, object>();

        public Request(string url)
        {
            URL = url;
            IsComplete = false;
            Status = null;
            // float.MinValue marks "not yet begun" and "not yet ended" for RunTime.
            StartTime = float.MinValue;
            EndTime = float.MinValue;
        }

        public Request(string url, User user) : this(url)
        {
            User = user;
        }

        public Request(string url, Action<Request> onCompleteCallback) : this(url)
        {
            m_onCompleteCallback = onCompleteCallback;
        }

        public Request(string url, User user, Action<Request> onCompleteCallback)
            : this(url, user)
        {
            m_onCompleteCallback = onCompleteCallback;
        }

        public void SetCompleteCallback(Action<Request> onCompleteCallback)
        {
            m_onCompleteCallback = onCompleteCallback;
        }

        /// <summary>
        /// The same key overwrites the earlier value. WWWRequestManager copies these into "msg",
        /// where its own app_version, nonce and session_id overwrite any argument with the same
        /// name.
        /// </summary>
        public void SetArgument(string key, object value)
        {
            m_requestData[key] = value;
        }

        /// <summary>
        /// set the initial state of the request 
        /// - usually done by protectedRM, but not always as the WWWRM might do it instead
        /// </summary>
        public void Begin()
        {
            StartTime = Time.realtimeSinceStartup;
        }

        /// <summary>
        /// Only the first call has any effect; later calls leave the status, data and callback
        /// untouched. The callback runs synchronously after the fields are set, so it can read
        /// Status and ResponseData.
        /// </summary>
        public void Complete(RequestStatus status, IDictionary<string, object> response)
        {
            if (!IsComplete)
            {
                EndTime = Time.realtimeSinceStartup;
                Status = status;
                IsComplete = true;
                m_responseData = response;

                if (m_onCompleteCallback != null)
                {
                    m_onCompleteCallback(this);
                }
            }
        }

        public override string ToString()
        {
            return string.Format("[Request: VerifyMessage={0}, RequiresSession={1}, URL={2}, Status={3}, IsComplete={4}, IsSuccessful={5}, User={6}, StartTime={7}, EndTime={8}, RunTime={9}]", VerifyMessage, RequiresSession, URL, Status, IsComplete, IsSuccessful, User != null ? User.PCubedID : -1L, StartTime, EndTime, RunTime);
        }
    }
}
