/*
 * Reports connectivity on Android by asking a static Java receiver class. Start registers the name
 * of the object to notify, and Stop does nothing.
 */
namespace MelriLor.Core.Platform
{
    public class NetworkConnectivity_Android : INetworkConnectivity
    {
        private UnityEngine.AndroidJavaClass m_receiverClass = null;

        public NetworkConnectivity_Android()
        {
            m_receiverClass = new UnityEngine.AndroidJavaClass("com.melrilor.NetworkStateReceiver");
        }

        public void Start(string messageReceiverName)
        {
            m_receiverClass.CallStatic("SetReceiverName", new object[] { messageReceiverName });
        }

        public void Stop()
        {
        }

        public NetworkState.Status GetNetworkState()
        {
            // A true from IsConnected maps to Online and false maps to Offline, so no other status
            // is ever returned.
            return m_receiverClass.CallStatic<bool>("IsConnected") ? NetworkState.Status.Online : NetworkState.Status.Offline;
        }
    }
}
