/*
 * Rewrites Packages/<name>/ paths to each package's resolved folder, using the table Initialize
 * stores (null stores an empty table).
 */
using BeeBuildProgramCommon.Data;
using NiceIO;

namespace ScriptCompilationBuildProgram
{
    internal static class Packages
    {
        private static PackageInfo[] s_Packages = {};

        public static void Initialize(PackageInfo[] packages) => s_Packages = packages ?? new PackageInfo[0];

        public static NPath Resolve(string path)
        {
            foreach (var package in s_Packages)
            {
                var prefix = $"Packages/{package.Name}/";
                // First prefix match wins: Packages/p/R/a.cs with p resolved to /c/p becomes
                // /c/p/R/a.cs, and a path matching no package comes back unchanged.
                if (path.StartsWith(prefix))
                    return $"{package.ResolvedPath}/{path.Substring(prefix.Length)}";
            }
            return path;
        }
    }
}
