/*
 * Map list query holding an Identifier and a TagsAll array.
 */
namespace Communication.RESTAPI;

public class MapListRequest
{
    public string Identifier { get; set; }
    public string[] TagsAll { get; set; }
}
