/*
 * Backs a dialog that files a favorite map layer into a folder of the favorites tree, letting the
 * user rename it, edit its description, and pick or create a folder. The constructor copies the
 * layer's fields and reads the stored favorites into a fresh tree under RootNode. It restores
 * expanded states from the previous dialog's tree, kept in the static LastRootNode, and selects
 * and expands the path to the layer's current parent. OKCommand_Excuse either renames the layer in
 * place, or merges this tree into the palette singleton and moves the layer there, then saves the
 * favorites.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using BelbeRio.Model;
using BelbeRio.Properties;
using BelbeRio.Utility;
using BelbeRio.View.Windows;
using ZwGeoManaged;

namespace BelbeRio.ViewModel
{
    /// <summary>
    /// 收藏地图保存路径视图实现类
    /// </summary>
    public class VM_FavoriteMapWindow: BaseViewModel
    {
        ZwMapBoundingBoxManaged mapExtents = new ZwMapBoundingBoxManaged();

        FavoriteLayerManaged MapLayer;
        private string name;
        public string Name
        {
            get { return name; }
            set { name = value; RaisePropertyChanged(nameof(Name)); }
        }

        /// <summary>
        /// Built anew for each dialog; this tree is handed to UpdateMapFavoriteList in
        /// OKCommand_Excuse when a folder other than the current parent is chosen.
        /// </summary>
        public FavoriteTreeNode RootNode;

        /// <summary>
        /// Static, so it outlives the dialog: the next dialog copies each node's expanded state
        /// from it before applying its own selection.
        /// </summary>
        private static FavoriteTreeNode LastRootNode = null;

        /// <summary>
        /// The folder the layer currently sits in, or null when none was passed; OKCommand_Excuse
        /// compares the chosen folder against it.
        /// </summary>
        private FavoriteTreeNode ParentNode;
        private string layerType;
        public string LayerType
        {
            get { return layerType; }
            set { layerType = value; RaisePropertyChanged(nameof(LayerType)); }
        }

        private string serviceURL;
        public string ServiceURL
        {
            get { return serviceURL; }
            set { serviceURL = value; RaisePropertyChanged(nameof(ServiceURL)); }
        }

        private string layerName;
        public string LayerName
        {
            get { return layerName; }
            set { layerName = value; RaisePropertyChanged(nameof(LayerName)); }
        }
        private string reMark;

        public string ReMark
        {
            get { return reMark; }
            set { reMark = value; RaisePropertyChanged(nameof(ReMark));
                // The description is applied to the layer object only when the dialog is
                // confirmed.
            }
        }

        /// <summary>
        /// 组名
        /// </summary>
        public ObservableCollection<FavoriteTreeNode> ListGroup { get; set; }

        public FavoriteTreeNode SelectedItem { get; set; }

        public VM_FavoriteMapWindow(FavoriteLayerManaged mapLayer, FavoriteTreeNode parentNode = null)
            : base(new FavoriteMapWindow())
        {
            ParentNode = parentNode;
            MapLayer = mapLayer;
            Name = mapLayer.Name;
            LayerType = mapLayer.Type;
            ServiceURL = mapLayer.Url;
            // Assigned to the field directly, so no change notification is raised for LayerName.
            layerName = mapLayer.LayerIdentifier;
            mapExtents = mapLayer.MapExtents;
            ReMark = mapLayer.Description;

            ListGroup = new ObservableCollection<FavoriteTreeNode>();

            FavoriteTreeNodeManaged favoriteTree = new FavoriteTreeNodeManaged();
            ZwMapServiceIOManaged.ReadMapFavorites(ref favoriteTree);
            RootNode = new FavoriteTreeNode(BelbeRioRes.IDS_MAP_FAVORITE_FOLDER, FavoriteTreeNodeType.Root, true, false, false);
            RootNode.AddChildByMgd(favoriteTree, true, false);

            ListGroup.Add(RootNode);

            // Expanded states are copied before the selection below, so the path to the parent
            // folder ends up expanded even if the previous tree had it collapsed.
            if (LastRootNode != null)
            {
                SyncExpandedState(LastRootNode, RootNode);
            }

            if (parentNode == null)
            {
                RootNode.IsExpanded = true;
                RootNode.IsSelected = true;
                SelectedItem = RootNode;
            }
            else
            {
                // parentNode comes from another tree, so its counterpart is looked up in the fresh
                // tree. If it is not found, nothing is selected and SelectedItem stays null, which
                // OKCommand_Excuse then reports with a warning.
                FavoriteTreeNode node = RootNode.FindChildNode(parentNode);
                if (node != null)
                {
                    node.IsSelected = true;
                    SelectedItem = node;
                    // Walks up through the ParentNode links so that every ancestor, RootNode
                    // included, is expanded to show the selection.
                    while (node != null)
                    {
                        node.IsExpanded = true;
                        node = node.ParentNode;
                    }
                }
            }
            LastRootNode = RootNode;
        }

        /// <summary>
        /// Recursive: for every node of target, the matching node in source, found by
        /// FindChildNode, supplies its IsExpanded value; nodes with no match keep their own state.
        /// </summary>
        private void SyncExpandedState(FavoriteTreeNode source, FavoriteTreeNode target)
        {
            if (source == null || target == null)
            {
                return;
            }
            FavoriteTreeNode node = source.FindChildNode(target);
            if (node != null)
            {
                target.IsExpanded = node.IsExpanded;
            }
            foreach (var item in target.Children)
            {
                SyncExpandedState(source, item);
            }
        }

        public BaseCommand AddGroupCommand
        {
            get
            {
                return new BaseCommand(new Action<object>(AddGroupCommand_Excuse));
            }
        }

        /// <summary>
        /// Finds the first name of the form prefix plus n that no direct child of the selected
        /// folder uses, rescanning after each clash. For example, index starts at 1 and
        /// post-increments, so with prefix1 and prefix2 present it settles on prefix3. The new
        /// folder goes first in the list and starts in edit mode. SelectedItem must be set.
        /// </summary>
        public void AddGroupCommand_Excuse(object sender)
        {
            int index = 1;
            string node_name = BelbeRioRes.IDS_MAP_ADD_GROUP + index++;
            bool is_exit = true;
            if (SelectedItem.Children == null)
            {
                SelectedItem.Children = new ObservableCollection<FavoriteTreeNode>();
            }
            while (is_exit)
            {
                is_exit = false;
                foreach (var item in SelectedItem.Children)
                {
                    if (item.Name == node_name)
                    {
                        node_name = BelbeRioRes.IDS_MAP_ADD_GROUP + index++;
                        is_exit = true;
                        break;
                    }
                }
            }

            FavoriteTreeNode node = new FavoriteTreeNode(node_name, FavoriteTreeNodeType.Folder, true, false, false);
            SelectedItem.Children.Insert(0, node);
            node.IsEditing = true;
            node.IsSelected = true;
        }

        public BaseCommand GroupSelectionChangedCommand
        {
            get
            {
                return new BaseCommand(new Action<object>(GroupSelectionChanged_Excuse));
            }
        }

        public BaseCommand CancelCommand
        {
            get
            {
                return new BaseCommand(new Action<object>(CancelCommand_Excuse));
            }
        }

        public BaseCommand OKCommand
        {
            get
            {
                return new BaseCommand(new Action<object>(OKCommand_Excuse));
            }
        }

        /// <summary>
        /// Uses an as-cast, so a sender that is not a FavoriteTreeNode sets SelectedItem to null.
        /// </summary>
        public void GroupSelectionChanged_Excuse(object sender)
        {
            SelectedItem = sender as FavoriteTreeNode;
        }
        public void CancelCommand_Excuse(object sender)
        {
            // ShowState false distinguishes this close from the confirmed one, which sets it true.
            ShowState = false;
            Close();
        }
        public void OKCommand_Excuse(object sender)
        {
            if (SelectedItem == null)
            {
                WindowManager.WarningMessageWindow(BelbeRioRes.IDS_MAP_NO_GROUP_ASSIGNED);
                return;
            }
            // When the chosen folder is the current parent, the layer is renamed in place; the
            // clash check is skipped when the name is unchanged, since the layer itself would
            // match.
            if (SelectedItem.Equals(ParentNode))
            {
                if (Name != MapLayer.Name && ParentNode.HasChild(Name))
                {
                    WindowManager.WarningMessageWindow(BelbeRioRes.IDS_MAP_GROUP_NAME_EXIT);
                    return;
                }
                // Looks up the node by the old layer name before renaming it. The tree node and
                // its layer get the new name, and the description is written both to that layer
                // and to MapLayer.
                FavoriteTreeNode m_mapFavoriteList = ParentNode.FindChildNode(MapLayer.Name);
                m_mapFavoriteList.Name = Name;
                if (m_mapFavoriteList.MapLayer != null)
                {
                    m_mapFavoriteList.MapLayer.Name = Name;
                    m_mapFavoriteList.MapLayer.Description = MapLayer.Description = ReMark;
                }
            }
            else
            {
                // For a different folder, the clash check runs against the palette's own tree; if
                // the chosen folder is not found there, the check is skipped.
                FavoriteTreeNode selectedNode = VM_GISMapFavoritePalette.Instance.RootNode.FindChildNode(SelectedItem);
                if (selectedNode != null && selectedNode.HasChild(Name))
                {
                    WindowManager.WarningMessageWindow(BelbeRioRes.IDS_MAP_GROUP_NAME_EXIT);
                    return;
                }
                VM_GISMapFavoritePalette.Instance.UpdateMapFavoriteList(VM_GISMapFavoritePalette.Instance.RootNode, RootNode);
                // Looked up again after UpdateMapFavoriteList rather than reusing the earlier
                // result. If the folder is still not found, nothing moves, but the favorites are
                // still saved and the dialog closes as confirmed.
                selectedNode = VM_GISMapFavoritePalette.Instance.RootNode.FindChildNode(SelectedItem);
                if (selectedNode != null && selectedNode.Children != null)
                {
                    if (ParentNode != null)
                    {
                        // Removal uses MapLayer.Name before it is overwritten with the new name
                        // below.
                        ParentNode.RemoveChile(MapLayer.Name);
                    }
                    FavoriteTreeNode mapFavorite = new FavoriteTreeNode(Name, FavoriteTreeNodeType.Layer, true, false, false);
                    MapLayer.Name = Name;
                    MapLayer.Description = ReMark;
                    mapFavorite.MapLayer = MapLayer;
                    selectedNode.Children.Add(mapFavorite);
                }
            }
            // Saving happens on both branches.
            VM_GISMapFavoritePalette.Instance.SaveFavorites();

            ShowState = true;
            Close();
        }
    }
}
