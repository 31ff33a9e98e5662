/*
 * Shared constants: string identifiers for internal mods and local patches, the key names for
 * structured log fields, a port number for client log collection, and two delay values.
 */
namespace Communication
{
    public static class Constants
    {
        public const string Patch12ModIdentifier = "internal_patch12";
        public const string RacesUnlockerModIdentifier = "internal_racesUnlocker";
        public const string CameraModIdentifier = "internal_cameraMod";
        public const string RuFontModIdentifier = "internal_ruFont";
        public const string WeatherRemoverModIdentifier = "internal_weatherRemover";
        public const string LaaPatchIdentifier = "local_patchLargeAddressAware";
        public const string CoreCountLimiterPatchIdentifier = "local_patchCoreCountLimiter";
        /// <summary>
        /// These strings are the keys under which values appear in log records, so changing a value
        /// changes the key, not just the constant.
        /// </summary>
        public const string LogAccountTokenPropertyName = "AccountToken";
        public const string LogAccountIdPropertyName = "AccountId";
        public const string LogRemoteIpPropertyName = "RemoteIp";
        public const string LogNicknamePropertyName = "Nickname";
        public const string LogVirtualIpPropertyName = "Virtualp";
        public const string LogApplicationPropertyName = "Application";
        public const int ClientLogCollectorPort = 11201;

        public const int InGameInfoDeleteDelay = 300;
        public const int KeepAliveToVlanServerSendDelay = 20000;

        public const string DiscordInviteLink = "https://discord.gg/ExampleInvite";

    }
}
