namespace GarnoTec.Client.UI.Models;

/// <summary>
/// Declaration order is the list order: open rooms, the separator, then games in progress.
/// </summary>
public enum GameModelType { Room, Separator, InProgress }
