/*
 * Holds log cache storage settings: a relative base path, two database file names and a
 * millisecond threshold held as a long.
 */
namespace DraraRel.Configuration.Options
{
    using DraraRel.Configuration.Interfaces;

    public class SellalixLogCachingOptions : ISellalixCommonOption
    {
        public static string ConfigurationKey { get => "LogCaching"; }

        public string RelativeBasePath { get; set; } = default!;

        public string LogDbName { get; set; } = default!;

        public string FeaturesDbName { get; set; } = default!;

        public long MinimumRecordMilliseconds { get; set; }
    }
}
