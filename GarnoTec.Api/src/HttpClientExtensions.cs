/*
 * Helpers that post a MessagePack body and read a MessagePack reply. Each ReadMsgPack overload
 * passes its codes to the IEnumerable version, which checks the status against the allowed list
 * before deserializing.
 */
using System.Net;

namespace GarnoTec.Api.Server;

static class HttpClientExtensions
{
    public static Task<HttpResponseMessage> PostMsgPack(this HttpClient httpClient, string requestUri, object payload)
    {
        return httpClient.PostAsync(requestUri, MsgPackContent.Create(payload));
    }

    public static Task<T> ReadMsgPack<T>(this Task<HttpResponseMessage> response, params HttpStatusCode[] allowedStatusCodes)
    {
        return ReadMsgPack<T>(response, allowedStatusCodes.AsEnumerable());
    }
    
    /// <summary>
    /// With no codes given, only 200 OK is accepted, so even another 2xx status such as 204 throws
    /// WebApiException.
    /// </summary>
    public static Task<T> ReadMsgPack<T>(this Task<HttpResponseMessage> response)
    {
        return ReadMsgPack<T>(response, s_defaultAllowedStatusCodes);
    }
    
    public static async Task<T> ReadMsgPack<T>(this Task<HttpResponseMessage> response, IEnumerable<HttpStatusCode> allowedStatusCodes)
    {
        var responseMsg = await response;
        if (!allowedStatusCodes.Contains(responseMsg.StatusCode))
            throw new WebApiException($"{responseMsg.RequestMessage.RequestUri} returned {responseMsg.StatusCode}", responseMsg.StatusCode);

        // Bodies of allowed non-OK statuses are deserialized as T too.
        return await MessagePackBindings.Deserialize<T>(responseMsg.Content);
    }

    static readonly HttpStatusCode[] s_defaultAllowedStatusCodes = new[] {HttpStatusCode.OK};
}
