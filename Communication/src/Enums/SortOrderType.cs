/*
 * Sort direction stored as int; Desc is zero and so the default.
 */
namespace Communication.Enums
{
    public enum SortOrderType : int
    {
        Desc,
        Asc
    }
}
