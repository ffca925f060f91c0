namespace MelriLor.Core.Platform
{
    /// <summary>
    /// Platform probe of connectivity; state changes are sent to the named receiver object.
    /// </summary>
    public interface INetworkConnectivity
    {
        void Start(string messageReceiverName);
        void Stop();
        NetworkState.Status GetNetworkState();
    }
}
