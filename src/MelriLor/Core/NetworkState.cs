using System;
using MelriLor.Core.Platform;

namespace MelriLor.Core
{
    /// <summary>
    /// The device's connectivity as the platform probe reports it: the Java receiver on Android,
    /// the always-online stub elsewhere.
    /// </summary>
    public static class NetworkState
    {
        public enum Status
        {
            Online,
            Offline
        }

        /// <summary>
        /// Raised when a read of CurrentState finds the state changed since the last read.
        /// </summary>
        public static event Action<Status> NetworkStateChanged;

        private static INetworkConnectivity s_connectivity;

        private static Status s_lastState = Status.Online;

        public static Status CurrentState
        {
            get
            {
                if (s_connectivity == null)
                {
                    s_connectivity = UnityEngine.Application.platform == UnityEngine.RuntimePlatform.Android ? new NetworkConnectivity_Android() : new NetworkConnectivity_Stub();
                }

                Status state = s_connectivity.GetNetworkState();
                if (state != s_lastState)
                {
                    s_lastState = state;
                    if (NetworkStateChanged != null)
                    {
                        NetworkStateChanged(state);
                    }
                }

                return state;
            }
        }
    }
}
