/*
 * Turns assembly descriptions into Bee build actions: one Csc action per assembly, which runs the
 * Roslyn csc.dll through netcorerun from the editor contents folder, and CopyFiles actions for
 * deployment. Initialize must run first to set that folder. SetupScriptCompilation compiles each
 * assembly once and adds the actions of referenced assemblies before those of their dependents.
 * DeployTo copies each dll and pdb to a folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bee.Core;
using Bee.DotNet;
using Bee.Tools;
using BeeBuildProgramCommon.Data;
using NiceIO;
using ScriptCompilationBuildProgram.Data;

namespace ScriptCompilationBuildProgram
{
    /// <summary>
    /// AllAssemblies and DataOut follow input order; the other two split AllAssemblies by each
    /// input's SkipCodeGen flag.
    /// </summary>
    internal record ScriptCompilationResult(DotNetAssembly[] AllAssemblies, DotNetAssembly[] DoCodeGenAssemblies, DotNetAssembly[] SkipCodeGenAssemblies, AssemblyData_Out[] DataOut);

    internal static class ScriptCompilation
    {
        private static string s_EditorContentsPath;

        public static void Initialize(ScriptCompilationData scriptCompilationData, ConfigurationData configurationData)
        {
            s_EditorContentsPath = configurationData.EditorContentsPath;
        }

        /// <summary>
        /// For example, StandaloneLinux64 gives StandaloneLinux64CodeGen.
        /// </summary>
        public static string CodeGenDagNameFor(string buildTarget) => buildTarget + "CodeGen";

        public static ScriptCompilationResult SetupScriptCompilation(AssemblyData[] assemblies, string dagName, ScriptCompilationData scriptCompilationData)
        {
            var netCoreRun = (NPath)(s_EditorContentsPath + "/Tools/netcorerun/netcorerun" + HostPlatform.Exe);
            var csc = (NPath)(s_EditorContentsPath + "/DotNetSdkRoslyn/csc.dll");
            var artifactsPath = (NPath)$"Library/Bee/artifacts/{dagName}";
            var dotNetAssemblies = new DotNetAssembly[assemblies.Length];

            // The ??= caches each result, so an assembly referenced by several others gets one Csc
            // action. References must not form a cycle, because the slot is filled only after
            // Compile returns.
            DotNetAssembly Setup(int index) => dotNetAssemblies[index] ??= Compile(assemblies[index]);

            DotNetAssembly Compile(AssemblyData assembly)
            {
                var path = artifactsPath.Combine(assembly.Name + ".dll");
                var debugSymbolPath = artifactsPath.Combine(assembly.Name + ".pdb");
                var sourceFiles = assembly.SourceFiles.Select(Packages.Resolve).ToArray();
                // Prebuilt dlls are wrapped with no pdb and no dependencies so they can join the
                // reference list beside compiled ones.
                var prebuiltReferences = assembly.PrebuiltReferences.Select(reference => new DotNetAssembly(Packages.Resolve(reference), null, DebugFormat.PortablePdb, null, Array.Empty<DotNetAssembly>(), null, null));
                // Compiled references come first in index order, then prebuilt ones; the action
                // inputs and the -reference arguments keep this order.
                var references = assembly.References.Select(Setup).Concat(prebuiltReferences).ToArray();
                var referencePaths = references.Select(a => a.Path).ToArray();

                Backend.Current.AddAction("Csc", new[] {path, debugSymbolPath},
                    referencePaths.Concat(sourceFiles).ToArray(),
                    netCoreRun.InQuotes() + " " + csc.InQuotes(),
                    new[] {"-target:library", "-debug:portable", "-out:" + path.InQuotes(), "-pdb:" + debugSymbolPath.InQuotes()}
                        .Concat(assembly.Defines.Select(define => "-define:" + define))
                        .Concat(referencePaths.Select(reference => "-reference:" + reference.InQuotes()))
                        .Concat(sourceFiles.Select(sourceFile => sourceFile.InQuotes())).ToArray());
                return new DotNetAssembly(path, null, DebugFormat.PortablePdb, debugSymbolPath, references, null, null);
            }

            var allAssemblies = Enumerable.Range(0, assemblies.Length).Select(Setup).ToArray();
            return new ScriptCompilationResult(
                allAssemblies,
                allAssemblies.Where((a, index) => !assemblies[index].SkipCodeGen).ToArray(),
                allAssemblies.Where((a, index) => assemblies[index].SkipCodeGen).ToArray(),
                allAssemblies.Select(a => new AssemblyData_Out {Path = a.Path.ToString()}).ToArray());
        }

        /// <summary>
        /// Two CopyFiles actions per assembly, dll then pdb, each keeping its file name; the
        /// returned targets follow that order.
        /// </summary>
        public static NPath[] DeployTo(IEnumerable<DotNetAssembly> assemblies, NPath outputDirectory) =>
            assemblies.SelectMany(a => new[] {a.Path, a.DebugSymbolPath}).Select(file =>
            {
                var target = outputDirectory.Combine(file.FileName);
                Backend.Current.AddAction("CopyFiles", new[] {target}, new[] {file}, "cp", new[] {file.InQuotes(), target.InQuotes()});
                return target;
            }).ToArray();
    }
}
