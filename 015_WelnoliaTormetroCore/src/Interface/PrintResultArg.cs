/*
 * Reports the outcome of printing one frame block as a status. Extra error text and flags can be
 * filled in after construction.
 */
using Welnolia.Tormetro.Core.Entity;
namespace Welnolia.Tormetro.Core.Interface
{
    class PrintResultArg
    {
        public enum Status
        {
            Success = 0,
            /// <summary>
            /// 取消
            /// </summary>
            Cancelled = 1,
            /// <summary>
            /// 失败
            /// </summary>
            Fail = 2
        }
        public FrameBlock Block { get; private set; }
        public string FileName { get; private set; }
        public Status Result { get; private set; }
        /// <summary>
        /// ErrorMsg, DocumentStateUnsafe and RotationFallbackReason have public setters, so callers
        /// set them after either constructor runs.
        /// </summary>
        public string ErrorMsg { get; set; }
        public bool DocumentStateUnsafe { get; set; }
        public string RotationFallbackReason { get; set; }

        /// <summary>
        /// Leaves FileName null, so this form records a status without an output file.
        /// </summary>
        public PrintResultArg(FrameBlock frameBlock, Status status)
        {
            this.Block = frameBlock;
            this.Result = status;
        }

        /// <summary>
        /// Fixes the status to Success and records the produced file name.
        /// </summary>
        public PrintResultArg(FrameBlock frameBlock, string fileName)
        {
            this.Block = frameBlock;
            this.Result = Status.Success;
            this.FileName = fileName;
        }
    }
}
