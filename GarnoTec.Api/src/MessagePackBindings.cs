/*
 * Holds the serializer settings shared by the HTTP helpers: replies are read contractlessly with
 * LZ4 block-array compression, while request bodies are written with the process-wide default
 * options.
 */
using MessagePack;
using MessagePack.Resolvers;

namespace GarnoTec.Api.Server;

class MessagePackBindings
{
    private static readonly MessagePackSerializerOptions lz4Options;
    /// <summary>
    /// Runs before either method is first used, so the contractless default is in place before
    /// Serialize relies on it.
    /// </summary>
    static MessagePackBindings()
    {
        lz4Options = ContractlessStandardResolver.Options.WithCompression(MessagePackCompression.Lz4BlockArray);
        
        // we use this line to register contractless resolver for MessagePackSerializer.Serialize calls that are typeless
        MessagePackSerializer.DefaultOptions = ContractlessStandardResolver.Options;
    }

    internal static async Task<T> Deserialize<T>(HttpContent content)
    {
        return MessagePackSerializer.Deserialize<T>(await content.ReadAsStreamAsync(), lz4Options);
    }

    internal static void Serialize<T>(Stream stream, T payload)
    {
        MessagePackSerializer.Serialize(stream, payload);
    }
}
