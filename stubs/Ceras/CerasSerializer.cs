// Stand-in for the Ceras serializer, which no registry here serves: only the members that
// Communication calls, as a small working binary serializer of its own design.
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.Reflection;
using Ceras.Formatters;

namespace Ceras;

public delegate IFormatter FormatterResolverCallback(CerasSerializer ceras, Type typeToBeFormatted);

public class SerializerConfig
{
    internal readonly Dictionary<Type, IFormatter> Formatters = new();

    public List<FormatterResolverCallback> OnResolveFormatter { get; } = new();

    public TypeConfig<T> ConfigType<T>() => new(this);
}

public class TypeConfig<T>
{
    private readonly SerializerConfig _config;

    internal TypeConfig(SerializerConfig config) => _config = config;

    public TypeConfig<T> SetFormatter(IFormatter<T> formatter)
    {
        _config.Formatters[typeof(T)] = formatter;
        return this;
    }
}

public class CerasSerializer
{
    private readonly SerializerConfig _config;
    private readonly ConcurrentDictionary<Type, IFormatter> _formatters = new();

    public CerasSerializer(SerializerConfig config) => _config = config;

    public byte[] Serialize<T>(T obj)
    {
        var buffer = new byte[256];
        var length = Serialize(obj, ref buffer);
        return buffer.AsSpan(0, length).ToArray();
    }

    /// <summary>Writes at offset, growing buffer as needed; returns the number of bytes written.</summary>
    public int Serialize<T>(T obj, ref byte[] buffer, int offset = 0)
    {
        var start = offset;
        ((IFormatter<T>)GetReferenceFormatter(typeof(T))).Serialize(ref buffer, ref offset, obj);
        return offset - start;
    }

    /// <summary>
    /// expectedReadLength is ignored in this stub. Ceras compares it with the bytes actually read
    /// and throws when they differ.
    /// </summary>
    public void Deserialize<T>(ref T value, byte[] buffer, ref int offset, int expectedReadLength = -1)
    {
        ((IFormatter<T>)GetReferenceFormatter(typeof(T))).Deserialize(buffer, ref offset, ref value);
    }

    /// <summary>
    /// Gives the type's formatter itself with no reference tracking, unlike Ceras, whose reference
    /// formatter also writes back-references for objects it has already seen.
    /// </summary>
    public IFormatter GetReferenceFormatter(Type type) => _formatters.GetOrAdd(type, CreateFormatter);

    /// <summary>Member values pass through object, typed by a small adapter per member type.</summary>
    internal IObjectIO GetObjectIO(Type type) =>
        _objectIO.GetOrAdd(type, t => (IObjectIO)Activator.CreateInstance(typeof(ObjectIO<>).MakeGenericType(t), this)!);

    private readonly ConcurrentDictionary<Type, IObjectIO> _objectIO = new();

    private IFormatter CreateFormatter(Type type)
    {
        if (_config.Formatters.TryGetValue(type, out var configured))
            return configured;
        foreach (var callback in _config.OnResolveFormatter)
            if (callback(this, type) is { } resolved)
                return resolved;
        if (type == typeof(string))
            return new StringFormatter();
        if (type.IsArray)
            return Create(typeof(ArrayFormatter<>), type.GetElementType()!);
        if (Nullable.GetUnderlyingType(type) is { } underlying)
            return Create(typeof(NullableFormatter<>), underlying);
        if (IsUnmanaged(type))
            return (IFormatter)Activator.CreateInstance(typeof(UnmanagedFormatter<>).MakeGenericType(type))!;
        return Create(typeof(ObjectFormatter<>), type);
    }

    private static bool IsUnmanaged(Type type) =>
        type.IsPrimitive || type.IsPointer || type.IsEnum ||
        type.IsValueType && type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).All(x => IsUnmanaged(x.FieldType));

    private IFormatter Create(Type generic, Type argument) =>
        (IFormatter)Activator.CreateInstance(generic.MakeGenericType(argument), this)!;
}

public static class SerializerBinary
{
    public static int ReadInt32(byte[] buffer, ref int offset)
    {
        var value = BinaryPrimitives.ReadInt32LittleEndian(buffer.AsSpan(offset));
        offset += 4;
        return value;
    }

    public static uint ReadUInt32(byte[] buffer, ref int offset) => (uint)ReadInt32(buffer, ref offset);

    /// <summary>
    /// Writes four fixed little-endian bytes, unlike Ceras's WriteInt32, which writes a
    /// variable-length integer.
    /// </summary>
    public static void WriteInt32(ref byte[] buffer, ref int offset, int value)
    {
        EnsureCapacity(ref buffer, offset, 4);
        BinaryPrimitives.WriteInt32LittleEndian(buffer.AsSpan(offset), value);
        offset += 4;
    }

    public static void WriteUInt32(ref byte[] buffer, ref int offset, uint value) => WriteInt32(ref buffer, ref offset, (int)value);

    /// <summary>Afterwards buffer.Length is at least offset + size.</summary>
    public static void EnsureCapacity(ref byte[] buffer, int offset, int size)
    {
        if (buffer.Length < offset + size)
            Array.Resize(ref buffer, Math.Max(offset + size, buffer.Length * 2));
    }
}

interface IObjectIO
{
    void Write(object value, ref byte[] buffer, ref int offset);
    object Read(byte[] buffer, ref int offset);
}

sealed class ObjectIO<T>(CerasSerializer ceras) : IObjectIO
{
    private readonly IFormatter<T> _formatter = (IFormatter<T>)ceras.GetReferenceFormatter(typeof(T));

    public void Write(object value, ref byte[] buffer, ref int offset) => _formatter.Serialize(ref buffer, ref offset, (T)value);

    public object Read(byte[] buffer, ref int offset)
    {
        T value = default;
        _formatter.Deserialize(buffer, ref offset, ref value);
        return value;
    }
}
