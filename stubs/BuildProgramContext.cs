// Stand-in for the Bee build-program host: it hands the program its input data and a backend, and on Dispose writes the DAG file and the output data.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Encodings.Web;
using System.Text.Json;
using Bee.Core;

namespace BeeBuildProgramCommon
{
    public class BuildProgramContext : IDisposable
    {
        internal static readonly JsonSerializerOptions JsonOptions = new() {IncludeFields = true, WriteIndented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping};
        private readonly string[] m_Args;

        public BuildProgramContext(string[] args)
        {
            m_Args = args;
            InputData = new InputData(args[1]);
        }

        public string DagName => Path.GetFileName(m_Args[0]).Split('.')[0];
        public InputData InputData { get; }
        public OutputData OutputData { get; } = new();
        public Backend Backend { get; } = Backend.Current = new Backend();

        public void Dispose()
        {
            Write(m_Args[0], Backend);
            Write(m_Args[2], OutputData.Objects);
        }

        private static void Write(string path, object value)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllText(path, JsonSerializer.Serialize(value, JsonOptions));
        }
    }

    public class InputData
    {
        private readonly JsonElement m_Root;
        public InputData(string path) => m_Root = JsonDocument.Parse(File.ReadAllText(path)).RootElement;
        public T Get<T>() => m_Root.GetProperty(typeof(T).FullName).Deserialize<T>(BuildProgramContext.JsonOptions);
    }

    public class OutputData
    {
        public readonly Dictionary<string, object> Objects = new();
        public void Add(object data) => Objects[data.GetType().FullName] = data;
    }
}
