/*
 * Stores UI preferences as JSON at a configured path, using source-generated serializer metadata:
 * whether the players panel is open, and three game-filter toggles. The first access to Instance
 * loads from disk, and Save writes the current values back. Both Load and Save log errors instead
 * of throwing.
 */
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;
using GarnoTec.ClientCore;
using Serilog;

namespace GarnoTec.Client.UI.Models;

public sealed class UiState
{
    private static UiState? s_instance;

    /// <summary>
    /// Only the first access loads, and later reads reuse the cached object.
    /// </summary>
    public static UiState Instance => s_instance ??= Load();

    public bool PlayersOpened { get; set; }
    public OpenedGamesFilterOptions OpenedGamesFilterOptions { get; set; } = new();

    public void Save()
    {
        try
        {
            JsonTypeInfo<UiState> typeInfo = UiStateJsonContext.Default.UiState;
            string text = JsonSerializer.Serialize(this, typeInfo);

            File.WriteAllText(Config.UiStatePath, text);
        }
        catch (Exception e)
        {
            Log.Error(e, "Error while saving ui state");
        }
    }

    public static UiState Load()
    {
        try
        {
            // A missing file yields defaults. Calling Load directly also replaces the shared
            // instance.
            s_instance = File.Exists(Config.UiStatePath) ? JsonSerializer.Deserialize(File.ReadAllText(Config.UiStatePath), UiStateJsonContext.Default.UiState) : new UiState();
        }
        catch (Exception e)
        {
            Log.Error(e, "Error while loading ui state");
            // On any read or parse error, defaults are used so the UI can still start.
            s_instance = new UiState();
        }

        return s_instance!;
    }
}

public sealed class OpenedGamesFilterOptions
{
    public bool ByOpenedGames { get; set; }
    public bool ByMod { get; set; }
    public bool ByVersion { get; set; }
}
