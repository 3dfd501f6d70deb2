/*
 * Holds the time server address, port, request timeout and update interval read under the
 * NtpTimeProvider key.
 */
namespace DraraRel.Configuration.Options
{
    using System;
    using DraraRel.Configuration.Interfaces;

    public class SellalixNtpTimeProviderOptions : ISellalixCommonOption
    {
        public static string ConfigurationKey { get => "NtpTimeProvider"; }

        public string ServerAddress { get; set; } = default!;

        public int Port { get; set; }

        public TimeSpan Timeout { get; set; }

        public TimeSpan UpdateInterval { get; set; }
    }
}
