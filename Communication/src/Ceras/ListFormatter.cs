/*
 * Ceras formatter for List<TItem>, written as a UInt32 count followed by each element in order
 * through the formatter the serializer supplies for TItem. Deserialize reads the count, then
 * either creates a list or clears the one passed in, and appends exactly that many items. A list
 * passed in is reused, not replaced.
 */
using Ceras;
using Ceras.Formatters;
using System;
using System.Collections.Generic;

namespace Communication.Ceras
{
    public class ListFormatter<TItem> : IFormatter<List<TItem>>
    {
        private readonly IFormatter<TItem> _itemFormatter;

        public ListFormatter(CerasSerializer serializer)
        {
            _itemFormatter = (IFormatter<TItem>)serializer.GetReferenceFormatter(typeof(TItem));
        }

        public void Serialize(ref byte[] buffer, ref int offset, List<TItem> value)
        {
            SerializerBinary.WriteUInt32(ref buffer, ref offset, (uint)value.Count);
            for (int i = 0; i < value.Count; i++)
            {
                _itemFormatter.Serialize(ref buffer, ref offset, value[i]);
            }
        }

        public void Deserialize(byte[] buffer, ref int offset, ref List<TItem> value)
        {
            var length = SerializerBinary.ReadUInt32(buffer, ref offset);

            if (value == null)
            {
                // Capacity is only a hint, clamped to the bytes left so a large count in the data
                // does not preallocate a huge list, e.g. count 1,000,000 with 50 bytes left gives
                // capacity 50; the list still grows to the full count as items are added.
                var capacity = (int)Math.Min(length, (uint)Math.Max(0, buffer.Length - offset));
                value = new List<TItem>(capacity);
            }
            else if (value.Count > 0)
            {
                value.Clear();
            }

            for (uint i = 0; i < length; i++)
            {
                // Each item starts from default so the item formatter builds a new value instead
                // of reusing the previous element.
                var item = default(TItem);
                _itemFormatter.Deserialize(buffer, ref offset, ref item);
                value.Add(item);
            }
        }
    }
}
