/*
 * Carries the outcome of analysing one frame in a drawing: a Success or Fail result with an error
 * message, strings identifying the drawing and frame, and the lines, texts and tag/text attribute
 * pairs read from it.
 */
using System.Collections.Generic;
using Welnolia.Tormetro.Core.Geometry;

namespace Welnolia.Tormetro.Core.Entity
{
    internal class FrameAnalysisData
    {
        public AnalysisResult Result { get; set; }
        public string        ErrorMsg { get; set; }

        public string DwgName { get; set; }
        public string ACADVer { get; set; }
        public string MD5 { get; set; }
        public string FrameName { get; set; }

        public List<Line3D>  Lines { get; set; }
        public List<TextData> Texts{ get; set; }
        public List<AttributeData> Attributes { get; set; }
        public enum AnalysisResult
        {
            Success, Fail
        }
    }

    internal class AttributeData
    {
        public string Tag { get; set; }
        public string Text { get; set; }
    }
}
