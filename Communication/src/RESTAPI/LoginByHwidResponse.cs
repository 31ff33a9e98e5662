/*
 * Login result: an optional token and the account id.
 */
namespace Communication.RESTAPI;

public class LoginByHwidResponse
{
    public byte[]? Token { get; set; }
    public int AccountId { get; set; }
}
