/*
 * Builds a raw hardware identifier from WMI data about the processor, computer product, disk
 * drives and BIOS. One ManagementObjectSearcher is created lazily and reused: each Get* method
 * replaces its Query and enumerates the results, so the calls run one after another. Properties
 * are read one by one and appended without separators. A property that is missing or fails to read
 * adds nothing instead of failing the whole identifier.
 */
using GarnoTec.ClientCore.Models;
using System;
using System.Management;
using System.Linq;
using System.Text;
using System.Collections.Generic;

namespace GarnoTec.ClientCore.Services;

public class SystemManagementHwidProvider : IHwidProvider
{
    /// <summary>
    /// Shared by all four queries; each method overwrites Query before calling Get, so the methods
    /// must not overlap.
    /// </summary>
    private ManagementObjectSearcher? _objectSearcher;

    public RawHwid GenerateHwid()
    {
        // The Get* methods use the null-forgiving operator and rely on this line having run first.
        _objectSearcher ??= new ManagementObjectSearcher();
        return new RawHwid
        {
            CpuIdentifier = GetCpuIdentifier(),
            ProductIdentifier = GetSystemProductIdentifier(),
            HddIdentifier = GetHddIdentifier(),
            BiosIdentifier = GetBiosIdentifier()
        };
    }

    private string GetCpuIdentifier()
    {
        _objectSearcher!.Query = new ObjectQuery("SELECT Caption, MaxClockSpeed, Name, ProcessorId, Revision, UniqueId FROM Win32_Processor");
        using ManagementObjectCollection queryCollection = _objectSearcher.Get();

        StringBuilder stringBuilder = new();
        // With several processors, their values are appended one after another into a single
        // string.
        foreach (ManagementBaseObject managementObject in queryCollection)
        {
            // Disposes each WMI object once its properties have been read.
            using var disposedAfterRead = managementObject;
            // Each read has its own try, so one failing property does not drop the others. The
            // order matches WmicConsoleHwidProvider, and changing it changes the identifier.
            try { stringBuilder.Append(managementObject["Name"]?.ToString() ?? ""); } catch { }
            try { stringBuilder.Append(managementObject["ProcessorId"]?.ToString() ?? ""); } catch { }
            try { stringBuilder.Append(managementObject["UniqueId"]?.ToString() ?? ""); } catch { }
            try { stringBuilder.Append(managementObject["Revision"]?.ToString() ?? ""); } catch { }
            try { stringBuilder.Append(managementObject["Caption"]?.ToString() ?? ""); } catch { }
        }
        return stringBuilder.ToString();
    }

    private string GetSystemProductIdentifier()
    {
        // The field order Name, UUID, Vendor, IdentifyingNumber is part of the identifier value.
        _objectSearcher!.Query = new ObjectQuery("SELECT IdentifyingNumber, Name, UUID, Vendor FROM Win32_ComputerSystemProduct");
        using ManagementObjectCollection queryCollection = _objectSearcher.Get();

        StringBuilder stringBuilder = new();
        foreach (ManagementBaseObject managementObject in queryCollection)
        {
            using var disposedAfterRead = managementObject;
            try { stringBuilder.Append(managementObject["Name"]?.ToString() ?? ""); } catch { }
            try { stringBuilder.Append(managementObject["UUID"]?.ToString() ?? ""); } catch { }
            try { stringBuilder.Append(managementObject["Vendor"]?.ToString() ?? ""); } catch { }
            try { stringBuilder.Append(managementObject["IdentifyingNumber"]?.ToString() ?? ""); } catch { }
        }
        return stringBuilder.ToString();
    }

    private string[] GetHddIdentifier()
    {
        _objectSearcher!.Query = new ObjectQuery("SELECT Caption, FirmwareRevision, Model, SerialNumber, Signature, Size FROM Win32_DiskDrive");
        using ManagementObjectCollection queryCollection = _objectSearcher.Get();

        // Unlike the other parts, each drive yields its own string, giving one entry per disk.
        var result = new List<string>();
        foreach (ManagementBaseObject managementObject in queryCollection)
        {
            using var disposedAfterRead = managementObject;
            StringBuilder stringBuilder = new();
            try { stringBuilder.Append(managementObject["Model"]?.ToString() ?? ""); } catch { }
            try { stringBuilder.Append(managementObject["SerialNumber"]?.ToString() ?? ""); } catch { }
            try { stringBuilder.Append(managementObject["Caption"]?.ToString() ?? ""); } catch { }
            try { stringBuilder.Append(managementObject["Size"]?.ToString() ?? ""); } catch { }
            try { stringBuilder.Append(managementObject["Signature"]?.ToString() ?? ""); } catch { }
            result.Add(stringBuilder.ToString());
        }
        return result.ToArray();
    }

    private string GetBiosIdentifier()
    {
        _objectSearcher!.Query = new ObjectQuery("SELECT BiosCharacteristics, Caption, IdentificationCode, ReleaseDate, SerialNumber, SMBIOSBIOSVersion, Version FROM Win32_BIOS");
        using ManagementObjectCollection queryCollection = _objectSearcher.Get();

        StringBuilder stringBuilder = new();
        foreach (ManagementBaseObject managementObject in queryCollection)
        {
            using var disposedAfterRead = managementObject;
            // Characteristic codes are appended without separators, for example {3, 4, 7} gives
            // "347". A null or non-array value makes the cast or the loop throw, and it is then
            // skipped.
            try { foreach (var c in (ushort[])managementObject["BiosCharacteristics"]) stringBuilder.Append(c.ToString()); } catch { }
            try { stringBuilder.Append(managementObject["SMBIOSBIOSVersion"]?.ToString() ?? ""); } catch { }
            try { stringBuilder.Append(managementObject["SerialNumber"]?.ToString() ?? ""); } catch { }
            try { stringBuilder.Append(managementObject["ReleaseDate"]?.ToString() ?? ""); } catch { }
            try { stringBuilder.Append(managementObject["Version"]?.ToString() ?? ""); } catch { }
            try { stringBuilder.Append(managementObject["IdentificationCode"]?.ToString() ?? ""); } catch { }
            try { stringBuilder.Append(managementObject["Caption"]?.ToString() ?? ""); } catch { }
        }
        // Several BIOS entries, if returned, are concatenated in enumeration order.
        return stringBuilder.ToString();
    }
}
