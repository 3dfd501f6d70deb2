/*
 * Holds VPN settings read under the Vpn key.
 */
namespace DraraRel.Configuration.Options
{
    using DraraRel.Configuration.Interfaces;
    using DraraRel.Configuration.Enums;

    public class SellalixVpnOptions : ISellalixCommonOption
    {
        public static string ConfigurationKey { get => "Vpn"; }

        public string VpnSettingsStateModeFriendlyName { get; set; } = default!;

        /// <summary>
        /// Defaults to Disabled when configuration omits it, and it is set independently of
        /// IsEnabled.
        /// </summary>
        public VpnSettingsStateMode VpnSettingsStateMode { get; set; } = VpnSettingsStateMode.Disabled;

        public bool IsEnabled { get; set; }

        public string ProviderName { get; set; } = default!;
    }
}
