/*
 * Holds block-page settings that the options registration binds from the "BlockPage" configuration
 * section.
 */
using System;
using System.Collections.Generic;
using DraraRel.Configuration.Interfaces;

namespace DraraRel.Configuration.Options
{
    public class SellalixBlockPageOptions : ISellalixCommonOption
    {
        public static string ConfigurationKey => "BlockPage";

        public string? IPv4Address { get; set; }

        public string? IPv6Address { get; set; }

        public string? FilterShAddress { get; set; }

        /// <summary>
        /// Empty by default, so callers can enumerate it when configuration supplies no suffixes.
        /// </summary>
        public IReadOnlyCollection<string> FilterShSuffixes { get; set; } = Array.Empty<string>();
    }
}
