/*
 * Holds upstream DNS server settings as plain strings. These are primary and secondary addresses
 * for IPv4 and IPv6, in a standard set and a TLS set, plus three domain names, all read under the
 * QueryProcessor key.
 */
namespace DraraRel.Configuration.Options
{
    using DraraRel.Configuration.Interfaces;

    public class SellalixQueryProcessorOptions : ISellalixCommonOption
    {
        public static string ConfigurationKey { get => "QueryProcessor"; }

        public string StandardServerIPv4Primary { get; set; } = default!;

        public string StandardServerIPv4Secondary { get; set; } = default!;

        public string StandardServerIPv6Primary { get; set; } = default!;

        public string StandardServerIPv6Secondary { get; set; } = default!;

        /// <summary>
        /// Each TLS entry is a hostname and address pair; nothing here ties the two together or
        /// validates either string.
        /// </summary>
        public string TlsServerIPv4PrimaryHostname { get; set; } = default!;

        public string TlsServerIPv4Primary { get; set; } = default!;

        public string TlsServerIPv4SecondaryHostname { get; set; } = default!;

        public string TlsServerIPv4Secondary { get; set; } = default!;

        public string TlsServerIPv6PrimaryHostname { get; set; } = default!;

        public string TlsServerIPv6Primary { get; set; } = default!;

        public string TlsServerIPv6SecondaryHostname { get; set; } = default!;

        public string TlsServerIPv6Secondary { get; set; } = default!;

        public string PingDnsDomain { get; set; } = default!;

        public string UnknownDnsDomain { get; set; } = default!;

        public string ErrorDnsDomain { get; set; } = default!;
    }
}
