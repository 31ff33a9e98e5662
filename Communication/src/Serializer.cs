/*
 * Wraps the Ceras library with one lazily built serializer per thread. CreateSerializer gives
 * ArraySegment<byte> its own formatter and adds a resolver that builds a ListFormatter for any
 * List<T>. Every static Serialize and Deserialize helper forwards to Instance.
 */
using System;
using System.Collections.Generic;
using Ceras;
using Ceras.Formatters;
using Communication.Ceras;

namespace Communication
{
    public static class Serializer
    {
        /// <summary>
        /// Has no initializer, since a ThreadStatic initializer runs only on one thread; the null
        /// check in Instance builds the serializer on each thread's first use.
        /// </summary>
        [ThreadStatic] private static CerasSerializer? s_serializer;
        public static CerasSerializer Instance => s_serializer ?? (s_serializer = CreateSerializer());

        public static CerasSerializer CreateSerializer()
        {
            var formatterSegment = new ArraySegmentOfByteFormatter();
            var config = new SerializerConfig();
            config.ConfigType<ArraySegment<byte>>().SetFormatter(formatterSegment);

            config.OnResolveFormatter.Add(
                delegate(CerasSerializer ser, Type type)
                {
                    // Only List<T> types match: List<int> yields ListFormatter<int>, given the
                    // serializer as its one constructor argument.
                    if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                    {
                        // Resolve List<T> to a new ListFormatter<T>
                        return (IFormatter)Activator.CreateInstance(
                            typeof(ListFormatter<>).MakeGenericType(type.GetGenericArguments()[0]),
                            args: new object[] { ser });
                    }

                    // We don't know, let other resolvers handle it.
                    return null;
                });

            return new CerasSerializer(config);
        }

        public static T? Deserialize<T>(byte[] buffer, int offset = 0)
        {
            T? result = default;
            Instance.Deserialize(ref result, buffer, ref offset);
            return result;
        }
        
        /// <summary>
        /// The ref offset is advanced past the object read, so repeated calls can read consecutive
        /// objects from one buffer.
        /// </summary>
        public static T? Deserialize<T>(byte[] buffer, ref int offset)
        {
            T? result = default;
            Instance.Deserialize(ref result, buffer, ref offset);
            return result;
        }

        public static byte[] Serialize<T>(T obj)
        {
            return Instance.Serialize(obj);
        }
        
        /// <summary>
        /// Returns the number of bytes written; buffer is passed by ref so Ceras can replace it
        /// with a larger array.
        /// </summary>
        public static int Serialize<T>(T obj, ref byte[] buffer, int offset = 0)
        {
            return Instance.Serialize(obj, ref buffer, offset);
        }
    }
}
