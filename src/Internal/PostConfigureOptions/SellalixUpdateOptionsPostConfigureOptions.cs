using DraraRel.Configuration.Options;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;

namespace DraraRel.Configuration.Internal.PostConfigureOptions
{
    /// <summary>
    /// PostConfigureOptions class for <see cref="SellalixUpdateOptions"/> to ensure options are set correctly.
    /// </summary>
    internal class SellalixUpdateOptionsPostConfigureOptions : IPostConfigureOptions<SellalixUpdateOptions>
    {
        private readonly ILogger _logger;
        private readonly TimeSpan _defaultTime;

        /// <summary>
        /// Initializes a new instance of the <see cref="SellalixUpdateOptionsPostConfigureOptions"/> class with required dependencies.
        /// </summary>
        /// <param name="logger">The <see cref="ILogger{TCategoryName}"/> to be used for logging output from the this class.</param>
        public SellalixUpdateOptionsPostConfigureOptions(ILogger<SellalixUpdateOptions> logger)
        {
            _logger = logger;

            // The interval is drawn once per instance, so every options name post-configured by
            // this instance shares the same random value and spreads checks across clients.
            // Random.Next's upper bound is exclusive, so 49 yields whole hours from 6 to 48
            // inclusive; using 48 would drop the 48-hour case.
            _defaultTime = TimeSpan.FromHours(new Random().Next(6, 49));
            // Logged once per instance, so the chosen value appears even if no options are
            // post-configured.
            _logger.LogInformation("Random Auto Update Interval Time set to {AutoUpdateInterval} at startup.", _defaultTime);
        }

        /// <summary>
        /// Implementation of the <see cref="M:IPostConfigureOptions{TOptions}.PostConfigure(string, TOptions)"/>.
        /// </summary>
        /// <param name="name">Name of the configuration being parsed.</param>
        /// <param name="options">Configured options.</param>
        public void PostConfigure(string name, SellalixUpdateOptions options)
        {
            // Check for update interval
            if (options.UpdateInterval == TimeSpan.Zero)
            {
                // Only TimeSpan.Zero counts as unset; any other configured value, including a
                // negative one, is kept as given.
                _logger.LogTrace("Auto Update Interval was not set by configuration. Will assign the randomly selected time at startup of {AutoUpdateInterval}.", _defaultTime);
                options.UpdateInterval = _defaultTime;
            }
            else
            {
                _logger.LogTrace("Auto Update Interval was set by configuration to {AutoUpdateInterval}.", options.UpdateInterval);
            }
        }
    }
}
