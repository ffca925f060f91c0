using System;
using UnityEngine;
using System.IO;

//
// Implements buffered read/write to cached memory
// Writes only commit to cache, reads always get data from cache.
//
// Provides static implicit cast to common types for ease of use
// 

[Serializable]
public abstract class ObfuscatedValue
{
    /// <summary>
    /// Masked bytes of the value; the plain bytes exist only briefly during reads and writes.
    /// </summary>
    [SerializeField]
    private XorObfuscatedValue m_value;
    /// <summary>
    /// Selects which BinaryReader call Get uses to turn the bytes back into a value.
    /// </summary>
    [SerializeField]
    public Type m_type;

    /// <summary>
    /// Replaced on every Get with a new reader over freshly unmasked bytes.
    /// </summary>
    private System.IO.BinaryReader m_reader;

    /// <summary>
    /// Stores bytes as value XOR mask, and XOR with the same mask again returns the original. For
    /// example, 0x05 with mask 0x3C is stored as 0x39, and 0x39 XOR 0x3C gives 0x05 again.
    /// </summary>
    [Serializable]
    private class XorObfuscatedValue
    {
        [Serializable]
        private class ByteArray
        {
            [SerializeField]
            private byte[] m_buffer;

            public ByteArray(int length) { m_buffer = new byte[length]; }
            public ByteArray(byte[] buffer) { m_buffer = buffer; }

            /// <summary>
            /// Combines byte by byte over the shorter of the two lengths, so a 4-byte and an 8-byte
            /// array give a 4-byte result. Or and Xor follow the same rule.
            /// </summary>
            public ByteArray And(ByteArray other)
            {
                int length = Math.Min(m_buffer.Length, other.m_buffer.Length);
                ByteArray result = new ByteArray(length);
                for (int it = 0; it < length; ++it)
                    result[it] = (byte)(m_buffer[it] & other[it]);
                return result;
            }
            public ByteArray Or(ByteArray other)
            {
                int length = Math.Min(m_buffer.Length, other.m_buffer.Length);
                ByteArray result = new ByteArray(length);
                for (int it = 0; it < length; ++it)
                    result[it] = (byte)(m_buffer[it] | other[it]);
                return result;
            }
            public ByteArray Xor(ByteArray other)
            {
                int length = Math.Min(m_buffer.Length, other.m_buffer.Length);
                ByteArray result = new ByteArray(length);
                for (int it = 0; it < length; ++it)
                    result[it] = (byte)(m_buffer[it] ^ other[it]);
                return result;
            }
            /// <summary>
            /// Keeps the full length, since it reads only this array.
            /// </summary>
            public ByteArray Not()
            {
                ByteArray result = new ByteArray(m_buffer.Length);
                for (int it = 0; it < m_buffer.Length; ++it)
                    result[it] = (byte)~m_buffer[it];
                return result;
            }
            public byte this[int index]
            {
                get { return m_buffer[index]; }
                set { m_buffer[index] = value; }
            }

            /// <summary>
            /// Returns the live array, not a copy, so writes to it change this ByteArray.
            /// </summary>
            public byte[] GetBuffer()
            {
                return m_buffer;
            }
        }

        [SerializeField]
        private ByteArray m_value;
        [SerializeField]
        private ByteArray m_mask;

        /// <summary>
        /// One static generator shared by every instance supplies all masks.
        /// </summary>
        private static System.Security.Cryptography.RNGCryptoServiceProvider random = new System.Security.Cryptography.RNGCryptoServiceProvider();

        /// <summary>
        /// Starts with a zero mask of the input's length, then goes through the Value setter, which
        /// fills the mask with random bytes. The mask length fixed here caps every later write.
        /// </summary>
        public XorObfuscatedValue(byte[] v)
        {
            m_mask = new ByteArray(v.Length);
            m_value = new ByteArray(v);
            Value = m_value.GetBuffer();
        }

        public byte[] Value
        {
            get {
                // Xor returns a new array, so callers get a plain copy and the stored masked bytes
                // stay untouched.
                return m_value.Xor(m_mask).GetBuffer();
            }
            // Refills the existing mask array in place, then masks the new value. Because Xor uses
            // the shorter length, a value longer than the mask is cut to the mask's length.
            // GetNonZeroBytes means every stored byte differs from its plain byte.
            set
            {
                // Generate NEW salt/mask
                random.GetNonZeroBytes(m_mask.GetBuffer());
                
                // Generate NEW obfuscated source value
                m_value = new ByteArray(value).Xor(m_mask);
            }
        }
    }

    /// <summary>
    /// The type and the bytes must match, because Get reads as many bytes as m_type needs from the
    /// start of this array.
    /// </summary>
    public ObfuscatedValue(Type type, byte[] value)
    {
        m_type = type;
        m_value = new XorObfuscatedValue(value);
    }

    public Type GetContainedType()
    {
        return m_type;
    }

    /// <summary>
    /// Returns the value boxed as m_type, or null for a type not listed. It reads the bytes
    /// unmasked afresh, so a Set is seen; a char is read back as the UTF-16 BitConverter wrote.
    /// </summary>
    protected object Get()
    {
        m_reader = new BinaryReader(new MemoryStream(m_value.Value), System.Text.Encoding.Unicode);

        if (m_type == typeof(bool)) return m_reader.ReadBoolean();
        if (m_type == typeof(byte)) return m_reader.ReadByte();
        if (m_type == typeof(char)) return m_reader.ReadChar();
        if (m_type == typeof(int)) return m_reader.ReadInt32();
        if (m_type == typeof(long)) return m_reader.ReadInt64();
        if (m_type == typeof(float)) return m_reader.ReadSingle();
        if (m_type == typeof(double)) return m_reader.ReadDouble();
        return null;
    }

    /// <summary>
    /// Set does not change m_type, so the new bytes must be laid out for the same type.
    /// </summary>
    protected void Set(byte[] value)
    {
        m_value.Value = value;
    }

    public override bool Equals(System.Object other)
    {
        ObfuscatedValue ov = other as ObfuscatedValue;
        if (ov != null)
            return Get().Equals(ov.Get());
        else
            return Get().Equals(other);
    }

    /// <summary>
    /// Hashes the unmasked value, so equal values give equal hashes, as Equals requires.
    /// </summary>
    public override int GetHashCode()
    {
        return Get().GetHashCode();
    }
    public override string ToString()
    {
        return Get().ToString();
    }
}

//
// Non-sealed child class and various inherited types 
// Each must implement type-specific casts, constructor, and ToString methods.
// 

[Serializable]
public class ObfuscatedBool : ObfuscatedValue
{
    /// <summary>
    /// BitConverter gives one byte for a bool, which ReadBoolean reads back.
    /// </summary>
    public ObfuscatedBool(bool v) : base(typeof(bool), BitConverter.GetBytes(v)) { }

    public override string ToString()
    {
        return ((bool)this).ToString();
    }

    public static implicit operator bool(ObfuscatedBool v)
    {
        return (bool)v.Get();
    }

    public static implicit operator ObfuscatedBool(bool v)
    {
        return new ObfuscatedBool(v);
    }
}

[Serializable]
public class ObfuscatedByte : ObfuscatedValue
{
    /// <summary>
    /// The byte is widened to short, giving two bytes, and ReadByte in Get reads only the first.
    /// </summary>
    public ObfuscatedByte(byte v) : base(typeof(byte), BitConverter.GetBytes((short)v)) { }

    public override string ToString()
    {
        return ((byte)this).ToString();
    }

    public string ToString(string format)
    {
        return ((byte)this).ToString(format);
    }

    public static implicit operator byte(ObfuscatedByte v)
    {
        return (byte)v.Get();
    }

    public static implicit operator ObfuscatedByte(byte v)
    {
        return new ObfuscatedByte(v);
    }
}

[Serializable]
public class ObfuscatedChar : ObfuscatedValue
{
    public ObfuscatedChar(char v) : base(typeof(char), BitConverter.GetBytes(v)) { }

    public override string ToString()
    {
        return ((char)this).ToString();
    }

    public static implicit operator char(ObfuscatedChar v)
    {
        return (char)v.Get();
    }

    public static implicit operator ObfuscatedChar(char v)
    {
        return new ObfuscatedChar(v);
    }
}

[Serializable]
public class ObfuscatedInt : ObfuscatedValue
{
    /// <summary>
    /// An int gives four bytes, and ReadInt32 consumes exactly these.
    /// </summary>
    public ObfuscatedInt(int v) : base(typeof(int), BitConverter.GetBytes(v)) { }

    public override string ToString()
    {
        return ((int)this).ToString();
    }

    public string ToString(string format)
    {
        return ((int)this).ToString(format);
    }

    public static implicit operator int(ObfuscatedInt v)
    {
        return (int)v.Get();
    }

    /// <summary>
    /// Every assignment from an int builds a new instance with its own fresh mask rather than
    /// updating an existing one.
    /// </summary>
    public static implicit operator ObfuscatedInt(int v)
    {
        return new ObfuscatedInt(v);
    }
}

[Serializable]
public class ObfuscatedFloat : ObfuscatedValue
{
    public ObfuscatedFloat(float v) : base(typeof(float), BitConverter.GetBytes(v)) { }

    public override string ToString()
    {
        return ((float)this).ToString();
    }

    public string ToString(string format)
    {
        return ((float)this).ToString(format);
    }

    public static implicit operator float(ObfuscatedFloat v)
    {
        return (float)v.Get();
    }

    public static implicit operator ObfuscatedFloat(float v)
    {
        return new ObfuscatedFloat(v);
    }
}

[Serializable]
public class ObfuscatedDouble : ObfuscatedValue
{
    public ObfuscatedDouble(double v) : base(typeof(double), BitConverter.GetBytes(v)) { }

    public override string ToString()
    {
        return ((double)this).ToString();
    }

    public string ToString(string format)
    {
        return ((double)this).ToString(format);
    }

    public static implicit operator double(ObfuscatedDouble v)
    {
        return (double)v.Get();
    }

    public static implicit operator ObfuscatedDouble(double v)
    {
        return new ObfuscatedDouble(v);
    }
}

[Serializable]
public class ObfuscatedLong : ObfuscatedValue
{
    /// <summary>
    /// A long gives eight bytes, matched by ReadInt64 in Get.
    /// </summary>
    public ObfuscatedLong(long v) : base(typeof(long), BitConverter.GetBytes(v)) { }

    public override string ToString()
    {
        return ((long)this).ToString();
    }

    public string ToString(string format)
    {
        return ((long)this).ToString(format);
    }

    public static implicit operator long(ObfuscatedLong v)
    {
        return (long)v.Get();
    }

    public static implicit operator ObfuscatedLong(long v)
    {
        return new ObfuscatedLong(v);
    }
}
