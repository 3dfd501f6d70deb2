/*
 * Holds loopback proxy settings read under the LoopbackProxy key: listener addresses, retry counts
 * and intervals, timeouts, VPN interface exclusions and upstream choices. Three members are
 * computed on every read from stored values rather than bound. One is the upstream protocol order
 * parsed from a comma-separated string; the other two split the local resolvers into IPv4 and IPv6
 * lists.
 */
namespace DraraRel.Configuration.Options
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Text.Json.Serialization;
    using DraraRel.Configuration.Enums;
    using DraraRel.Configuration.Interfaces;

    public class SellalixLoopbackProxyOptions : ISellalixCommonOption
    {
        public static string ConfigurationKey { get => "LoopbackProxy"; }

        public bool IgnoreInconclusiveResolution { get; set; }

        public IReadOnlyCollection<ushort> IncompatibleDnsResourceRecordTypes { get; set; } = [];

        public TimeSpan InterfaceChangeInterval { get; set; }

        public string FakeIpv4Address { get; set; } = default!;

        public IReadOnlyCollection<string> ListenerIPv4Addresses { get; set; } = [];

        public IReadOnlyCollection<string> ListenerIPv6Addresses { get; set; } = [];

        public TimeSpan PingIpAddressTimeout { get; set; }

        public int PingIpAddressRetries { get; set; }

        public int ListenerSetupMaxRetries { get; set; }

        public TimeSpan ListenerSetupRetryInterval { get; set; }

        public TimeSpan UpstreamReachabilityInterval { get; set; }

        public int UpstreamReachabilityRetryLimit { get; set; }

        public int UpstreamResolutionFailureLimit { get; set; }

        public TimeSpan LocalDomainResolverTotalTimeout { get; set; }

        public TimeSpan UpstreamResolverTimeout { get; set; }

        public TimeSpan PingLocalDomainResolverTimeout { get; set; }

        public bool IgnoreVpnInterfaces { get; set; }

        public bool IgnoreLegacyVpnInterfaces { get; set; }

        public IReadOnlyCollection<string> IgnoredVpnInterfaceNames { get; set; } = [];

        public IReadOnlyCollection<string> IgnoredVpnInterfaceDescriptions { get; set; } = [];

        public string SharedAccessServiceName { get; set; } = default!;

        public string HostNetworkServiceName { get; set; } = default!;

        public TimeSpan ConflictingServiceQueryStatusTimeout { get; set; }

        public string UpstreamProtocolTypeOrder { get; set; } = default!; // comma-separated UpstreamProtocolType names

        /// <summary>
        /// Parsed anew on each access and left out of JSON serialization; an unknown name makes
        /// every read throw FormatException.
        /// </summary>
        [JsonIgnore]
        public UpstreamProtocolType[] UpstreamProtocolTypeOrderList => ParseOrder(UpstreamProtocolTypeOrder);

        public UpstreamAddressFamily UpstreamAddressFamily { get; set; }

        public bool UseDhcpFallbackWhenRestoring { get; set; }

        public bool IncludeLocalResolversEdnsRecords { get; set; }

        /// <summary>
        /// A mixed list of resolver addresses; the two views below sort its entries by address
        /// family.
        /// </summary>
        public IReadOnlyCollection<string> LocalResolvers { get; set; } = [];

        public IReadOnlyCollection<string> LocalResolversIpV6 => this.LocalResolvers?
            .Where(o =>
            {
                var validAddress = IPAddress.TryParse(o, out var address);

                return validAddress && address.AddressFamily == AddressFamily.InterNetworkV6;
            })
            .ToArray() ?? [];

        public IReadOnlyCollection<string> LocalResolversIpV4 => this.LocalResolvers?
            .Where(o =>
            {
                var validAddress = IPAddress.TryParse(o, out var address);

                return validAddress && address.AddressFamily == AddressFamily.InterNetwork;
            })
            .ToArray() ?? [];

        public bool EnableHyperVSupport { get; set; }

        public bool EnableDualStackListener { get; set; }

        /// <summary>
        /// Null, empty or whitespace input gives an empty array. Otherwise the string is split on
        /// commas and empty pieces are dropped, so a,,b yields two tokens, parsed
        /// case-insensitively and kept in order.
        /// </summary>
        private static UpstreamProtocolType[] ParseOrder(string raw)
        {
            if (string.IsNullOrWhiteSpace(raw))
            {
                return [];
            }

            return raw.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(token =>
                {
                    // Enum.TryParse also accepts numeric text, so a token such as 7 passes even if
                    // no member has that value.
                    if (!Enum.TryParse<UpstreamProtocolType>(token, ignoreCase: true, out var parsed))
                    {
                        throw new FormatException($"Invalid UpstreamProtocolType: '{token}'.");
                    }

                    return parsed;
                })
                .ToArray();
        }
    }
}
