/*
 * Creates a raw hardware identifier through one GenerateHwid call.
 */
using GarnoTec.ClientCore.Models;

namespace GarnoTec.ClientCore.Services;

public interface IHwidProvider
{
    RawHwid GenerateHwid();
}
