// Replaces the Serilog.Enrichers.Demystifier package, which the NuGet registry here does not
// serve: the one extension method that ApplicationBootstrapper calls, handing each event's
// exception to Ben.Demystifier so that logged stack traces come out demystified.
using System.Diagnostics;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;

namespace Serilog
{
    public static class DemystifiedStackTracesExtensions
    {
        public static LoggerConfiguration WithDemystifiedStackTraces(this LoggerEnrichmentConfiguration enrich)
            => enrich.With<DemystifiedStackTraceEnricher>();

        private sealed class DemystifiedStackTraceEnricher : ILogEventEnricher
        {
            public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory) => logEvent.Exception?.Demystify();
        }
    }
}
