/*
 * Carries one plot job: the frame block, output paths, merge PDF file name, and untyped layout and
 * plot setting objects.
 */
using Welnolia.Tormetro.Core.Entity;

namespace Welnolia.Tormetro.Core.Interface
{
    class PlotRequest
    {
        public FrameBlock FrameBlock { get; set; }
        public string OutPath { get; set; }
        public string OriginalOutPath { get; set; }
        public string MergePdfFileName { get; set; }
        public object Layout { get; set; }
        public object PlotSetting { get; set; }
    }
}
