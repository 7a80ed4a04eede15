namespace BelbeRio.Model
{
    /// <summary>
    /// Kinds of node in the favourites tree.
    /// </summary>
    public enum FavoriteTreeNodeType
    {
        Root,         // 根部节点
        Folder,       // 文件夹
        Layer,       // 数据
    }
}
