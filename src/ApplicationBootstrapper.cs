using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DraraRel.Configuration.Constants;
using DraraRel.Configuration.Internal.ConfigurationSources;
using DraraRel.Configuration.Internal.Helpers;
using DraraRel.Configuration.Options;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Serilog;
using Serilog.Events;
using Serilog.Exceptions;
using Serilog.Extensions.Logging;
using Serilog.Filters;
using System.Text;

namespace DraraRel.Configuration
{
    /// <summary>
    /// Shared by every service host so that all of them resolve folders, settings sources and
    /// logging the same way.
    /// </summary>
    public static class ApplicationBootstrapper
    {
        /// <summary>Configure the application builder with all of the shared code common to all of the hosts to process: config sources, database setup, logging setup, and dependency injection.</summary>
        public static HostApplicationBuilder CreateApplicationBuilder(string[] args, string applicationName, string logName, IReadOnlyDictionary<string, IReadOnlyCollection<string>>? additionalLogFilesForSources = null, bool includeConsoleLogging = true)
        {
            // Must run before the builder is created, because the environment name and content
            // root are fixed in its settings.
            var (environmentName, contentRoot, registryBaseKey) = GetHostEnvironmentInformation();

            // Create the application builder settings so we can disable some defaults and pre-configure the environment.
            // Be sure to keep all the dependencies in Directory.Packages.props even if they are not obviously used in this project - some of the dependencies are used transitively via another library like Serilog.
            // Use of the `IWebHostEnvironment interface is not permitted inside this method.
            var builder = new HostApplicationBuilder(new HostApplicationBuilderSettings
            {
                ApplicationName = applicationName,

                Args = args,

                // One of the host defaults, disabled so we can insert our own as needed after clearing sources below.
                ContentRootPath = contentRoot,

                // Disable a ton of internal defaults, which also break source-generation of DI, because they reflect on and wire up all the IHost types.
                // Re-including defaults is done via a bunch of calls:
                // - builder.Configuration is setup manually
                // - builder.Environment is configured by the EnvironmentName property here
                // - builder.Logging is setup manually
                DisableDefaults = true,

                // Use a different environment namespace from ASPNETCORE_ENVIRONMENT to prevent any confusion and not do any work for the dev team.
                EnvironmentName = environmentName,
            });

            // Configuration is set up before logging because the logger provider reads
            // SellalixLogOptions, which are bound from these sources.
            ConfigureConfiguration(builder, contentRoot, registryBaseKey, args);
            ConfigureLogging(builder, logName, additionalLogFilesForSources, includeConsoleLogging);
            ConfigureWindowsEventLogging(builder);

            return builder;
        }

        /// <summary>
        /// Later sources override earlier ones. The order is defaults JSON, registry, environment
        /// JSON, appsettings.json, overrides JSON, SELLALIX__ environment variables, then the
        /// command line.
        /// </summary>
        private static void ConfigureConfiguration(IHostApplicationBuilder builder, string contentRoot, string registryBaseKey, string[] args)
        {
            // Clear default sources.
            // NOTE: Registry and command-line options must be last, but JSON files versus environment variables are order-independent.
            builder.Configuration.Sources.Clear();

            // Configure JSON settings files.
            string applicationBaseDirectory = AppContext.BaseDirectory ?? Directory.GetCurrentDirectory();
            // Each JSON file is looked for in the install folder first and then in the Settings
            // folder, so a copy in Settings wins for the same key.
            var applicationDirectoryProvider = new PhysicalFileProvider(applicationBaseDirectory);
            var settingsDirectoryProvider = new PhysicalFileProvider(Path.Combine(contentRoot, "Settings"));
            // The tuple is passed by ref so that the static local function can reach both
            // providers without capturing anything.
            static void addJsonFile(string fileName, ref (IHostApplicationBuilder builder, PhysicalFileProvider applicationDirectoryProvider, PhysicalFileProvider settingsDirectoryProvider) snapshot)
            {
                snapshot.builder.Configuration.AddJsonFile(snapshot.applicationDirectoryProvider, fileName, reloadOnChange: true, optional: true);
                snapshot.builder.Configuration.AddJsonFile(snapshot.settingsDirectoryProvider, fileName, reloadOnChange: true, optional: true);
            }
            var snapshot = (builder, applicationDirectoryProvider, settingsDirectoryProvider);
            // Added before the registry source, so registry values override the shipped defaults.
            addJsonFile("appsettings.Defaults.json", ref snapshot);

            // Configure remote registry keys with a json-like format.
            builder.Configuration.Sources.Add(new RegistryConfigurationSource(registryBaseKey));

            // Still honor older config settings.
            addJsonFile($"appsettings.{builder.Environment.EnvironmentName}.json", ref snapshot);
            // Added after the registry source, so this file still overrides registry values.
            addJsonFile("appsettings.json", ref snapshot);
            addJsonFile("appsettings.Overrides.json", ref snapshot);

            // Configure environment variables and command-line after the (normal) config sources so they can override everything else.
            builder.Configuration.AddEnvironmentVariables("SELLALIX__");
            // The command line is added last, so its arguments take precedence over every other
            // source.
            builder.Configuration.AddCommandLine(args);

            // Add our centralized configuration logic to clean up application configuration so it can just be used, and ensure it is available before we build the DI container.
            builder.Services.AddDraraRelOptionsSupport(builder.Configuration);
        }

        /// <summary>
        /// Registers the provider factory only; the Serilog pipeline is built when the container
        /// first resolves ILoggerProvider.
        /// </summary>
        private static void ConfigureLogging(IHostApplicationBuilder builder, string logName, IReadOnlyDictionary<string, IReadOnlyCollection<string>>? additionalLogFilesForSources = null, bool includeConsoleLogging = true)
        {
            // Configure the application logger.
            // NOTE: This should only be called ONCE PER HOST and before the container is built - the expressions provided to it are compiled dynamically at runtime!
            builder.Services.AddLogging(loggingBuilder =>
            {
                // Default is "Microsoft.Extensions.Logging.LoggerFactory" source name if not overridden, Information level.
                // The "DraraRel" and "CyberSight" namespaces inside the parent namespace is setup in code to explicitly use a different level.
                loggingBuilder.ClearProviders();
                // Only Serilog's own level switches filter events; a lower filter here would drop
                // events before the switches can see them.
                loggingBuilder.AddFilter<SerilogLoggerProvider>(null, LogLevel.Trace); // allow all messages (normalized Serilog levels) to propagate to Serilog, which has external configuration levels
            });

            // Making the service to configure a singleton is REQUIRED to avoid it having scoped (per http request) lifetime, because it is silently called only once per app runtime instance and has shared state that has to be disposed of together in a properly singleton.
            builder.Services.AddSingleton<ILoggerProvider, SerilogLoggerProvider>((sp) =>
            {
                var environment = sp.GetRequiredService<IHostEnvironment>();
                var optionsMonitor = sp.GetRequiredService<IOptionsMonitor<SellalixLogOptions>>();
                // Levels follow the options monitor, so a reloaded settings file can change the
                // levels without a restart.
                var firstPartyLogLevelSwitch = new LogOptionsLogLevelSwitcher(optionsMonitor, x => x.FirstPartyLogLevel);
                var thirdPartyLogLevelSwitch = new LogOptionsLogLevelSwitcher(optionsMonitor, x => x.ThirdPartyLogLevel);

                // For demystification: Serilog.Enrichers.Demystifier
                // For exceptions: Serilog.Exceptions
                // For environment: Serilog.Enrichers.Environment
                // Enforce levels dynamically:
                //  - [TheService] log messages (which are controlled dynamically externally)
                //  - [Everything else] log messages (which are controlled dynamically externally)
                var configuration = new LoggerConfiguration()
                    .MinimumLevel.ControlledBy(thirdPartyLogLevelSwitch)
                    .MinimumLevel.Override("DraraRel", firstPartyLogLevelSwitch)
                    .MinimumLevel.Override("CyberSight", firstPartyLogLevelSwitch)
                    .Enrich.FromLogContext()
                    .Enrich.WithDemystifiedStackTraces()
                    .Enrich.WithExceptionDetails()
                    .Enrich.WithEnvironmentName()
                    .Enrich.WithThreadId();

                // Writes to all sinks go through a queue of 10,000 events, so slow disk or console
                // output does not block the threads that log.
                configuration.WriteTo.Async(asyncSink =>
                {
                    // The source column shows only the text after the last '.', padded to 40
                    // characters, e.g. "DraraRel.Dns.QueryHandler" shows as "QueryHandler".
                    string consoleOutputTemplate = "{UtcDateTime(@t):yyyy-MM-dd HH:mm:ss.fffZ}[{@l:u4}][{ThreadId:000}][{Substring(SourceContext, LastIndexOf(SourceContext, '.') + 1),-40}] - {@m:lj}\n{@x}";
                    var outputFormatter = new Serilog.Templates.ExpressionTemplate(consoleOutputTemplate);
                    if (includeConsoleLogging)
                    {
                        // A null level switch means the console receives every event that passed
                        // the logger-wide minimum levels.
                        asyncSink.Console(outputFormatter, levelSwitch: null);
                    }

                    // Log all events that do not match a log source group from the additionalLogFilesForSources key/value (defaults to all events already sent due to earlier WriteTo calls).
                    // NOTE: This excludes events that also match any other sink's groups, which means they logged somewhere but will not show up in the catch-all log.
                    string coreLogFile = Path.Combine(environment.GetLogDirectory(), $"{logName}{builder.Environment.EnvironmentName.GetFileSuffixForEnvironment()}-.log");
                    // Filled in while the sub-log sinks are configured, and read only when events
                    // are filtered, so it is complete before the first event.
                    var coreLogFileExcludedSources = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                    // A null or empty map leaves the exclusion set empty, so the core log receives
                    // everything.
                    if (additionalLogFilesForSources is { Count: > 0 })
                    {
                        foreach (var additionalLogFileForSources in additionalLogFilesForSources)
                        {
                            // With key "Dns" and a rolling interval of a day, the files come out
                            // as Dns<suffix>-yyyyMMdd.log, the date being inserted where the dash
                            // is.
                            string subLogFile = Path.Combine(environment.GetLogDirectory(), $"{additionalLogFileForSources.Key}{builder.Environment.EnvironmentName.GetFileSuffixForEnvironment()}-.log");

                            asyncSink.Logger(lc =>
                            {
                                // Duplicate prefixes collapse here; matching ignores case, in the
                                // same way as the exclusion set.
                                var includedSourcesForSubLog = additionalLogFileForSources.Value.ToHashSet(StringComparer.OrdinalIgnoreCase);

                                lc.Filter.ByIncludingOnly(MatchesAnySource(includedSourcesForSubLog));
                                foreach (var includedPrefix in additionalLogFileForSources.Value)
                                {
                                    // Any source routed to a sub-log is left out of the core log,
                                    // so each event lands in at most one file.
                                    coreLogFileExcludedSources.Add(includedPrefix);
                                }

                                // Each file rolls daily or at 10 MB, keeping up to 5 files that
                                // are no more than 7 days old.
                                lc
                                    .WriteTo
                                    .File(outputFormatter,
                                          path: subLogFile,
                                          restrictedToMinimumLevel: LogEventLevel.Verbose,
                                          fileSizeLimitBytes: 10 * 1_024 * 1_024, // 10 MB
                                          rollOnFileSizeLimit: true,
                                          retainedFileCountLimit: 5,
                                          retainedFileTimeLimit: TimeSpan.FromDays(7),
                                          buffered: false,
                                          flushToDiskInterval: TimeSpan.FromSeconds(1),
                                          rollingInterval: RollingInterval.Day,
                                          shared: false,
                                          encoding: Encoding.UTF8);
                            });
                        }
                    }

                    // Added after all sub-loggers, so its exclusion set already holds every
                    // prefix.
                    asyncSink.Logger(lc =>
                    {
                        lc.Filter.ByExcluding(MatchesAnySource(coreLogFileExcludedSources));

                        // Each file rolls daily or at 20 MB, keeping up to 10 files that are no
                        // more than 7 days old.
                        lc
                            .WriteTo
                            .File(outputFormatter,
                                  path: coreLogFile,
                                  restrictedToMinimumLevel: LogEventLevel.Verbose,
                                  fileSizeLimitBytes: 20 * 1_024 * 1_024, // 20 MB
                                  rollOnFileSizeLimit: true,
                                  retainedFileCountLimit: 10,
                                  retainedFileTimeLimit: TimeSpan.FromDays(7),
                                  buffered: false,
                                  flushToDiskInterval: TimeSpan.FromSeconds(1),
                                  rollingInterval: RollingInterval.Day,
                                  shared: false,
                                  encoding: Encoding.UTF8);
                    });
                }, bufferSize: 10_000); // Note the memory consumption if this changes.

                // dispose: true ties the Serilog logger's lifetime to this provider, so buffered
                // async events are flushed when the container disposes it.
                return new SerilogLoggerProvider(configuration.CreateLogger(), dispose: true);
            });

            // DO NOT use Host.UseSerilog(), as it will duplicate services already registered above!
        }

        /// <summary>Configures the application for event log logging.</summary>
        private static void ConfigureWindowsEventLogging(IHostApplicationBuilder builder)
        {
            // Configure Windows event logging capabilities too; the event log exists only on Windows.
            if (OperatingSystem.IsWindows())
            {
                builder.Logging.AddEventLog();
            }

            builder.Logging.AddFilter<Microsoft.Extensions.Logging.EventLog.EventLogLoggerProvider>("*", LogLevel.Error);
        }

        /// <summary>
        /// Matches a prefix only at a namespace boundary, e.g. "Dns" matches "Dns" and "Dns.Cache"
        /// but not "DnsProxy".
        /// </summary>
        private static Func<LogEvent, bool> MatchesAnySource(IReadOnlyCollection<string> matchSources)
        {
            // Events without a SourceContext string never match, so they are never routed to a
            // sub-log and always reach the core log.
            return Matching.WithProperty<string>("SourceContext", sourceContext =>
                sourceContext != null &&
                matchSources.Any(matchSource => sourceContext.AsSpan().StartsWith(matchSource, StringComparison.OrdinalIgnoreCase) && (sourceContext.Length == matchSource.Length || sourceContext[matchSource.Length] == '.'))); // Check if is exact match or continues with a '.' namespace/class boundary
        }

        /// <summary>Gets important information used to configure the host, including finding the log directory.</summary>
        private static (
            string EnvironmentName,
            string ContentRoot,
            string RegistryBaseKey
        )
        GetHostEnvironmentInformation()
        {
            // The Create option makes the ProgramData folder if it is missing, so the paths built
            // from it below are usable.
            string programDataDirectory = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData, Environment.SpecialFolderOption.Create);
            string legacyDnsAgentDirectory = Path.Combine(programDataDirectory, "DNS Agent");
            string currentDnsAgentDirectory = Path.Combine(programDataDirectory, "DraraRel, Inc");

            // Check for an environment variable first so we can work off one normalized local variable by filling in defaults.
            // NOTE: This is because ASPNETCORE_ENVIRONMENT is already in use for other development needs!
            string? environmentName = Environment.GetEnvironmentVariable("SELLALIX__ENVIRONMENT", EnvironmentVariableTarget.Machine)
                                        ?? Environment.GetEnvironmentVariable("SELLALIX__ENVIRONMENT", EnvironmentVariableTarget.Process);

            // An explicit environment name decides on its own; otherwise the layout of folders on
            // disk decides.
            bool isWhitelabel;
            // The machine-level variable is checked before the process-level one, so it wins when
            // both are set.
            if (!string.IsNullOrWhiteSpace(environmentName))
            {
                // This is useful for development or beta-testing, in case a user has both on one system.
                isWhitelabel = environmentName.EndsWith(SellalixEnvironments.WhitelabelSuffix, StringComparison.OrdinalIgnoreCase);
            }
            else if (Directory.Exists(legacyDnsAgentDirectory) || !Directory.Exists(currentDnsAgentDirectory))
            {
                // Infer the environment: whitelabel if the legacy directory exists (which may not be true on new whitelabel installs!) or if the current directory is missing.
                // But create the folder in case the installer wasn't configured to ship us the defaults we expect.
                isWhitelabel = true;
            }
            else
            {
                // Reached only when no environment is set, the legacy folder is absent, and the
                // current folder exists.
                isWhitelabel = false;
            }

            if (string.IsNullOrWhiteSpace(environmentName))
            {
                // Filled in only when no name was supplied; an explicit name is kept as given,
                // even if it differs from the inferred install kind.
                environmentName = isWhitelabel ? SellalixEnvironments.ProductionWhitelabel : SellalixEnvironments.Production;
            }
            // The folder choice and the registry key below both depend only on isWhitelabel, so
            // they always agree with each other.
            string contentRoot = isWhitelabel ? legacyDnsAgentDirectory : currentDnsAgentDirectory;
            // Logs and Settings are created here, so the file providers and log sinks can assume
            // the folders exist.
            Directory.CreateDirectory(contentRoot);
            Directory.CreateDirectory(Path.Combine(contentRoot, "Logs"));
            Directory.CreateDirectory(Path.Combine(contentRoot, "Settings"));

            // This key is relative and has no hive prefix, unlike the one from GetRegistryBaseKey.
            string registryBaseKey = isWhitelabel ? @"SOFTWARE\DNSAgent\Agent" : @"SOFTWARE\DraraRel\Agent";

            // environmentName is non-empty at this point because the block above fills it in.
            return (environmentName!, contentRoot, registryBaseKey);
        }
    }
}
