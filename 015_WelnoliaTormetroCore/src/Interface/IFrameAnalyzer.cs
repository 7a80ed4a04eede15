/*
 * Declares an internal contract that maps one FrameBlock to FrameAnalysisData.
 */
using Welnolia.Tormetro.Core.Entity;

namespace Welnolia.Tormetro.Core.Interface {
    internal interface IFrameAnalyzer {
        FrameAnalysisData Analyze(FrameBlock frameBlock);
    }
}
