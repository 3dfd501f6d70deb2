/*
 * Completes local-domain options after binding in two steps. First, an optional suffix list from
 * the registry replaces GlobalLocalDomains. Then built-in reverse-lookup and .local suffixes that
 * are missing from the IPv4 and IPv6 lists are appended. Registry failures are logged and
 * swallowed, so the suffix merge still runs, and configured IPv4 and IPv6 entries are always kept.
 */
namespace DraraRel.Configuration.Internal.PostConfigureOptions
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using DraraRel.Configuration.Internal.Extensions;
	using DraraRel.Configuration.Options;
	using Microsoft.Extensions.Hosting;
	using Microsoft.Extensions.Logging;
	using Microsoft.Extensions.Options;
	using Microsoft.Win32;

	internal class SellalixLocalDomainsOptionsPostConfigureOptions : IPostConfigureOptions<SellalixLocalDomainsOptions>
	{
		/// <summary>
		/// Reverse-lookup zones list address octets backwards, so .16.172.in-addr.arpa covers names
		/// for 172.16.x.x addresses; each entry starts with a dot.
		/// </summary>
		private static readonly IReadOnlyCollection<string> DEFAULT_SUFFIXES_V4 =
		[
			// Local Domain Suffixes
			// See https://en.wikipedia.org/wiki/Reverse_DNS_lookup#x_in-addr.arpa_domain

			".10.in-addr.arpa",
			".16.172.in-addr.arpa",
			".17.172.in-addr.arpa",
			".18.172.in-addr.arpa",
			".19.172.in-addr.arpa",
			".20.172.in-addr.arpa",
			".21.172.in-addr.arpa",
			".22.172.in-addr.arpa",
			".23.172.in-addr.arpa",
			".24.172.in-addr.arpa",
			".25.172.in-addr.arpa",
			".26.172.in-addr.arpa",
			".27.172.in-addr.arpa",
			".28.172.in-addr.arpa",
			".29.172.in-addr.arpa",
			".30.172.in-addr.arpa",
			".31.172.in-addr.arpa",
			".168.192.in-addr.arpa",
			".100.51.198.in-addr.arpa",
			".113.0.203.in-addr.arpa",
			".local",
		];

		private static readonly IReadOnlyCollection<string> DEFAULT_SUFFIXES_V6 =
		[
			// Local Domain Suffixes
			// See https://en.wikipedia.org/wiki/Reverse_DNS_lookup#x_in-addr.arpa_domain

			".8.b.d.0.1.0.0.2.ip6.arpa",
			".local",
		];

		private readonly ILogger<SellalixLocalDomainsOptionsPostConfigureOptions> _logger;
		private readonly IHostEnvironment _hostEnvironment;

		public SellalixLocalDomainsOptionsPostConfigureOptions(
			ILogger<SellalixLocalDomainsOptionsPostConfigureOptions> logger,
			IHostEnvironment hostEnvironment)
		{
			_logger = logger;
			_hostEnvironment = hostEnvironment;
		}

		/// <summary>
		/// The registry step only touches GlobalLocalDomains, so running it before the merge does
		/// not change the IPv4 or IPv6 results.
		/// </summary>
		public void PostConfigure(string name, SellalixLocalDomainsOptions options)
		{
			// These additional suffixes will likely be necessary to operate correctly on a local network.
			this.ReadRegistryCollectionValues(options);

			// Except yields the distinct defaults absent from the configured list, compared with
			// ordinal, case-sensitive equality, so a configured .LOCAL does not stop .local from
			// being added. The configured list must not be null, because Except throws on a null
			// argument.
			var missingIpv4 = DEFAULT_SUFFIXES_V4.Except(options.LocalDomainsIPv4);
			if (missingIpv4.Any())
			{
				_logger.LogTrace("Encountered Missing IPv4 Suffixes in Configuration. Will add them to configuration: {MissingIPv4Suffixes}.", missingIpv4);

				// Configured entries keep their order and the missing defaults follow them, e.g.
				// [.corp] becomes [.corp, .10.in-addr.arpa, ...].
				options.LocalDomainsIPv4 = [.. options.LocalDomainsIPv4, .. missingIpv4];
			}

			var missingIpv6 = DEFAULT_SUFFIXES_V6.Except(options.LocalDomainsIPv6);
			if (missingIpv6.Any())
			{
				_logger.LogTrace("Encountered Missing IPv6 Suffixes in Configuration. Will add them to configuration: {MissingIPv6Suffixes}.", missingIpv6);

				options.LocalDomainsIPv6 = [.. options.LocalDomainsIPv6, .. missingIpv6];
			}
		}

		private void ReadRegistryCollectionValues(SellalixLocalDomainsOptions options)
		{
			try
			{
				using var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default);

				// Get the appropriate registry key based on white labeling
				var registryKeyPath = this._hostEnvironment.IsWhitelabeled()
					? @"SOFTWARE\DNSAgent\Agent"
					: @"SOFTWARE\DraraRel\Agent";

				using var registryKey = hklm.OpenSubKey(registryKeyPath);
				if (registryKey == null)
				{
					_logger.LogWarning("Unable to read values from the registry.");
					return;
				}

				// A found value replaces GlobalLocalDomains outright rather than merging, and a
				// null list becomes empty; when the value is absent, the bound setting stays.
				if (registryKey.TryReadCommaSeparatedStringValue("DNSDomainSuffixList", out var globalLocalDomains))
				{
					_logger.LogDebug("Found DNS Domain Suffix List in Registry. Will replace existing configuration values.");

					options.GlobalLocalDomains =
						globalLocalDomains ?? [];
				}
			}
			catch (Exception e)
			{
				_logger.LogError(e, "An error occurred while reading values from the registry.");
			}
		}
	}
}
