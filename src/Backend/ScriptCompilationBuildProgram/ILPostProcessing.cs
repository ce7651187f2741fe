/*
 * Wires IL post-processing into the build graph. Each script assembly that is not itself a
 * processor gets a build action that runs ILPostProcessorRunner under netcorerun and writes a
 * rewritten copy into a separate directory. SetupInvocation works out the inputs, outputs and file
 * locations, GetILPostProcessArguments builds the runner's command line, and IsCodeGenAssembly
 * separates processors from the assemblies they process. The returned assemblies point at the
 * post-processed files, and their runtime dependencies are rewired so later steps consume
 * processed copies instead of the originals.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.XPath;
using Bee.DotNet;
using Bee.Tools;
using BeeBuildProgramCommon.Data;
using ScriptCompilationBuildProgram.Data;
using NiceIO;
using Bee.Core;
using BeeBuildProgramCommon;

namespace ScriptCompilationBuildProgram
{
    internal class ILPostProcessing
    {
        private const string k_CodeGenPrefix = "Unity.";
        private const string k_CompilerSuffix = ".Compiler";
        private const string k_CodeGenSuffix = ".CodeGen";

        /// <summary>
        /// A processor name must start with the prefix, compared case-sensitively, and end in
        /// either suffix regardless of case. "Unity.Entities.CodeGen" and "Unity.Foo.compiler"
        /// match; "MyGame.CodeGen" does not.
        /// </summary>
        public static bool IsCodeGenAssembly(NPath path)
        {
            var fileName = path.FileNameWithoutExtension;

            if (!fileName.StartsWith(k_CodeGenPrefix))
                return false;

            return
                fileName.EndsWith(k_CompilerSuffix, StringComparison.OrdinalIgnoreCase) ||
                fileName.EndsWith(k_CodeGenSuffix, StringComparison.OrdinalIgnoreCase);
        }

        public static NPath ExecutableFrom(NPath editorContentsPath) =>
            $"{editorContentsPath}/Tools/ILPostProcessorRunner/ILPostProcessorRunner.exe";

        public static IEnumerable<DotNetAssembly> SetupInvocation(ConfigurationData configurationData, DotNetAssembly[] codeGenAssemblies, DotNetAssembly[] scriptAssemblies, AssemblyData[] scriptAssembliesData, NPath targetDirectory = null)
        {
            var ilPostProcessorExe = ExecutableFrom(configurationData.EditorContentsPath);
            var netCoreRun = (NPath)(configurationData.EditorContentsPath + "/Tools/netcorerun/netcorerun" + HostPlatform.Exe);
            // Every DLL beside the runner, plus the runner itself, becomes an input of each
            // action, so a changed runner reruns post-processing.
            var ilPostProcessorExeFiles = ilPostProcessorExe.Parent.Files("*.dll").Append(ilPostProcessorExe).ToArray();

            // Collects the transitive runtime dependencies of all processors, deduplicated by
            // path. Their distinct folders become the -assemblyFolders arguments, with editor
            // Managed folders first.
            var codeGenDependencies = codeGenAssemblies.SelectMany(codeGenAssembly => codeGenAssembly.RecursiveRuntimeDependenciesIncludingSelf.Select(a => a.Path)).Distinct().ToArray();
            var codeGenDependenciesSearchPaths = codeGenDependencies.Select(a => a.Parent.ToString()).Distinct().SortSearchPathWithEditorAssembliesFirst(configurationData.EditorContentsPath);

            // ToArray materialises this projection, so AddAction runs exactly once per assembly
            // even if the result is enumerated repeatedly.
            var postProcessedAssemblies = scriptAssemblies.Select(assembly =>
            {
                // Processors are returned unchanged and get no action.
                if (IsCodeGenAssembly(assembly.Path))
                    return assembly;

                // Without an explicit target, output goes to a post-processed folder beside the
                // input, e.g. Library/Foo.dll becomes Library/post-processed/Foo.dll. The file
                // name is kept, which the later dependency matching by file name relies on.
                var finalTargetDirectory = targetDirectory ?? assembly.Path.Parent.Combine("post-processed");

                var hasDebugSymbols = assembly.DebugSymbolPath != null;

                var postProcessedAssembly = finalTargetDirectory.Combine(assembly.Path.FileName);
                var postProcessedDebugSymbols = hasDebugSymbols ? finalTargetDirectory.Combine(assembly.DebugSymbolPath.FileName) : null;

                var postProcessedAssemblyFiles = hasDebugSymbols ? new[] {postProcessedAssembly, postProcessedDebugSymbols} : new[] {postProcessedAssembly};

                // The inputs cover the assembly and its dependency closure, the runner files and
                // the processor dependencies, so a change to any of them reruns this action.
                var allFilesBetweenAssemblyAndILPostProcessor = assembly.RecursiveRuntimeDependenciesIncludingSelf.Select(a => a.Path).Concat(ilPostProcessorExeFiles).Concat(codeGenDependencies).ToArray();

                // First throws if no AssemblyData has a Name equal to the file name without
                // extension. Every processed assembly must therefore appear in
                // scriptAssembliesData.
                var defines = scriptAssembliesData.First(a => a.Name == assembly.Path.FileNameWithoutExtension).Defines;
                Backend.Current.AddAction(
                    "ILPostProcess", target: postProcessedAssemblyFiles,
                    inputs: allFilesBetweenAssemblyAndILPostProcessor,
                    executableStringFor: netCoreRun.InQuotes() + " " + ilPostProcessorExe.InQuotes(SlashMode.Native),
                    commandLineArguments: GetILPostProcessArguments(codeGenAssemblies, assembly, defines, finalTargetDirectory, codeGenDependenciesSearchPaths).ToArray());
                return assembly.WithPath(postProcessedAssembly).WithDebugSymbolPath(postProcessedDebugSymbols);
            }).ToArray();

            return postProcessedAssemblies.Select(assembly =>
            {
                // Each dependency is swapped for the entry with the same file name in
                // postProcessedAssemblies, if there is one; unmatched dependencies stay as they
                // were. This Select is deferred, so each enumeration builds fresh DotNetAssembly
                // objects.
                var runtimeDependencies = assembly.RuntimeDependencies.Select(dependency => postProcessedAssemblies.FirstOrDefault(a => a.Path.FileName == dependency.Path.FileName) ?? dependency).ToArray();
                return new DotNetAssembly(assembly.Path, assembly.Framework, assembly.DebugFormat, assembly.DebugSymbolPath, runtimeDependencies, assembly.ReferenceAssemblyPath, assembly.XmlDocPath);
            });
        }

        /// <summary>
        /// Emits one flag per value in this order: input, output directory, references, processors,
        /// defines, search folders. Only paths passing IsCodeGenAssembly are sent as processors,
        /// while the dependencies of every codegen assembly still feed the search folders.
        /// </summary>
        private static IEnumerable<string> GetILPostProcessArguments(DotNetAssembly[] codeGenAssemblies, DotNetAssembly assembly, string[] defines, NPath assemblyTargetDirectory, IEnumerable<string> codeGenDependenciesSearchPaths)
        {
            // Only the input and output paths are quoted with native slashes; all other values use
            // InQuotes without a slash mode.
            yield return "-assembly " + assembly.Path.InQuotes(SlashMode.Native);
            yield return "-outputDir " + assemblyTargetDirectory.InQuotes(SlashMode.Native);
            foreach (var runtimeDependency in assembly.RuntimeDependencies.Select(a => a.Path.ToString()))
                yield return "-assemblyReferences " + runtimeDependency.InQuotes();
            foreach (var codeGenAssembly in codeGenAssemblies.Where(a => IsCodeGenAssembly(a.Path)).Select(a => a.Path.ToString()))
                yield return "-processors " + codeGenAssembly.InQuotes();
            foreach (var define in defines)
                yield return "-defines " + define.InQuotes();
            foreach (var searchPath in codeGenDependenciesSearchPaths)
                yield return "-assemblyFolders " + searchPath.InQuotes();
        }
    }
}
