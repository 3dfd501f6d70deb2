/*
 * Clamps the diagnostics update interval after options binding: any value outside 6 to 48 hours is
 * replaced by a random whole-hour count in that range, and a warning is logged. This includes the
 * zero that an unset TimeSpan holds.
 */
namespace DraraRel.Configuration.Internal.PostConfigureOptions
{
    using System;
    using DraraRel.Configuration.Options;
    using Microsoft.Extensions.Logging;
    using Microsoft.Extensions.Options;

    internal class SellalixDiagnosticsOptionsPostConfigureOptions : IPostConfigureOptions<SellalixDiagnosticsOptions>
    {
        private readonly ILogger<SellalixDiagnosticsOptions> _logger;
        private static readonly Random _random = new Random();

        public SellalixDiagnosticsOptionsPostConfigureOptions(ILogger<SellalixDiagnosticsOptions> logger)
        {
            _logger = logger;
        }

        private const int MaxHours = 48;
        private const int MinHours = 6;

        public void PostConfigure(string name, SellalixDiagnosticsOptions options)
        {
            // The bounds are inclusive, so exactly 6 or 48 hours is kept, while 5.5 or 48.5 hours
            // is replaced.
            if (options.UpdateInterval.TotalHours > MaxHours || options.UpdateInterval.TotalHours < MinHours)
            {
                // Next excludes its upper bound, so MaxHours + 1 lets 48 itself be picked.
                var randomHours = _random.Next(MinHours, MaxHours + 1);
                _logger.LogWarning("Auto Update Interval is invalid. Will assign a random hour count of {NewAutoUpdateInterval}.", randomHours);
                options.UpdateInterval = TimeSpan.FromHours(randomHours);
            }
        }
    }
}
