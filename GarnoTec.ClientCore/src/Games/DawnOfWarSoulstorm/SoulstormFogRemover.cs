/*
 * Toggles fog in a running Soulstorm process by patching two code sites and one constant in its
 * memory, for two known address layouts at once. SetFogStatus prepares the shared process cache,
 * tries the disable or enable patch set at both address triples, and stores the result in the
 * cache's FogDisabled so the polling service stops retrying. Each site is checked before writing,
 * so a triple that doesn't match the loaded executable is left untouched.
 */
using System.Diagnostics;
using GarnoTec.ClientCore.WinApi;
using Serilog;

namespace GarnoTec.ClientCore.Games.DawnOfWarSoulstorm;

public static class SoulstormFogRemover
{
    private static readonly byte[] s_nop6 = new byte[] { 0x90 /* NOP */, 0x90, 0x90, 0x90, 0x90, 0x90 };
    private static readonly byte[] s_float512 = new byte[] { 0x00, 0x00, 0x00, 0x44 };
    private static readonly byte[] s_float96 = new byte[] { 0x00, 0x00, 0xC0, 0x42 };
    private static readonly byte[] s_fldFog = new byte[] { 0xD9, 0x81, 0x60, 0x0C, 0x00, 0x00 };
    private static readonly byte[] s_fstpMapSkyDistance = new byte[] { 0xD9, 0x9B, 0x70, 0x0C, 0x00, 0x00 };
    private static readonly SoulstormProcessCacheStorageService s_soulstormProcessCacheStorageService = SoulstormProcessCacheStorageService.Instance;
    private const int FogAddress12 = 0x745570;
    private const int Float512Address12 = 0x863B18;
    private const int MapSkyDistanceAddress12 = 0x7470CA;
    private const int FogAddressSteam = 0x8282F0;
    private const int Float512AddressSteam = 0xAF54C8;
    private const int MapSkyDistanceAddressSteam = 0x82A33A;

    public static void SetFogStatus(Process process, bool disableFog)
	{
		s_soulstormProcessCacheStorageService.EnsureProcessCache(process);
		if (!s_soulstormProcessCacheStorageService.AllFieldsProperlyInitialized())
			return;
		
        var pHandle = s_soulstormProcessCacheStorageService.OpenProcessHandle;
        bool success = false;
        if (disableFog)
        {
            // Only one layout is expected to match the running executable, so the results are
            // ORed: success means at least one triple is fully in the target state.
            success |= DisableFog(pHandle, FogAddress12, Float512Address12, MapSkyDistanceAddress12);
            success |= DisableFog(pHandle, FogAddressSteam, Float512AddressSteam, MapSkyDistanceAddressSteam);
        }
        else
        {
            success |= EnableFog(pHandle, FogAddress12, Float512Address12, MapSkyDistanceAddress12);
            success |= EnableFog(pHandle, FogAddressSteam, Float512AddressSteam, MapSkyDistanceAddressSteam);
        }

        if (success)
        {
            // Left unchanged on failure, so the next poll tries again.
            s_soulstormProcessCacheStorageService.FogDisabled = disableFog;
            return;
        }

        Log.Warning("Failed to set fog status");
    }


    private static bool DisableFog(IntPtr pHandle, int fogAddress, int float512Address, int mapSkyDistanceAddress)
    {
        // The non-short-circuiting & makes all three sites get attempted even if one fails; the
        // result is true only if each one ends up in the target state.
        return CheckToggleMemory(fogAddress, s_fldFog, s_nop6, pHandle)
               & CheckToggleMemory(float512Address, s_float96, s_float512, pHandle)
               & CheckToggleMemory(mapSkyDistanceAddress, s_fstpMapSkyDistance, s_nop6, pHandle);

    }

    private static bool EnableFog(IntPtr pHandle, int fogAddress, int float512Address, int mapSkyDistanceAddress)
    {
        return CheckToggleMemory(fogAddress, s_nop6, s_fldFog, pHandle)
               & CheckToggleMemory(float512Address, s_float512, s_float96, pHandle)
               & CheckToggleMemory(mapSkyDistanceAddress, s_nop6, s_fstpMapSkyDistance, pHandle);
    }

    /// <summary>
    /// Writes setVal only when the bytes at addr equal checkVal; otherwise returns true if they
    /// already equal setVal, so repeating a toggle succeeds while a mismatched layout fails. setVal
    /// must be as long as checkVal for that comparison to match.
    /// </summary>
    private static bool CheckToggleMemory(int addr, IReadOnlyCollection<byte> checkVal, byte[] setVal, IntPtr pHandle)
    {
        byte[] buffer = new byte[checkVal.Count];
        bool result = Externs.ReadProcessMemory(pHandle, addr, buffer, buffer.Length, out int bytesRead);
        if (result && bytesRead == buffer.Length && buffer.SequenceEqual(checkVal))
        {
            // 0x40 is PAGE_EXECUTE_READWRITE, needed to write into code pages; the old protection
            // is put back right after.
            Externs.VirtualProtectEx(pHandle, addr, setVal.Length, 0x40, out int oldProtect);
            result = Externs.WriteProcessMemory(pHandle, addr, setVal, setVal.Length, out int bytesWritten);
            Externs.VirtualProtectEx(pHandle, addr, setVal.Length, oldProtect, out int _);
            return result;
        }

        return setVal.SequenceEqual(buffer);
    }
}
