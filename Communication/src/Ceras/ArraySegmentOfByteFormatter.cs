/*
 * Serializes a byte ArraySegment for the Ceras serializer as an Int32 length prefix followed by
 * the raw bytes, with -1 standing for a segment whose Array is null. Deserialize does not copy:
 * the segment it returns points into the input buffer, so its contents change if that buffer is
 * reused.
 */
using Ceras;
using Ceras.Formatters;
using System;

namespace Communication.Ceras
{
    public class ArraySegmentOfByteFormatter : IFormatter<ArraySegment<byte>>
    {
        public void Deserialize(byte[] buffer, ref int offset, ref ArraySegment<byte> value)
        {
            var length = SerializerBinary.ReadInt32(buffer, ref offset);
            // Any negative prefix, including the -1 that Serialize writes for a null-array
            // segment, yields default, whose Array is null, so a null segment round-trips.
            if (length < 0)
            {
                value = default;
                return;
            }
            value = new ArraySegment<byte>(buffer, offset, length);
            offset += length;
        }

        public void Serialize(ref byte[] buffer, ref int offset, ArraySegment<byte> value)
        {
            if (value.Array == null)
            {
                SerializerBinary.WriteInt32(ref buffer, ref offset, -1);
                return;
            }
            SerializerBinary.WriteInt32(ref buffer, ref offset, value.Count);
            // Grows the buffer through ref so it has room for Count bytes at offset; the copy
            // below relies on this having run first.
            SerializerBinary.EnsureCapacity(ref buffer, offset, value.Count);
            Array.Copy(value.Array, value.Offset, buffer, offset, value.Count);
            offset += value.Count;
        }
    }
}
