/*
 * Holds transparent proxy settings: certificate authority details, precheck switches, response
 * timeout, network refresh interval, block page networks and listening addresses, read under the
 * TransparentProxy key.
 */
namespace DraraRel.Configuration.Options
{
    using System;
    using System.Collections.Generic;
    using DraraRel.Configuration.Interfaces;

    public class SellalixTransparentProxyOptions : ISellalixCommonOption
    {
        public static string ConfigurationKey { get => "TransparentProxy"; }

        public string CertificateAuthorityDistinguishedName { get; set; } = default!;

        /// <summary>
        /// The certificate authority validity bounds are stored as TimeSpan durations, not absolute
        /// dates.
        /// </summary>
        public TimeSpan CertificateAuthorityNotBeforeTime { get; set; }

        public TimeSpan CertificateAuthorityNotAfterTime { get; set; }

        public bool UsePrecheck { get; set; }

        public TimeSpan ResponseTimeout { get; set; }

        public bool IncludeLocalResolverEdns0Records { get; set; }

        public bool PrecheckRespectEmptyResponsesAsAdvertising { get; set; }

        public bool PrecheckFailOpen { get; set; }

        public TimeSpan NetworkInformationRefreshInterval { get; set; }

        public IReadOnlyCollection<string> BlockPageNetworks { get; set; } = [];

        public bool UsePolicyServiceForPreCheck { get; set; }

        /// <summary>
        /// The listening addresses stay strings; nothing here parses or validates them.
        /// </summary>
        public string ListeningAddressIPv4 { get; set; } = default!;

        public string ListeningAddressIPv6 { get; set; } = default!;
    }
}
