using System;
using System.Collections.Generic;
using System.IO;
using MiniJsonEL;

namespace MelriLor.Core.Storage
{
    /// <summary>
    /// The device's profile of keyed values, kept as JSON in one file in the data folder. It is
    /// read on first use (a file that is not JSON is logged as an error and starts an empty
    /// profile) and changes stay in memory until Flush or TempForceSave writes the whole profile,
    /// or the app is paused or quits.
    /// </summary>
    public static class KeyValueStorage
    {
        private const string FileName = "KeyValueStorage.json";

        private static Dictionary<string, Value> s_values;

        /// <summary>
        /// Raised before each write, so holders of buffered values can store them first.
        /// </summary>
        public static event Action OnBeforeFlushed;

        private static string FilePath
        {
            get { return Path.Combine(UnityEngine.Application.persistentDataPath, FileName); }
        }

        private static Dictionary<string, Value> Values
        {
            get
            {
                if (s_values == null)
                {
                    Application.ApplicationPaused -= OnApplicationPaused;
                    Application.ApplicationPaused += OnApplicationPaused;
                    Application.ApplicationQuitting -= Flush;
                    Application.ApplicationQuitting += Flush;
                    s_values = new Dictionary<string, Value>();
                    if (File.Exists(FilePath))
                    {
                        Dictionary<string, object> stored = Json.Deserialize(File.ReadAllText(FilePath)) as Dictionary<string, object>;
                        if (stored == null)
                        {
                            Log.Error("KeyValueStorage: " + FilePath + " is not a JSON profile");
                        }
                        else
                        {
                            foreach (KeyValuePair<string, object> pair in stored)
                            {
                                s_values[pair.Key] = FromJson(pair.Value);
                            }
                        }
                    }
                }

                return s_values;
            }
        }

        public static bool Contains(string key)
        {
            return Values.ContainsKey(key);
        }

        public static Value GetValue(string key, Value defaultValue)
        {
            Value value;
            return Values.TryGetValue(key, out value) ? value : defaultValue;
        }

        public static void SetValue(string key, Value value)
        {
            Values[key] = value;
        }

        public static void SetList(string key, IEnumerable<Value> values)
        {
            Values[key] = new Value(new ListValue(values));
        }

        public static void SetDictionary(string key, IDictionary<string, Value> values)
        {
            Values[key] = new Value(new DictionaryValue(values));
        }

        /// <summary>
        /// Reads a plain value (number, bool, string, date) as T; false when the key is missing or
        /// its value does not convert to T.
        /// </summary>
        public static bool TryGetValue<T>(string key, out T value)
        {
            value = default(T);
            Value stored;
            return Values.TryGetValue(key, out stored) && stored.TryConvert(out value);
        }

        /// <summary>
        /// Reads a stored ListValue or DictionaryValue; false when the key is missing or holds
        /// something else.
        /// </summary>
        public static bool TryGetKeyValue<T>(string key, out T value) where T : class
        {
            Value stored;
            value = Values.TryGetValue(key, out stored) ? stored.m_data as T : null;
            return value != null;
        }

        public static void Flush()
        {
            if (OnBeforeFlushed != null)
            {
                OnBeforeFlushed();
            }

            Dictionary<string, object> stored = new Dictionary<string, object>();
            foreach (KeyValuePair<string, Value> pair in Values)
            {
                stored[pair.Key] = ToJson(pair.Value);
            }
            File.WriteAllText(FilePath, Json.Serialize(stored));
        }

        public static void TempForceSave()
        {
            Flush();
        }

        private static void OnApplicationPaused(bool paused)
        {
            if (paused)
            {
                Flush();
            }
        }

        private static object ToJson(Value value)
        {
            if (value.m_data is ListValue)
            {
                return ((ListValue)value.m_data).ConvertAll<object>(ToJson);
            }
            if (value.m_data is DictionaryValue)
            {
                Dictionary<string, object> result = new Dictionary<string, object>();
                foreach (KeyValuePair<string, Value> pair in (DictionaryValue)value.m_data)
                {
                    result[pair.Key] = ToJson(pair.Value);
                }
                return result;
            }
            return value.m_data;
        }

        private static Value FromJson(object data)
        {
            if (data is List<object>)
            {
                return new Value(new ListValue(((List<object>)data).ConvertAll(FromJson)));
            }
            if (data is Dictionary<string, object>)
            {
                Dictionary<string, Value> values = new Dictionary<string, Value>();
                foreach (KeyValuePair<string, object> pair in (Dictionary<string, object>)data)
                {
                    values[pair.Key] = FromJson(pair.Value);
                }
                return new Value(new DictionaryValue(values));
            }
            return new Value(data);
        }
    }
}
