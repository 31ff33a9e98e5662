/*
 * An exception type with no members of its own, only Exception's defaults.
 */
namespace GarnoTec.ClientCore.Exceptions;

public class PatchCantBeRemovedException : Exception
{
}
