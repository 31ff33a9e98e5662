/*
 * Request carrying an optional hardware id and an optional token.
 */
namespace Communication;

public class EnsureLoginTokenRequest
{
    public HWID? Hwid { get; set; }
    public byte[]? Token { get; set; } 
}
