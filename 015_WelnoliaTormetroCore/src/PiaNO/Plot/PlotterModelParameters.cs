/*
 * Loads and saves a parameter file whose root node is this object. Read keeps the file header and
 * clears existing children and values, so a second Read replaces the tree instead of merging into
 * it. Write serializes from depth 0 and reuses the stored header, or creates one with version 2
 * when none was read.
 */
using System.Text;

namespace Welnolia.Tormetro.PiaNO.Plot
{
    /// <summary>
    ///     第2版 pmp 文件(纸张等模型参数)，根节点即文件内容
    /// </summary>
    internal class PlotterModelParameters : PiaNode
    {
        private string _header;

        public void Read(string fileName, Encoding encoding)
        {
            var content = PiaFile.ReadContent(fileName, out _header);
            ChildNodes.Clear();
            Values.Clear();
            Parse(encoding.GetString(content), this);
        }

        public void Write(string fileName, Encoding encoding)
        {
            var sb = new StringBuilder();
            Write(sb, 0);
            PiaFile.WriteContent(fileName, _header ?? PiaFile.CreateHeader(fileName, 2), encoding.GetBytes(sb.ToString()));
        }
    }
}
