using System;
using UnityEngine;

namespace MelriLor.PCubed
{
    /// <summary>
    /// One server environment: the base URL (replaced by the handshake's address), the app key sent
    /// with each request, and the app secret that keys the request hash (masked with
    /// PCubedManager's control bytes).
    /// </summary>
    public class ConnectionConfig : ScriptableObject
    {
        [Serializable]
        public class MaskedBytes
        {
            public byte[] Bytes = new byte[0];
        }

        public string ServerURL;
        public string AppKey;
        public MaskedBytes AppSecretBytes = new MaskedBytes();
    }

    /// <summary>
    /// A downloadable server file; a ".unity3d" one goes through the versioned, CRC-checked cache.
    /// </summary>
    public class PayloadDescription
    {
        public string URL { get; private set; }
        public int Version { get; private set; }
        public uint CRC { get; private set; }

        /// <summary>
        /// "url" is required; "version" and "crc" default to 0. Null when the url is missing.
        /// </summary>
        public static PayloadDescription CreateFromDataTree(System.Collections.Generic.IDictionary<string, object> dataTree)
        {
            string url;
            if (!dataTree.TryGetTypedValue("url", out url))
            {
                return null;
            }
            int version;
            long crc;
            dataTree.TryGetTypedValue("version", 0, out version);
            dataTree.TryGetTypedValue("crc", 0L, out crc);
            return new PayloadDescription { URL = url, Version = version, CRC = (uint)crc };
        }
    }
}
