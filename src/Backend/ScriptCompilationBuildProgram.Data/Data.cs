/*
 * Script compilation input (assemblies with their sources, defines and references) and output (the
 * paths of the built assemblies).
 */
namespace ScriptCompilationBuildProgram.Data
{
    public class ScriptCompilationData
    {
        public AssemblyData[] Assemblies;
        public AssemblyData[] CodegenAssemblies;
        public string BuildTarget;
        public string OutputDirectory;
    }

    public class AssemblyData
    {
        public string Name;
        public string[] SourceFiles = {};
        public string[] Defines = {};
        public string[] PrebuiltReferences = {};
        /// <summary>
        /// Indexes into the array this entry arrives in; SetupScriptCompilation builds those
        /// entries first and references their outputs.
        /// </summary>
        public int[] References = {};
        public bool SkipCodeGen;
    }

    public class ScriptCompilationData_Out
    {
        public AssemblyData_Out[] Assemblies;
    }

    public class AssemblyData_Out
    {
        public string Path;
    }
}
