using System;
using DraraRel.Configuration.Constants;

namespace Microsoft.Extensions.Hosting;

/// <summary>
/// Declared in the Microsoft.Extensions.Hosting namespace so these helpers appear next to the
/// built-in IsDevelopment and IsProduction checks.
/// </summary>
public static class IHostEnvironmentExtensions
{
    /// <summary>Returns true if the environment is a whitelabel environment.</summary>
    public static bool IsWhitelabeled(this IHostEnvironment environment)
        => environment.EnvironmentName.EndsWith(SellalixEnvironments.WhitelabelSuffix, StringComparison.OrdinalIgnoreCase);

    /// <summary>Returns true if the environment is the production whitelabeled environment.</summary>
    public static bool IsProductionWhitelabel(this IHostEnvironment environment)
        => environment.IsEnvironment(SellalixEnvironments.ProductionWhitelabel);

    /// <summary>Returns true if the environment is the staging whitelabeled environment.</summary>
    public static bool IsStagingWhitelabel(this IHostEnvironment environment)
        => environment.IsEnvironment(SellalixEnvironments.StagingWhitelabel);

    /// <summary>Returns true if the environment is the development whitelabeled environment.</summary>
    public static bool IsDevelopmentWhitelabel(this IHostEnvironment environment)
        => environment.IsEnvironment(SellalixEnvironments.DevelopmentWhitelabel);

    /// <summary>Gets the logs directory for the application.</summary>
    /// <param name="environment">The hosting environment.</param>
    /// <returns>The absolute path to the logs directory.</returns>
    public static string GetLogDirectory(this IHostEnvironment environment)
    {
        // PhysicalPath is resolved against the content root whether or not the folder exists;
        // GetHostEnvironmentInformation creates it before the host is built.
        return environment.ContentRootFileProvider.GetFileInfo("Logs").PhysicalPath;
    }

    /// <summary>Gets the settings directory for the application.</summary>
    /// <param name="environment">The hosting environment.</param>
    /// <returns>The absolute path to the settings directory.</returns>
    public static string GetSettingsDirectory(this IHostEnvironment environment)
    {
        // Must stay in step with the "Settings" folder that ConfigureConfiguration reads JSON
        // files from.
        return environment.ContentRootFileProvider.GetFileInfo("Settings").PhysicalPath;
    }

    /// <summary>Gets the base location for the configuration settings.</summary>
    /// <param name="environment">The hosting environment.</param>
    /// <returns>The registry path.</returns>
    public static string GetRegistryBaseKey(this IHostEnvironment environment)
    {
        // The suffix test is case-insensitive, so any environment whose name ends with the
        // whitelabel suffix uses the whitelabel key.
        if (IsWhitelabeled(environment))
        {
            // Unlike the key from GetHostEnvironmentInformation, this one is prefixed with the
            // LocalMachine hive name.
            return @$"{Microsoft.Win32.Registry.LocalMachine.Name}\SOFTWARE\DNSAgent\Agent";
        }
        else
        {
            return @$"{Microsoft.Win32.Registry.LocalMachine.Name}\SOFTWARE\DraraRel\Agent";
        }
    }
}
