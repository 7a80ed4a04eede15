namespace BelbeRio.Utility
{
    /// <summary>
    /// What a drag and drop inside a list moved: the item and its index before and after.
    /// </summary>
    public class DragDropArgs
    {
        public object SourceItem { get; set; }

        public int SourceIndex { get; set; }

        public int TargetIndex { get; set; }
    }
}
