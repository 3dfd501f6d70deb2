/*
 * Holds intervals for periodic configuration and user synchronization, and for forcing a device
 * feature sub-model sync.
 */
namespace DraraRel.Configuration.Options
{
    using System;
    using DraraRel.Configuration.Interfaces;

    public class SellalixSynchronizationOptions : ISellalixCommonOption
    {
        public static string ConfigurationKey { get => "Synchronization"; }

        public TimeSpan ConfigurationSyncInterval { get; set; }

        public TimeSpan UserSyncInterval { get; set; }

        public TimeSpan DeviceFeatureSubModelForceSyncInterval { get; set; }
    }
}
