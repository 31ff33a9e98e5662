/*
 * Response wrapping an array of mod family models.
 */
namespace Communication.RESTAPI;

public class GetModFamiliesResponse
{
    public ModFamilyModel[] ModFamilies { get; set; }

}
