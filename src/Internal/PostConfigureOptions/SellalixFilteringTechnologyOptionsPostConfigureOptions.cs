using System;
using DraraRel.Configuration.Enums;
using DraraRel.Configuration.Options;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.Win32;

namespace DraraRel.Configuration.Internal.PostConfigureOptions
{
	/// <summary>
	/// Downgrades Transparent to Loopback on Windows builds below 10.0.10240 or on any server or
	/// domain-controller product type.
	/// </summary>
	internal class SellalixFilteringTechnologyOptionsPostConfigureOptions : IPostConfigureOptions<SellalixFilteringTechnologyOptions>
	{
		/// <summary>
		/// Compared as a Version, so 10.0.10240.x qualifies and 6.3 does not.
		/// </summary>
		private static readonly Version minimumVersionForTransparentProxy = new Version(10, 0, 10240);
		private readonly ILogger<SellalixFilteringTechnologyOptionsPostConfigureOptions> _logger;

		public SellalixFilteringTechnologyOptionsPostConfigureOptions(ILogger<SellalixFilteringTechnologyOptionsPostConfigureOptions> logger)
		{
			_logger = logger;
		}

		public void PostConfigure(string name, SellalixFilteringTechnologyOptions options)
		{
			// Read from the registry because Environment.OSVersion on .NET Framework can report a
			// lower version to apps without a compatibility manifest.
			var osVersion = this.GetVersionFromRegistry();
			var supportsTransparentProxy = osVersion >= minimumVersionForTransparentProxy && !IsServerOS();
			// Only Transparent is checked; other methods pass through unchanged.
			if (options.ProxyMethod == ProxyMethod.Transparent && !supportsTransparentProxy)
			{
				_logger.LogWarning("The current version of Windows does not support Transparent Proxy.");
				options.ProxyMethod = ProxyMethod.Loopback;
			}
		}

		private Version GetVersionFromRegistry()
		{
			try
			{
				using var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion");
				if (key != null)
				{
					// The casts and int.Parse throw on unexpected value types; the catch then
					// returns Environment.OSVersion.
					var majorVersion = (int)key.GetValue("CurrentMajorVersionNumber", 0);
					var minorVersion = (int)key.GetValue("CurrentMinorVersionNumber", 0);
					var build = int.Parse(key.GetValue("CurrentBuild", "0").ToString());
					var revision = (int)key.GetValue("UBR", 0);

					// Modern Windows versions use CurrentMajorVersionNumber and CurrentMinorVersionNumber
					if (majorVersion == 0)
					{
						// Fallback to Environment.OSVersion for very old systems
						return Environment.OSVersion.Version;
					}

					// UBR is the patch revision, so it becomes the fourth component.
					return new Version(majorVersion, minorVersion, build, revision);
				}
			}
			catch
			{
				// If registry access fails, fall back to Environment.OSVersion
				return Environment.OSVersion.Version;
			}

			// Reached when the key is missing.
			return Environment.OSVersion.Version;
		}

		/// <summary>
		/// Server and domain-controller product types both count as server. A missing value is
		/// treated as "WinNT", that is, a client.
		/// </summary>
		private static bool IsServerOS()
		{
			try
			{
				using var key = Registry.LocalMachine.OpenSubKey(
					@"SYSTEM\CurrentControlSet\Control\ProductOptions");

				if (key == null)
				{
					return false; // If we can't determine, assume it's a client OS
				}

				// ProductType can be "WinNT" (Client) or "ServerNT" (Server) or "LanmanNT" (Domain Controller)
				var productType = key.GetValue("ProductType") as string ?? "WinNT";
				return !productType.Equals("WinNT", StringComparison.OrdinalIgnoreCase);
			}
			catch
			{
				return false; // If we can't determine, assume it's a client OS
			}
		}
	}
}
