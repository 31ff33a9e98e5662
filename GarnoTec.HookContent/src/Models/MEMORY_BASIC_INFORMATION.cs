namespace GarnoTec.HookContent.Models;

/// <summary>
/// What kernel32's VirtualQuery tells about a memory region.
/// </summary>
public struct MEMORY_BASIC_INFORMATION
{
    public nuint BaseAddress, AllocationBase;
    public uint AllocationProtect;
    public nuint RegionSize;
    public uint State, Protect, Type;
}
