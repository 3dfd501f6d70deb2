/*
 * Clamps the bound SellalixMessageProcessorOptions into fixed ranges and logs a warning for each
 * value it changes. Batch size is held to 10–500 and upload interval to 30 seconds–1 hour, while
 * timeout and failure-record retention only have upper limits of 1 minute and 90 days.
 */
using System;
using DraraRel.Configuration.Options;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace DraraRel.Configuration.Internal.PostConfigureOptions
{
	internal class SellalixMessageProcessorOptionsPostConfigureOptions : IPostConfigureOptions<SellalixMessageProcessorOptions>
	{
		private static readonly TimeSpan MinUploadInterval = TimeSpan.FromSeconds(30);
		private static readonly TimeSpan MaxUploadInterval = TimeSpan.FromHours(1);
		private static readonly TimeSpan MaxTimeout = TimeSpan.FromMinutes(1);
		private static readonly TimeSpan MaxRetentionPeriod = TimeSpan.FromDays(90);

		private const Int32 MinBatchSize = 10;
		private const Int32 MaxBatchSize = 500;

		private readonly ILogger<SellalixMessageProcessorOptions> _logger;

		public SellalixMessageProcessorOptionsPostConfigureOptions(ILogger<SellalixMessageProcessorOptions> logger)
		{
			_logger = logger;
		}

		public void PostConfigure(String name, SellalixMessageProcessorOptions options)
		{
			// There is no lower bound, so zero or negative timeouts pass through unchanged.
			if (options.Timeout > MaxTimeout)
			{
				_logger.LogWarning("Timeout of {Timeout} is over the maximum allowed. Assigning to {MaxTimeout}.", options.Timeout, MaxTimeout);

				options.Timeout = MaxTimeout;
			}

			// The minimum and maximum checks are separate ifs, but since 10 < 500 at most one
			// applies: 5 becomes 10 and 1000 becomes 500.
			if (options.MaxBatchSize < MinBatchSize)
			{
				_logger.LogWarning("Max Batch Size of {Batch} is under the minimum allowed. Assigning to {MinBatchSize}.", options.MaxBatchSize, MinBatchSize);

				options.MaxBatchSize = MinBatchSize;
			}

			if (options.MaxBatchSize > MaxBatchSize)
			{
				_logger.LogWarning("Max Batch Size of {Batch} is over the maximum allowed. Assigning to {MaxBatchSize}.", options.MaxBatchSize, MaxBatchSize);

				options.MaxBatchSize = MaxBatchSize;
			}

			// Example: 10 seconds is raised to 30 seconds and 2 hours is lowered to 1 hour;
			// anything in between is kept.
			if (options.UploadInterval < MinUploadInterval)
			{
				_logger.LogWarning("Upload Interval of {Interval} is under the minimum allowed. Assigning to {MinimumUpdateInterval}.", options.UploadInterval, MinUploadInterval);

				options.UploadInterval = MinUploadInterval;
			}

			if (options.UploadInterval > MaxUploadInterval)
			{
				_logger.LogWarning("Upload Interval of {Interval} is over the maximum allowed. Assigning to {MaximumUpdateInterval}.", options.UploadInterval, MaxUploadInterval);

				options.UploadInterval = MaxUploadInterval;
			}

			// Only capped from above, so a zero or negative retention period is kept.
			if (options.ApiFailureRecordRetentionPeriod > MaxRetentionPeriod)
			{
				_logger.LogWarning("API Failure Record Retention Period of {Retention} is over the maximum allowed. Assigning to {MaxRetentionPeriod}.", options.ApiFailureRecordRetentionPeriod, MaxRetentionPeriod);

				options.ApiFailureRecordRetentionPeriod = MaxRetentionPeriod;
			}
		}
	}
}
