/*
 * Stands in where no platform connectivity check exists: Start and Stop do nothing, and the state
 * is always Online.
 */
namespace MelriLor.Core.Platform
{
    public class NetworkConnectivity_Stub : INetworkConnectivity
    {
        public NetworkConnectivity_Stub()
        {
        }

        public void Start(string messageReceiverName)
        {
        }

        public void Stop()
        {
        }

        public NetworkState.Status GetNetworkState()
        {
            return NetworkState.Status.Online;
        }
    }
}
