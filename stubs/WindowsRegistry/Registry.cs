// Stand-in for the Windows registry (Microsoft.Win32.Registry) off Windows, where .NET has none:
// one in-memory tree of keys and values per process, names matched regardless of case.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Win32
{
    public enum RegistryHive
    {
        LocalMachine,
    }

    public enum RegistryView
    {
        Default,
    }

    public static class Registry
    {
        public static readonly RegistryKey LocalMachine = new RegistryKey("HKEY_LOCAL_MACHINE", new RegistryKey.Node());
    }

    public sealed class RegistryKey : IDisposable
    {
        internal sealed class Node
        {
            public readonly Dictionary<string, Node> SubKeys = new(StringComparer.OrdinalIgnoreCase);
            public readonly Dictionary<string, object> Values = new(StringComparer.OrdinalIgnoreCase);
        }

        private readonly Node _node;

        internal RegistryKey(string name, Node node)
        {
            Name = name;
            _node = node;
        }

        public string Name { get; }

        /// <summary>
        /// Both arguments are ignored and HKEY_LOCAL_MACHINE is always returned, while Windows
        /// opens the hive and view that were asked for.
        /// </summary>
        public static RegistryKey OpenBaseKey(RegistryHive hKey, RegistryView view) => Registry.LocalMachine;

        public RegistryKey? OpenSubKey(string name) => Walk(name, create: false);

        /// <summary>
        /// writable is ignored, so SetValue works on a key opened read-only, where Windows throws
        /// UnauthorizedAccessException.
        /// </summary>
        public RegistryKey? OpenSubKey(string name, bool writable) => Walk(name, create: false);

        public RegistryKey CreateSubKey(string subkey) => Walk(subkey, create: true)!;

        public void DeleteSubKeyTree(string subkey)
        {
            var parts = Split(subkey);
            var parent = parts.Length == 1 ? this : Walk(string.Join('\\', parts[..^1]), create: false);
            if (parent is null || !parent._node.SubKeys.Remove(parts[^1]))
            {
                throw new ArgumentException($"Cannot delete a subkey tree because the subkey does not exist: {subkey}");
            }
        }

        public object? GetValue(string name) => _node.Values.GetValueOrDefault(name);

        public object? GetValue(string name, object? defaultValue) => GetValue(name) ?? defaultValue;

        public void SetValue(string name, object value) => _node.Values[name] = value;

        public string[] GetValueNames() => _node.Values.Keys.ToArray();

        public string[] GetSubKeyNames() => _node.SubKeys.Keys.ToArray();

        public void Dispose()
        {
        }

        private RegistryKey? Walk(string path, bool create)
        {
            var node = _node;
            foreach (var part in Split(path))
            {
                if (!node.SubKeys.TryGetValue(part, out var child))
                {
                    if (!create)
                    {
                        return null;
                    }

                    node.SubKeys[part] = child = new Node();
                }

                node = child;
            }

            return new RegistryKey($@"{Name}\{string.Join('\\', Split(path))}", node);
        }

        private static string[] Split(string path) => path.Split('\\', StringSplitOptions.RemoveEmptyEntries);
    }
}
