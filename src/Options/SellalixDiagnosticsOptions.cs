/*
 * Holds diagnostics download, retry and script settings read under the Diagnostics key.
 */
namespace DraraRel.Configuration.Options
{
    using System;
    using DraraRel.Configuration.Interfaces;

    public class SellalixDiagnosticsOptions : ISellalixCommonOption
    {
        public static string ConfigurationKey { get => "Diagnostics"; }

        public string DownloadUrl { get; set; } = default!;

        /// <summary>
        /// After binding, a value outside 6 to 48 hours is replaced by a random whole number of
        /// hours within that range.
        /// </summary>
        public TimeSpan UpdateInterval { get; set; }

        public int DownloadRetries { get; set; }

        public string ScriptFileName { get; set; } = default!;

        public string DiagnosticsZipFileName { get; set; } = default!;

        public string ScriptDownloadUrlBase { get; set; } = default!;

        public string DiagnosticsDirectory { get; set; } = default!;
    }
}
