namespace GarnoTec.HookContent.WinSockets.Models;

/// <summary>
/// A hook handler's answer: Empty lets the call go on, a value becomes the call's result.
/// </summary>
public readonly struct Optional<T>
{
    public static Optional<T> Empty => default;

    public bool HasValue { get; }
    public T Value { get; }

    private Optional(T value)
    {
        Value = value;
        HasValue = true;
    }

    public static implicit operator Optional<T>(T value) => new(value);
}
