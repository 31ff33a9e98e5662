namespace GarnoTec.Client.UI.Models.Enums;

/// <summary>
/// The names are matched by the map card's style selectors.
/// </summary>
public enum MapState { NotInstalled, Installed, NotUpdated, InProcess }
