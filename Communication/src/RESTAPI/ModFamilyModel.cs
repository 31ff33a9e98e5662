/*
 * A mod family as a numeric id paired with a name.
 */
namespace Communication.RESTAPI;

public class ModFamilyModel
{
    public int Id { get; set; }
    public string Name { get; set; }
}
