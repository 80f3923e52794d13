using System;

namespace DORVITRO.Common
{
    /// <summary>
    /// Packs values into 16-bit Modbus registers and back.
    /// </summary>
    public static class ByteConverter
    {
        /// <summary>
        /// The 32 bits of a float as two registers, high word first.
        /// </summary>
        public static ushort[] Split(float value)
        {
            return Split(BitConverter.ToInt32(BitConverter.GetBytes(value), 0));
        }

        /// <summary>
        /// The 32 bits of an int as two registers, high word first.
        /// </summary>
        public static ushort[] Split(int value)
        {
            return new ushort[] { (ushort)(value >> 16), (ushort)value };
        }

        /// <summary>
        /// Two registers, low word first, as the centrifuge takes them.
        /// </summary>
        public static ushort[] Split2BigEndion(int value)
        {
            return new ushort[] { (ushort)value, (ushort)(value >> 16) };
        }

        /// <summary>
        /// The value high&lt;&lt;16|low as bytes in the machine's order from offset on, so
        /// BitConverter.ToInt32 or ToSingle at offset gives it back.
        /// </summary>
        public static byte[] BigEndian(ushort high, ushort low, int offset)
        {
            var bytes = new byte[offset + 4];
            BitConverter.GetBytes(high << 16 | low).CopyTo(bytes, offset);
            return bytes;
        }

        /// <summary>
        /// The 16 bits of a word as 0/1 entries, most significant first: entries 0-7 are the high
        /// byte.
        /// </summary>
        public static byte[] BigEndian(ushort word)
        {
            var bits = new byte[16];
            for (int i = 0; i < 16; i++)
            {
                bits[i] = (byte)((word >> (15 - i)) & 1);
            }
            return bits;
        }
    }
}
