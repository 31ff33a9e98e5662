/*
 * Launch options for the game. The switch properties carry the RunArgument marker, and NoMovies is
 * on by default. The two nullable patch choices and the free-form extra text carry no marker.
 */
using System;

namespace GarnoTec.ClientCore.Models;

public sealed class SoulstormRunOptions
{
    [RunArgument]
    public bool Dev { get; set; }

    [RunArgument]
    public bool DebugWindow { get; set; }

    [RunArgument]
    public bool NoAi { get; set; }

    [RunArgument]
    public bool Window { get; set; }

    [RunArgument]
    public bool NoPrecacheModels { get; set; }

    [RunArgument]
    public bool NoMovies { get; set; } = true;

    [RunArgument]
    public bool ForceActive { get; set; }

    [RunArgument]
    public bool ForceHighpoly { get; set; }

    public bool? LaaPatch { get; set; }
    public bool? CoreCountLimiterPatch { get; set; }

    public string ExtraOptionsText { get; set; } = "";

    /// <summary>
    /// Has no members; its presence alone tags a property as a run argument.
    /// </summary>
    public class RunArgumentAttribute : Attribute
    {
    }
}
