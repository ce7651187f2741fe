/*
 * Build-program configuration: the editor contents path and the disk folder each named package
 * resolves to.
 */
namespace BeeBuildProgramCommon.Data
{
    public class PackageInfo
    {
        public string Name;
        public string ResolvedPath;
    }

    public class ConfigurationData
    {
        public string EditorContentsPath;
        public PackageInfo[] Packages;
        public bool EmitDataForBeeWhy;
    }
}
