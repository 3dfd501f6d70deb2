using DraraRel.Configuration.Interfaces;

namespace DraraRel.Configuration.Options
{
    /// <summary>
    /// Bound from the "Compliance" section.
    /// </summary>
    public class SellalixComplianceOptions : ISellalixCommonOption
    {
        // Note: This matches the Json Property name, not the settings key name.
        public static string ConfigurationKey => "Compliance";

        /// <summary>
        /// False when the setting is missing.
        /// </summary>
        public bool ShouldRedactPersonalInformation { get; set; }
    }
}
