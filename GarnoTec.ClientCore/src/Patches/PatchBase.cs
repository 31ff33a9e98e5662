/*
 * Common shape of an optional game patch: an identifier, an applied flag kept by subclasses, and
 * async verify, apply and remove operations.
 */
using System.Threading.Tasks;

namespace GarnoTec.ClientCore.Patches;

public abstract class PatchBase
{
    public readonly string Identifier;

    public bool IsApplied { get; protected set; }
    public abstract bool CanBeRemoved { get; }

    public abstract Task<bool> Verify();
    public abstract Task Apply();
    public abstract Task Remove();

    public PatchBase(string identifier)
    {
        Identifier = identifier;
    }
}
