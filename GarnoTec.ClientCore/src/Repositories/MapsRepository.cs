/*
 * Fetches the maps carrying all of the given tags. Maps whose names end in a digit in parentheses
 * come first, sorted by that digit and then by name; the remaining maps follow in server order.
 */
using Communication;
using Communication.RESTAPI;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GarnoTec.ClientCore.Repositories;

public class MapsRepository : IMapsRepository
{
    public async Task<List<MapDescription>> GetMaps(params string[] tags)
    {
        MapDescription[] maps = await Server.GetMaps(new MapListRequest { TagsAll = tags });
        // Index Length-2 is the digit, so "Gorge (4)" and "Alpha (2)" sort as Alpha then Gorge.
        MapDescription[] conventionalMaps = maps.Where(map => IsConventionalMapName(map.Mod.ModName)).OrderBy(x =>
        {
            string s = x.Mod.ModName;
            return s[s.Length - 2];
        }).ThenBy(y => y.Mod.ModName).ToArray();
        MapDescription[] otherMaps = maps.Where(x => !IsConventionalMapName(x.Mod.ModName)).ToArray();
        return conventionalMaps.Concat(otherMaps).ToList();
    }

    private static bool IsConventionalMapName(string mapName)
    {
        return mapName.Length > 3
               && mapName[^3] == '('
               && char.IsDigit(mapName[^2])
               && mapName[^1] == ')';
    }
}
