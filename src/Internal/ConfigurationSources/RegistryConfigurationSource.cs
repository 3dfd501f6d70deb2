/*
 * Flattens the registry tree under one base key into configuration keys. Each value becomes an
 * entry, and each subkey adds its name and ":" to the keys of its contents. Load rebuilds the data
 * from scratch each time, and a missing base key leaves the settings empty.
 */
using System;
using System.Globalization;
using Microsoft.Extensions.Configuration;
using Microsoft.Win32;

namespace DraraRel.Configuration.Internal.ConfigurationSources
{
    /// <summary>
    /// Reads HKEY_LOCAL_MACHINE\{registryBaseKey} as settings: each value is a setting and each
    /// subkey a section, and a multi-string value is a list, as a JSON array would be.
    /// </summary>
    internal sealed class RegistryConfigurationSource(string registryBaseKey) : IConfigurationSource
    {
        public IConfigurationProvider Build(IConfigurationBuilder builder) => new RegistryConfigurationProvider(registryBaseKey);

        private sealed class RegistryConfigurationProvider(string registryBaseKey) : ConfigurationProvider
        {
            public override void Load()
            {
                // Clearing first lets a reload drop settings whose registry values have since been
                // deleted.
                Data.Clear();
                using var baseKey = Registry.LocalMachine.OpenSubKey(registryBaseKey);
                if (baseKey != null)
                {
                    LoadKey(baseKey, prefix: string.Empty);
                }
            }

            private void LoadKey(RegistryKey key, string prefix)
            {
                foreach (var valueName in key.GetValueNames())
                {
                    var value = key.GetValue(valueName);
                    if (value is string[] items)
                    {
                        for (var i = 0; i < items.Length; i++)
                        {
                            // Example: a multi-string "Servers" under subkey "PolicyService"
                            // holding "a" and "b" gives "PolicyService:Servers:0" = "a" and
                            // "PolicyService:Servers:1" = "b", the same keys a JSON array would
                            // give.
                            Data[ConfigurationPath.Combine(prefix + valueName, i.ToString(CultureInfo.InvariantCulture))] = items[i];
                        }
                    }
                    else
                    {
                        // Invariant culture keeps numbers such as a DWORD 5 as "5" on any machine
                        // locale.
                        Data[prefix + valueName] = Convert.ToString(value, CultureInfo.InvariantCulture);
                    }
                }

                foreach (var subKeyName in key.GetSubKeyNames())
                {
                    using var subKey = key.OpenSubKey(subKeyName);
                    if (subKey != null)
                    {
                        // The prefix carries the whole path, so a depth of two gives keys like
                        // "A:B:Value".
                        LoadKey(subKey, prefix + subKeyName + ConfigurationPath.KeyDelimiter);
                    }
                }
            }
        }
    }
}
