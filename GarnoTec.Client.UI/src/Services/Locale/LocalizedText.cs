/*
 * Looks up text by key from a resource service, optionally formats it with arguments, and caches
 * the result until NotifyOnUpdate or SetFormatArgs marks it stale. Both of those raise a change
 * event for Value so bindings read it again. Equality and hashing use the current resolved text.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using GarnoTec.ClientCore.Interfaces;

namespace GarnoTec.Client.UI.Services.Locale;

public sealed class LocalizedText : ObservableObject, IEquatable<LocalizedText>, ILocalizedText
{
	private readonly IResourceService _resourceService;
	public string Key { get; }
	public string Value => GetValue();

	private string? _rawText;
	private string? _value;
	private object[] _args;
	private bool _argsChanged;
	/// <summary>
	/// Starts true so the first read of Value loads the raw text.
	/// </summary>
	private bool _valueChanged = true;

	public LocalizedText(IResourceService resourceService, string key, params object[] args)
	{
		_resourceService = resourceService;
		Key = key;
		_args = args;
	}

	public void SetFormatArgs(params object[] args)
	{
		_args = args;
		_argsChanged = true;
		OnPropertyChanged(nameof(Value));
	}
	
	public void NotifyOnUpdate()
	{
		_valueChanged = true;
		OnPropertyChanged(nameof(Value));
	}

	#region EqualityOverriding
	
	public override bool Equals(object? obj) => Equals(obj as LocalizedText);

	public bool Equals(LocalizedText other)
	{
		if (other is null)
			return false;

		if (ReferenceEquals(this, other))
			return true;
		// Compares resolved text, so texts with different keys but the same wording are equal. The
		// hash also follows Value and changes after a reload or new arguments.
		return Value == other.Value;
	}

	public override string ToString() => Value;
	public override int GetHashCode() => HashCode.Combine(Value);

	/// <summary>
	/// The static object.Equals handles null on either side before calling the override.
	/// </summary>
	public static bool operator ==(LocalizedText left, LocalizedText right) => Equals(left, right);
	public static bool operator !=(LocalizedText left, LocalizedText right) => !Equals(left, right);
	#endregion

	/// <summary>
	/// Reloads the raw text only after NotifyOnUpdate, and reformats only when arguments changed or
	/// the text was reloaded. Otherwise it returns the cached string.
	/// </summary>
	private string GetValue()
	{
		if (!_valueChanged && !_argsChanged)
			return _value!;
		
		if (_valueChanged)
		{
			_rawText = _resourceService.GetString(Key);
			_valueChanged = false;
			if (_rawText is null)
				return _value = Key;
		}
		
		// A key without a resource shows the key itself, also once format arguments are set.
		if (_args.Length == 0 || _rawText is null)
			return _value = _rawText ?? Key;

		_value = string.Format(_rawText!, _args);
		_argsChanged = false;

		return _value;
	}
}
