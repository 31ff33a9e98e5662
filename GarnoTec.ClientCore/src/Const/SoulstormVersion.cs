namespace GarnoTec.ClientCore.Const;

/// <summary>
/// 1.2 is the retail build; 1.3 the Steam build.
/// </summary>
public enum SoulstormVersion
{
    _1_2,
    _1_3,
}
