using GarnoTec.Api.Server;
using Serilog;

namespace GarnoTec.ClientCore.Services;

/// <summary>
/// Signs this machine in by its hardware id. Token and AccountId stay null until the server has
/// answered; a failed attempt is tried again.
/// </summary>
public class AuthorizationService
{
    private static readonly TimeSpan s_retryDelay = TimeSpan.FromSeconds(5);

    private readonly IHwidProvider _hwidProvider;
    private readonly ServerHttpClient _serverHttpClient;

    public AuthorizationService(IHwidProvider hwidProvider, ServerHttpClient serverHttpClient)
    {
        _hwidProvider = hwidProvider;
        _serverHttpClient = serverHttpClient;
        _ = Task.Run(LoginLoop);
    }

    public byte[] Token { get; private set; }
    public int? AccountId { get; private set; }

    private async Task LoginLoop()
    {
        while (true)
        {
            try
            {
                var response = await _serverHttpClient.LoginByHwid(_hwidProvider.GenerateHwid().ToHWID());
                AccountId = response.AccountId;
                Token = response.Token;
                Log.Information("Signed in as account {AccountId}", AccountId);
                return;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Sign-in by hardware id failed");
            }
            await Task.Delay(s_retryDelay);
        }
    }
}
