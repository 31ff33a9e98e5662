/*
 * Asynchronously returns map descriptions for any number of tag strings.
 */
using Communication;

namespace GarnoTec.ClientCore.Repositories;

public interface IMapsRepository
{
    Task<List<MapDescription>> GetMaps(params string[] tags);
}
