using System;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Win32;

namespace DraraRel.Configuration.Internal.Extensions
{
    internal static class RegistryKeyExtensions
    {
        /// <summary>
        /// False when the value is absent; otherwise its comma-separated parts, trimmed and without
        /// empty parts, so that an empty value gives an empty list.
        /// </summary>
        public static bool TryReadCommaSeparatedStringValue(this RegistryKey key, string name, out IReadOnlyCollection<string>? values)
        {
            if (key.GetValue(name) is not { } value)
            {
                values = null;
                return false;
            }

            values = Convert.ToString(value, CultureInfo.InvariantCulture)!
                .Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries);
            return true;
        }
    }
}
