/*
 * Checks an installed mod's files against its content description by draining the validator's
 * stream of invalid files, without deleting any. Verify reports whether any file is missing or has
 * a mismatched hash, while VerifyWithCount returns how many listed files were not reported. Each
 * call passes a fresh ModInstallerContext.
 */
using Communication;
using GarnoTec.ClientCore.Models;

namespace GarnoTec.ClientCore.Mods;

public record ModVerificationInfo(bool HasMissingFiles, bool HasInvalidFiles)
{
    public bool IsValid => HasMissingFiles == false && HasInvalidFiles == false;
}

public class ModificationVerifier
{
    private readonly ModificationValidator _modValidator;
    public ModificationVerifier(ModificationValidator modValidator)
    {
        _modValidator = modValidator;
    }
    public async ValueTask<ModVerificationInfo> Verify(string installDir, ModContent? modContent, bool checkHash)
    {
        var hasMissingFiles = false;
        var hasInvalidHashFiles = false;

        await foreach (InvalidFileModel invalidFileModel in _modValidator.GetInvalidFilesAsync(new ModInstallerContext(), modContent, installDir, checkHash, deleteInvalid: false))
        {
            // When checkHash is false, no hash mismatch can be reported, so a single missing file
            // is enough to stop early.
            hasMissingFiles |= invalidFileModel.IsMissing;
            hasInvalidHashFiles |= invalidFileModel.HasInvalidHash;

            // Stop checking if we already know both are invalid.
            if ((hasInvalidHashFiles || !checkHash) && hasMissingFiles)
                return new(hasMissingFiles, hasInvalidHashFiles);
        }

        return new(hasMissingFiles, hasInvalidHashFiles);
    }


    public async ValueTask<int> VerifyWithCount(string installDir, ModContent? modContent, bool checkHash)
    {
        var validFilesCount = modContent.Files.Count;

        await foreach (InvalidFileModel item in _modValidator.GetInvalidFilesAsync(new ModInstallerContext(), modContent, installDir, checkHash, deleteInvalid: false))
        {
            // The validator writes at most one entry per file, so 10 listed files with 2 reported
            // give 8.
            validFilesCount--;
        }

        return validFilesCount;
    }
}
