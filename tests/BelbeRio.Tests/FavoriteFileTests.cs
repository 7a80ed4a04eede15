/*
 * Round-trips a favourites tree through the map-service write, export and read calls. It checks
 * that an import yields a folder named after the file, holding the original folders and layers in
 * order.
 */
using System.IO;
using System.Linq;
using BelbeRio.Model;
using ZwGeoManaged;
using Xunit;

namespace BelbeRio.Tests
{
    public class FavoriteFileTests : Drawing
    {
        /// <summary>
        /// Builds a layer node whose URL embeds the name, so the layers read back can be matched to
        /// the source nodes.
        /// </summary>
        private static FavoriteTreeNode LayerNode(string name) =>
            new FavoriteTreeNode(name, FavoriteTreeNodeType.Layer) { MapLayer = new FavoriteLayerManaged { Name = name, Type = "XYZ", Url = "file:///" + name + "/{z}/{x}/{y}.png" } };

        [Fact]
        public void ExportedFavouritesComeBackAsAFolderNamedAfterTheFile()
        {
            var root = new FavoriteTreeNode("root", FavoriteTreeNodeType.Root);
            var folder = new FavoriteTreeNode("roads", FavoriteTreeNodeType.Folder);
            root.Children.Add(folder);
            folder.Children.Add(LayerNode("inner"));
            root.Children.Add(LayerNode("top"));
            string file = Path.Combine(ConfigDir, "shared.zwmap");

            // What the palette's save, export and import run.
            ZwMapServiceIOManaged.WriteMapFavorites(root.TreeNodeManaged());
            ZwMapServiceIOManaged.ExportMapFavorites(file);
            var read = new FavoriteTreeNodeManaged();
            Assert.True(ZwMapServiceIOManaged.ReadMapFavorites(ref read, file));
            // GetFileNameWithoutExtension turns "shared.zwmap" into "shared", the expected folder
            // name.
            var imported = new FavoriteTreeNode(Path.GetFileNameWithoutExtension(file), FavoriteTreeNodeType.Folder, true);
            imported.AddChildByMgd(read, false, true);

            Assert.Equal("shared", imported.Name);
            Assert.Equal(new[] { "roads", "top" }, imported.Children.Select(c => c.Name));
            // Layers are listed depth first, so "inner" inside "roads" comes before "top".
            Assert.Equal(new[] { "file:///inner/{z}/{x}/{y}.png", "file:///top/{z}/{x}/{y}.png" }, imported.GetAllMapLayer().Select(n => n.MapLayer.Url));
        }
    }
}
