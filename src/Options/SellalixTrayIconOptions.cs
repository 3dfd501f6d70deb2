/*
 * Holds tray icon settings: whether it is enabled and can be exited manually, its name and section
 * header titles, and intervals for status updates and process monitoring.
 */
namespace DraraRel.Configuration.Options
{
    using System;
    using DraraRel.Configuration.Interfaces;

    public class SellalixTrayIconOptions : ISellalixCommonOption
    {
        public static string ConfigurationKey { get => "TrayIcon"; }

        public bool ManualExitEnabled { get; set; }

        public string TrayIconName { get; set; } = default!;

        public TimeSpan StatusUpdateInterval { get; set; }

        public bool Enabled { get; set; }

        public string AgentSectionHeaderTitle { get; set; } = default!;

        public string VpnSectionHeaderTitle { get; set; } = default!;

        public TimeSpan ProcessMonitoringInterval { get; set; }
    }
}
