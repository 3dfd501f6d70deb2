/*
 * Holds policy service endpoints as Uri values, a hostname DNS refresh interval, and switches for
 * HTTP/3 and round-robin balancing.
 */
namespace DraraRel.Configuration.Options
{
    using System;
    using System.Collections.Generic;
    using DraraRel.Configuration.Interfaces;

    public class SellalixPolicyServiceOptions : ISellalixCommonOption
    {
        public static string ConfigurationKey { get => "PolicyService"; }

        public bool AllowHttp3Communication { get; set; }

        public IReadOnlyCollection<Uri> Servers { get; set; } = [];

        public TimeSpan HostnameDnsRefreshInterval { get; set; }

        public bool UseRoundRobinLoadBalancing { get; set; }
    }
}
