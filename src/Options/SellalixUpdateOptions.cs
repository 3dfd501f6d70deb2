/*
 * Holds update check settings: the interval, a download retry count, a list of certificate issuer
 * strings and an installer component value kept as a string.
 */
namespace DraraRel.Configuration.Options
{
    using System;
    using System.Collections.Generic;
    using DraraRel.Configuration.Interfaces;

    public class SellalixUpdateOptions : ISellalixCommonOption
    {
        public static string ConfigurationKey { get => "Update"; }

        public TimeSpan UpdateInterval { get; set; }

        public int DownloadRetries { get; set; }

        public IReadOnlyCollection<string> CertificateIssuer { get; set; } = [];

        public string InstallARPSystemComponent { get; set; } = default!;
    }
}
