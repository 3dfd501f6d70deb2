/*
 * Holds the Filtering section: a master switch and whether uninstall clears registry data.
 */
namespace DraraRel.Configuration.Options
{
    using DraraRel.Configuration.Interfaces;

    public class SellalixFilteringOptions : ISellalixCommonOption
    {
        public static string ConfigurationKey { get => "Filtering";}

        public bool IsEnabled { get; set; }

        public bool ClearRegistryOnUninstall { get; set; }
    }
}
