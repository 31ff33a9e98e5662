/*
 * Runs ServerHttpClient against a stub HttpMessageHandler, so each test sees the exact request the
 * client builds and controls the status and body of the reply. Replies are contractless
 * MessagePack with LZ4 block-array compression, while request bodies are read back without
 * compression, so the client must send plain MessagePack and accept compressed answers.
 */
using System.Net;
using Communication;
using GarnoTec.Api.Server;
using MessagePack;
using MessagePack.Resolvers;
using Xunit;

namespace Communication.Tests;

public class ServerHttpClientTests
{
    /// <summary>
    /// Keeps the last request and its body, then answers every call with the given status and the
    /// reply serialized through its runtime type.
    /// </summary>
    private sealed class Handler(HttpStatusCode status, object reply) : HttpMessageHandler
    {
        public HttpRequestMessage Request;
        public byte[] Body;

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            Request = request;
            // The body is read inside SendAsync so the test still has it after the client call
            // returns; a request without content leaves Body null.
            Body = request.Content == null ? null : await request.Content.ReadAsByteArrayAsync(cancellationToken);
            var options = ContractlessStandardResolver.Options.WithCompression(MessagePackCompression.Lz4BlockArray);
            return new HttpResponseMessage(status) { RequestMessage = request, Content = new ByteArrayContent(MessagePackSerializer.Serialize(reply.GetType(), reply, options)) };
        }
    }

    private static (ServerHttpClient, Handler) Client(HttpStatusCode status, object reply)
    {
        var handler = new Handler(status, reply);
        // The base address lets the client's relative paths resolve, which is why the assertions
        // compare only the absolute path.
        return (new ServerHttpClient(new HttpClient(handler) { BaseAddress = new Uri("http://127.0.0.1:5180/") }), handler);
    }

    [Fact]
    public async Task UpdateOnlineStatePostsMessagePackAndReadsTheCompressedState()
    {
        var state = new OnlineState([], [], [new OnlineState.Client()], 3145729, true, 1234);
        var (client, handler) = Client(HttpStatusCode.OK, state);

        var read = await client.UpdateOnlineState(new PlayerInfo("Player", false, [1, 2]));

        Assert.Equal(HttpMethod.Post, handler.Request.Method);
        Assert.Equal("/api/OnlineState", handler.Request.RequestUri!.AbsolutePath);
        Assert.Equal("application/x-msgpack", handler.Request.Content!.Headers.ContentType!.MediaType);
        // The request is decoded with the uncompressed options, so the client's body must not be
        // LZ4-compressed even though the reply is.
        var sent = MessagePackSerializer.Deserialize<PlayerInfo>(handler.Body, ContractlessStandardResolver.Options);
        Assert.Equal("Player", sent.name);
        Assert.Equal(new byte[] { 1, 2 }, sent.Token);
        Assert.Equal((3145729, 1234L, true), (read.version, read.LastMapsUpdateTime, read.Authenticated));
        Assert.Single(read.onlinePlayers);
    }

    [Fact]
    public async Task OnlineStateIsReadFromABadRequestButOtherCallsThrowOnIt()
    {
        var (client, _) = Client(HttpStatusCode.BadRequest, new OnlineState { version = 5 });
        // A 400 reply to the online-state update still yields the state it carried, here version
        // 5, while GetOnlineState on the same status throws a WebApiException holding that code.
        Assert.Equal(5, (await client.UpdateOnlineState(new PlayerInfo())).version);

        var (failing, _) = Client(HttpStatusCode.BadRequest, new OnlineState());
        var error = await Assert.ThrowsAsync<WebApiException>(failing.GetOnlineState);
        Assert.Equal(HttpStatusCode.BadRequest, error.StatusCode);
    }

    [Fact]
    public async Task StorageFilesAreShardedByTheUppercaseHash()
    {
        // The one-byte reply only gives the download something to return; the test checks the
        // request path alone.
        var (client, handler) = Client(HttpStatusCode.OK, new byte[] { 1 });
        // The hash bytes run from 0xA0 to 0xBF, so the two shard folders are A0 and A1, followed
        // by the whole hash in uppercase hex with .gz.
        var hash = Id32.FromBytes(Enumerable.Range(0xA0, 32).Select(x => (byte)x).ToArray());

        await client.DownloadBytesFromStorage(hash);

        Assert.Equal($"/Storage/A0/A1/{hash.ToHEXString()}.gz", handler.Request.RequestUri!.AbsolutePath);
    }
}
