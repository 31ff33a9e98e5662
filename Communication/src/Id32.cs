/*
 * A 32-byte identifier held as four 64-bit parts, with value equality and conversions to and from
 * a byte array, Base64 and hex text. ToArray writes the parts in order into a fixed 32-byte array.
 * The byte-array constructor reads them back from offsets 0, 8, 16 and 24, and every text form
 * passes through these two methods.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Communication
{
    public class Id32 : IEquatable<Id32>
    {
        public long B00_07 { get; set; }
        public long B08_15 { get; set; }
        public long B16_23 { get; set; }
        public long B24_31 { get; set; }

        public Id32()
        {
        }

        /// <summary>
        /// The array needs at least 32 bytes, or BitConverter throws; any bytes past 32 are
        /// ignored.
        /// </summary>
        public Id32(byte[] array)
        {
            B00_07 = BitConverter.ToInt64(array, 0);
            B08_15 = BitConverter.ToInt64(array, 8);
            B16_23 = BitConverter.ToInt64(array, 16);
            B24_31 = BitConverter.ToInt64(array, 24);
        }

        public byte[] ToArray()
        {
            byte[] array = new byte[32];
            // The MemoryStream wraps the 32-byte array itself, so the four 8-byte writes fill it
            // exactly and no copy is made.
            BinaryWriter bw = new BinaryWriter(new MemoryStream(array));
            bw.Write(B00_07);
            bw.Write(B08_15);
            bw.Write(B16_23);
            bw.Write(B24_31);
            return array;
        }

        public override bool Equals(object? obj) => Equals(obj as Id32);

        public override int GetHashCode()
        {
            return (((unchecked(776941273 * -1521134295) + B00_07.GetHashCode()) * -1521134295 + B08_15.GetHashCode()) * -1521134295 + B16_23.GetHashCode()) * -1521134295 + B24_31.GetHashCode();
        }

        public bool Equals(Id32? other) =>
            other != null && this.B00_07 == other.B00_07 && this.B08_15 == other.B08_15 && this.B16_23 == other.B16_23 && this.B24_31 == other.B24_31;

        public static bool operator ==(Id32 a, Id32 b) => EqualityComparer<Id32>.Default.Equals(a, b);

        public static bool operator !=(Id32 a, Id32 b) => !(a == b);

        public string Hex => ToHEXString();
        
        public string ToHEXString()
        {
            // BitConverter gives uppercase hex pairs joined by hyphens; removing the hyphens
            // leaves 64 hex digits.
            return BitConverter.ToString(ToArray()).Replace("-", "");
        }

        public override string ToString() => Convert.ToBase64String(ToArray());
        public static Id32 FromBytes(byte[] array) => new Id32(array);
        public static Id32 FromString(string str) => new Id32(Convert.FromBase64String(str));
        /// <summary>
        /// Parses two-digit hex pairs; a trailing odd character is dropped, and the result must
        /// still reach 32 bytes.
        /// </summary>
        public static Id32 FromHEXString(string str) => new Id32(Enumerable.Range(0, str.Length / 2).Select(x => Convert.ToByte(str.Substring(x * 2, 2), 16)).ToArray());
    }
}
