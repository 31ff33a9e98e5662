namespace GarnoTec.Client.UI.Models.Messages;

/// <summary>
/// Sent when the current game folder (Options.CurrentDir) changes.
/// </summary>
public sealed record PathChangedMessage;
