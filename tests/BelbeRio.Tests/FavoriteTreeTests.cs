/*
 * Checks how FavoriteTreeNode builds itself from a stored managed tree, keeps its HasGISLayer flag
 * in step with removals, names new groups and raises change notification for its map layer.
 */
using System.Collections.Generic;
using System.Linq;
using BelbeRio.Model;
using ZwGeoManaged;
using Xunit;

namespace BelbeRio.Tests
{
    public class FavoriteTreeTests
    {
        private static FavoriteLayerManaged Layer(string name) => new FavoriteLayerManaged { Name = name, Type = "XYZ", Url = "file:///tiles/{z}/{x}/{y}.png" };

        [Fact]
        public void StoredTreeBecomesRootWithEveryLayer()
        {
            var stored = new FavoriteTreeNodeManaged
            {
                Name = "stored",
                FavoriteLayers = new List<FavoriteLayerManaged> { Layer("top") },
                ChildrenNodes = new List<FavoriteTreeNodeManaged>
                {
                    new FavoriteTreeNodeManaged { Name = "folder", FavoriteLayers = new List<FavoriteLayerManaged> { Layer("inner") } },
                },
            };

            var root = new FavoriteTreeNode("root", FavoriteTreeNodeType.Root);
            root.AddChildByMgd(stored);

            // Folders come before layers among the built children, even though the stored node
            // lists its own layer. The layer walk visits "inner" inside the folder before "top".
            Assert.Equal(new[] { "folder", "top" }, root.Children.Select(c => c.Name));
            Assert.Equal(FavoriteTreeNodeType.Folder, root.Children[0].NodeType);
            Assert.Equal(new[] { "inner", "top" }, root.GetAllMapLayer().Select(n => n.Name));
            Assert.True(root.HasGISLayer);
        }

        [Fact]
        public void LayerFlagFollowsTheLastLayerOut()
        {
            var root = new FavoriteTreeNode("root", FavoriteTreeNodeType.Root);
            var folder = new FavoriteTreeNode("folder", FavoriteTreeNodeType.Folder);
            root.Children.Add(folder);
            var layer = new FavoriteTreeNode("layer", FavoriteTreeNodeType.Layer) { MapLayer = Layer("layer") };
            folder.Children.Add(layer);
            Assert.True(root.HasGISLayer);

            // Removing the only layer must clear the flag on its folder and on the root above it.
            layer.RemoveSelf();

            Assert.False(folder.HasGISLayer);
            Assert.False(root.HasGISLayer);
        }

        [Fact]
        public void NewGroupTakesTheFirstFreeName()
        {
            var root = new FavoriteTreeNode("root", FavoriteTreeNodeType.Root);
            root.AddGroupCommand_Excuse(null);
            root.AddGroupCommand_Excuse(null);
            root.Children[0].Name = "other";

            // The first two calls named groups prefix+1 and prefix+2. With prefix+1 renamed to
            // "other", 1 is the lowest free number again, so the new group gets it, is appended
            // last and starts in edit mode.
            root.AddGroupCommand_Excuse(null);

            string prefix = Properties.BelbeRioRes.IDS_MAP_ADD_GROUP;
            Assert.Equal(new[] { "other", prefix + 2, prefix + 1 }, root.Children.Select(c => c.Name));
            Assert.True(root.Children[2].IsEditing);
        }

        [Fact]
        public void SettingTheMapLayerNotifiesItsBinding()
        {
            var node = new FavoriteTreeNode("layer", FavoriteTreeNodeType.Layer);
            var raised = new List<string>();
            node.PropertyChanged += (s, e) => raised.Add(e.PropertyName);

            // Setting MapLayer must raise PropertyChanged with the property's own name so a bound
            // view refreshes.
            node.MapLayer = Layer("layer");

            Assert.Contains("MapLayer", raised);
        }
    }
}
