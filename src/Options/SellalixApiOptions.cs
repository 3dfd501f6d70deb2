using System;
using DraraRel.Configuration.Interfaces;

namespace DraraRel.Configuration.Options
{
    public class SellalixApiOptions : ISellalixCommonOption
    {
        // Note: This matches the Json Property name, not the settings key name.
        public static string ConfigurationKey => "Api";

        /// <summary>
        /// Zero unless configured, since no default is set.
        /// </summary>
        public TimeSpan DelayBetweenRequests { get; set; }

        /// <summary>
        /// No default is set, so it is null if the setting is missing, despite being declared
        /// non-nullable.
        /// </summary>
        public string BaseUrl { get; set; } = null!;
    }
}
