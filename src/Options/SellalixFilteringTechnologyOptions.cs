/*
 * Holds the proxy method choice; post-configuration switches Transparent to Loopback on Windows
 * versions or server editions where it is unsupported.
 */
namespace DraraRel.Configuration.Options
{
    using DraraRel.Configuration.Interfaces;
    using DraraRel.Configuration.Enums;

    public class SellalixFilteringTechnologyOptions : ISellalixCommonOption
    {
        public static string ConfigurationKey { get => "FilteringTechnology"; }

        public ProxyMethod ProxyMethod { get; set; }
    }
}
