/*
 * Fills in SellalixLoopbackProxyOptions after binding. PostConfigure first lets
 * ReadRegistryCollectionValues overwrite the VPN-interface lists and the upstream protocol order
 * from an HKLM agent key, then applies defaults to whatever is still empty or incomplete. The
 * defaults work in two ways: the protocol order and both listener address lists are replaced only
 * when empty, while the DNS record-type list and both VPN lists get each missing default appended.
 * Because defaults run after the registry step, a registry list can add entries but cannot drop a
 * default one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DraraRel.Configuration.Enums;
using DraraRel.Configuration.Internal.Extensions;
using DraraRel.Configuration.Options;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.Win32;

namespace DraraRel.Configuration.Internal.PostConfigureOptions
{
	/// <summary>
	/// Runs after every Configure step for SellalixLoopbackProxyOptions, so registry values and
	/// defaults here win over anything bound from configuration files.
	/// </summary>
	internal class SellalixLoopbackProxyOptionsPostConfigureOptions : IPostConfigureOptions<SellalixLoopbackProxyOptions>
	{
		// SVCB
		private static readonly IReadOnlyCollection<UInt16> DEFAULT_INCOMPATIBLE_DNS_RESOURCE_RECORD_TYPES = new[] { (UInt16)64 };

		/// <summary>
		/// This exact static array instance is assigned, not copied, when the configured IPv4
		/// listener list is empty, and the options receive the addresses in the order shown.
		/// </summary>
		private static readonly IReadOnlyCollection<String> DEFAULT_LISTENER_IPv4_ADDRESSES = new[]
		{
			"127.0.0.2",
			"127.0.0.3",
			"127.0.0.4",
			"127.0.0.1"
		};

		private static readonly IReadOnlyCollection<String> DEFAULT_LISTENER_IPv6_ADDRESSES = new[]
		{
			"::1"
		};

		/// <summary>
		/// One default set serves both the interface-name and the interface-description lists.
		/// Except compares strings with the default ordinal, case-sensitive equality, so a
		/// configured "VPN" does not count as "vpn".
		/// </summary>
		private static readonly IReadOnlyCollection<String> DEFAULT_VPN_INTERFACE_NAMES_OR_DESCRIPTIONS = new[]
		{
			"vpn",
			"sonicwall",
			"any connect",
			"anyconnect",
			"pangp",
			"fortinet"
		};

		/// <summary>
		/// When no order is configured, this is joined into the string
		/// "StandardUdp,StandardTcp,DnsOverTls" using the enum member names.
		/// </summary>
		private static readonly UpstreamProtocolType[] DEFAULT_UPSTREAM_PROTOCOL_TYPE_ORDER = new[]
		{
			UpstreamProtocolType.StandardUdp,
			UpstreamProtocolType.StandardTcp,
			UpstreamProtocolType.DnsOverTls
		};

		private readonly ILogger<SellalixLoopbackProxyOptionsPostConfigureOptions> _logger;
		/// <summary>
		/// Used only to choose which agent registry path ReadRegistryCollectionValues opens.
		/// </summary>
		private readonly IHostEnvironment                                      _hostEnvironment;

		public SellalixLoopbackProxyOptionsPostConfigureOptions(ILogger<SellalixLoopbackProxyOptionsPostConfigureOptions> logger, IHostEnvironment hostEnvironment)
		{
			_logger = logger;
			_hostEnvironment = hostEnvironment;
		}

		public void PostConfigure(String name, SellalixLoopbackProxyOptions options)
		{
			// This must run before the default checks, so that an empty or unrecognised registry
			// value still falls through to the defaults below.
			ReadRegistryCollectionValues(options);

			// UpstreamProtocolTypeOrder is a string here, and the pattern matches both null and
			// "". A whitespace-only string has a nonzero length and is kept as is.
			if (options.UpstreamProtocolTypeOrder?.Length is null or 0)
			{
				_logger.LogTrace("Encountered Empty Upstream Protocol Order. Will set default order: {UpstreamProtocolTypeOrder}.", DEFAULT_UPSTREAM_PROTOCOL_TYPE_ORDER);
				options.UpstreamProtocolTypeOrder = String.Join(",", Array.ConvertAll(DEFAULT_UPSTREAM_PROTOCOL_TYPE_ORDER, x => x.ToString()));
			}

			// Except yields the defaults not already present, without duplicates: a configured {1,
			// 64} yields nothing, and {1} yields {64}. The configured collection must not be null,
			// since Except throws on a null argument.
			IEnumerable<UInt16> missingIncompatibleDnsResourceRecordTypes = DEFAULT_INCOMPATIBLE_DNS_RESOURCE_RECORD_TYPES.Except(options.IncompatibleDnsResourceRecordTypes);
			if (missingIncompatibleDnsResourceRecordTypes.Any())
			{
				_logger.LogTrace("Encountered Missing Incompatible DNS Resource Record Types. Will add missing defaults: {MissingIncompatibleDnsResourceRecordTypes}.", missingIncompatibleDnsResourceRecordTypes);
				// Existing entries keep their order and the missing defaults go at the end. The
				// List is built from the old collection before the property is reassigned.
				options.IncompatibleDnsResourceRecordTypes = new List<UInt16>(options.IncompatibleDnsResourceRecordTypes.Concat(missingIncompatibleDnsResourceRecordTypes));
			}

			IEnumerable<String> missingIgnoredVpnInterfaceNames = DEFAULT_VPN_INTERFACE_NAMES_OR_DESCRIPTIONS.Except(options.IgnoredVpnInterfaceNames);
			if (missingIgnoredVpnInterfaceNames.Any())
			{
				_logger.LogTrace("Encountered Missing Ignored VPN Interface Names. Will add missing defaults: {MissingIgnoredVpnInterfaceNames}.", missingIgnoredVpnInterfaceNames);
				// Example: a configured ["vpn", "corp"] becomes ["vpn", "corp"] followed by the
				// other five defaults in their declared order.
				options.IgnoredVpnInterfaceNames = new List<String>(options.IgnoredVpnInterfaceNames.Concat(missingIgnoredVpnInterfaceNames));
			}

			IEnumerable<String> missingIgnoredVpnInterfaceDescriptions = DEFAULT_VPN_INTERFACE_NAMES_OR_DESCRIPTIONS.Except(options.IgnoredVpnInterfaceDescriptions);
			if (missingIgnoredVpnInterfaceDescriptions.Any())
			{
				_logger.LogTrace("Encountered Missing Ignored VPN Interface Descriptions. Will add missing defaults: {MissingIgnoredVpnInterfaceDescriptions}.", missingIgnoredVpnInterfaceDescriptions);
				options.IgnoredVpnInterfaceDescriptions = new List<String>(options.IgnoredVpnInterfaceDescriptions.Concat(missingIgnoredVpnInterfaceDescriptions));
			}

			// Unlike the lists above, listener addresses are not merged: even one configured
			// address suppresses all defaults. The list must not be null here, since Count is read
			// directly.
			if (options.ListenerIPv4Addresses.Count == 0)
			{
				_logger.LogTrace("Encountered Empty IPv4 Listener Addresses. Will set default addresses: {ListenerIPv4Addresses}.", DEFAULT_LISTENER_IPv4_ADDRESSES);
				options.ListenerIPv4Addresses = DEFAULT_LISTENER_IPv4_ADDRESSES;
			}

			if (options.ListenerIPv6Addresses.Count == 0)
			{
				_logger.LogTrace("Encountered Empty IPv6 Listener Addresses. Will set default addresses: {ListenerIPv6Addresses}.", DEFAULT_LISTENER_IPv6_ADDRESSES);
				options.ListenerIPv6Addresses = DEFAULT_LISTENER_IPv6_ADDRESSES;
			}
		}

		private void ReadRegistryCollectionValues(SellalixLoopbackProxyOptions options)
		{
			try
			{
				// RegistryView.Default follows the process bitness, so a 32-bit process sees the
				// redirected 32-bit view of SOFTWARE.
				using var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default);

				var agentRegistryPath = _hostEnvironment.IsWhitelabeled() ? "SOFTWARE\\DNSAgent\\Agent" : "SOFTWARE\\DraraRel\\Agent";

				// The key is opened read-only. If it is missing, every option keeps its bound
				// value, and the defaults in PostConfigure still apply afterwards.
				using var agentRegistryKey = hklm.OpenSubKey(agentRegistryPath, false);
				if (agentRegistryKey is null)
				{
					_logger.LogWarning("Unable to read values from the registry.");

					return;
				}

				// Ignored VPN Interface Names/Descriptions
				if (agentRegistryKey.TryReadCommaSeparatedStringValue("IgnoreVpnInterfacesNames", out var ignoredNames))
				{
					_logger.LogDebug("Found Ignored VPN Interface Names in Registry. Will replace existing values in Configuration.");

					// A present value replaces the configured list wholesale. A null result
					// becomes an empty array, so the later default merge never sees null.
					options.IgnoredVpnInterfaceNames = ignoredNames ?? Array.Empty<String>();
				}

				if (agentRegistryKey.TryReadCommaSeparatedStringValue("IgnoreVpnInterfacesDescriptions", out var ignoredDescriptions))
				{
					_logger.LogDebug("Found Ignored VPN Interface Descriptions in Registry. Will replace existing values in Configuration.");

					options.IgnoredVpnInterfaceDescriptions = ignoredDescriptions ?? Array.Empty<String>();
				}

				// Upstream Order
				if (agentRegistryKey.TryReadCommaSeparatedStringValue("UpstreamOrder", out var upstream) && upstream is not null)
				{
					List<UpstreamProtocolType> protocols = new List<UpstreamProtocolType>();
					foreach (var protocol in upstream)
					{
						// Tokens are upper-cased before matching, so "tcp-tls" maps to DnsOverTls.
						// Unrecognised tokens are skipped and duplicates are kept; for example
						// "udp,foo,TCP" yields StandardUdp then StandardTcp.
						switch (protocol.ToUpper())
						{
							case "UDP":
								protocols.Add(UpstreamProtocolType.StandardUdp);
								break;
							case "TCP":
								protocols.Add(UpstreamProtocolType.StandardTcp);
								break;
							case "TCP-TLS":
								protocols.Add(UpstreamProtocolType.DnsOverTls);
								break;
						}
					}

					// If no token matched, the configured order is left alone, so PostConfigure
					// may still fall back to the default order.
					if (protocols.Count > 0)
					{
						_logger.LogDebug("Found Upstream Protocol Type Order in Registry. Will replace existing values in Configuration.");
						options.UpstreamProtocolTypeOrder = String.Join(",", protocols.Select(x => x.ToString()));
					}
				}
			}
			catch (Exception e)
			{
				// Any failure, such as the registry API being unavailable on the current platform,
				// is logged and swallowed so PostConfigure still applies its defaults. Values
				// assigned before the failure stay in place.
				_logger.LogError(e, "An error occurred while reading values from the registry.");
			}
		}
	}
}
