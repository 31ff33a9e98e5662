/*
 * Pairs a mod file entry with missing and wrong-hash flags.
 */
using System.Collections.Generic;
using static Communication.ModContent;

namespace GarnoTec.ClientCore.Models;

public sealed record InvalidFileModel(KeyValuePair<string, FileDescription> File, bool IsMissing, bool HasInvalidHash);
