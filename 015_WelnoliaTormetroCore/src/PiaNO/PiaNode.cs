/*
 * Models version-2 PIA text as a tree of named nodes, each with an ordered list of key/value
 * pairs. Parse builds the tree line by line with a stack, and Write prints it back with one space
 * of indent per depth. Keys ending in _str carry a leading quote in storage: AddValue and SetValue
 * add it and GetValue strips it. Lookups are linear and ordinal and return the first match, so
 * duplicate keys or child names are kept but only the first is reachable.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Welnolia.Tormetro.PiaNO
{
    /// <summary>
    ///     第2版 PIA 内容的节点：文本形如 "name{" 开始、"}" 结束，其中每行 "key=value"
    /// </summary>
    internal class PiaNode
    {
        private readonly List<PiaNode> _childNodes = new List<PiaNode>();
        private readonly List<KeyValuePair<string, string>> _values = new List<KeyValuePair<string, string>>();

        public string NodeName { get; set; }

        public IList<PiaNode> ChildNodes
        {
            get { return _childNodes; }
        }

        public IList<KeyValuePair<string, string>> Values
        {
            get { return _values; }
        }

        /// <summary>
        ///     名为 name 的子节点，没有时为 null
        /// </summary>
        public PiaNode this[string name]
        {
            get
            {
                foreach (var child in _childNodes)
                {
                    if (string.Equals(child.NodeName, name, StringComparison.Ordinal)) return child;
                }
                return null;
            }
        }

        public void AddChildNode(PiaNode node)
        {
            _childNodes.Add(node);
        }

        public void ClearChildNodes()
        {
            _childNodes.Clear();
        }

        /// <summary>
        ///     键以 _str 结尾的值以引号开头保存
        /// </summary>
        public void AddValue(string name, string value)
        {
            // AddValue("name_str", "A3") stores "\"A3", written as name_str="A3; GetValue then
            // returns A3.
            _values.Add(new KeyValuePair<string, string>(name, name.EndsWith("_str", StringComparison.Ordinal) ? "\"" + value : value));
        }

        public string GetValue(string name)
        {
            foreach (var pair in _values)
            {
                if (pair.Key == name)
                {
                    // The quote is stripped only when present, so an unquoted _str value parsed
                    // from a file comes back unchanged.
                    return name.EndsWith("_str", StringComparison.Ordinal) && pair.Value.StartsWith("\"") ? pair.Value.Substring(1) : pair.Value;
                }
            }
            return null;
        }

        public void SetValue(string name, string value)
        {
            // Replaces the pair at the same index so output order is preserved; a missing key is
            // appended at the end.
            for (int i = 0; i < _values.Count; i++)
            {
                if (_values[i].Key == name)
                {
                    _values.RemoveAt(i);
                    _values.Insert(i, new KeyValuePair<string, string>(name, name.EndsWith("_str", StringComparison.Ordinal) ? "\"" + value : value));
                    return;
                }
            }
            AddValue(name, value);
        }

        /// <summary>
        ///     解析内容文本，返回的根节点没有名称
        /// </summary>
        internal static void Parse(string text, PiaNode root)
        {
            var stack = new Stack<PiaNode>();
            // The root is the stack bottom and receives top-level values and nodes.
            stack.Push(root);
            foreach (var raw in text.Split(new[] { '\n' }, StringSplitOptions.None))
            {
                // Indentation is discarded here and regenerated by Write, so original spacing is
                // not preserved.
                var line = raw.TrimEnd('\r').Trim();
                if (line.Length == 0) continue;
                if (line == "}")
                {
                    // Surplus closing braces never pop the root.
                    if (stack.Count > 1) stack.Pop();
                    continue;
                }
                // A node opener must end with { and contain no '=', so a line like key=abc{ stays
                // a value.
                if (line.EndsWith("{", StringComparison.Ordinal) && line.IndexOf('=') < 0)
                {
                    var node = new PiaNode { NodeName = line.Substring(0, line.Length - 1) };
                    stack.Peek().AddChildNode(node);
                    stack.Push(node);
                    continue;
                }
                int index = line.IndexOf('=');
                // Lines with no '=' or starting with '=' are dropped silently.
                if (index > 0)
                {
                    // Bypasses AddValue, so the value is kept exactly as in the file, including
                    // any existing leading quote.
                    stack.Peek()._values.Add(new KeyValuePair<string, string>(line.Substring(0, index), line.Substring(index + 1)));
                }
            }
        }

        /// <summary>
        /// All values are written before all children, so a file where values followed child nodes
        /// comes back reordered.
        /// </summary>
        internal void Write(StringBuilder sb, int depth)
        {
            var indent = new string(' ', depth);
            foreach (var pair in _values)
            {
                sb.Append(indent).Append(pair.Key).Append('=').Append(pair.Value).Append('\n');
            }
            foreach (var child in _childNodes)
            {
                sb.Append(indent).Append(child.NodeName).Append("{\n");
                child.Write(sb, depth + 1);
                sb.Append(indent).Append("}\n");
            }
        }
    }
}
