/*
 * Every 15 seconds, finds the first running Soulstorm process and, when the fog state stored in
 * the shared process cache differs from the DisableFog option, asks SoulstormFogRemover to apply
 * the option. The stored state changes only on success, so failed attempts are retried on later
 * passes.
 */
using GarnoTec.ClientCore.Games.DawnOfWarSoulstorm;
using GarnoTec.ClientCore.Services;
using Serilog;

namespace GarnoTec.ClientCore.HostedServices;

public class SoulstormFogRemoverHostedService : IHostedService
{
	private readonly ProcessQueryCacheService _processQueryCacheService = ProcessQueryCacheService.Instance;
	private readonly SoulstormProcessCacheStorageService _soulstormProcessCacheStorageService = SoulstormProcessCacheStorageService.Instance;
	private const int UpdateFogSettingsLoopMs = 15_000;

	public async Task StartAsync(CancellationToken cancellationToken)
	{
		// The loop is started without being awaited and without the cancellation token, and it
		// runs for the life of the process.
		_ = Task.Run(UpdateFogSettingsLoop);
	}

	public async Task StopAsync(CancellationToken cancellationToken)
	{
	}

	private async Task UpdateFogSettingsLoop()
	{
		while (true)
		{
			try
			{
				var process = _processQueryCacheService
					.GetProcesses("Soulstorm", UpdateFogSettingsLoopMs)
					.FirstOrDefault();
				if (process != null)
				{
					_soulstormProcessCacheStorageService.EnsureProcessCache(process);
					if (_soulstormProcessCacheStorageService.FogDisabled != Options.DisableFog)
						SoulstormFogRemover.SetFogStatus(process, Options.DisableFog);
				}
			}
			catch (Exception e)
			{
				// Errors are logged, and the loop continues after the usual delay.
				Log.Error(e, "Error while setting fog status");
			}

			await Task.Delay(UpdateFogSettingsLoopMs);
		}
	}
}
