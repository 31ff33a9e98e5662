namespace GarnoTec.HookContent.Games.DawnOfWarSoulstorm.Overlay.HookedObjects;

/// <summary>
/// A widget of the game's user interface. Its text is the zero-terminated UTF-16 string the game
/// keeps at TextPtr; RootWidget is the top of the tree.
/// </summary>
public unsafe class Widget
{
    public static Widget RootWidget { get; set; }

    public string Name { get; init; }

    public char* TextPtr { get; init; }

    public string? Text => TextPtr == null ? null : new string(TextPtr);

    public List<Widget> Children { get; init; } = new();
}
