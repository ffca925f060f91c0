using UnityEngine;

namespace MelriLor.GLE
{
    public enum DeviceCapability
    {
        Low,
        High
    }

    /// <summary>
    /// Grades what this device can afford, from what the engine reports about it.
    /// </summary>
    public class DeviceQualityManager
    {
        /// <summary>
        /// At or below this much memory (MB) a device counts as low on memory.
        /// </summary>
        private const int LowMemoryMB = 1024;

        private static DeviceQualityManager s_instance;

        public class Device
        {
            public DeviceCapability MemoryCapability { get; private set; }

            public Device(int memoryMB)
            {
                MemoryCapability = memoryMB <= LowMemoryMB ? DeviceCapability.Low : DeviceCapability.High;
            }
        }

        public Device CurrentDevice { get; private set; }

        private DeviceQualityManager()
        {
            CurrentDevice = new Device(SystemInfo.systemMemorySize);
        }

        public static DeviceQualityManager Instance
        {
            get
            {
                if (s_instance == null)
                {
                    s_instance = new DeviceQualityManager();
                }

                return s_instance;
            }
        }
    }
}
