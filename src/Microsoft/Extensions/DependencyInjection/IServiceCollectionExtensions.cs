using DraraRel.Configuration.Internal.PostConfigureOptions;
using DraraRel.Configuration.Options;
using Microsoft.Extensions.Options;

// Extensions to IServiceCollection that are specific to DraraRel.
namespace Microsoft.Extensions.DependencyInjection;
/// <summary>
/// Lives in the Microsoft.Extensions.DependencyInjection namespace so the extension is visible
/// wherever IServiceCollection is used, without an extra using directive.
/// </summary>
public static class IServiceCollectionExtensions
{
    /// <summary>Extension to set up all of the standard DraraRel options (call before any other dependency injection that uses SellalixOptions).</summary>
    /// <remarks>
    ///   Made internal because this is the type of method that is prone to being called twice if supporting code calls another method.
    ///   Though the ASP.NET method to add the common HTTP options is also internal, I believe that a default project template
    ///   that uses Controllers will have to call it prior to configuring API controllers,
    ///   so the hopeful outcome is that logic will be invoked when the user explicitly configures the web application required services.
    /// </remarks>
    internal static IServiceCollection AddDraraRelOptionsSupport(this IServiceCollection services, Microsoft.Extensions.Configuration.IConfiguration configuration)
    {
        // Post-configure methods set extra fields and values.
        services.AddTransient<IPostConfigureOptions<SellalixDiagnosticsOptions>, SellalixDiagnosticsOptionsPostConfigureOptions>();
        // Post-configure hooks run after every Configure call for the same type, so these see
        // values already bound from the configuration sections below.
        services.AddTransient<IPostConfigureOptions<SellalixFilteringTechnologyOptions>, SellalixFilteringTechnologyOptionsPostConfigureOptions>();
        // Registration order among these post-configure types does not matter; each is bound to a
        // different options type.
        services.AddTransient<IPostConfigureOptions<SellalixLocalDomainsOptions>, SellalixLocalDomainsOptionsPostConfigureOptions>();
        services.AddTransient<IPostConfigureOptions<SellalixLoopbackProxyOptions>, SellalixLoopbackProxyOptionsPostConfigureOptions>();
        services.AddTransient<IPostConfigureOptions<SellalixMessageProcessorOptions>, SellalixMessageProcessorOptionsPostConfigureOptions>();
        services.AddTransient<IPostConfigureOptions<SellalixQueryProcessorOptions>, SellalixQueryProcessorOptionsPostConfigureOptions>();
        // AddTransient appends rather than replaces, so calling this method twice would register
        // each post-configure hook twice and run it twice.
        services.AddTransient<IPostConfigureOptions<SellalixRegistrationOptions>, SellalixRegistrationOptionsPostConfigureOptions>();
        services.AddTransient<IPostConfigureOptions<SellalixSynchronizationOptions>, SellalixSynchronizationOptionsPostConfigureOptions>();
        services.AddTransient<IPostConfigureOptions<SellalixTransparentProxyOptions>, SellalixTransparentProxyOptionsPostConfigureOptions>();
        services.AddTransient<IPostConfigureOptions<SellalixUpdateOptions>, SellalixUpdateOptionsPostConfigureOptions>();

        // Alphabetize the list by the configuration key.
        services.Configure<SellalixActiveUsersOptions>(configuration.GetSection(SellalixActiveUsersOptions.ConfigurationKey));
        // Each section is bound by its static ConfigurationKey; a key with no matching section
        // binds nothing and leaves property defaults in place.
        services.Configure<SellalixApiOptions>(configuration.GetSection(SellalixApiOptions.ConfigurationKey));
        services.Configure<SellalixBlockPageOptions>(configuration.GetSection(SellalixBlockPageOptions.ConfigurationKey));
        services.Configure<SellalixComplianceOptions>(configuration.GetSection(SellalixComplianceOptions.ConfigurationKey));
        services.Configure<SellalixCyberSightOptions>(configuration.GetSection(SellalixCyberSightOptions.ConfigurationKey));
        services.Configure<SellalixDiagnosticsOptions>(configuration.GetSection(SellalixDiagnosticsOptions.ConfigurationKey));
        // Configure does not copy values at this point; binding happens when the options are first
        // resolved, so later configuration sources still apply.
        services.Configure<SellalixFilteringOptions>(configuration.GetSection(SellalixFilteringOptions.ConfigurationKey));
        services.Configure<SellalixFilteringTechnologyOptions>(configuration.GetSection(SellalixFilteringTechnologyOptions.ConfigurationKey));
        services.Configure<SellalixIpcOptions>(configuration.GetSection(SellalixIpcOptions.ConfigurationKey));
        services.Configure<SellalixLocalDomainsOptions>(configuration.GetSection(SellalixLocalDomainsOptions.ConfigurationKey));
        services.Configure<SellalixLogCachingOptions>(configuration.GetSection(SellalixLogCachingOptions.ConfigurationKey));
        services.Configure<SellalixLogOptions>(configuration.GetSection(SellalixLogOptions.ConfigurationKey));
        services.Configure<SellalixLoopbackProxyOptions>(configuration.GetSection(SellalixLoopbackProxyOptions.ConfigurationKey));
        services.Configure<SellalixMessageProcessorOptions>(configuration.GetSection(SellalixMessageProcessorOptions.ConfigurationKey));
        services.Configure<SellalixNtpTimeProviderOptions>(configuration.GetSection(SellalixNtpTimeProviderOptions.ConfigurationKey));
        services.Configure<SellalixPolicyServiceOptions>(configuration.GetSection(SellalixPolicyServiceOptions.ConfigurationKey));
        services.Configure<SellalixQueryProcessorOptions>(configuration.GetSection(SellalixQueryProcessorOptions.ConfigurationKey));
        services.Configure<SellalixRegistrationOptions>(configuration.GetSection(SellalixRegistrationOptions.ConfigurationKey));
        services.Configure<SellalixServiceMonitoringOptions>(configuration.GetSection(SellalixServiceMonitoringOptions.ConfigurationKey));
        services.Configure<SellalixStatusApiOptions>(configuration.GetSection(SellalixStatusApiOptions.ConfigurationKey));
        services.Configure<SellalixSynchronizationOptions>(configuration.GetSection(SellalixSynchronizationOptions.ConfigurationKey));
        services.Configure<SellalixTransparentProxyOptions>(configuration.GetSection(SellalixTransparentProxyOptions.ConfigurationKey));
        services.Configure<SellalixTrayIconOptions>(configuration.GetSection(SellalixTrayIconOptions.ConfigurationKey));
        services.Configure<SellalixUpdateOptions>(configuration.GetSection(SellalixUpdateOptions.ConfigurationKey));
        services.Configure<SellalixVpnOptions>(configuration.GetSection(SellalixVpnOptions.ConfigurationKey));

        // Returned so the call can be chained with other service registrations.
        return services;
    }
}
