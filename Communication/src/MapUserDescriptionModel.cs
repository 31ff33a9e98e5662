/*
 * Author-entered map details: authors, name, description, web page, size text, player count and
 * tags.
 */
namespace Communication;

public class MapUserDescriptionModel
{
    public string Authors { get; set; }
    public string ModName { get; set; }
    public string Description { get; set; }
    public string WebPage { get; set; }
    public string MapSize { get; set; }
    public int PlayersCount { get; set; }
    public string[] Tags { get; set; }
}
