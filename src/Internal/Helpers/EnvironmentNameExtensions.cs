using System;
using DraraRel.Configuration.Constants;

namespace DraraRel.Configuration.Internal.Helpers
{
    internal static class EnvironmentNameExtensions
    {
        /// <summary>
        /// What stands between the log name and "-.log": nothing for the production environments,
        /// so production logs keep their plain names, and ".{environmentName}" for any other.
        /// </summary>
        public static string GetFileSuffixForEnvironment(this string environmentName)
            => environmentName.Equals(SellalixEnvironments.Production, StringComparison.OrdinalIgnoreCase)
               || environmentName.Equals(SellalixEnvironments.ProductionWhitelabel, StringComparison.OrdinalIgnoreCase)
                ? string.Empty
                : $".{environmentName}";
    }
}
