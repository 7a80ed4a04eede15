/*
 * Loads a version-2 pc3 file into the PiaNode tree on construction and exposes the model path and
 * custom driver values through get-or-create node paths. Write sends the tree back with the header
 * read at load time. Because getters go through Node, missing nodes get added, and a later Write
 * includes them even if only getters were called.
 */
using System;
using System.Text;

namespace Welnolia.Tormetro.PiaNO.Plot
{
    /// <summary>
    ///     第2版 pc3 文件：meta 节点的 user_defined_model_pathname_str 指向 pmp，
    ///     驱动自定义项在 mod/custom 节点
    /// </summary>
    internal class PlotterConfiguration : PiaNode
    {
        private readonly string _header;

        public PlotterConfiguration(string fileName, Encoding encoding)
        {
            var content = PiaFile.ReadContent(fileName, out _header);
            Parse(encoding.GetString(content), this);
        }

        public string ModelPath
        {
            get { return Node("meta").GetValue("user_defined_model_pathname_str"); }
            set { Node("meta").SetValue("user_defined_model_pathname_str", value); }
        }

        public void SetCustomValue(string name, bool value)
        {
            // Booleans are stored as the literal TRUE or FALSE.
            Node("mod", "custom").SetValue(name, value ? "TRUE" : "FALSE");
        }

        public void SetCustomValue(string name, int value)
        {
            Node("mod", "custom").SetValue(name, value.ToString());
        }

        public string GetCustomValue(string name)
        {
            return Node("mod", "custom").GetValue(name);
        }

        public void Write(string fileName, Encoding encoding)
        {
            var sb = new StringBuilder();
            Write(sb, 0);
            // The header from the original file is reused unchanged, so the version stays what was
            // read.
            PiaFile.WriteContent(fileName, _header, encoding.GetBytes(sb.ToString()));
        }

        private PiaNode Node(params string[] path)
        {
            PiaNode node = this;
            foreach (var name in path)
            {
                // Matches child names ordinally and takes the first match; a missing one is
                // appended as a new empty child.
                var child = node[name];
                if (child == null)
                {
                    child = new PiaNode { NodeName = name };
                    node.AddChildNode(child);
                }
                node = child;
            }
            return node;
        }
    }
}
