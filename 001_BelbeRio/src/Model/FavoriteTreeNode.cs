/*
 * Models one node of a favorites tree of map layers. Root and folder nodes hold an observable
 * Children collection, while layer nodes hold a FavoriteLayerManaged and have no children. Setting
 * NodeType decides which kind a node is, and for containers it wires a collection handler. That
 * handler sets each added child's ParentNode, recomputes the IsLastOne flags and updates
 * HasGISLayer, which then climbs up through the ParentNode chain. Context-menu commands act
 * through the VM_GISMapFavoritePalette singleton and usually save the favorites afterward.
 * AddChildByMgd builds a subtree from FavoriteTreeNodeManaged data, and TreeNodeManaged converts
 * it back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelbeRio.Utility;
using EvnoTec.ZaldeLix.Geometry;
using System.Windows;
using EvnoTec.ZaldeLix.ApplicationServices;
using EvnoTec.ZaldeLix.DatabaseServices;
using EvnoTec.ZaldeLix.Runtime;
using System.Collections.ObjectModel;
using System.Windows.Forms;
using BelbeRio.Extension;
using System.Collections.Specialized;
using BelbeRio.Properties;
using EvnoTec.ZaldeLix.EditorInput;
using BelbeRio.ViewModel;
using ZwGeoManaged;

namespace BelbeRio.Model
{
    /// <summary>
    /// Bindable tree node. ParentNode is filled in by the parent's Children handler when this node
    /// is added to that collection, so a node that is never added that way keeps a null parent.
    /// </summary>
    public class FavoriteTreeNode : NotificationObject
    {
        private string name = "";

        private bool isExpanded = true;

        /// <summary>
        /// Public backing field; writing it directly bypasses the IsLastOne change notification.
        /// </summary>
        public bool _isLastOne;

        /// <summary>
        /// Starts true, but the constructor always assigns HasFloder, so after construction the
        /// field equals the hasFloder argument (false by default).
        /// </summary>
        public bool _hasFloder = true;

        private FavoriteTreeNodeType nodeType;

        /// <summary>
        /// NodeType is assigned before the other flags because its setter creates or drops the
        /// Children collection and sets IsParent.
        /// </summary>
        public FavoriteTreeNode(string name, FavoriteTreeNodeType nodeType, bool isExpanded = true, bool isBuiltin = false, bool hasFloder = false)
        {
            Name = name;
            NodeType = nodeType;
            IsExpanded = isExpanded;
            IsBuiltin = isBuiltin;
            HasFloder = hasFloder;
        }

        public string Name
        {
            get { return name; }
            set
            {
                name = value;
                RaisePropertyChanged("Name");
            }
        }

        private bool hasGISLayer;

        /// <summary>
        /// After storing the value, the setter recomputes the parent's flag from the parent's own
        /// recursive layer count, which runs the parent's setter and so climbs to the root. Adding
        /// a layer to folder B under A sets B true, then A true, then A's parent.
        /// </summary>
        public bool HasGISLayer
        {
            get { return hasGISLayer; }
            set
            {
                hasGISLayer = value;
                if (ParentNode != null)
                {
                    ParentNode.HasGISLayer = ParentNode.GetLayerCount() > 0;
                }
                RaisePropertyChanged("HasGISLayer");
            }
        }

        /// <summary>
        /// Null for layer nodes. A collection assigned through this setter does not get the handler
        /// that NodeType attaches, so its items receive no ParentNode or IsLastOne updates.
        /// </summary>
        public ObservableCollection<FavoriteTreeNode> Children { get; set; }

        /// <summary>
        /// Kept up to date by the parent's collection handler; only the final child in Children is
        /// true.
        /// </summary>
        public bool IsLastOne
        {
            get
            {
                return _isLastOne;
            }
            set
            {
                _isLastOne = value;
                RaisePropertyChanged("IsLastOne");
            }
        }
        public bool HasFloder
        {
            get { return _hasFloder; }
            set
            {
                if (_hasFloder != value)
                {
                    _hasFloder = value;
                    RaisePropertyChanged("HasFloder");
                }
            }
        }

        /// <summary>
        /// Depth-first search of this subtree, including this node. It uses the overloaded ==
        /// operator, so it matches an equal node (same name, type and parent) rather than only the
        /// same instance. Returns null when nothing matches.
        /// </summary>
        public FavoriteTreeNode FindChildNode(FavoriteTreeNode node)
        {
            if (node == this)
            {
                return this;
            }
            if (Children == null)
            {
                return null;
            }

            foreach (FavoriteTreeNode child in Children)
            {
                FavoriteTreeNode result = child.FindChildNode(node);
                if (result != null)
                {
                    return result;
                }
            }
            return null;
        }

        /// <summary>
        /// Looks only at direct children and returns the first one whose name matches exactly and
        /// case-sensitively. Returns null when Children is null, is empty or has no match.
        /// </summary>
        public FavoriteTreeNode FindChildNode(string layerName)
        {
            FavoriteTreeNode findNode = null;
            if (Children != null && Children.Count > 0)
            {
                foreach (FavoriteTreeNode item in Children)
                {
                    if (item.Name.Equals(layerName))
                    {
                        findNode = item;
                        break;
                    }
                }
            }
            return findNode;
        }

        /// <summary>
        /// Equality follows the == operator, not instance identity. An argument that is not a
        /// FavoriteTreeNode becomes null and compares unequal, because this is never null.
        /// </summary>
        public override bool Equals(object obj)
        {
            return (obj as FavoriteTreeNode) == this;
        }

        /// <summary>
        /// Two nodes are equal when their names, node types and parents are equal. The parent
        /// comparison uses this same operator, so it recurses up both ancestor chains until both
        /// parents are null or a pair differs.
        /// </summary>
        public static bool operator ==(FavoriteTreeNode source, FavoriteTreeNode target)
        {
            // The casts to object force reference null checks; without them these comparisons
            // would call this operator again.
            if (null == (object)source && null == (object)target)
            {
                return true;
            }
            else if (null == (object)source || null == (object)target)
            {
                return false;
            }
            else if (!source.Name.Equals(target.Name) || source.NodeType != target.nodeType)
            {
                return false;
            }
            else if (source.ParentNode != target.ParentNode)
            {
                return false;
            }
            return true;
        }

        public static bool operator !=(FavoriteTreeNode source, FavoriteTreeNode target)
        {
            return !(source == target);
        }

        public FavoriteTreeNodeType NodeType
        {
            get
            {
                return nodeType;
            }

            // Choosing Layer drops any children. Any other type installs a fresh empty collection,
            // discarding existing children, so setting a container type again clears the subtree.
            set
            {
                nodeType = value;

                if (nodeType == FavoriteTreeNodeType.Layer)
                {
                    Children = null;
                    IsParent = false;
                }
                else
                {
                    //只有文件夹有子节点
                    Children = new ObservableCollection<FavoriteTreeNode>();
                    // Runs on every change to Children. Only Add assigns ParentNode; removed items
                    // keep their old ParentNode.
                    Children.CollectionChanged += (obj, e) =>
                    {
                        if (e.Action == NotifyCollectionChangedAction.Add)
                        {
                            foreach (FavoriteTreeNode item in e.NewItems)  //自动赋值新增节点 父节点
                            {
                                item.ParentNode = this;
                            }
                        }

                        // Rewrites IsLastOne for every child after any change. With three
                        // children, indices 0 and 1 become false and index 2 becomes true.
                        for (int i = 0; i < Children.Count; i++)
                        {
                            if (i == Children.Count - 1)
                            {
                                Children[i].IsLastOne = true;
                            }
                            else
                            {
                                Children[i].IsLastOne = false;
                            }
                        }

                        // Recomputed after removals as well as additions, so deleting the last
                        // layer turns the flag off and the change propagates upward.
                        HasGISLayer = GetLayerCount() > 0;

                    };

                    IsParent = true;

                }
                RaisePropertyChanged("NodeType");
            }
        }

        private bool isParent = false;

        public bool IsParent
        {
            get
            {
                return isParent;
            }
            set
            {
                isParent = value;
                RaisePropertyChanged("IsParent");
            }
        }

        private FavoriteLayerManaged mapLayer;

        public FavoriteLayerManaged MapLayer
        {
            get { return mapLayer; }
            set
            {
                mapLayer = value;
                RaisePropertyChanged("MapLayer");
            }
        }

        public bool IsExpanded
        {
            get
            {
                return isExpanded;
            }
            set
            {
                isExpanded = value;
                RaisePropertyChanged("IsExpanded");
            }
        }

        private string groupName;

        public string GroupName
        {
            get
            {
                return groupName;
            }
            set
            {
                groupName = value;
                RaisePropertyChanged("GroupName");
            }
        }

        private bool isEditing = false;

        public bool IsEditing
        {
            get
            {
                return isEditing;
            }
            set
            {
                isEditing = value;
                RaisePropertyChanged("IsEditing");

            }
        }

        /// <summary>
        /// Plain public field with no change notification. Equality and the name-duplicate checks
        /// depend on it.
        /// </summary>
        public FavoriteTreeNode ParentNode;

        private bool isSelected;

        public bool IsSelected
        {
            get
            {
                return isSelected;
            }
            set
            {
                isSelected = value;
                RaisePropertyChanged("IsSelected");
            }
        }

        private bool _isBuiltin = false;

        public bool IsBuiltin
        {
            get { return _isBuiltin; }
            set
            {
                if (_isBuiltin != value)
                {
                    _isBuiltin = value;
                    RaisePropertyChanged("IsBuiltin");
                }
            }
        }

        /// <summary>
        /// Removes only the first direct child whose name matches exactly. Returning right after
        /// Remove keeps the foreach from continuing over a collection that has just changed.
        /// </summary>
        public void RemoveChile(string name)
        {
            if (Children == null)
            {
                return;
            }
            foreach (FavoriteTreeNode item in Children)
            {
                if (item.Name.Equals(name))
                {
                    this.Children.Remove(item);
                    return;
                }
            }
        }

        /// <summary>
        /// Removing this node through the parent's collection triggers the parent's handler, which
        /// updates IsLastOne and HasGISLayer there.
        /// </summary>
        public void RemoveSelf()
        {
            if (ParentNode != null)
            {
                if (ParentNode.Children != null)
                {
                    ParentNode.Children.Remove(this);
                }
            }
        }

        /// <summary>
        /// Each read of a command property creates a new BaseCommand that wraps the matching
        /// handler method.
        /// </summary>
        public BaseCommand AddGroupCommand
        {
            get
            {
                return new BaseCommand(AddGroupCommand_Excuse);
            }
        }

        public BaseCommand TextBoxLostFocusCommand
        {
            get
            {
                return new BaseCommand(TextBoxLostFocus_Excuse);
            }
        }
        public BaseCommand ImportFavoriteCommand
        {
            get
            {
                return new BaseCommand(ImportFavorite_Excuse);
            }
        }

        public BaseCommand ExportFavoriteCommand
        {
            get
            {
                return new BaseCommand(ExportFavorite_Excuse);
            }
        }

        //图层右键菜单重命名
        public BaseCommand RenameCommand
        {
            get
            {
                return new BaseCommand(Rename_Excuse);
            }
        }

        public BaseCommand DeleteFavoriteCommand
        {
            get
            {
                return new BaseCommand(DeleteFavorite_Excuse);
            }
        }

        public BaseCommand ImportLayerCommand
        {
            get
            {
                return new BaseCommand(ImportLayer_Excuse);
            }
        }

        public BaseCommand EditLayerCommand
        {
            get
            {
                return new BaseCommand(EditLayer_Excuse);
            }
        }

        public BaseCommand ExitEditCommand
        {
            get
            {
                return new BaseCommand(ExitEdit_Excuse);
            }
        }


        /// <summary>
        /// Finds the first free default name by appending 1, 2, 3 and so on to the resource prefix,
        /// rescanning all children after each clash. With children named prefix1 and prefix2, the
        /// loop ends at prefix3. The new folder is then appended, put into edit mode and selected,
        /// and this node is expanded.
        /// </summary>
        public void AddGroupCommand_Excuse(object sender)
        {
            int idx = 1;
            string name = BelbeRioRes.IDS_MAP_ADD_GROUP + idx;
            bool hasSameName = true;

            // A collection created here has no collection handler, so a group added to a layer
            // node gets no ParentNode.
            if (Children == null)
            {
                Children = new ObservableCollection<FavoriteTreeNode>();
            }

            while (hasSameName)
            {
                hasSameName = false;
                foreach (FavoriteTreeNode item in Children)
                {
                    if (item.Name == name)
                    {
                        name = BelbeRioRes.IDS_MAP_ADD_GROUP + ++idx;
                        hasSameName = true;
                        break;
                    }
                }
            }

            FavoriteTreeNode node = new FavoriteTreeNode(name, FavoriteTreeNodeType.Folder);
            Children.Add(node);
            node.IsEditing = true;
            node.IsSelected = true;
            IsExpanded = true;
        }

        /// <summary>
        /// Counts siblings with this node's name, including this node itself, so a count above one
        /// means a duplicate. In that case it warns and reopens editing without saving. Otherwise
        /// it saves the favorites and reports this node as the new selection. ParentNode must be
        /// set.
        /// </summary>
        public void TextBoxLostFocus_Excuse(object sender)
        {
            List<FavoriteTreeNode> findList = ParentNode.Children.Where((FavoriteTreeNode item) => { return item.Name == this.Name; }).ToList<FavoriteTreeNode>();
            this.IsEditing = false;
            if (findList.Count > 1)
            {
                WindowManager.WarningMessageWindow(BelbeRio.Properties.BelbeRioRes.IDS_MAP_GROUP_NAME_EXIT);
                this.IsEditing = true;
                return;
            }
            VM_GISMapFavoritePalette.Instance.SaveFavorites();
            VM_GISMapFavoritePalette.Instance.CSSelectionChangedCommand_Excuse(this);
        }

        /// <summary>
        /// Same duplicate-name check and save as the text box lost-focus handler.
        /// </summary>
        public void ExitEdit_Excuse(object sender)
        {
            List<FavoriteTreeNode> findList = ParentNode.Children.Where((FavoriteTreeNode item) => { return item.Name == this.Name; }).ToList<FavoriteTreeNode>();
            this.IsEditing = false;
            if (findList.Count > 1)
            {
                WindowManager.WarningMessageWindow(BelbeRio.Properties.BelbeRioRes.IDS_MAP_GROUP_NAME_EXIT);
                this.IsEditing = true;
                return;
            }
            VM_GISMapFavoritePalette.Instance.SaveFavorites();
            VM_GISMapFavoritePalette.Instance.CSSelectionChangedCommand_Excuse(this);
        }

        /// <summary>
        /// Clears edit mode across the whole subtree, with no name check and no save.
        /// </summary>
        public void ExitEdit()
        {
            if (IsEditing)
            {
                IsEditing = false;
            }
            if (Children == null)
            {
                return;
            }
            foreach (FavoriteTreeNode item in Children)
            {
                item.ExitEdit();
            }
        }

        /// <summary>
        /// Exact-name check over direct children only; returns false for a null or empty Children
        /// collection.
        /// </summary>
        public bool HasChild(string name)
        {
            List<FavoriteTreeNode> findList;
            if (Children != null && Children.Count > 0)
            {
                findList = Children.Where((FavoriteTreeNode item) => { return item.Name == name; }).ToList<FavoriteTreeNode>();
                if (findList.Count > 0)
                {
                    return true;
                }
            }
            return false;
        }



        /// <summary>
        /// The file is saved again after import, but only when the dialog returns OK.
        /// </summary>
        public void ImportFavorite_Excuse(object sender)
        {
            string filter = BelbeRioRes.IDS_MAP_FAVORITE_FILE_EXT;
            using (OpenFileDialog dlg = new OpenFileDialog())
            {
                dlg.Filter = filter;
                if (System.Windows.Forms.DialogResult.OK == dlg.ShowDialog())
                {
                    // Get file name.
                    string fileName = dlg.FileName;
                    VM_GISMapFavoritePalette.Instance.ImportFavorites(fileName);
                    VM_GISMapFavoritePalette.Instance.SaveFavorites();
                }
            }
        }

        /// <summary>
        /// Appends the extension unless the chosen name already ends with it, ignoring case.
        /// Example: "a.ZWMAP" is kept as it is, while "a" becomes "a.zwmap".
        /// </summary>
        public void ExportFavorite_Excuse(object sender)
        {
            string filter = BelbeRioRes.IDS_MAP_FAVORITE_FILE_EXT;
            using (SaveFileDialog dlg = new SaveFileDialog())
            {
                dlg.Filter = filter;
                if (System.Windows.Forms.DialogResult.OK == dlg.ShowDialog())
                {
                    // Get file name.
                    string fileName = dlg.FileName;
                    if (!fileName.ToLower().EndsWith(".zwmap"))
                    {
                        fileName += ".zwmap";
                    }
                    VM_GISMapFavoritePalette.Instance.ExportFavorites(fileName);
                }
            }
        }

        /// <summary>
        /// Only enters edit mode. The new name is checked and saved when editing ends through the
        /// lost-focus or exit-edit handler.
        /// </summary>
        public void Rename_Excuse(object sender)
        {
            IsEditing = true;
        }

        /// <summary>
        /// The null-conditional chain makes removal a no-op for a node without a parent or
        /// children, but the favorites are still saved after confirmation.
        /// </summary>
        public void DeleteFavorite_Excuse(object sender)
        {
            if (WindowManager.QuestionMessageWindow(BelbeRioRes.IDS_MAP_CONFIRM_DELETE))
            {
                this.ParentNode?.Children?.Remove(this);
                VM_GISMapFavoritePalette.Instance.SaveFavorites();
            }
        }

        /// <summary>
        /// Selection is refreshed only when the edit dialog returns true.
        /// </summary>
        public void EditLayer_Excuse(object sender)
        {
            VM_FavoriteMapWindow mapWindow = new VM_FavoriteMapWindow(MapLayer, ParentNode);
            if (mapWindow.ShowDialog() == true)
            {
                VM_GISMapFavoritePalette.Instance.CSSelectionChangedCommand_Excuse(this);
            }
        }

        /// <summary>
        /// Works only in model space and needs a MapLayer. The active document stays write-locked
        /// for the import and any zoom, and the lock is released when the using block ends.
        /// </summary>
        public void ImportLayer_Excuse(object sender)
        {
            if (!ZwGeoCmdsUtilManaged.IsInModelSpace())
            {
                WindowManager.WarningMessageWindow(BelbeRioRes.IDS_GEOCONTENT_ONLY_IN_MODELSPACE_LOCALNAME);
                return;
            }

            FavoriteLayerManaged layer = MapLayer;

            if (null == layer)
            {
                return;
            }

            using (DocumentLock docLock = EvnoTec.ZaldeLix.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.LockDocument(
                DocumentLockMode.Write, "MapLayerImport", "MapLayerImport", false))
            {
                if (!layer.ImportToDb())
                {
                    return;
                }

                VM_GISMapFavoritePalette vm = VM_GISMapFavoritePalette.Instance;
                // Zooming also needs the palette instance, its IsZoomToMap setting and non-null
                // extents; a successful import alone is not enough.
                if (vm == null || vm.IsZoomToMap == false || layer.MapExtents == null)
                {
                    return;
                }

                BelbeRio.Utility.Utility.ZoomTo((layer.MapExtents));
            }
        }

        /// <summary>
        /// Adds all folders first, each filled recursively before it is added, and then the layers
        /// unless groupOnly is true. The rebuilt tree therefore lists folders before layers. Each
        /// Add fires this node's handler, so this must be a container node.
        /// </summary>
        public void AddChildByMgd(FavoriteTreeNodeManaged nodeMgd, bool groupOnly = false, bool isExpanded = true)
        {
            if (nodeMgd.ChildrenNodes != null && nodeMgd.ChildrenNodes.Count > 0)
            {
                foreach (FavoriteTreeNodeManaged item in nodeMgd.ChildrenNodes)
                {
                    FavoriteTreeNode fTreeNode = new FavoriteTreeNode(item.Name, FavoriteTreeNodeType.Folder, isExpanded);
                    fTreeNode.AddChildByMgd(item, groupOnly, isExpanded);
                    Children.Add(fTreeNode);
                }
            }

            if (!groupOnly)
            {
                if (nodeMgd.FavoriteLayers != null && nodeMgd.FavoriteLayers.Count > 0)
                {
                    foreach (FavoriteLayerManaged layerMgd in nodeMgd.FavoriteLayers)
                    {
                        FavoriteTreeNode fTreeNodeLayer = new FavoriteTreeNode(layerMgd.Name, FavoriteTreeNodeType.Layer, true);
                        fTreeNodeLayer.MapLayer = layerMgd;

                        Children.Add(fTreeNodeLayer);
                    }
                }
            }
        }

        /// <summary>
        /// Inverse of AddChildByMgd: layer children go to FavoriteLayers and other children are
        /// converted recursively into ChildrenNodes. Children must not be null.
        /// </summary>
        public FavoriteTreeNodeManaged TreeNodeManaged()
        {
            FavoriteTreeNodeManaged nodeMgd = new FavoriteTreeNodeManaged();

            nodeMgd.Name = this.Name;

            foreach (FavoriteTreeNode child in this.Children)
            {
                if (child.NodeType == FavoriteTreeNodeType.Layer)
                {
                    nodeMgd.FavoriteLayers.Add(child.MapLayer);
                }
                else
                {
                    nodeMgd.ChildrenNodes.Add(child.TreeNodeManaged());
                }
            }
            return nodeMgd;
        }


        /// <summary>
        /// Counts layer nodes in the whole subtree; folders add only their descendants. A folder
        /// with two layers and a subfolder holding one layer returns 3.
        /// </summary>
        public int GetLayerCount()
        {
            int i = 0;

            foreach (FavoriteTreeNode child in this.Children)
            {
                if (child.NodeType == FavoriteTreeNodeType.Layer)
                {
                    i++;
                }
                else
                {
                    i += child.GetLayerCount();
                }
            }

            return i;
        }

        /// <summary>
        /// 获取所有图层
        /// </summary>
        /// <returns></returns>
        public ObservableCollection<FavoriteTreeNode> GetAllMapLayer()
        {
            // A layer returns only itself, and a root or folder returns its descendant layers in
            // depth-first order. Any other node type yields an empty collection.
            ObservableCollection<FavoriteTreeNode> list = new ObservableCollection<FavoriteTreeNode>();
            if (FavoriteTreeNodeType.Root == NodeType || FavoriteTreeNodeType.Folder == NodeType)
            {
                foreach (FavoriteTreeNode node in this.Children)
                {
                    ObservableCollection<FavoriteTreeNode> childlist = node.GetAllMapLayer();
                    list.AddRange(childlist);
                }
            }
            else if (FavoriteTreeNodeType.Layer == NodeType)
            {
                list.Add(this);
            }
            return list;
        }
    }
}
