#pragma warning disable CS8618

using System.Text.Json;
using System.Text.Json.Serialization;

namespace GarnoTec.ClientCore.Models;

[JsonSerializable(typeof(GarnotecGameSettings))]
[JsonSourceGenerationOptions(WriteIndented = true)]
public sealed partial class GarnotecGameSettingsJsonContext : JsonSerializerContext
{
 
}
