/*
 * Checks the adjustments that the options get after binding: random replacements for bad update
 * intervals, merged default lists, clamped ranges, fallback server addresses and a switch that
 * depends on another section. Every case passes its values as command-line arguments, which
 * outrank every settings file, and reads the options from a freshly built host.
 */
using System;
using DraraRel.Configuration.Options;

namespace DraraRel.Configuration.Tests;

public class PostConfigureTests : HostTest
{
    /// <summary>
    /// Rows: zero replaces both intervals; 2 days 30 minutes replaces only the diagnostics
    /// interval; 12 hours keeps both.
    /// </summary>
    [Theory]
    [InlineData("00:00:00", false, false)]
    [InlineData("2.00:30:00", false, true)]
    [InlineData("12:00:00", true, true)]
    public void DiagnosticsAndUpdateIntervalsGetRandomHoursWhenInvalidOrUnset(string configured, bool diagnosticsKept, bool updateKept)
    {
        using var host = Build("Development", $"--Diagnostics:UpdateInterval={configured}", $"--Update:UpdateInterval={configured}");

        AssertKeptOrRandom(diagnosticsKept, Options<SellalixDiagnosticsOptions>(host).UpdateInterval);
        AssertKeptOrRandom(updateKept, Options<SellalixUpdateOptions>(host).UpdateInterval);

        void AssertKeptOrRandom(bool kept, TimeSpan interval)
        {
            if (kept)
            {
                Assert.Equal(TimeSpan.Parse(configured), interval);
            }
            else
            {
                // A replacement is a whole number of hours from 6 to 48; the tick remainder checks
                // that no minutes or seconds are left.
                Assert.InRange(interval.TotalHours, 6, 48);
                Assert.Equal(0, interval.Ticks % TimeSpan.TicksPerHour);
            }
        }
    }

    [Fact]
    public void LocalDomainDefaultsAreMergedWithoutDuplicates()
    {
        using var host = Build("Development",
            "--LocalDomains:LocalDomainsIPv4:0=.corp.example", "--LocalDomains:LocalDomainsIPv4:1=.local",
            "--LocalDomains:LocalDomainsIPv6:0=.8.b.d.0.1.0.0.2.ip6.arpa");
        var options = Options<SellalixLocalDomainsOptions>(host);

        // The expected 22 entries are the defaults plus ".corp.example", with every domain
        // appearing only once, ".local" included.
        Assert.Equal(22, options.LocalDomainsIPv4.Count);
        Assert.Equal(".corp.example", Assert.Single(options.LocalDomainsIPv4, domain => domain == ".corp.example"));
        Assert.Single(options.LocalDomainsIPv4, domain => domain == ".local");
        Assert.Contains(".10.in-addr.arpa", options.LocalDomainsIPv4);
        // ".local", which was not given for IPv6, comes from the defaults and follows the given
        // entry.
        Assert.Equal([".8.b.d.0.1.0.0.2.ip6.arpa", ".local"], options.LocalDomainsIPv6);
    }

    [Fact]
    public void LoopbackDefaultsFillEmptyListsAndMergeMissingEntries()
    {
        // With nothing configured, every list is filled from the defaults: four IPv4 listeners,
        // "::1", resource record type 64 and six VPN descriptions.
        using (var host = Build("Development"))
        {
            var options = Options<SellalixLoopbackProxyOptions>(host);
            Assert.Equal("StandardUdp,StandardTcp,DnsOverTls", options.UpstreamProtocolTypeOrder);
            Assert.Equal([(ushort)64], options.IncompatibleDnsResourceRecordTypes);
            Assert.Equal(["127.0.0.2", "127.0.0.3", "127.0.0.4", "127.0.0.1"], options.ListenerIPv4Addresses);
            Assert.Equal(["::1"], options.ListenerIPv6Addresses);
            Assert.Equal(6, options.IgnoredVpnInterfaceDescriptions.Count);
        }

        // Given values stay as given: the order string, the types 64 and 1 with 64 not repeated,
        // and a single listener that replaces the defaults. The VPN names are merged, with the
        // given ones first, missing defaults appended and nothing repeated.
        using (var host = Build("Development",
            "--LoopbackProxy:UpstreamProtocolTypeOrder=StandardTcp", "--LoopbackProxy:IncompatibleDnsResourceRecordTypes:0=64",
            "--LoopbackProxy:IncompatibleDnsResourceRecordTypes:1=1", "--LoopbackProxy:ListenerIPv4Addresses:0=127.0.0.9",
            "--LoopbackProxy:IgnoredVpnInterfaceNames:0=tunnel", "--LoopbackProxy:IgnoredVpnInterfaceNames:1=vpn"))
        {
            var options = Options<SellalixLoopbackProxyOptions>(host);
            Assert.Equal("StandardTcp", options.UpstreamProtocolTypeOrder);
            Assert.Equal([(ushort)64, 1], options.IncompatibleDnsResourceRecordTypes);
            Assert.Equal(["127.0.0.9"], options.ListenerIPv4Addresses);
            Assert.Equal(["tunnel", "vpn", "sonicwall", "any connect", "anyconnect", "pangp", "fortinet"], options.IgnoredVpnInterfaceNames);
        }
    }

    /// <summary>
    /// Rows: zero stays at zero while 5 minutes becomes 1 minute; a batch of 0 becomes 10 and 1000
    /// becomes 500; an upload of 5 seconds becomes 30 seconds and 2 hours becomes 1 hour; a
    /// retention of 100 days becomes 90. The third row is within range and kept.
    /// </summary>
    [Theory]
    [InlineData("00:00:00", 0, "00:00:05", "100.00:00:00", "00:00:00", 10, "00:00:30", "90.00:00:00")]
    [InlineData("00:05:00", 1000, "02:00:00", "10.00:00:00", "00:01:00", 500, "01:00:00", "10.00:00:00")]
    [InlineData("00:00:20", 100, "00:10:00", "10.00:00:00", "00:00:20", 100, "00:10:00", "10.00:00:00")]
    public void MessageProcessorIsClamped(string timeout, int batch, string upload, string retention,
        string expectedTimeout, int expectedBatch, string expectedUpload, string expectedRetention)
    {
        using var host = Build("Development", $"--MessageProcessor:Timeout={timeout}", $"--MessageProcessor:MaxBatchSize={batch}",
            $"--MessageProcessor:UploadInterval={upload}", $"--MessageProcessor:ApiFailureRecordRetentionPeriod={retention}");
        var options = Options<SellalixMessageProcessorOptions>(host);

        Assert.Equal(TimeSpan.Parse(expectedTimeout), options.Timeout);
        Assert.Equal(expectedBatch, options.MaxBatchSize);
        Assert.Equal(TimeSpan.Parse(expectedUpload), options.UploadInterval);
        Assert.Equal(TimeSpan.Parse(expectedRetention), options.ApiFailureRecordRetentionPeriod);
    }

    /// <summary>
    /// Rows: 1 minute becomes 5 minutes for all three; 2 days becomes 1 hour for configuration and
    /// user sync but 1 day for the device force sync; 30 minutes is kept.
    /// </summary>
    [Theory]
    [InlineData("00:01:00", "00:05:00", "00:05:00", "00:05:00")]
    [InlineData("2.00:00:00", "01:00:00", "01:00:00", "1.00:00:00")]
    [InlineData("00:30:00", "00:30:00", "00:30:00", "00:30:00")]
    public void SynchronizationIntervalsAreClamped(string configured, string expectedConfiguration, string expectedUser, string expectedDevice)
    {
        using var host = Build("Development", $"--Synchronization:ConfigurationSyncInterval={configured}",
            $"--Synchronization:UserSyncInterval={configured}", $"--Synchronization:DeviceFeatureSubModelForceSyncInterval={configured}");
        var options = Options<SellalixSynchronizationOptions>(host);

        Assert.Equal(TimeSpan.Parse(expectedConfiguration), options.ConfigurationSyncInterval);
        Assert.Equal(TimeSpan.Parse(expectedUser), options.UserSyncInterval);
        Assert.Equal(TimeSpan.Parse(expectedDevice), options.DeviceFeatureSubModelForceSyncInterval);
    }

    [Fact]
    public void QueryProcessorDefaultsApplyOnlyWhenBothServersAreEmpty()
    {
        // Setting only one address of a pair keeps the defaults out of that pair: the IPv4
        // standard primary and the IPv6 TLS hostname stay null. The untouched IPv6 standard and
        // IPv4 TLS entries receive their defaults.
        using var host = Build("Development", "--QueryProcessor:StandardServerIPv4Secondary=192.0.2.53", "--QueryProcessor:TlsServerIPv6Primary=2001:db8::53");
        var options = Options<SellalixQueryProcessorOptions>(host);

        Assert.Null(options.StandardServerIPv4Primary);
        Assert.Equal("192.0.2.53", options.StandardServerIPv4Secondary);
        Assert.Equal("2001:db8::53", options.TlsServerIPv6Primary);
        Assert.Null(options.TlsServerIPv6PrimaryHostname);
        Assert.Equal("2001:db8:5c40::3636", options.StandardServerIPv6Primary);
        Assert.Equal("dns2.resolver.example", options.TlsServerIPv4SecondaryHostname);
    }

    [Theory]
    [InlineData(false, false)]
    [InlineData(true, true)]
    public void TransparentProxyPreCheckNeedsPolicyServers(bool withServers, bool expected)
    {
        // The pre-check flag set to true survives only when a policy server is also given; without
        // one, it is expected to turn false.
        using var host = Build("Development", withServers
            ? ["--TransparentProxy:UsePolicyServiceForPreCheck=true", "--PolicyService:Servers:0=https://policy.example/"]
            : ["--TransparentProxy:UsePolicyServiceForPreCheck=true"]);

        Assert.Equal(expected, Options<SellalixTransparentProxyOptions>(host).UsePolicyServiceForPreCheck);
    }
}
