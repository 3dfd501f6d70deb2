/*
 * Holds timing settings for service monitoring: the check interval, query and remediation
 * timeouts, and grace periods for remediation and after boot.
 */
namespace DraraRel.Configuration.Options
{
    using System;
    using DraraRel.Configuration.Interfaces;

    public class SellalixServiceMonitoringOptions : ISellalixCommonOption
    {
        public static string ConfigurationKey { get => "ServiceMonitoring"; }

        public TimeSpan Interval { get; set; }

        public TimeSpan RemediationGracePeriod { get; set; }

        public TimeSpan ServiceQueryTimeout { get; set; }

        public TimeSpan RemediationTimeout { get; set; }

        public TimeSpan BootTimeGracePeriod { get; set; }
    }
}
