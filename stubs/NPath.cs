// Stand-in for NiceIO: a path held as a string with forward slashes, equal to another path with the same string.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace NiceIO
{
    public enum SlashMode { Forward, Native }

    public record NPath(string Value)
    {
        public string Value { get; } = Value.Replace('\\', '/');
        public static implicit operator NPath(string path) => new NPath(path);
        public string FileName => System.IO.Path.GetFileName(Value);
        public string FileNameWithoutExtension => System.IO.Path.GetFileNameWithoutExtension(Value);
        public NPath Parent => System.IO.Path.GetDirectoryName(Value);
        public NPath Combine(string append) => Value + "/" + append;
        public IEnumerable<NPath> Files(string filter) => Directory.GetFiles(Value, filter).Select(file => (NPath)file);
        public string InQuotes(SlashMode slashMode = SlashMode.Forward) => (slashMode == SlashMode.Native ? Value.Replace('/', System.IO.Path.DirectorySeparatorChar) : Value).InQuotes();
        public override string ToString() => Value;
    }

    public static class StringExtensions
    {
        public static string InQuotes(this string value) => "\"" + value + "\"";
    }
}
