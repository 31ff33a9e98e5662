/*
 * The two themes; App maps SimpleDark to dark and everything else to light.
 */
namespace GarnoTec.ClientCore.Enums;

public enum AppThemes
{
    SimpleLight,
    SimpleDark,
}
