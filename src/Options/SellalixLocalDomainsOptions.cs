/*
 * Holds suffix lists for local-domain handling, each starting empty rather than null.
 * Post-configuration appends missing default suffixes to the IPv4 and IPv6 lists and may replace
 * GlobalLocalDomains from the registry.
 */
namespace DraraRel.Configuration.Options
{
    using System.Collections.Generic;
    using DraraRel.Configuration.Interfaces;

    public class SellalixLocalDomainsOptions : ISellalixCommonOption
    {
        public static string ConfigurationKey { get => "LocalDomains"; }

        public IReadOnlyCollection<string> LocalDomainsIPv4 { get; set; } = [];

        public IReadOnlyCollection<string> LocalDomainsIPv6 { get; set; } = [];

        public IReadOnlyCollection<string> GlobalLocalDomains { get; set; } = [];
    }
}
