using GarnoTec.Client.UI.Services.Locale;

namespace GarnoTec.Client.UI.Models;

/// <summary>
/// Higher values sort first in the notification list.
/// </summary>
public enum InfoTaskPriority { Info, Error }

/// <summary>
/// A notice for the notification panel: shown for ShowMs milliseconds, OnClick runs on a click.
/// </summary>
public sealed record InfoTask(LocalizedText Title, LocalizedText Message, InfoTaskPriority Priority, int ShowMs, Action OnClick)
{
    public static InfoTask Info(LocalizedText title, LocalizedText message = null, int ShowMs = 3000, Action OnClick = null)
        => new(title, message, InfoTaskPriority.Info, ShowMs, OnClick);

    public static InfoTask Error(LocalizedText title, LocalizedText message = null, int ShowMs = 5000, Action OnClick = null)
        => new(title, message, InfoTaskPriority.Error, ShowMs, OnClick);
}
