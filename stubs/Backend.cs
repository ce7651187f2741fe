// Stand-in for the Bee build system's backend: it records the build graph that the DAG file holds, and runs nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using Bee.Core.Stevedore;
using NiceIO;

namespace Bee.Core.Stevedore
{
    public class StevedoreSettings
    {
        public bool EnforceManifest;
    }
}

namespace Bee.Tools
{
    public static class HostPlatform
    {
        public static string Exe => OperatingSystem.IsWindows() ? ".exe" : "";
    }
}

namespace Bee.Core
{
    public record BackendAction(string Name, string[] Targets, string[] Inputs, string CommandLine);

    public class Backend
    {
        public static Backend Current;
        public StevedoreSettings StevedoreSettings;
        public bool EmitDataForBeeWhy;
        public List<string> ExtensionsScannedByHash = new();
        public List<BackendAction> Actions = new();
        public Dictionary<string, List<string>> Aliases = new();

        public void AddExtensionToBeScannedByHashInsteadOfTimeStamp(string extension) => ExtensionsScannedByHash.Add(extension);

        public void AddAction(string actionName, NPath[] target, NPath[] inputs, string executableStringFor, string[] commandLineArguments) =>
            Actions.Add(new BackendAction(actionName, Strings(target), Strings(inputs), string.Join(" ", commandLineArguments.Prepend(executableStringFor))));

        public void AddAliasDependency(string alias, IEnumerable<NPath> paths)
        {
            Aliases.TryAdd(alias, new());
            Aliases[alias].AddRange(Strings(paths));
        }

        private static string[] Strings(IEnumerable<NPath> paths) => paths.Select(path => path.ToString()).ToArray();
    }
}
