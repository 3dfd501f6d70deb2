/*
 * Clamps three synchronization intervals of SellalixSynchronizationOptions into allowed ranges:
 * configuration and user sync to 5 minutes–1 hour, and the device feature sub-model force sync to
 * 5 minutes–1 day. PostConfigure calls one helper per interval, and the helpers are independent,
 * so their call order does not matter. Each helper logs at trace level whether it raised, lowered
 * or kept the value.
 */
using System;
using DraraRel.Configuration.Options;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace DraraRel.Configuration.Internal.PostConfigureOptions
{
	internal class SellalixSynchronizationOptionsPostConfigureOptions : IPostConfigureOptions<SellalixSynchronizationOptions>
	{
		private readonly ILogger<SellalixSynchronizationOptionsPostConfigureOptions> _logger;

		public SellalixSynchronizationOptionsPostConfigureOptions(ILogger<SellalixSynchronizationOptionsPostConfigureOptions> logger)
		{
			_logger = logger;
		}

		/// <summary>
		/// These expression-bodied properties build a new TimeSpan on every read, but the values
		/// never change, so they act as fixed limits.
		/// </summary>
		private static TimeSpan MinimumConfigurationSyncInterval => TimeSpan.FromMinutes(5);
		private static TimeSpan MaximumConfigurationSyncInterval => TimeSpan.FromHours(1);

		private static TimeSpan MinimumUserSyncInterval => TimeSpan.FromMinutes(5);
		private static TimeSpan MaximumUserSyncInterval => TimeSpan.FromHours(1);

		private static TimeSpan MinimumDeviceFeatureSubModelForceSyncInterval => TimeSpan.FromMinutes(5);
		/// <summary>
		/// The force-sync interval may go up to a full day, unlike the one-hour cap on the other
		/// two intervals.
		/// </summary>
		private static TimeSpan MaximumDeviceFeatureSubModelForceSyncInterval => TimeSpan.FromDays(1);

		public void PostConfigure(String name, SellalixSynchronizationOptions options)
		{
			CheckAndSetConfigurationSyncInterval(options);
			CheckAndSetUserSyncInterval(options);
			CheckAndSetDeviceFeatureSubModelForceSyncInterval(options);
		}

		private void CheckAndSetConfigurationSyncInterval(SellalixSynchronizationOptions options)
		{
			// The comparisons are strict, so exactly 5 minutes or exactly 1 hour is kept. A zero
			// interval is below the minimum and becomes 5 minutes, and 3 hours becomes 1 hour.
			if (options.ConfigurationSyncInterval < MinimumConfigurationSyncInterval)
			{
				_logger.LogTrace("{Name} was set to {Val} which is less than the minimum allowable value. Setting to {Min}", nameof(options.ConfigurationSyncInterval), options.ConfigurationSyncInterval, MinimumConfigurationSyncInterval);

				options.ConfigurationSyncInterval = MinimumConfigurationSyncInterval;
			}
			else if (options.ConfigurationSyncInterval > MaximumConfigurationSyncInterval)
			{
				_logger.LogTrace("{Name} was set to {Val} which is greater than the maximum allowable value. Setting to {Max}", nameof(options.ConfigurationSyncInterval), options.ConfigurationSyncInterval, MaximumConfigurationSyncInterval);

				options.ConfigurationSyncInterval = MaximumConfigurationSyncInterval;
			}
			else
			{
				// Reached only when the value lies within the range inclusive of both limits, so
				// the configured value stays untouched.
				_logger.LogTrace("{Name} was set by configuration to {Interval}.", nameof(options.ConfigurationSyncInterval), options.ConfigurationSyncInterval);
			}
		}

		private void CheckAndSetUserSyncInterval(SellalixSynchronizationOptions options)
		{
			// Same rule as the configuration interval: 2 minutes becomes 5 minutes, 90 minutes
			// becomes 1 hour, and 30 minutes is kept.
			if (options.UserSyncInterval < MinimumUserSyncInterval)
			{
				_logger.LogTrace("{Name} was set to {Val} which is less than the minimum allowable value. Setting to {Min}", nameof(options.UserSyncInterval), options.UserSyncInterval, MinimumUserSyncInterval);

				options.UserSyncInterval = MinimumUserSyncInterval;
			}
			else if (options.UserSyncInterval > MaximumUserSyncInterval)
			{
				_logger.LogTrace("{Name} was set to {Val} which is greater than the maximum allowable value. Setting to {Max}", nameof(options.UserSyncInterval), options.UserSyncInterval, MaximumUserSyncInterval);

				options.UserSyncInterval = MaximumUserSyncInterval;
			}
			else
			{
				_logger.LogTrace("{Name} was set by configuration to {Interval}.", nameof(options.UserSyncInterval), options.UserSyncInterval);
			}
		}

		private void CheckAndSetDeviceFeatureSubModelForceSyncInterval(SellalixSynchronizationOptions options)
		{
			// Example: 3 hours is within range and kept here, though the same value would be
			// lowered to 1 hour for the other two intervals. 2 days becomes 1 day.
			if (options.DeviceFeatureSubModelForceSyncInterval < MinimumDeviceFeatureSubModelForceSyncInterval)
			{
				_logger.LogTrace("{Name} was set to {Val} which is less than the minimum allowable value. Setting to {Min}", nameof(options.DeviceFeatureSubModelForceSyncInterval), options.DeviceFeatureSubModelForceSyncInterval, MinimumDeviceFeatureSubModelForceSyncInterval);

				options.DeviceFeatureSubModelForceSyncInterval = MinimumDeviceFeatureSubModelForceSyncInterval;

			}
			else if (options.DeviceFeatureSubModelForceSyncInterval > MaximumDeviceFeatureSubModelForceSyncInterval)
			{
				_logger.LogTrace("{Name} was set to {Val} which is greater than the maximum allowable value. Setting to {Max}", nameof(options.DeviceFeatureSubModelForceSyncInterval), options.DeviceFeatureSubModelForceSyncInterval, MaximumDeviceFeatureSubModelForceSyncInterval);

				options.DeviceFeatureSubModelForceSyncInterval = MaximumDeviceFeatureSubModelForceSyncInterval;
			}
			else
			{
				_logger.LogTrace("{Name} was set by configuration to {Interval}.", nameof(options.DeviceFeatureSubModelForceSyncInterval), options.DeviceFeatureSubModelForceSyncInterval);
			}
		}
	}
}
