/*
 * Exception for a rejected API call that keeps the HTTP status and, when
 * ThrowWebApiExceptionIfNotSuccess could read it, the response body in Content.
 */
using System.Net;

namespace GarnoTec.Api.Server;

public class WebApiException : Exception
{
    public HttpStatusCode StatusCode { get; set; }
    public string? Content { get; set; }

    public WebApiException(string message, HttpStatusCode statusCode) : base(message)
    {
        StatusCode = statusCode;
    }

    public WebApiException(string message, HttpStatusCode statusCode, Exception? innerException) : base(message, innerException)
    {
        StatusCode = statusCode;
    }
}
