using System;
using System.Collections.Generic;
using System.Globalization;

namespace MelriLor.PCubed
{
    public static class Helpers
    {
        /// <summary>
        /// Typed read from a JSON data tree. JSON numbers (long or double) convert to the numeric
        /// type asked for; false when the key is missing or the value is of another type.
        /// </summary>
        public static bool TryGetTypedValue<T>(this IDictionary<string, object> dataTree, string key, out T value)
        {
            object raw;
            if (dataTree != null && dataTree.TryGetValue(key, out raw))
            {
                if (raw is T)
                {
                    value = (T)raw;
                    return true;
                }
                if ((raw is long || raw is double || raw is int) && (typeof(T) == typeof(int) || typeof(T) == typeof(long) || typeof(T) == typeof(double) || typeof(T) == typeof(float)))
                {
                    value = (T)Convert.ChangeType(raw, typeof(T), CultureInfo.InvariantCulture);
                    return true;
                }
            }

            value = default(T);
            return false;
        }

        /// <summary>
        /// As above, but value is defaultValue when the read fails.
        /// </summary>
        public static bool TryGetTypedValue<T>(this IDictionary<string, object> dataTree, string key, T defaultValue, out T value)
        {
            if (TryGetTypedValue(dataTree, key, out value))
            {
                return true;
            }
            value = defaultValue;
            return false;
        }

        public static DateTime EpochTimeToUTCTime(long seconds)
        {
            return DateTimeOffset.FromUnixTimeSeconds(seconds).UtcDateTime;
        }
    }
}
