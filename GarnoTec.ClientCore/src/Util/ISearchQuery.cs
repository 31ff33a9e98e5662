namespace GarnoTec.ClientCore.Util;

/// <summary>
/// Marks a query that items of type T can be searched with.
/// </summary>
public interface ISearchQuery<T>;
