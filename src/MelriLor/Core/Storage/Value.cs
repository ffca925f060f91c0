/*
 * Wraps one untyped object behind typed accessors. Values enter through the implicit operators or
 * the storage loader's constructor call, and leave through the implicit operators, which throw on
 * a bad conversion, or through TryConvert, which reports failure as false. ListValue and
 * DictionaryValue nest further Values to any depth.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace MelriLor.Core.Storage
{
    /// <summary>
    /// One stored value: a number, bool, string, date, ListValue or DictionaryValue. It converts
    /// to and from the plain types; after a reload from the file numbers come back as long or
    /// double and dates as strings, and the conversions read them as before.
    /// </summary>
    public class Value
    {
        /// <summary>
        /// KeyValueStorage reads this field directly to tell lists and dictionaries apart from
        /// plain data.
        /// </summary>
        internal readonly object m_data;

        internal Value(object data)
        {
            m_data = data;
        }

        /// <summary>
        /// Returns the data unchanged when it already is a T; otherwise Convert.ChangeType is
        /// tried, so a long 5 read as int gives 5 and "12" gives 12, while "abc" or a long too
        /// large for int ends in a caught exception and false.
        /// </summary>
        internal bool TryConvert<T>(out T result)
        {
            if (m_data is T)
            {
                result = (T)m_data;
                return true;
            }

            result = default(T);
            // Null data, lists, dictionaries and target types that are not IConvertible fail here
            // without any conversion attempt.
            if (!(m_data is IConvertible) || !(typeof(IConvertible).IsAssignableFrom(typeof(T))))
            {
                return false;
            }
            try
            {
                result = (T)Convert.ChangeType(m_data, typeof(T), CultureInfo.InvariantCulture);
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
            catch (InvalidCastException)
            {
                return false;
            }
            catch (OverflowException)
            {
                return false;
            }
        }

        public override string ToString()
        {
            return Convert.ToString(m_data, CultureInfo.InvariantCulture);
        }

        public static implicit operator Value(int value) { return new Value(value); }
        public static implicit operator Value(long value) { return new Value(value); }
        public static implicit operator Value(double value) { return new Value(value); }
        public static implicit operator Value(bool value) { return new Value(value); }
        public static implicit operator Value(string value) { return new Value(value); }
        public static implicit operator Value(DateTime value) { return new Value(value); }

        /// <summary>
        /// Unlike TryConvert these throw when the data does not convert, such as a ListValue read
        /// as int.
        /// </summary>
        public static implicit operator int(Value value) { return Convert.ToInt32(value.m_data, CultureInfo.InvariantCulture); }
        public static implicit operator long(Value value) { return Convert.ToInt64(value.m_data, CultureInfo.InvariantCulture); }
        public static implicit operator double(Value value) { return Convert.ToDouble(value.m_data, CultureInfo.InvariantCulture); }
        public static implicit operator string(Value value) { return value.ToString(); }
        public static implicit operator DateTime(Value value) { return Convert.ToDateTime(value.m_data, CultureInfo.InvariantCulture); }
    }

    /// <summary>
    /// Both collection types copy the given entries when built, so later changes to the source do
    /// not reach the stored value.
    /// </summary>
    public class ListValue : List<Value>
    {
        public ListValue(IEnumerable<Value> values) : base(values)
        {
        }
    }

    public class DictionaryValue : Dictionary<string, Value>
    {
        public DictionaryValue(IDictionary<string, Value> values) : base(values)
        {
        }
    }
}
