/*
 * Requests a mod description by id and language; lang stays zero with the one-argument
 * constructor.
 */
namespace Communication;

public class GetModDescriptionRequest
{
    public int lang;
    public int id;

    public GetModDescriptionRequest()
    {
    }

    public GetModDescriptionRequest(int id)
    {
        this.id = id;
    }
    
    public GetModDescriptionRequest(int lang, int id)
    {
        this.lang = lang;
        this.id = id;
    }
}
