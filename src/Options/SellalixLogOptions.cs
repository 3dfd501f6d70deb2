/*
 * Holds separate minimum log levels for first-party and third-party loggers, read under the Logs
 * key.
 */
namespace DraraRel.Configuration.Options
{
    using DraraRel.Configuration.Interfaces;
    using Microsoft.Extensions.Logging;

    public class SellalixLogOptions : ISellalixCommonOption
    {
        public static string ConfigurationKey { get => "Logs"; }

        public LogLevel FirstPartyLogLevel { get; set; }

        public LogLevel ThirdPartyLogLevel { get; set; }
    }
}
