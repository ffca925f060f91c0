using System;

namespace MelriLor.PCubed.Services
{
    /// <summary>
    /// The server's clock: Synchronise measures its offset from the device clock.
    /// </summary>
    public class TimeService : OnlineService
    {
        public enum Reliability
        {
            Unreliable,
            Synchronising,
            TimeReliable,
        }

        public Reliability ServerTimeReliability { get; private set; }

        private TimeSpan m_offset = TimeSpan.Zero;

        /// <summary>
        /// UTC; the device clock until a synchronisation has worked.
        /// </summary>
        public DateTime ComputedCurrentServerTime { get { return DateTime.UtcNow + m_offset; } }

        /// <summary>
        /// Does nothing while synchronising, or when already reliable unless forced.
        /// </summary>
        public void Synchronise(bool force)
        {
            if (ServerTimeReliability == Reliability.Synchronising || (ServerTimeReliability == Reliability.TimeReliable && !force))
            {
                return;
            }

            ServerTimeReliability = Reliability.Synchronising;
            Request request = new Request("/time", r =>
            {
                long serverMilliseconds;
                if (r.IsSuccessful && r.ResponseData.TryGetTypedValue("time", out serverMilliseconds))
                {
                    // The server read its clock about half way through the round trip.
                    DateTime serverTime = DateTimeOffset.FromUnixTimeMilliseconds(serverMilliseconds).UtcDateTime.AddSeconds(r.RunTime / 2);
                    m_offset = serverTime - DateTime.UtcNow;
                    ServerTimeReliability = Reliability.TimeReliable;
                }
                else
                {
                    ServerTimeReliability = Reliability.Unreliable;
                }
            });
            request.RequiresSession = false;
            m_requestManager.SendRequest(request);
        }
    }
}
