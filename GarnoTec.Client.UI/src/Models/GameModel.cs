/*
 * Represents one row of the game list: an open room, a game in progress or a separator. Each row
 * holds fixed display strings and a game time that can be changed. Rows sort first by Type, then
 * by game time when either row has one, and otherwise by status text. Equality and hashing use
 * mode, name, map and the status object. CheckQueried filters rows by search words and always
 * keeps separators.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using GarnoTec.Client.UI.Models.SearchQueries;
using GarnoTec.Client.UI.Services.Locale;
using GarnoTec.ClientCore.Util.Searcher;

namespace GarnoTec.Client.UI.Models;

public class GameModel : ObservableObject, IEquatable<GameModel>, IComparable<GameModel>, ISearchable<WordsSearchQuery<GameModel>>
{
	/// <summary>
	/// Shared separator instance; CheckQueried keeps it for any query because of its Type.
	/// </summary>
	public static readonly GameModel Empty = new GameModel("", "", false, "", LocaleManager.GetDummyLocalizedText(""), GameModelType.Separator);
	
	public string GameMode { get; }
	public string GameName { get; }
	public bool HasPassword { get; }
	public string MapName { get; }
	public string Mod { get; }
	public string ModVersion { get; }
	public ILocalizedText GameProcessStatus { get; }
	public GameModelType Type { get; }
	public int? GameTime { get; set; }
	
	public string ModAndVersion { get; }

	public GameModel(string gameMode, string gameName, bool hasPassword, string mapName, 
		ILocalizedText gameProcessStatus, GameModelType gameType, 
		string mod = "", string modVersion = "", int? gameTime = null)
	{
		GameMode = gameMode;
		GameName = gameName;
		HasPassword = hasPassword;
		MapName = mapName;
		Mod = mod;
		ModVersion = modVersion;
		GameProcessStatus = gameProcessStatus;
		Type = gameType;
		GameTime = gameTime;
		// Empty when there is no mod, or when the mod is exactly "dxp2" at version "1.0".
		// Otherwise the version comes first, e.g. mod "abc" at "1.2" gives "1.2 | abc";
		// CheckQueried searches this text.
		ModAndVersion = string.IsNullOrEmpty(Mod) || Mod == "dxp2" && ModVersion == "1.0"
			? string.Empty
			: ModVersion + " | " + Mod;
	}

	#region EqualityOverriding
	
    public bool Equals(GameModel? other)
    {
        if (other is null)
            return false;

        if (ReferenceEquals(this, other))
            return true;

        // Status is compared by reference, not by text, so two rows built with separate status
        // objects of the same wording are unequal.
        return GameMode == other.GameMode
               && GameName == other.GameName
               && MapName == other.MapName
               && ReferenceEquals(GameProcessStatus, other.GameProcessStatus);
    }

    /// <summary>
    /// Returns twice the Type comparison, so only its sign, which follows the enum order of Type,
    /// carries meaning.
    /// </summary>
    public int CompareTypes(GameModel other) => Type.CompareTo(other.Type) * 2;

    /// <summary>
    /// Delegates to CompareGameStatuses and treats other as non-null.
    /// </summary>
    public int CompareTo(GameModel? other) => CompareGameStatuses(this, other!);

    private int CompareGameStatuses(GameModel a, GameModel b)
    {
	    var compareResult = a.Type.CompareTo(b.Type);
	    if (compareResult != 0)
		    return compareResult;

	    if (a.GameTime is not null || b.GameTime is not null)
	    {
		    // Masking clears the sign bit, so negative times are compared by their low 31 bits. A
		    // model without a time goes before one with a time, whichever is compared first.
		    return Nullable.Compare(a.GameTime & int.MaxValue, b.GameTime & int.MaxValue);
	    }

	    // Rows without a time, such as open rooms, fall back to text order of the status, not
	    // numeric order, so "10/12" sorts before "2/4".
	    return a.GameProcessStatus.Value.CompareTo(b.GameProcessStatus.Value);
    }

    public override bool Equals(object? obj)
    {
	    if (obj is null)
		    return false;

	    if (ReferenceEquals(this, obj))
		    return true;

	    if (obj.GetType() != GetType())
		    return false;

	    return Equals((GameModel)obj);
    }

    public override int GetHashCode() => HashCode.Combine(GameMode, GameName, MapName, GameProcessStatus);
    
    #endregion

	/// <summary>
	/// Every query word must occur, ignoring case, in at least one of mode, name, map, mod text or
	/// status; the first field that matches moves on to the next word. With no query words every
	/// row matches. Example: the words "ffa" and "map1" match a row with mode "FFA" and map
	/// "Map1_x".
	/// </summary>
	public bool CheckQueried(WordsSearchQuery<GameModel> query)
	{
		if (Type == GameModelType.Separator)
			return true;

		foreach (var queryWord in query.QueryWords)
		{
			if (GameMode.Contains(queryWord, StringComparison.InvariantCultureIgnoreCase))
				continue;

			if (GameName.Contains(queryWord, StringComparison.InvariantCultureIgnoreCase))
				continue;
			
			if (MapName.Contains(queryWord, StringComparison.InvariantCultureIgnoreCase))
				continue;

			if (ModAndVersion.Contains(queryWord, StringComparison.InvariantCultureIgnoreCase))
				continue;

			if (GameProcessStatus.Value.Contains(queryWord, StringComparison.InvariantCultureIgnoreCase))
				continue;
			
			return false;
		}

		return true;
	}
}
