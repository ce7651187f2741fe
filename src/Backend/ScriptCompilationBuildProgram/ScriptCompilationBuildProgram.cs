/*
 * Entry point of the build program. It reads configuration and script-compilation input, sets up
 * compilation of the script assemblies, and routes the DoCodeGen ones through IL post-processing
 * when any processor assembly exists. It then deploys everything to the output directory and
 * reports per-assembly output data back. Processors come either from a separately compiled codegen
 * set or, failing that, from the script assemblies themselves, picked by name.
 */
using System;
using Bee.Core.Stevedore;
using BeeBuildProgramCommon;
using NiceIO;
using System.Linq;
using System.Runtime.CompilerServices;
using Bee.DotNet;
using Bee.Core;
using BeeBuildProgramCommon.Data;
using ScriptCompilationBuildProgram.Data;

namespace ScriptCompilationBuildProgram
{
    public class ScriptCompilationBuildProgram
    {
        internal static void Main(string[] args)
        {
            // The context is disposed when Main returns, after all actions and output data have
            // been added.
            using var context = new BuildProgramContext(args);
            context.Backend.StevedoreSettings = new StevedoreSettings {EnforceManifest = true};
            // .pdb files are compared by content hash rather than timestamp, so a rewrite with
            // identical content is not treated as a change.
            context.Backend.AddExtensionToBeScannedByHashInsteadOfTimeStamp(".pdb");
            var configurationData = context.InputData.Get<ConfigurationData>();
            context.Backend.EmitDataForBeeWhy = configurationData.EmitDataForBeeWhy;

            var scriptCompilationData = context.InputData.Get<ScriptCompilationData>();
            ScriptCompilation.Initialize(scriptCompilationData, configurationData);

            Packages.Initialize(configurationData.Packages);

            var scriptCompilationResult = ScriptCompilation.SetupScriptCompilation(scriptCompilationData.Assemblies, context.DagName, scriptCompilationData);
            DotNetAssembly[] codeGenAssemblies;

            var codeGenDataOut = Array.Empty<AssemblyData_Out>();
            // A non-null CodegenAssemblies list is compiled in its own graph named after the build
            // target. Its output data is appended to the reported result at the end.
            if (scriptCompilationData.CodegenAssemblies != null)
            {
                var codeGenCompilationResult = ScriptCompilation.SetupScriptCompilation(scriptCompilationData.CodegenAssemblies, ScriptCompilation.CodeGenDagNameFor(scriptCompilationData.BuildTarget), scriptCompilationData);
                codeGenAssemblies = codeGenCompilationResult.AllAssemblies;
                codeGenDataOut = codeGenCompilationResult.DataOut;
            }
            else //If user has not used ILPostProcessingDependencies, then we just need to check in the actual script assemblies for codeGenAssemblies
            {
                codeGenAssemblies = scriptCompilationResult.AllAssemblies.Where(a=>ILPostProcessing.IsCodeGenAssembly(a.Path)).ToArray();
            }

            // With no processors, the DoCodeGen assemblies go straight to deployment; SkipCodeGen
            // assemblies never enter post-processing in either case.
            var assembliesAfterILPostProcess = !codeGenAssemblies.Any() ? scriptCompilationResult.DoCodeGenAssemblies :  ILPostProcessing.SetupInvocation(configurationData, codeGenAssemblies, scriptCompilationResult.DoCodeGenAssemblies, scriptCompilationData.Assemblies);
            var finalAssemblies = scriptCompilationResult.SkipCodeGenAssemblies.Concat(assembliesAfterILPostProcess);
            var deployedAssemblies = ScriptCompilation.DeployTo(finalAssemblies, scriptCompilationData.OutputDirectory);

            // The deployed assemblies are grouped under the ScriptAssemblies alias, so that single
            // name can be requested as a target.
            Backend.Current.AddAliasDependency("ScriptAssemblies", deployedAssemblies);

            context.OutputData.Add(new ScriptCompilationData_Out
            {
                Assemblies = scriptCompilationResult.DataOut.Concat(codeGenDataOut).ToArray()
            });
        }

        /// <summary>
        /// Writes msg to standard output with a "warning: " prefix.
        /// </summary>
        public static void EmitWarning(string msg)
        {
            Console.WriteLine("warning: " + msg);
        }
    }
}
