/*
 * Builds the same raw hardware identifier parts by running the wmic command-line tool and parsing
 * its CSV output. RunAndParseWmic turns the output into one dictionary per row, keyed by the
 * requested columns. Each Get* method concatenates the columns in a fixed order and uses only the
 * first row, except for disk drives, which give one string each.
 */
using GarnoTec.ClientCore.Models;
using System;
using System.Diagnostics;
using System.Linq;
using System.Collections.Generic;

namespace GarnoTec.ClientCore.Services;

public class WmicConsoleHwidProvider : IHwidProvider
{
    public RawHwid GenerateHwid()
    {
        return new RawHwid
        {
            CpuIdentifier = GetCpuIdentifier(),
            ProductIdentifier = GetSystemProductIdentifier(),
            HddIdentifier = GetHddIdentifier(),
            BiosIdentifier = GetBiosIdentifier()
        };
    }

    private Dictionary<string, string>[] RunAndParseWmic(string wmiClass, params string[] columns)
    {
        using var wmic = Process.Start(new ProcessStartInfo
        {
            FileName = "wmic",
            Arguments = $"path {wmiClass} get {string.Join(",", columns)} /format:csv",
            RedirectStandardOutput = true,
        });
        // Splitting on both CR and LF with empty entries removed yields the header line followed
        // by one line per record.
        var sResult = wmic.StandardOutput.ReadToEnd().Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

        var columnHeaders = sResult[0].Split(',');
        // Columns are located by header name, so the order wmic prints them in does not matter.
        var columnsIndexes = columns.ToDictionary(x => x, x => Array.IndexOf(columnHeaders, x));

        var recordList = new List<Dictionary<string, string>>();
        foreach (var s in sResult.Skip(1))
        {
            var values = s.Split(',');
            recordList.Add(columns.ToDictionary(x => x, x => values[columnsIndexes[x]]));
        }
        return recordList.ToArray();
    }


    private string GetCpuIdentifier()
    {
        var columns = new[] { "Name", "ProcessorId", "UniqueId", "Revision", "Caption" };
        var wmiRecords = RunAndParseWmic("Win32_Processor", columns);

        // Only the first row is used, and its values are joined with no separator in column order.
        return string.Concat(columns.Select(x => wmiRecords[0][x]));
    }

    private string GetSystemProductIdentifier()
    {
        var columns = new[] { "Name", "UUID", "Vendor", "IdentifyingNumber" };
        var wmiRecords = RunAndParseWmic("Win32_ComputerSystemProduct", columns);

        return string.Concat(columns.Select(x => wmiRecords[0][x]));
    }

    private string[] GetHddIdentifier()
    {
        var columns = new[] { "Model", "SerialNumber", "Caption", "Size", "Signature" };
        var wmiRecords = RunAndParseWmic("Win32_DiskDrive", columns);

        return wmiRecords.Select(wmiRecord => string.Concat(columns.Select(x => wmiRecord[x]))).ToArray();
    }

    private string GetBiosIdentifier()
    {
        var columns = new[] { "BiosCharacteristics", "SMBIOSBIOSVersion", "SerialNumber", "ReleaseDate", "Version", "IdentificationCode", "Caption" };
        var wmiRecords = RunAndParseWmic("Win32_BIOS", columns);

        //the value may come as "{31, 33}" instead of "31,33",
        //so every non-digit character is treated as a separator
        var characteristicsResult = wmiRecords[0]["BiosCharacteristics"];
        var sepChars = characteristicsResult.Where(x => !char.IsDigit(x)).Distinct().ToArray();

        // For example, "{31, 33}" gives the separators '{', ',', ' ' and '}' and the numbers 31
        // and 33, written as "3133"; int.Parse also drops leading zeros. With no separators, Split
        // falls back to whitespace, so "31" stays one entry.
        return string.Concat(string.Concat(characteristicsResult.Split(sepChars, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Select(int.Parse))
            + string.Concat(columns.Except(new[] { "BiosCharacteristics" }).Select(x => wmiRecords[0][x])));
    }
}
