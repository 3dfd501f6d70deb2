/*
 * Supplies default resolver addresses for SellalixQueryProcessorOptions when configuration leaves
 * a whole address pair empty. Standard IPv4, standard IPv6, TLS IPv4 and TLS IPv6 are each checked
 * on their own, so defaulting one family or protocol never touches another. A pair counts as empty
 * only when both primary and secondary are null, empty or whitespace. If either is set, the pair
 * is left exactly as configured, including a blank partner.
 */
using DraraRel.Configuration.Options;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;

namespace DraraRel.Configuration.Internal.PostConfigureOptions
{
	internal class SellalixQueryProcessorOptionsPostConfigureOptions : IPostConfigureOptions<SellalixQueryProcessorOptions>
	{
		// Defaults for Standard DNS
		private const String DEFAULT_STANDARD_IPV4_PRIMARY = "203.0.113.36";
		/// <summary>
		/// The TLS constants below reuse these same address values and add a hostname for each
		/// address.
		/// </summary>
		private const String DEFAULT_STANDARD_IPV4_SECONDARY = "203.0.113.37";
		private const String DEFAULT_STANDARD_IPV6_PRIMARY = "2001:db8:5c40::3636";
		private const String DEFAULT_STANDARD_IPV6_SECONDARY = "2001:db8:5c41::3737";

		// Defaults for DNS over TLS
		private const String DEFAULT_TLS_IPV4_PRIMARY = "203.0.113.36";
		/// <summary>
		/// Each TLS address has a matching hostname constant, and PostConfigure writes them
		/// together, so a defaulted address never keeps a hostname from configuration.
		/// </summary>
		private const String DEFAULT_TLS_IPV4_PRIMARY_HOSTNAME = "dns1.resolver.example";
		private const String DEFAULT_TLS_IPV4_SECONDARY = "203.0.113.37";
		private const String DEFAULT_TLS_IPV4_SECONDARY_HOSTNAME = "dns2.resolver.example";
		private const String DEFAULT_TLS_IPV6_PRIMARY = "2001:db8:5c40::3636";
		private const String DEFAULT_TLS_IPV6_PRIMARY_HOSTNAME = "dns1.resolver.example";
		private const String DEFAULT_TLS_IPV6_SECONDARY = "2001:db8:5c41::3737";
		private const String DEFAULT_TLS_IPV6_SECONDARY_HOSTNAME = "dns2.resolver.example";

		private readonly ILogger<SellalixQueryProcessorOptionsPostConfigureOptions> _logger;

		public SellalixQueryProcessorOptionsPostConfigureOptions(ILogger<SellalixQueryProcessorOptionsPostConfigureOptions> logger)
		{
			_logger = logger;
		}

		public void PostConfigure(String name, SellalixQueryProcessorOptions options)
		{
			// Standard

			if (String.IsNullOrWhiteSpace(options.StandardServerIPv4Primary) && String.IsNullOrWhiteSpace(options.StandardServerIPv4Secondary))
			{
				_logger.LogTrace("Encountered Empty Standard IPv4 Servers. Will set default servers: {StandardServerIPv4Primary}, {StandardServerIPv4Secondary}.", DEFAULT_STANDARD_IPV4_PRIMARY, DEFAULT_STANDARD_IPV4_SECONDARY);
				// Example: a primary of "" and a null secondary both count as empty, so both are
				// replaced. A set primary with a blank secondary keeps both as they are.
				options.StandardServerIPv4Primary = DEFAULT_STANDARD_IPV4_PRIMARY;
				options.StandardServerIPv4Secondary = DEFAULT_STANDARD_IPV4_SECONDARY;
			}

			if (String.IsNullOrWhiteSpace(options.StandardServerIPv6Primary) && String.IsNullOrWhiteSpace(options.StandardServerIPv6Secondary))
			{
				_logger.LogTrace("Encountered Empty Standard IPv6 Servers. Will set default servers: {StandardServerIPv6Primary}, {StandardServerIPv6Secondary}.", DEFAULT_STANDARD_IPV6_PRIMARY, DEFAULT_STANDARD_IPV6_SECONDARY);
				options.StandardServerIPv6Primary = DEFAULT_STANDARD_IPV6_PRIMARY;
				options.StandardServerIPv6Secondary = DEFAULT_STANDARD_IPV6_SECONDARY;
			}

			// TLS

			if (String.IsNullOrWhiteSpace(options.TlsServerIPv4Primary) && String.IsNullOrWhiteSpace(options.TlsServerIPv4Secondary))
			{
				_logger.LogTrace("Encountered Empty Tls IPv4 Servers. Will set default servers: {TlsServerIPv4Primary} ({TlsServerIPv4PrimaryHostname}), {TlsServerIPv4Secondary} ({TlsServerIPv4SecondaryHostname}).", DEFAULT_TLS_IPV4_PRIMARY, DEFAULT_TLS_IPV4_PRIMARY_HOSTNAME, DEFAULT_TLS_IPV4_SECONDARY, DEFAULT_TLS_IPV4_SECONDARY_HOSTNAME);
				// Configured hostnames are overwritten too, because this branch replaces the whole
				// TLS IPv4 set. In the other direction, configured TLS addresses with blank
				// hostnames keep their blank hostnames.
				options.TlsServerIPv4Primary = DEFAULT_TLS_IPV4_PRIMARY;
				options.TlsServerIPv4PrimaryHostname = DEFAULT_TLS_IPV4_PRIMARY_HOSTNAME;
				options.TlsServerIPv4Secondary = DEFAULT_TLS_IPV4_SECONDARY;
				options.TlsServerIPv4SecondaryHostname = DEFAULT_TLS_IPV4_SECONDARY_HOSTNAME;
			}

			if (String.IsNullOrWhiteSpace(options.TlsServerIPv6Primary) && String.IsNullOrWhiteSpace(options.TlsServerIPv6Secondary))
			{
				_logger.LogTrace("Encountered Empty Tls IPv6 Servers. Will set default servers: {TlsServerIPv6Primary} ({TlsServerIPv6PrimaryHostname}), {TlsServerIPv6Secondary} ({TlsServerIPv6SecondaryHostname}).", DEFAULT_TLS_IPV6_PRIMARY, DEFAULT_TLS_IPV6_PRIMARY_HOSTNAME, DEFAULT_TLS_IPV6_SECONDARY, DEFAULT_TLS_IPV6_SECONDARY_HOSTNAME);
				// Same all-or-nothing rule as IPv4: the IPv6 addresses and both hostnames are set
				// only when both IPv6 TLS addresses are blank.
				options.TlsServerIPv6Primary = DEFAULT_TLS_IPV6_PRIMARY;
				options.TlsServerIPv6PrimaryHostname = DEFAULT_TLS_IPV6_PRIMARY_HOSTNAME;
				options.TlsServerIPv6Secondary = DEFAULT_TLS_IPV6_SECONDARY;
				options.TlsServerIPv6SecondaryHostname = DEFAULT_TLS_IPV6_SECONDARY_HOSTNAME;
			}
		}
	}
}
