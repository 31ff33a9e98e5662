/*
 * Extension methods that chain onto a pending HTTP response task, so an expression such as
 * PostAsync(...).EnsureSuccessStatusCode() awaits the request and then checks or reads the result.
 */
using Communication;

namespace GarnoTec.Api.Server;

public static class Extensions
{
    public static async Task<HttpResponseMessage> ThrowWebApiExceptionIfNotSuccess(this Task<HttpResponseMessage> responseAsync, string message)
    {
        var response = await responseAsync;
        if (response.IsSuccessStatusCode)
            return response;

        // Any failure while reading the error body is swallowed, so the thrown exception still
        // reports the status; Content then stays null.
        string? content = null;
        try
        {
            content = await response.Content.ReadAsStringAsync();
        }
        catch
        {
            // ignored
        }
        throw new WebApiException(message, response.StatusCode) {Content = content};
    }
    
    public static async Task<HttpResponseMessage> EnsureSuccessStatusCode(this Task<HttpResponseMessage> responseAsync)
    {
        var response = await responseAsync;
        response.EnsureSuccessStatusCode();
        return response;
    }

    public static async Task<Stream> ReadContentAsStreamAsync(this Task<HttpResponseMessage> responseAsync)
    {
        HttpResponseMessage response = await responseAsync;
        return await response.Content.ReadAsStreamAsync();
    }
}
