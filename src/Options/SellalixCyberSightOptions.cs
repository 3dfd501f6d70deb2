/*
 * Holds settings read under the CyberSight key: on/off switches for the feature and its browser
 * extension, plus a download URL.
 */
namespace DraraRel.Configuration.Options
{
    using DraraRel.Configuration.Interfaces;

    public class SellalixCyberSightOptions : ISellalixCommonOption
    {
        public static string ConfigurationKey { get => "CyberSight"; }

        public bool IsEnabled { get; set; }

        public bool IsBrowserExtensionEnabled { get; set; }

        public string CyberSightDownloadUrl { get; set; } = default!;
    }
}
