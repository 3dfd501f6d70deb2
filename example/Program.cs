/*
 * Builds a host through ApplicationBootstrapper with a Dns sub-log, writes one warning to the core
 * log and one to the sub-log, then prints the environment, content root, log directory and three
 * bound option values. The host is disposed when the using block ends, after every read.
 */
using System;
using System.Collections.Generic;
using DraraRel.Configuration;
using DraraRel.Configuration.Options;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

// Events from "DraraRel.Dns" and below go to the Dns sub-log instead of the core log.
var subLogs = new Dictionary<string, IReadOnlyCollection<string>> { ["Dns"] = ["DraraRel.Dns"] };
// The third argument names the core log files, as "Core" does in the tests.
var builder = ApplicationBootstrapper.CreateApplicationBuilder(args, "DraraRel.Configuration.Example", "Example", subLogs);

using (var host = builder.Build())
{
    var loggerFactory = host.Services.GetRequiredService<ILoggerFactory>();
    loggerFactory.CreateLogger("DraraRel.Example").LogWarning("Example host started.");
    loggerFactory.CreateLogger("DraraRel.Dns.Resolver").LogWarning("This line goes to the Dns sub-log.");

    var environment = host.Services.GetRequiredService<IHostEnvironment>();
    var loopbackProxy = host.Services.GetRequiredService<IOptions<SellalixLoopbackProxyOptions>>().Value;
    var registration = host.Services.GetRequiredService<IOptions<SellalixRegistrationOptions>>().Value;
    Console.WriteLine($"Environment: {environment.EnvironmentName}");
    Console.WriteLine($"Content root: {environment.ContentRootPath}");
    Console.WriteLine($"Log directory: {environment.GetLogDirectory()}");
    // With no settings, the tests expect StandardUdp, StandardTcp, DnsOverTls here.
    Console.WriteLine($"Upstream protocol order: {string.Join(", ", loopbackProxy.UpstreamProtocolTypeOrderList)}");
    Console.WriteLine($"IPv4 listener addresses: {string.Join(", ", loopbackProxy.ListenerIPv4Addresses)}");
    Console.WriteLine($"Custom tags: {string.Join(", ", registration.CustomTags)}");
}
