/*
 * Holds the named pipe name and the response timeout for inter-process communication, read under
 * the IPC key.
 */
namespace DraraRel.Configuration.Options
{
    using System;
    using DraraRel.Configuration.Interfaces;

    public class SellalixIpcOptions : ISellalixCommonOption
    {
        public static string ConfigurationKey { get => "IPC"; }

        public TimeSpan ResponseTimeout { get; set; }

        public string NamedPipeName { get; set; } = default!;
    }
}
