namespace GarnoTec.HookContent.Models;

/// <summary>
/// A chain of offsets from a module's base address to a value in game memory.
/// </summary>
public class PointerPathModel
{
    public string ModuleName { get; set; }
    public int[] Path { get; set; }
}
