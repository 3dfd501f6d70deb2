/*
 * Turns off UsePolicyServiceForPreCheck on SellalixTransparentProxyOptions when it is enabled but
 * SellalixPolicyServiceOptions has no servers, and logs a warning when it does. Otherwise the
 * options pass through untouched.
 */
using System;
using DraraRel.Configuration.Options;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace DraraRel.Configuration.Internal.PostConfigureOptions
{
	internal class SellalixTransparentProxyOptionsPostConfigureOptions : IPostConfigureOptions<SellalixTransparentProxyOptions>
	{
		private readonly ILogger<SellalixTransparentProxyOptionsPostConfigureOptions> _logger;

		/// <summary>
		/// Only the Servers count of the policy-service options is consulted, so a list with even
		/// one entry keeps the pre-check enabled.
		/// </summary>
		private readonly IOptionsMonitor<SellalixPolicyServiceOptions> _policyServiceOptionsMonitor;

		public SellalixTransparentProxyOptionsPostConfigureOptions(ILogger<SellalixTransparentProxyOptionsPostConfigureOptions> logger, IOptionsMonitor<SellalixPolicyServiceOptions> policyServiceOptionsMonitor)
		{
			_logger = logger;
			_policyServiceOptionsMonitor = policyServiceOptionsMonitor;
		}

		public void PostConfigure(String name, SellalixTransparentProxyOptions options)
		{
			// This reads CurrentValue of SellalixPolicyServiceOptions at the moment this
			// post-configuration runs. A later change to the policy servers does not re-run this
			// check.
			if (options.UsePolicyServiceForPreCheck && _policyServiceOptionsMonitor.CurrentValue.Servers.Count == 0)
			{
				_logger.LogWarning("UsePolicyServiceForPreCheck is enabled, but no servers are set. Disabling UsePolicyServiceForPreCheck.");

				options.UsePolicyServiceForPreCheck = false;
			}
		}
	}
}
