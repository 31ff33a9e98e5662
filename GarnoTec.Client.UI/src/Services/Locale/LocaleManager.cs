/*
 * Hands out localized texts backed by the resource service. Plain lookups share one cached
 * instance per key, so UpdateAll can tell each of them to refresh. Formatted lookups get a fresh
 * instance that is not cached.
 */
using GarnoTec.ClientCore.Interfaces;
using Serilog;
using System.Collections.Concurrent;

namespace GarnoTec.Client.UI.Services.Locale;

public sealed class LocaleManager
{
    private readonly IResourceService _resourceService;
    private readonly ConcurrentDictionary<string, LocalizedText> _localizedTexts = new();

    public LocaleManager(IResourceService resourceService)
    {
        _resourceService = resourceService;
    }

    internal LocalizedText this[string key, params object[] formatArgs] => GetLocalizedText(key, formatArgs);
    internal LocalizedText GetLocalizedText(string key, params object[] formatArgs)
    {
        // Formatted texts skip the cache, so each call builds a new instance and UpdateAll never
        // reaches it.
        if (formatArgs.Length > 0)
            return new LocalizedText(_resourceService, key, formatArgs);

        return _localizedTexts.GetOrAdd(key, x =>
        {
            var newText = new LocalizedText(_resourceService, x);
            Log.Debug("Text[{localizedTextsCount}] = {key} = {newText}", _localizedTexts.Count, x, newText);
            return newText;
        });
    }

    internal static DummyLocalizedText GetDummyLocalizedText(string text)
        => new(text);

    internal string GetResourceString(string key) => _resourceService.GetString(key);

    internal void UpdateAll()
    {
        foreach (var (_, value) in _localizedTexts)
            value.NotifyOnUpdate();
    }

    /// <summary>
    /// Removes the key from the cache and returns null if it was not there; the next lookup of that
    /// key builds a new instance.
    /// </summary>
    public LocalizedText? Pop(string key)
    {
        _localizedTexts.TryRemove(key, out var value);
        return value;
    }
}
