/*
 * Carries a count of files to download as a public mutable field.
 */
namespace GarnoTec.ClientCore.Models;

public class ModInstallerContext
{
    public int FilesToDownload;
}
