/*
 * Base class for the host tests. Each test builds a host through ApplicationBootstrapper with the
 * environment variable set and with a Dns sub-log for categories under "Dns". Each settings file,
 * environment variable and registry key that a test creates is recorded so that Dispose can remove
 * it. Dispose also empties both log folders, so each test reads only the lines it wrote itself.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Options;
using Microsoft.Win32;

// The tests share the content root, SELLALIX__ENVIRONMENT and the registry: one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DraraRel.Configuration.Tests;

/// <summary>Builds hosts as a service host does, and removes what each test put in place.</summary>
public abstract class HostTest : IDisposable
{
    protected static readonly string ProgramData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
    protected static readonly string LegacyRoot = Path.Combine(ProgramData, "DNS Agent");
    protected static readonly string CurrentRoot = Path.Combine(ProgramData, "DraraRel, Inc");

    private readonly List<string> _files = [];
    private readonly List<string> _registryKeys = [];
    /// <summary>
    /// Listed from the start because every Build sets it.
    /// </summary>
    private readonly List<string> _variables = ["SELLALIX__ENVIRONMENT"];

    protected static IHost Build(string environment, params string[] args) => Build(environment, false, args);

    protected static IHost Build(string environment, bool includeConsoleLogging, params string[] args)
    {
        Environment.SetEnvironmentVariable("SELLALIX__ENVIRONMENT", environment);
        // LoggingTests expects this prefix to match regardless of case, and to leave
        // "DnsProxy.Listener" in the core log.
        var subLogs = new Dictionary<string, IReadOnlyCollection<string>> { ["Dns"] = ["Dns"] };
        return ApplicationBootstrapper.CreateApplicationBuilder(args, "Tests", "Core", subLogs, includeConsoleLogging).Build();
    }

    protected static T Options<T>(IHost host) where T : class => host.Services.GetRequiredService<IOptions<T>>().Value;

    protected void WriteSettings(string folder, string fileName, string json)
    {
        Directory.CreateDirectory(folder);
        // File.Delete ignores a missing file, so a file that the test has already deleted causes
        // no error in Dispose.
        _files.Add(Path.Combine(folder, fileName));
        File.WriteAllText(_files[^1], json);
    }

    protected void SetVariable(string name, string? value)
    {
        _variables.Add(name);
        Environment.SetEnvironmentVariable(name, value);
    }

    /// <summary>Sets a value under HKEY_LOCAL_MACHINE, remembering the first key that it creates.</summary>
    protected void SetRegistry(string keyPath, string name, object value)
    {
        var parts = keyPath.Split('\\');
        // Example: for "SOFTWARE\A\B", where only SOFTWARE exists, this checks SOFTWARE and then
        // SOFTWARE\A, records SOFTWARE\A and stops; deleting that tree later removes B as well.
        for (var i = 1; i <= parts.Length; i++)
        {
            var path = string.Join('\\', parts[..i]);
            using var existing = Registry.LocalMachine.OpenSubKey(path);
            if (existing is null)
            {
                _registryKeys.Add(path);
                break;
            }
        }

        using var key = Registry.LocalMachine.CreateSubKey(keyPath);
        key.SetValue(name, value);
    }

    /// <summary>All lines of the log files named {logName}-date.log; read after the host is disposed.</summary>
    protected static string ReadLogs(string contentRoot, string logName)
    {
        var text = string.Empty;
        // The dash in the pattern keeps "Core" from also matching "Core.Staging-….log" files.
        foreach (var file in Directory.GetFiles(Path.Combine(contentRoot, "Logs"), $"{logName}-*.log"))
        {
            text += File.ReadAllText(file);
        }

        return text;
    }

    public void Dispose()
    {
        _files.ForEach(File.Delete);
        _variables.ForEach(name => Environment.SetEnvironmentVariable(name, null));
        // Reverse order matters: if SOFTWARE\A was recorded first and SOFTWARE\A\C later, deleting
        // A first would remove C, and deleting C would then throw ArgumentException.
        for (var i = _registryKeys.Count - 1; i >= 0; i--)
        {
            Registry.LocalMachine.DeleteSubKeyTree(_registryKeys[i]);
        }

        // Logs land under either root, depending on the environment.
        foreach (var logs in new[] { Path.Combine(LegacyRoot, "Logs"), Path.Combine(CurrentRoot, "Logs") })
        {
            if (Directory.Exists(logs))
            {
                Array.ForEach(Directory.GetFiles(logs), File.Delete);
            }
        }
    }
}
