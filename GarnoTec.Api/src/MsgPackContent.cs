/*
 * Request body that serializes a payload into memory and sends it as application/x-msgpack;
 * because the constructor is private, Create is the only way to build one.
 */
using System.Net.Http.Headers;
using MessagePack;
using MessagePack.Resolvers;

namespace GarnoTec.Api.Server;

public class MsgPackContent : StreamContent
{
    MsgPackContent(Stream stream) : base(stream)
    {
        Headers.ContentType = new MediaTypeHeaderValue("application/x-msgpack");
    }

    public static MsgPackContent Create<T>(T payload)
    {
        var stream = new MemoryStream();
        MessagePackBindings.Serialize(stream, payload);
        // Rewinds the stream so the body is sent from the start and not from the end of the
        // written data.
        stream.Position = 0;

        return new MsgPackContent(stream);
    }
}
