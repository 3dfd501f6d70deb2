/*
 * Tests how the host's configuration reads Windows registry values: where they rank among JSON
 * settings files and command-line arguments, how agent-key strings become lists and protocol
 * orders, how the proxy method depends on the OS version, and which base key each environment
 * uses. Each test writes registry values, and sometimes settings files, through the HostTest
 * helpers. It then builds a host for an environment name with optional arguments and checks the
 * bound options.
 */
using System.IO;
using DraraRel.Configuration.Enums;
using DraraRel.Configuration.Options;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace DraraRel.Configuration.Tests;

public class RegistryTests : HostTest
{
    /// <summary>
    /// Agent key for the Development and Production environments; StagingWhitelabel uses the
    /// DNSAgent key instead, as the last test shows.
    /// </summary>
    private const string AgentKey = @"SOFTWARE\DraraRel\Agent";

    [Fact]
    public void RegistryLayerSitsBetweenDefaultsAndAppSettings()
    {
        SetRegistry($@"{AgentKey}\Logs", "FirstPartyLogLevel", "Error");
        SetRegistry($@"{AgentKey}\Logs", "ThirdPartyLogLevel", "Warning");
        SetRegistry($@"{AgentKey}\Api", "BaseUrl", "registry");
        SetRegistry($@"{AgentKey}\MessageProcessor", "MaxBatchSize", 42);
        // A string array value binds to the list option item by item.
        SetRegistry($@"{AgentKey}\LoopbackProxy", "ListenerIPv4Addresses", new[] { "127.0.0.7", "127.0.0.8" });
        var settings = Path.Combine(CurrentRoot, "Settings");
        WriteSettings(settings, "appsettings.Defaults.json", """{ "Logs": { "FirstPartyLogLevel": "Debug" }, "Api": { "BaseUrl": "defaults" } }""");
        WriteSettings(settings, "appsettings.json", """{ "Logs": { "ThirdPartyLogLevel": "Critical" } }""");

        // Expected precedence, lowest first: defaults file, registry, appsettings.json, command
        // line.
        using var host = Build("Development", "--Api:BaseUrl=command line");

        // Registry Error beats the defaults file's Debug, while appsettings.json's Critical beats
        // the registry's Warning on the next line.
        Assert.Equal(LogLevel.Error, Options<SellalixLogOptions>(host).FirstPartyLogLevel);
        Assert.Equal(LogLevel.Critical, Options<SellalixLogOptions>(host).ThirdPartyLogLevel);
        Assert.Equal("command line", Options<SellalixApiOptions>(host).BaseUrl);
        Assert.Equal(42, Options<SellalixMessageProcessorOptions>(host).MaxBatchSize);
        Assert.Equal(["127.0.0.7", "127.0.0.8"], Options<SellalixLoopbackProxyOptions>(host).ListenerIPv4Addresses);
    }

    [Fact]
    public void AgentKeyValuesReplaceConfiguredLists()
    {
        // The value is split on commas, trimmed, and empty entries are dropped, so "a, b,," yields
        // [a, b].
        SetRegistry(AgentKey, "Tags", "a, b,,");
        SetRegistry(AgentKey, "DNSDomainSuffixList", " corp.example ,lan.example");
        SetRegistry(AgentKey, "IgnoreVpnInterfacesNames", "tunnel");
        SetRegistry(AgentKey, "UpstreamOrder", "tcp-tls,foo,udp");

        // Each configured list item here is replaced by the registry value, not merged with it.
        using (var host = Build("Development", "--Registration:CustomTags:0=configured", "--LocalDomains:GlobalLocalDomains:0=configured.example",
            "--LoopbackProxy:IgnoredVpnInterfaceNames:0=configured", "--LoopbackProxy:UpstreamProtocolTypeOrder=StandardTcp"))
        {
            Assert.Equal(["a", "b"], Options<SellalixRegistrationOptions>(host).CustomTags);
            Assert.Equal(["corp.example", "lan.example"], Options<SellalixLocalDomainsOptions>(host).GlobalLocalDomains);
            var loopbackProxy = Options<SellalixLoopbackProxyOptions>(host);
            // The registry name comes first, followed by the fixed VPN names.
            Assert.Equal(["tunnel", "vpn", "sonicwall", "any connect", "anyconnect", "pangp", "fortinet"], loopbackProxy.IgnoredVpnInterfaceNames);
            // Tokens map to protocol names and unknown ones drop out: tcp-tls becomes DnsOverTls,
            // foo is skipped, udp becomes StandardUdp.
            Assert.Equal("DnsOverTls,StandardUdp", loopbackProxy.UpstreamProtocolTypeOrder);
        }

        // The log is read after the using block has disposed the host.
        var log = ReadLogs(CurrentRoot, "Core.Development");
        Assert.Contains("Found Custom Tags in Registry", log);
        Assert.DoesNotContain("An error occurred while reading values from the registry", log);
    }

    [Fact]
    public void UnknownUpstreamOrderOrMissingAgentKeyKeepsConfiguredValues()
    {
        // Only the whitelabel base key gets a value, and it holds no known token.
        SetRegistry(@"SOFTWARE\DNSAgent\Agent", "UpstreamOrder", "foo");
        string[] args = ["--LoopbackProxy:UpstreamProtocolTypeOrder=StandardTcp", "--Registration:CustomTags:0=configured",
            "--LocalDomains:GlobalLocalDomains:0=configured.example"];

        // StagingWhitelabel finds only the unknown token, while Development reads the empty
        // DraraRel key, so both keep the command-line values.
        foreach (var environment in new[] { "StagingWhitelabel", "Development" })
        {
            using var host = Build(environment, args);
            Assert.Equal("StandardTcp", Options<SellalixLoopbackProxyOptions>(host).UpstreamProtocolTypeOrder);
            Assert.Equal(["configured"], Options<SellalixRegistrationOptions>(host).CustomTags);
            Assert.Equal(["configured.example"], Options<SellalixLocalDomainsOptions>(host).GlobalLocalDomains);
        }
    }

    [Theory]
    [InlineData(10, 0, "WinNT", ProxyMethod.Transparent)]
    [InlineData(10, 0, "ServerNT", ProxyMethod.Loopback)]
    [InlineData(6, 3, "WinNT", ProxyMethod.Loopback)]
    public void TransparentProxyNeedsWindows10Client(int major, int minor, string productType, ProxyMethod expected)
    {
        // Transparent is kept only for version 10 with product type WinNT; a server product or
        // version 6.3 falls back to Loopback.
        const string currentVersion = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";
        SetRegistry(currentVersion, "CurrentMajorVersionNumber", major);
        SetRegistry(currentVersion, "CurrentMinorVersionNumber", minor);
        SetRegistry(currentVersion, "CurrentBuild", "19045");
        SetRegistry(currentVersion, "UBR", 1);
        SetRegistry(@"SYSTEM\CurrentControlSet\Control\ProductOptions", "ProductType", productType);

        using var host = Build("Development", "--FilteringTechnology:ProxyMethod=Transparent");

        Assert.Equal(expected, Options<SellalixFilteringTechnologyOptions>(host).ProxyMethod);
    }

    [Theory]
    [InlineData("StagingWhitelabel", @"HKEY_LOCAL_MACHINE\SOFTWARE\DNSAgent\Agent")]
    [InlineData("Production", @"HKEY_LOCAL_MACHINE\SOFTWARE\DraraRel\Agent")]
    public void RegistryBaseKeyFollowsWhitelabel(string environment, string expected)
    {
        using var host = Build(environment);
        var hostEnvironment = host.Services.GetRequiredService<IHostEnvironment>();

        // The returned key includes the HKEY_LOCAL_MACHINE hive name.
        Assert.Equal(expected, hostEnvironment.GetRegistryBaseKey());
    }
}
