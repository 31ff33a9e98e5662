// Stand-in for the Ceras serializer, which no registry here serves: only the members that
// Communication calls, as a small working binary serializer of its own design.
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;

namespace Ceras.Formatters;

public interface IFormatter { }

public interface IFormatter<T> : IFormatter
{
    void Serialize(ref byte[] buffer, ref int offset, T value);
    void Deserialize(byte[] buffer, ref int offset, ref T value);
}

/// <summary>Primitives, enums, Guid and other structs without references, as their raw bytes.</summary>
sealed class UnmanagedFormatter<T> : IFormatter<T> where T : unmanaged
{
    public void Serialize(ref byte[] buffer, ref int offset, T value)
    {
        SerializerBinary.EnsureCapacity(ref buffer, offset, Unsafe.SizeOf<T>());
        MemoryMarshal.Write(buffer.AsSpan(offset), in value);
        offset += Unsafe.SizeOf<T>();
    }

    public void Deserialize(byte[] buffer, ref int offset, ref T value)
    {
        value = MemoryMarshal.Read<T>(buffer.AsSpan(offset));
        offset += Unsafe.SizeOf<T>();
    }
}

/// <summary>Int32 byte count (-1 for null), then UTF-8.</summary>
sealed class StringFormatter : IFormatter<string>
{
    public void Serialize(ref byte[] buffer, ref int offset, string value)
    {
        if (value == null)
        {
            SerializerBinary.WriteInt32(ref buffer, ref offset, -1);
            return;
        }
        var count = Encoding.UTF8.GetByteCount(value);
        SerializerBinary.WriteInt32(ref buffer, ref offset, count);
        SerializerBinary.EnsureCapacity(ref buffer, offset, count);
        offset += Encoding.UTF8.GetBytes(value, buffer.AsSpan(offset));
    }

    public void Deserialize(byte[] buffer, ref int offset, ref string value)
    {
        var count = SerializerBinary.ReadInt32(buffer, ref offset);
        value = count < 0 ? null : Encoding.UTF8.GetString(buffer, offset, count);
        offset += Math.Max(count, 0);
    }
}

/// <summary>Int32 length (-1 for null), then each element.</summary>
sealed class ArrayFormatter<T>(CerasSerializer ceras) : IFormatter<T[]>
{
    private readonly IFormatter<T> _item = (IFormatter<T>)ceras.GetReferenceFormatter(typeof(T));

    public void Serialize(ref byte[] buffer, ref int offset, T[] value)
    {
        SerializerBinary.WriteInt32(ref buffer, ref offset, value?.Length ?? -1);
        foreach (var item in value ?? [])
            _item.Serialize(ref buffer, ref offset, item);
    }

    public void Deserialize(byte[] buffer, ref int offset, ref T[] value)
    {
        var length = SerializerBinary.ReadInt32(buffer, ref offset);
        if (length < 0)
        {
            value = null;
            return;
        }
        if (length > buffer.Length - offset && !typeof(T).IsValueType)
            throw new InvalidDataException($"Array length {length} is past the end of the data");
        value = new T[length];
        for (var i = 0; i < length; i++)
            _item.Deserialize(buffer, ref offset, ref value[i]);
    }
}

/// <summary>One byte for HasValue, then the value.</summary>
sealed class NullableFormatter<T>(CerasSerializer ceras) : IFormatter<T?> where T : struct
{
    private readonly IFormatter<T> _inner = (IFormatter<T>)ceras.GetReferenceFormatter(typeof(T));

    public void Serialize(ref byte[] buffer, ref int offset, T? value)
    {
        SerializerBinary.EnsureCapacity(ref buffer, offset, 1);
        buffer[offset++] = value.HasValue ? (byte)1 : (byte)0;
        if (value.HasValue)
            _inner.Serialize(ref buffer, ref offset, value.Value);
    }

    public void Deserialize(byte[] buffer, ref int offset, ref T? value)
    {
        if (buffer[offset++] == 0)
        {
            value = null;
            return;
        }
        T inner = default;
        _inner.Deserialize(buffer, ref offset, ref inner);
        value = inner;
    }
}

/// <summary>
/// Classes and structs by their public fields and settable public properties, in name order.
/// A class starts with one byte that tells null (0) from an object (1).
/// </summary>
sealed class ObjectFormatter<T> : IFormatter<T>
{
    /// <summary>
    /// Members are taken from T as declared and no type information is written, so an object of a
    /// subclass comes back as T. Ceras writes type data for members of non-sealed types so that the
    /// runtime type is restored.
    /// </summary>
    private readonly List<(Type Type, Func<object, object> Get, Action<object, object> Set)> _members = new();
    private readonly CerasSerializer _ceras;

    public ObjectFormatter(CerasSerializer ceras)
    {
        _ceras = ceras;
        const BindingFlags flags = BindingFlags.Public | BindingFlags.Instance;
        foreach (var member in typeof(T).GetMembers(flags).OrderBy(x => x.Name, StringComparer.Ordinal))
        {
            if (member is FieldInfo { IsInitOnly: false, IsLiteral: false } field)
                _members.Add((field.FieldType, field.GetValue, field.SetValue));
            else if (member is PropertyInfo { CanRead: true, CanWrite: true } property && property.GetIndexParameters().Length == 0)
                _members.Add((property.PropertyType, property.GetValue, property.SetValue));
        }
    }

    public void Serialize(ref byte[] buffer, ref int offset, T value)
    {
        if (!typeof(T).IsValueType)
        {
            SerializerBinary.EnsureCapacity(ref buffer, offset, 1);
            buffer[offset++] = value == null ? (byte)0 : (byte)1;
            if (value == null)
                return;
        }
        foreach (var member in _members)
            _ceras.GetObjectIO(member.Type).Write(member.Get(value), ref buffer, ref offset);
    }

    public void Deserialize(byte[] buffer, ref int offset, ref T value)
    {
        if (!typeof(T).IsValueType && buffer[offset++] == 0)
        {
            value = default;
            return;
        }
        object boxed = value ?? CreateInstance();
        foreach (var member in _members)
            member.Set(boxed, _ceras.GetObjectIO(member.Type).Read(buffer, ref offset));
        value = (T)boxed;
    }

    private static object CreateInstance() =>
        typeof(T).IsValueType || typeof(T).GetConstructor(Type.EmptyTypes) != null
            ? Activator.CreateInstance(typeof(T))
            : RuntimeHelpers.GetUninitializedObject(typeof(T));
}
