/*
 * Lets an HKLM agent registry value named "Tags" replace the configured CustomTags of
 * SellalixRegistrationOptions. It picks the agent key path in the same way as the loopback proxy
 * post-configuration. A missing key or any exception leaves the bound tags unchanged, and errors
 * are logged rather than thrown.
 */
using System;
using DraraRel.Configuration.Internal.Extensions;
using DraraRel.Configuration.Options;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.Win32;

namespace DraraRel.Configuration.Internal.PostConfigureOptions
{
	internal class SellalixRegistrationOptionsPostConfigureOptions : IPostConfigureOptions<SellalixRegistrationOptions>
	{
		private readonly ILogger<SellalixRegistrationOptionsPostConfigureOptions> _logger;
		private readonly IHostEnvironment                                     _hostEnvironment;

		public SellalixRegistrationOptionsPostConfigureOptions(ILogger<SellalixRegistrationOptionsPostConfigureOptions> logger, IHostEnvironment hostEnvironment)
		{
			_logger = logger;
			_hostEnvironment = hostEnvironment;
		}

		public void PostConfigure(String name, SellalixRegistrationOptions options)
		{
			try
			{
				using var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default);

				var agentRegistryPath = _hostEnvironment.IsWhitelabeled() ? "SOFTWARE\\DNSAgent\\Agent" : "SOFTWARE\\DraraRel\\Agent";

				using var agentRegistryKey = hklm.OpenSubKey(agentRegistryPath, false);
				if (agentRegistryKey is null)
				{
					_logger.LogWarning("Unable to read values from the registry.");

					return;
				}

				if (agentRegistryKey.TryReadCommaSeparatedStringValue("Tags", out var tags))
				{
					_logger.LogDebug("Found Custom Tags in Registry. Will replace existing configuration values.");

					// A present value replaces the tags rather than merging with them, and null
					// becomes an empty array, so this path never leaves CustomTags null.
					options.CustomTags = tags ?? Array.Empty<String>();
				}
			}
			catch (Exception e)
			{
				_logger.LogError(e, "An error occurred while reading values from the registry.");
			}
		}
	}
}
