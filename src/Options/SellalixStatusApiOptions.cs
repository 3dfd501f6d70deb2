namespace DraraRel.Configuration.Options
{
    using DraraRel.Configuration.Interfaces;

    /// <summary>
    /// Configures options for the legacy DNS Status API, which exposes tray icon status information
    /// for backward compatibility with older tray application versions.
    /// </summary>
    public class SellalixStatusApiOptions : ISellalixCommonOption
    {
        /// <summary>
        /// Defaults below apply when the "StatusApi" section omits a key, so the legacy API is on
        /// unless explicitly disabled.
        /// </summary>
        public static string ConfigurationKey => "StatusApi";

        public bool EnableLegacyDnsStatusApi { get; set; } = true;

        public string LegacyDnsLocalDomainsDomainName { get; set; } = "localdomains.trayicon";

        public string LegacyDnsStatusDomainName { get; set; } = "status.trayicon";
    }
}
