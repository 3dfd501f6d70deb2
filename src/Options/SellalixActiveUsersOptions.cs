using DraraRel.Configuration.Interfaces;

namespace DraraRel.Configuration.Options
{
    /// <summary>
    /// Bound from the "ActiveUsers" section; nullable members stay null when their keys are
    /// missing.
    /// </summary>
    public class SellalixActiveUsersOptions : ISellalixCommonOption
    {
        // Note: This matches the Json Property name, not the settings key name.
        public static string ConfigurationKey => "ActiveUsers";

        public string? Username { get; set; }

        public string? UserSID { get; set; }

        public int? DraraRelUserId { get; set; }
    }
}
