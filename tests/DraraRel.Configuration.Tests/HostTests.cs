/*
 * Checks how the built host picks its environment and content root, layers its settings sources,
 * binds sections into options and answers the whitelabel checks. Without the environment variable,
 * the choice rests on which of the two ProgramData folders exist, so one test creates and deletes
 * them. The settings test writes a file into each layer and then removes them one at a time, so
 * each layer in turn shows through.
 */
using System;
using System.IO;
using DraraRel.Configuration.Enums;
using DraraRel.Configuration.Options;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace DraraRel.Configuration.Tests;

public class HostTests : HostTest
{
    /// <summary>
    /// A named environment sets the folder: the whitelabel row expects the legacy root and the
    /// other row the current root, with Logs and Settings created in both cases.
    /// </summary>
    [Theory]
    [InlineData("Development", "DraraRel, Inc")]
    [InlineData("StagingWhitelabel", "DNS Agent")]
    public void EnvironmentVariableDecidesEnvironmentAndFolder(string environment, string folder)
    {
        using var host = Build(environment);
        var hostEnvironment = host.Services.GetRequiredService<IHostEnvironment>();

        Assert.Equal(environment, hostEnvironment.EnvironmentName);
        Assert.Equal(Path.Combine(ProgramData, folder), hostEnvironment.ContentRootPath);
        Assert.True(Directory.Exists(Path.Combine(ProgramData, folder, "Logs")));
        Assert.True(Directory.Exists(Path.Combine(ProgramData, folder, "Settings")));
    }

    /// <summary>
    /// Rows: with both folders, or with neither, the environment is ProductionWhitelabel; only the
    /// current folder alone gives Production. The content root follows the environment.
    /// </summary>
    [Theory]
    [InlineData(true, true, "ProductionWhitelabel")]
    [InlineData(false, false, "ProductionWhitelabel")]
    [InlineData(false, true, "Production")]
    public void WithoutVariableFolderLayoutDecidesEnvironment(bool legacyExists, bool currentExists, string expected)
    {
        foreach (var (root, exists) in new[] { (LegacyRoot, legacyExists), (CurrentRoot, currentExists) })
        {
            if (exists)
            {
                Directory.CreateDirectory(root);
            }
            else if (Directory.Exists(root))
            {
                Directory.Delete(root, recursive: true);
            }
        }

        // Setting a variable to null removes it, so no environment is named.
        using var host = Build(null!);
        var hostEnvironment = host.Services.GetRequiredService<IHostEnvironment>();

        Assert.Equal(expected, hostEnvironment.EnvironmentName);
        Assert.Equal(expected == "Production" ? CurrentRoot : LegacyRoot, hostEnvironment.ContentRootPath);
        Assert.True(Directory.Exists(hostEnvironment.GetLogDirectory()));
    }

    [Fact]
    public void EachLaterSettingsSourceWins()
    {
        var install = AppContext.BaseDirectory;
        var settings = Path.Combine(CurrentRoot, "Settings");
        (string Folder, string Name)[] files =
        [
            (install, "appsettings.Defaults.json"), (settings, "appsettings.Defaults.json"),
            (install, "appsettings.Development.json"), (settings, "appsettings.Development.json"),
            (install, "appsettings.json"), (settings, "appsettings.json"),
            (install, "appsettings.Overrides.json"), (settings, "appsettings.Overrides.json"),
        ];
        // Files are written from lowest to highest rank, with "file{i}" as the marker; for the
        // same file name, the Settings copy outranks the install copy.
        for (var i = 0; i < files.Length; i++)
        {
            WriteSettings(files[i].Folder, files[i].Name, $$"""{ "Api": { "BaseUrl": "file{{i}}" } }""");
        }

        // The variable prefix and the double underscores resolve to "Api:BaseUrl"; the
        // command-line argument still outranks it.
        SetVariable("SELLALIX__Api__BaseUrl", "variable");
        using (var host = Build("Development", "--Api:BaseUrl=command line"))
        {
            Assert.Equal("command line", Options<SellalixApiOptions>(host).BaseUrl);
        }

        using (var host = Build("Development"))
        {
            Assert.Equal("variable", Options<SellalixApiOptions>(host).BaseUrl);
        }

        SetVariable("SELLALIX__Api__BaseUrl", null);
        // Walking backwards expects file7 first; deleting each file then exposes the next lower
        // one, down to file0, the install Defaults file.
        for (var i = files.Length - 1; i >= 0; i--)
        {
            using (var host = Build("Development"))
            {
                Assert.Equal($"file{i}", Options<SellalixApiOptions>(host).BaseUrl);
            }

            File.Delete(Path.Combine(files[i].Folder, files[i].Name));
        }
    }

    [Fact]
    public void SectionsBindIntoTheirOptions()
    {
        // Covers parsing a TimeSpan, binding an enum by name and building a one-item list from
        // index ":0"; VpnSettingsStateMode is left unset and stays Disabled.
        using var host = Build("Development",
            "--Ipc:ResponseTimeout=00:00:05", "--Ipc:NamedPipeName=pipe",
            "--Vpn:IsEnabled=true", "--FilteringTechnology:ProxyMethod=Loopback",
            "--PolicyService:Servers:0=https://policy.example/", "--StatusApi:EnableLegacyDnsStatusApi=false");

        Assert.Equal(TimeSpan.FromSeconds(5), Options<SellalixIpcOptions>(host).ResponseTimeout);
        Assert.Equal("pipe", Options<SellalixIpcOptions>(host).NamedPipeName);
        Assert.True(Options<SellalixVpnOptions>(host).IsEnabled);
        Assert.Equal(VpnSettingsStateMode.Disabled, Options<SellalixVpnOptions>(host).VpnSettingsStateMode);
        Assert.Equal(ProxyMethod.Loopback, Options<SellalixFilteringTechnologyOptions>(host).ProxyMethod);
        Assert.Equal([new Uri("https://policy.example/")], Options<SellalixPolicyServiceOptions>(host).Servers);
        Assert.False(Options<SellalixStatusApiOptions>(host).EnableLegacyDnsStatusApi);
    }

    /// <summary>
    /// The lower-case row shows that the checks ignore case; Production is not whitelabeled and
    /// keeps the current root for both Logs and Settings.
    /// </summary>
    [Theory]
    [InlineData("Production", false, false, false, false)]
    [InlineData("ProductionWhitelabel", true, true, false, false)]
    [InlineData("stagingwhitelabel", true, false, true, false)]
    [InlineData("DevelopmentWhitelabel", true, false, false, true)]
    public void WhitelabelChecks(string environment, bool whitelabeled, bool production, bool staging, bool development)
    {
        using var host = Build(environment);
        var hostEnvironment = host.Services.GetRequiredService<IHostEnvironment>();

        Assert.Equal(whitelabeled, hostEnvironment.IsWhitelabeled());
        Assert.Equal(production, hostEnvironment.IsProductionWhitelabel());
        Assert.Equal(staging, hostEnvironment.IsStagingWhitelabel());
        Assert.Equal(development, hostEnvironment.IsDevelopmentWhitelabel());
        var root = whitelabeled ? LegacyRoot : CurrentRoot;
        Assert.Equal(Path.Combine(root, "Logs"), hostEnvironment.GetLogDirectory());
        Assert.Equal(Path.Combine(root, "Settings"), hostEnvironment.GetSettingsDirectory());
    }

    [Fact]
    public void LoopbackProxyParsesOrderAndSplitsLocalResolvers()
    {
        // The empty part is skipped and names are matched regardless of case, giving DnsOverTls
        // then StandardUdp; the resolvers are split by family, and "resolver.example" lands in
        // neither list.
        using var host = Build("Development", "--LoopbackProxy:UpstreamProtocolTypeOrder=dnsOverTls,,STANDARDUDP",
            "--LoopbackProxy:LocalResolvers:0=192.0.2.1", "--LoopbackProxy:LocalResolvers:1=2001:db8::1", "--LoopbackProxy:LocalResolvers:2=resolver.example");
        var options = Options<SellalixLoopbackProxyOptions>(host);

        Assert.Equal([UpstreamProtocolType.DnsOverTls, UpstreamProtocolType.StandardUdp], options.UpstreamProtocolTypeOrderList);
        Assert.Equal(["192.0.2.1"], options.LocalResolversIpV4);
        Assert.Equal(["2001:db8::1"], options.LocalResolversIpV6);

        // The list is parsed from the string on each read, so "Quic", which is not a member,
        // throws only now.
        options.UpstreamProtocolTypeOrder = "StandardUdp,Quic";
        Assert.Throws<FormatException>(() => options.UpstreamProtocolTypeOrderList);
    }
}
