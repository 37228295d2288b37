/*
 * Packs Byte, Boolean, Int32, Single and Int64 values into a caller-supplied byte array at a given
 * offset, and reads them back out. FromBytes reads and ToBytes writes. Both choose the byte order
 * from BitConverter.IsLittleEndian, so on a little-endian host the least significant byte sits at
 * the offset. Readers do no bounds checks, so a short array throws IndexOutOfRangeException.
 * Writers instead return false and leave the array untouched when too few bytes remain.
 */
using System;

namespace BytesConverter
{
    
    public static class FromBytes
    {
        public static Int32 ToInt(Byte[] bytes, UInt32 index)
        {
            Int32 val = ToInt32(bytes, index);

            return val;
        }

        public static Byte ToByte(Byte[] bytes, UInt32 index)
        {
            return bytes[index];
        }

        public static Boolean ToBool(Byte[] bytes, UInt32 index)
        {
            // Any nonzero byte counts as true, so reading accepts more values than the 0 and 1 the
            // Boolean writer produces.
            return bytes[index] != 0 ? true : false;
        }

        public static Single ToSingle(Byte[] bytes, UInt32 index)
        {
            // Reinterprets the four bytes as the IEEE bit pattern of a Single; no numeric
            // conversion takes place.
            return BitConverter.Int32BitsToSingle(ToInt32(bytes, index));
        }

        public static Int64 ToLong(Byte[] bytes, UInt32 index)
        {
            Int64 val = ToInt64(bytes, index);

            return val;
        }

        private static Int32 ToInt32(Byte[] bytes, UInt32 index)
        {
            if (BitConverter.IsLittleEndian)
            {
                // Little-endian example: bytes 01 02 03 04 starting at index give 0x04030201.
                return (Int32)((bytes[index]) | (bytes[1 + index] << 8) | (bytes[2 + index] << 16) | (bytes[3 + index] << 24));
            }
            else
            {
                return (Int32)((bytes[index] << 24) | (bytes[1 + index] << 16) | (bytes[2 + index] << 8) | (bytes[3 + index]));
            }
        }

        private static Int64 ToInt64(Byte[] bytes, UInt32 index)
        {
            if (BitConverter.IsLittleEndian)
            {
                Int32 x = (Int32)((bytes[index]) | (bytes[1 + index] << 8) | (bytes[2 + index] << 16) | (bytes[3 + index] << 24));
                Int32 y = (Int32)((bytes[4 + index]) | (bytes[5 + index] << 8) | (bytes[6 + index] << 16) | (bytes[7 + index] << 24));
                // The cast to UInt32 stops a negative low half from sign-extending into the upper
                // 32 bits; for x = -1 the low word stays 0xFFFFFFFF and the high word comes only
                // from y.
                return (UInt32)(x) | ((Int64)y << 32);
            }
            else
            {
                Int32 x = (Int32)((bytes[index] << 24) | (bytes[1 + index] << 16) | (bytes[2 + index] << 8) | (bytes[3 + index]));
                Int32 y = (Int32)((bytes[4 + index] << 24) | (bytes[5 + index] << 16) | (bytes[6 + index] << 8) | (bytes[7 + index]));
                return (UInt32)(x) | ((Int64)y << 32);
            }
        }
    }

    public static class ToBytes
    {
        public static Boolean Convert(Byte[] bytes, UInt32 index, Int32 value)
        {
            // Length is Int32 and index is UInt32, so both widen to Int64. An index past the end
            // then gives a negative difference and returns false instead of wrapping around.
            if (bytes.Length - index < 4)
            {
                return false;
            }

            UInt32 v = (UInt32)value;
            GetBytes(bytes, index, 4, v);

            return true;
        }

        public static Boolean Convert(Byte[] bytes, UInt32 index, Single value)
        {
            // Writes the Single's raw bit pattern through the Int32 overload, which matches how
            // ToSingle reads it back.
            return Convert(bytes, index, BitConverter.SingleToInt32Bits(value));
        }

        public static Boolean Convert(Byte[] bytes, UInt32 index, Byte value)
        {
            if(bytes.Length - index < 1)
            {
                return false;
            }

            bytes[index] = value;

            return true;
        }

        public static Boolean Convert(Byte[] bytes, UInt32 index, Boolean value)
        {
            if (bytes.Length - index < 1)
            {
                return false;
            }

            bytes[index] = value == false ? (Byte)0 : (Byte)1;

            return true;
        }

        public static Boolean Convert(Byte[] bytes, UInt32 index, Int64 value)
        {
            if (bytes.Length - index < 8)
            {
                return false;
            }

            UInt64 v = (UInt64)value;
            GetBytes(bytes, index, 8, v);

            return true;
        }

        private static void GetBytes(Byte[] bytes, UInt32 index, UInt32 size, UInt32 value)
        {
            for (int i = 0; i < size; i++)
            {
                if (BitConverter.IsLittleEndian)
                {
                    // Byte i takes bits i*8 to i*8+7, so for 0x04030201 the byte 01 lands at index
                    // and 04 at index+3.
                    bytes[i + index] = (Byte)((value >> (i * 8)) & 0xFF);
                }
                else
                {
                    // Mirrors the position so that on a big-endian host the most significant byte
                    // lands at index.
                    Int32 b = (Int32)((size - 1) - i);
                    bytes[b + index] = (Byte)((value >> (i * 8)) & 0xFF);
                }
            }
        }

        private static void GetBytes(Byte[] bytes, UInt32 index, UInt32 size, UInt64 value)
        {
            for (int i = 0; i < size; i++)
            {
                if (BitConverter.IsLittleEndian)
                {
                    bytes[i + index] = (Byte)((value >> (i * 8)) & 0xFF);
                }
                else
                {
                    Int32 b = (Int32)((size - 1) - i);
                    bytes[b + index] = (Byte)((value >> (i * 8)) & 0xFF);
                }
                
            }
        }
    }
}
