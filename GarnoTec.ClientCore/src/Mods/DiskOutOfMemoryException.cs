/*
 * Exception that carries the name of the disk it concerns.
 */
using System;

namespace GarnoTec.ClientCore.Mods;

public class DiskOutOfMemoryException : Exception
{
    public string Disk { get; }

    public DiskOutOfMemoryException(string disk)
    {
        Disk = disk;
    }
}
