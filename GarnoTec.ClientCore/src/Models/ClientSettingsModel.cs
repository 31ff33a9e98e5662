/*
 * Holds client settings, consisting only of the server addresses object.
 */
using Communication.Settings;

namespace GarnoTec.ClientCore.Models;

public class ClientSettingsModel
{
  public ServerAddresses ServerAddresses { get; set; }
}
