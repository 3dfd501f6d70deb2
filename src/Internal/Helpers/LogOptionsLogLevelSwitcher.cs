using System;
using DraraRel.Configuration.Options;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Serilog.Core;
using Serilog.Events;

namespace DraraRel.Configuration.Internal.Helpers
{
    /// <summary>
    /// A level switch that follows one level of <see cref="SellalixLogOptions"/>, now and each
    /// time the options change.
    /// </summary>
    internal sealed class LogOptionsLogLevelSwitcher : LoggingLevelSwitch
    {
        /// <summary>Above Fatal, so that LogLevel.None lets nothing through.</summary>
        private const LogEventLevel Off = LogEventLevel.Fatal + 1;

        public LogOptionsLogLevelSwitcher(IOptionsMonitor<SellalixLogOptions> optionsMonitor, Func<SellalixLogOptions, LogLevel> selectLevel)
        {
            MinimumLevel = ToLogEventLevel(selectLevel(optionsMonitor.CurrentValue));
            optionsMonitor.OnChange(options => MinimumLevel = ToLogEventLevel(selectLevel(options)));
        }

        private static LogEventLevel ToLogEventLevel(LogLevel level) => level switch
        {
            LogLevel.Trace => LogEventLevel.Verbose,
            LogLevel.Debug => LogEventLevel.Debug,
            LogLevel.Information => LogEventLevel.Information,
            LogLevel.Warning => LogEventLevel.Warning,
            LogLevel.Error => LogEventLevel.Error,
            LogLevel.Critical => LogEventLevel.Fatal,
            _ => Off,
        };
    }
}
