/*
 * Holds one piece of text read from a frame, with its position, direction and optional size;
 * ToString returns only the text.
 */
using Welnolia.Tormetro.Core.Geometry;

namespace Welnolia.Tormetro.Core.Entity
{
    /// <summary>
    ///     图框中读取的文字
    /// </summary>
    internal class TextData
    {
        public string Text { get; set; }

        public Point3D Position { get; set; }

        /// <summary>
        ///     文字方向
        /// </summary>
        public Rotation Rotation { get; set; }

        /// <summary>
        /// Nullable, so null means no height was recorded, distinct from zero.
        /// </summary>
        public double? Height { get; set; }

        public double? Width { get; set; }

        public override string ToString()
        {
            return Text;
        }
    }
}
