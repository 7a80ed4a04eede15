/*
 * Wraps version-3 PIA files whose content is a JSON object. The base class keeps the header seen
 * by Read so Write reuses it, and generates a version-3 header when Read was never called. Node
 * walks a property path and creates missing steps. The pc3 and pmp subclasses expose the model
 * path under meta, and pc3 also offers typed custom values under mod/custom.
 */
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Welnolia.Tormetro.PiaNO.Plot
{
    /// <summary>
    ///     第3版 PIA 文件：内容为 JSON 对象
    /// </summary>
    internal abstract class PiaV3Document
    {
        private readonly string _fileName;
        private readonly Encoding _encoding;
        private string _header;

        protected PiaV3Document(string fileName, Encoding encoding)
        {
            _fileName = fileName;
            _encoding = encoding;
            Root = new JObject();
        }

        protected JObject Root { get; private set; }

        public void Read()
        {
            var content = PiaFile.ReadContent(_fileName, out _header);
            // Replaces Root wholesale, dropping anything set before Read.
            Root = JObject.Parse(_encoding.GetString(content));
        }

        public void Write(string fileName)
        {
            PiaFile.WriteContent(fileName, _header ?? PiaFile.CreateHeader(fileName, 3),
                _encoding.GetBytes(Root.ToString(Formatting.Indented)));
        }

        protected JObject Node(params string[] path)
        {
            JObject node = Root;
            foreach (var name in path)
            {
                // A step that exists but is not an object is overwritten with an empty object,
                // discarding its value.
                var child = node[name] as JObject;
                if (child == null)
                {
                    child = new JObject();
                    node[name] = child;
                }
                node = child;
            }
            return node;
        }
    }

    /// <summary>
    ///     第3版 pc3 文件
    /// </summary>
    internal class PlotterConfigurationV3 : PiaV3Document
    {
        public PlotterConfigurationV3(string fileName, Encoding encoding) : base(fileName, encoding)
        {
        }

        public string ModelPath
        {
            // Reading through Node creates an empty meta object when absent, which a later Write
            // then saves.
            get { return (string)Node("meta")["user_defined_model_pathname"]; }
            set { Node("meta")["user_defined_model_pathname"] = value; }
        }

        public void SetCustomValue<T>(string name, T value)
        {
            Node("mod", "custom")[name] = JToken.FromObject(value);
        }

        public T GetCustomValue<T>(string name)
        {
            var token = Node("mod", "custom")[name];
            // A missing key gives default(T), such as 0 or null, rather than throwing.
            return token == null ? default(T) : token.ToObject<T>();
        }
    }

    /// <summary>
    ///     第3版 pmp 文件
    /// </summary>
    internal class PlotterModelParametersV3 : PiaV3Document
    {
        public PlotterModelParametersV3(string fileName, Encoding encoding) : base(fileName, encoding)
        {
        }

        public string UserDefinedModelPathname
        {
            get { return (string)Node("meta")["user_defined_model_pathname"]; }
            set { Node("meta")["user_defined_model_pathname"] = value; }
        }

        public JToken this[string name]
        {
            // Returns null when the top-level property is absent; no node is created.
            get { return Root[name]; }
        }

        public void Add(string name, JToken value)
        {
            // JObject.Add throws if the name already exists, unlike assigning through the indexer.
            Root.Add(name, value);
        }
    }
}
