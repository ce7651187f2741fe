/*
 * Sorts search-path strings so that the editor's Managed folder and anything beneath it come
 * before every other path. Paths within each group stay in plain string order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ScriptCompilationBuildProgram
{
    internal static class ILPPSearchPathSorter
    {
        public static IEnumerable<string> SortSearchPathWithEditorAssembliesFirst(this IEnumerable<string> searchPaths, string editorContentPath)
        {
            var editorAssemblyPath = editorContentPath + "/Managed";
            var editorAssemblyPathPrefix = editorContentPath + "/Managed/";
            // Rank is compared first and the default string comparer only breaks ties. For editor
            // path E, "E/Managed/Foo" sorts before "A/lib", and "A/lib" before "B/lib".
            return searchPaths.OrderBy(path => path, Comparer<string>.Create((leftPath, rightPath) =>
            {
                var left = EditorAssemblyPriority(leftPath);
                var right = EditorAssemblyPriority(rightPath);
                if (left == right)
                    return Comparer<string>.Default.Compare(leftPath, rightPath);
                return Comparer<int>.Default.Compare(left, right);
            }));

            int EditorAssemblyPriority(string path)
            {
                // The trailing slash in the prefix keeps a sibling folder such as "E/ManagedOld"
                // at rank 1.
                if (path == editorAssemblyPath || path.StartsWith(editorAssemblyPathPrefix))
                    return 0;
                return 1;
            }
        }
    }
}
