/*
 * Scans the top level of gamePath for *.module files and builds one model per file from its lines,
 * keyed by the lower-case name without extension. Lines starting, in any case, with playable,
 * requiredmod, modversion or uiname set the fields; requiredmod may repeat and is joined with
 * commas. A bad playable or uiname value is only logged, but any other read error ends the scan
 * and returns the models built so far.
 */
using GarnoTec.ClientCore.Models;
using GarnoTec.ClientCore.Util;
using Serilog;
using System;
using System.Collections.Generic;

namespace GarnoTec.ClientCore.Mods;

public class ModFinder
{
    public List<ModFileModel> FindMods(string gamePath)
    {
        var res = new List<ModFileModel>();

        try
        {
            foreach (var f in Directory.GetFiles(gamePath, "*.module"))
            {
                bool playable = false;
                string uiname = null;
                string version = "";
                string filename = Path.GetFileNameWithoutExtension(f).ToLower();
                var requiredMods = new List<string>();
                foreach (var l in File.ReadAllLines(f))
                {
                    if (l.ToLower().StartsWith("playable"))
                    {
                        try
                        {
                            // Value starts two characters past '=', so 'playable = 1' gives true,
                            // while 'playable=1' parses an empty string, is logged, and leaves
                            // false.
                            playable = Convert.ToBoolean(int.Parse(l.Substring(l.IndexOf("=") + 2)));
                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex, "Error while parsing playable property of module file");
                        }
                    }
                    if (l.ToLower().StartsWith("requiredmod"))
                        requiredMods.Add(l.Substring(l.IndexOf("=") + 1).Trim());
                    if (l.ToLower().StartsWith("modversion"))
                        version = l.Substring(l.IndexOf("=") + 1).Trim();
                    if (l.ToLower().StartsWith("uiname"))
                    {
                        try
                        {
                            uiname = l.Substring(l.IndexOf("=") + 2);
                            // Names under 3 characters or starting with '$' fall back to the file
                            // name, or to VanillaSoulstorm's UiName for that module.
                            if (uiname.Length < 3 || uiname[0] == '$')
                            {
                                if (filename == ModFileModel.VanillaSoulstorm.FileName)
                                {
                                    uiname = ModFileModel.VanillaSoulstorm.UiName;
                                }
                                else
                                {
                                    uiname = filename;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex, "Error while parsing uiname property of module file");
                        }
                    }
                }

                // Without a uiname line the file name is shown.
                res.Add(new ModFileModel(filename, uiname ?? filename, "", playable, DateTime.Now) { Version = version, RequiredMods = string.Join(", ", requiredMods) });
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Error while reading module file");
        }
        return res;
    }
}
