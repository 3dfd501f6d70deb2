/*
 * Holds upload batching settings. Initializers supply a 30-second timeout, 500-item batches, a
 * 5-minute upload interval and 15-day failure-record retention when configuration omits them;
 * UpstreamUrl may stay null.
 */
namespace DraraRel.Configuration.Options
{
    using System;
    using DraraRel.Configuration.Interfaces;

    public class SellalixMessageProcessorOptions : ISellalixCommonOption
    {
        public static string ConfigurationKey => "MessageProcessor";

        public string? UpstreamUrl { get; set; }

        public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(30);

        public int MaxBatchSize { get; set; } = 500;

        public TimeSpan UploadInterval { get; set; } = TimeSpan.FromMinutes(5);

        public TimeSpan ApiFailureRecordRetentionPeriod { get; set; } = TimeSpan.FromDays(15);
    }
}
