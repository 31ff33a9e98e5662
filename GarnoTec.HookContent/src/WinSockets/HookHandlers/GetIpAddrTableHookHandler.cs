/*
 * Answers GetIpAddrTable with a made-up table of two rows that both carry the client's virtual IP.
 * The IP comes from the VLAN server connection status or, while that is still null, is derived
 * from the configured account id. PreHook polls for that address for about 1.5 seconds, sleeping 1
 * ms between tries, and returns an empty Optional if none appears.
 */
using System.Diagnostics;
using GarnoTec.Api.VLANServer;
using GarnoTec.Client.ClientHookCommon.Models;
using GarnoTec.HookContent.WinSockets.HookHandlerInterfaces;
using GarnoTec.HookContent.WinSockets.Models;
using Communication;
using Serilog;

namespace GarnoTec.HookContent.WinSockets.HookHandlers;

internal class GetIpAddrTableHookHandler : IGetIpAddrTableHookHandler
{
    private readonly VlanServerConnectionStatus _vlanServerConnectionStatus;
    private readonly HookConfig _hookConfig;

    public bool Enabled { get; } = true;
    
    public GetIpAddrTableHookHandler(VlanServerConnectionStatus vlanServerConnectionStatus, HookConfig hookConfig)
    {
        _vlanServerConnectionStatus = vlanServerConnectionStatus;
        _hookConfig = hookConfig;
    }

    public unsafe Optional<int> PreHook(GetIpAddrTableArgs args)
    {
        Stopwatch sw = Stopwatch.StartNew();
        // The address is read again on each pass because the shared connection status can gain a
        // VirtualIp while this loop waits.
        while (true)
        {
            var virtualIp = _vlanServerConnectionStatus.VirtualIp;
            if(virtualIp == null)
                if(_hookConfig.AccountId != null)
                    virtualIp = VirtualIpConverter.FromAccountId(_hookConfig.AccountId.Value);
            
            if (virtualIp != null)
            {
                // When the caller's buffer is under 100 bytes, the needed size is written back and
                // error 122 returned, so the caller can retry with a larger buffer; 100 bytes is
                // taken as enough for both rows.
                if (*args.size < 100)
                {
                    *args.size = 100;
                    return 122; //ERROR_INSUFFICIENT_BUFFER
                }

                var ipAddrTable = args.IpAddrTable;
                // Both rows reuse the same address and differ only in Index, 1 and 2.
                ipAddrTable->numEntries = 2;
                ipAddrTable->firstEntry = new MIB_IPADDRROW()
                {
                    Addr = virtualIp.Value,
                    Index = 1,
                    Mask = 65535U,
                    BCastAddr = 1U,
                    ReasmSize = 65535,
                    unused = 0,
                    Type = 1
                };
                ipAddrTable->secondEntry = new MIB_IPADDRROW()
                {
                    Addr = virtualIp.Value,
                    Index = 2,
                    Mask = 65535U,
                    BCastAddr = 1U,
                    ReasmSize = 65535,
                    unused = 0,
                    Type = 1
                };
                return 0;
            }
                
            if (sw.Elapsed.TotalSeconds > 1.5)
            {
                return Optional<int>.Empty;
            }
            Thread.Sleep(1);
        }
    }

    public Optional<int> PostHook(GetIpAddrTableArgs args, int result)
    {
        return Optional<int>.Empty;
    }
}
