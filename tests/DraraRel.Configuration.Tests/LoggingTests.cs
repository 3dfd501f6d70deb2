/*
 * Checks the logging that the built host sets up. It covers which categories reach the core log or
 * the Dns sub-log, how the Logs section levels filter first- and third-party categories before and
 * after a reload, and when console output appears, with its line format. Each test reads the log
 * files only after its host's using block has ended.
 */
using System;
using System.IO;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace DraraRel.Configuration.Tests;

public class LoggingTests : HostTest
{
    [Theory]
    [InlineData("Staging", ".Staging")]
    [InlineData("ProductionWhitelabel", "")]
    public void SourcesAreRoutedToCoreLogOrSubLog(string environment, string suffix)
    {
        using (var host = Build(environment))
        {
            var loggers = host.Services.GetRequiredService<ILoggerFactory>();
            // The sub-log takes "Dns.Resolver" and "dns.Cache", so the match ignores case;
            // "DnsProxy.Listener" stays in the core log because "Dns" must be a whole leading
            // segment.
            loggers.CreateLogger("DraraRel.Agent").LogWarning("core line");
            loggers.CreateLogger("Dns.Resolver").LogWarning("sub-log line");
            loggers.CreateLogger("DnsProxy.Listener").LogWarning("proxy line");
            loggers.CreateLogger("dns.Cache").LogWarning("other-case line");
        }

        // Whitelabel environments log under the legacy root; the suffix comes from
        // GetFileSuffixForEnvironment, which gives nothing for ProductionWhitelabel and ".Staging"
        // for Staging.
        var root = environment.EndsWith("Whitelabel") ? LegacyRoot : CurrentRoot;
        var core = ReadLogs(root, $"Core{suffix}");
        var subLog = ReadLogs(root, $"Dns{suffix}");
        Assert.Contains("core line", core);
        Assert.Contains("proxy line", core);
        Assert.DoesNotContain("sub-log line", core);
        Assert.Contains("sub-log line", subLog);
        Assert.Contains("other-case line", subLog);
        Assert.DoesNotContain("other-case line", core);
        Assert.DoesNotContain("core line", subLog);
        Assert.DoesNotContain("proxy line", subLog);
    }

    [Fact]
    public void LevelsFollowTheLogsSectionAndItsReloads()
    {
        var settings = Path.Combine(CurrentRoot, "Settings");
        WriteSettings(settings, "appsettings.json", """{ "Logs": { "FirstPartyLogLevel": "Warning", "ThirdPartyLogLevel": "Error" } }""");
        using (var host = Build("Development"))
        {
            // In this test, "DraraRel.Agent" is first-party and "Vendor.Library" third-party.
            var firstParty = host.Services.GetRequiredService<ILoggerFactory>().CreateLogger("DraraRel.Agent");
            var thirdParty = host.Services.GetRequiredService<ILoggerFactory>().CreateLogger("Vendor.Library");
            // At Warning, the first-party Information line is dropped; at Error, the third-party
            // Warning line is dropped.
            firstParty.LogInformation("first-party information");
            firstParty.LogWarning("first-party warning");
            thirdParty.LogWarning("third-party warning");
            thirdParty.LogError("third-party error");

            // After the reload, LogOptionsLogLevelSwitcher moves both switches: None maps above
            // Fatal, so even Critical is dropped, and Trace maps to Verbose.
            WriteSettings(settings, "appsettings.json", """{ "Logs": { "FirstPartyLogLevel": "None", "ThirdPartyLogLevel": "Trace" } }""");
            ((IConfigurationRoot)host.Services.GetRequiredService<IConfiguration>()).Reload();
            firstParty.LogCritical("first-party critical after reload");
            thirdParty.LogTrace("third-party trace after reload");
        }

        // The Development environment gives core log files named "Core.Development-….log".
        var log = ReadLogs(CurrentRoot, "Core.Development");
        Assert.DoesNotContain("first-party information", log);
        Assert.Contains("first-party warning", log);
        Assert.DoesNotContain("third-party warning", log);
        Assert.Contains("third-party error", log);
        Assert.DoesNotContain("first-party critical after reload", log);
        Assert.Contains("third-party trace after reload", log);
    }

    [Fact]
    public void ConsoleGetsLinesWithThreadIdOnlyWhenIncluded()
    {
        // Restored in finally so that a failed assertion does not leave later tests writing into
        // the StringWriter.
        var original = Console.Out;
        try
        {
            foreach (var includeConsoleLogging in new[] { true, false })
            {
                var console = new StringWriter();
                Console.SetOut(console);
                using (var host = Build("Development", includeConsoleLogging))
                {
                    host.Services.GetRequiredService<ILoggerFactory>().CreateLogger("DraraRel.Agent").LogWarning("console line");
                }

                Assert.Equal(includeConsoleLogging, console.ToString().Contains("console line"));
                if (includeConsoleLogging)
                {
                    // Expects "[WARN]", a thread id of at least three digits, and the category's
                    // last segment, "Agent", padded with spaces.
                    Assert.Matches(@"\[WARN\]\[\d{3,}\]\[Agent +\] - console line", console.ToString());
                }
            }
        }
        finally
        {
            Console.SetOut(original);
        }
    }
}
