// Stand-in for Bee.DotNet: a built assembly, its debug symbols and the assemblies it needs at run time.
using System.Collections.Generic;
using System.Linq;
using NiceIO;

namespace Bee.DotNet
{
    public class Framework {}

    public enum DebugFormat { PortablePdb }

    public record DotNetAssembly(NPath Path, Framework Framework, DebugFormat DebugFormat, NPath DebugSymbolPath, DotNetAssembly[] RuntimeDependencies, NPath ReferenceAssemblyPath, NPath XmlDocPath)
    {
        public IEnumerable<DotNetAssembly> RecursiveRuntimeDependenciesIncludingSelf =>
            RuntimeDependencies.SelectMany(a => a.RecursiveRuntimeDependenciesIncludingSelf).Prepend(this).Distinct();

        public DotNetAssembly WithPath(NPath path) => this with {Path = path};
        public DotNetAssembly WithDebugSymbolPath(NPath debugSymbolPath) => this with {DebugSymbolPath = debugSymbolPath};
    }
}
