/*
 * End-to-end tests that run ScriptCompilationBuildProgram.Main on stubs/inputdata.json, edited per
 * test, and then check the recorded backend actions and the output assembly paths. The constructor
 * moves to five folders above the test binaries so that relative paths like stubs/ resolve. The
 * DAG file name 1900b0aE.dag.json sets the DAG name behind k_Artifacts.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Bee.Core;
using Xunit;

namespace ScriptCompilationBuildProgram.Tests
{
    public class ScriptCompilationBuildProgramTests
    {
        private const string k_Artifacts = "Library/Bee/artifacts/1900b0aE/";
        private readonly string m_Directory = Directory.CreateTempSubdirectory().FullName + "/";
        private BackendAction[] m_Actions;

        public ScriptCompilationBuildProgramTests() => Directory.SetCurrentDirectory(AppContext.BaseDirectory + "../../../../..");

        /// <summary>
        /// changeData gets the Assemblies array and the whole ScriptCompilationData node to edit
        /// before Main runs; the result is each output Path in order.
        /// </summary>
        private string[] Run(Action<JsonArray, JsonNode> changeData = null)
        {
            var input = JsonNode.Parse(File.ReadAllText("stubs/inputdata.json"));
            var data = input["ScriptCompilationBuildProgram.Data.ScriptCompilationData"];
            changeData?.Invoke(data["Assemblies"].AsArray(), data);
            File.WriteAllText(m_Directory + "input.json", input.ToJsonString());
            ScriptCompilationBuildProgram.Main(new[] {m_Directory + "1900b0aE.dag.json", m_Directory + "input.json", m_Directory + "output.json"});
            m_Actions = Backend.Current.Actions.ToArray();
            return JsonNode.Parse(File.ReadAllText(m_Directory + "output.json"))["ScriptCompilationBuildProgram.Data.ScriptCompilationData_Out"]["Assemblies"].AsArray().Select(a => (string)a["Path"]).ToArray();
        }

        /// <summary>
        /// Single also fails when two actions match, so each lookup checks that there is exactly
        /// one.
        /// </summary>
        private string CommandLine(string name, string target) => m_Actions.Single(a => a.Name == name && a.Targets[0].EndsWith(target)).CommandLine;

        [Fact]
        public void CodeGenAssembliesAmongScriptAssembliesPostProcessTheOthers()
        {
            Assert.Equal(4, Run().Length);
            Assert.Equal(new[] {"Game.dll", "Shared.dll"}, m_Actions.Where(a => a.Name == "ILPostProcess").Select(a => Path.GetFileName(a.Targets[0])));
            Assert.Contains($"-assemblyReferences \"{k_Artifacts}Shared.dll\" -assemblyReferences \"{k_Artifacts}Plugin.dll\" -processors \"{k_Artifacts}Unity.Example.CodeGen.dll\" -defines \"UNITY_EDITOR\"", CommandLine("ILPostProcess", "Game.dll"));
            // Game is deployed from its post-processed copy, and that target is listed under the
            // ScriptAssemblies alias.
            Assert.Contains(m_Actions, a => a.Name == "CopyFiles" && a.Inputs[0] == k_Artifacts + "post-processed/Game.dll" && Backend.Current.Aliases["ScriptAssemblies"].Contains(a.Targets[0]));
        }

        [Fact]
        public void CodegenAssembliesGivenApartCompileUnderTheirOwnDagName()
        {
            var output = Run((assemblies, data) =>
            {
                // DeepClone is needed because a JsonNode that still has a parent cannot be added
                // to another array.
                data["CodegenAssemblies"] = new JsonArray(assemblies[3].DeepClone());
                assemblies.RemoveAt(3);
            });

            const string codeGenPath = "Library/Bee/artifacts/StandaloneLinux64CodeGen/Unity.Example.CodeGen.dll";
            Assert.Contains(m_Actions, a => a.Name == "Csc" && a.Targets[0] == codeGenPath);
            Assert.Contains($"-processors \"{codeGenPath}\"", CommandLine("ILPostProcess", "Game.dll"));
            // The codegen path is reported last, after the script assemblies.
            Assert.Equal(codeGenPath, output.Last());
        }

        [Fact]
        public void WithoutCodeGenAssembliesOnlyCompilesAndDeploys()
        {
            Run((assemblies, data) => assemblies.RemoveAt(3));

            Assert.DoesNotContain(m_Actions, a => a.Name == "ILPostProcess");
            // Three assemblies, each copied as dll and pdb, give six.
            Assert.Equal(6, m_Actions.Count(a => a.Name == "CopyFiles"));
            Assert.Contains($"-define:UNITY_EDITOR -reference:\"{k_Artifacts}Shared.dll\" -reference:\"{k_Artifacts}Plugin.dll\"", CommandLine("Csc", "Game.dll"));
            // Source files end the command line, after the defines and references.
            Assert.EndsWith("\"Library/PackageCache/com.example.shared@1.0.0/Runtime/Shared.cs\"", CommandLine("Csc", "Shared.dll"));
        }

        [Fact]
        public void CodeGenAssemblyNamesAndSearchPathOrder()
        {
            Assert.True(ILPostProcessing.IsCodeGenAssembly("Library/Unity.Example.CodeGen.dll"));
            Assert.True(ILPostProcessing.IsCodeGenAssembly("Unity.Example.compiler.dll"));
            Assert.False(ILPostProcessing.IsCodeGenAssembly("Example.CodeGen.dll"));
            Assert.False(ILPostProcessing.IsCodeGenAssembly("Unity.Example.dll"));

            // Editor/Managed and paths under it come first; Editor/ManagedX only shares a text
            // prefix, so it sorts with the rest, after a and b.
            var sorted = new[] {"b", "Editor/ManagedX", "Editor/Managed/Sub", "a", "Editor/Managed"}.SortSearchPathWithEditorAssembliesFirst("Editor");
            Assert.Equal(new[] {"Editor/Managed", "Editor/Managed/Sub", "a", "b", "Editor/ManagedX"}, sorted);
        }
    }
}
