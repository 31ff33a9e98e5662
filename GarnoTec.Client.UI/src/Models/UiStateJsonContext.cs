using System.Text.Json.Serialization;

namespace GarnoTec.Client.UI.Models;

[JsonSerializable(typeof(UiState))]
public partial class UiStateJsonContext : JsonSerializerContext;
