/*
 * Backs the map favorites palette by loading a favorites tree from ZwGeoManaged under a single
 * root node, showing details for the selected node, importing a layer into the drawing and
 * optionally zooming to its extents. The static Instance is built eagerly, so the native read and
 * the zoom-config lookup run the first time the type is used. Changes to MapFavoriteList write the
 * whole tree back through SaveFavorites. Files are imported as a new folder under the root, and
 * the zoom setting is mirrored to GISLinkManagePaletteVM when that view model exists.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ZwGeoManaged;

namespace BelbeRio.ViewModel
{
    public class VM_GISMapFavoritePalette : Utility.BaseViewModel
    {
        public ObservableCollection<Model.FavoriteTreeNode> MapFavoriteList { get; set; }
        /// <summary>
        /// Label/value rows for the details pane, rebuilt on every selection by
        /// CSSelectionChangedCommand_Excuse.
        /// </summary>
        public ObservableCollection<KeyValuePair<string, string>> DetailDictionary { get; set; }
        public Model.FavoriteTreeNode RootNode;

        public VM_GISMapFavoritePalette()
        {
            MapFavoriteList = new ObservableCollection<Model.FavoriteTreeNode>();
            DetailDictionary = new ObservableCollection<KeyValuePair<string, string>>();

            // Runs before the handler is attached, so the Clear and Add of the first load do not
            // write the tree straight back.
            InitTreeView();

            // Fires only on changes to the top-level list, not on edits inside RootNode.Children;
            // a later InitTreeView call saves once on Clear (still the old RootNode) and again on
            // Add.
            MapFavoriteList.CollectionChanged += (obj, sender) =>
            {
                SaveFavorites();
            };
        }
        public static VM_GISMapFavoritePalette Instance = new VM_GISMapFavoritePalette();

        /// <summary>
        /// Walks the tree depth-first from node, or RootNode when omitted, raising a NodeType
        /// change on each node so bindings that depend on it are re-evaluated.
        /// </summary>
        public void RefreshUI(Model.FavoriteTreeNode node = null)
        {
            if (node == null)  node = RootNode;

            node.RaisePropertyChanged("NodeType");
            if (node.Children != null)
            {
                foreach (var item in node.Children)
                {
                    RefreshUI(item);
                }
            }
        }

        public void InitTreeView()
        {
            MapFavoriteList.Clear();
            ZwGeoManaged.FavoriteTreeNodeManaged favoriteTreeManaged = new ZwGeoManaged.FavoriteTreeNodeManaged();
            ZwGeoManaged.ZwMapServiceIOManaged.ReadMapFavorites(ref favoriteTreeManaged);
            RootNode = new Model.FavoriteTreeNode(Properties.BelbeRioRes.IDS_MAP_FAVORITE_FOLDER, Model.FavoriteTreeNodeType.Root, true);
            RootNode.AddChildByMgd(favoriteTreeManaged);
            MapFavoriteList.Add(RootNode);


            string strZoomToMap = "";
            ZwMapServiceUtilityManaged.GetZwMapConfig("ZWMAPZOOMTOMAP", ref strZoomToMap);
            // Only the exact string "1" turns zoom on; empty, null or anything else gives false.
            // The field is written directly, so loading neither rewrites the config nor notifies
            // GISLinkManagePaletteVM.
            isZoomToMap = (strZoomToMap != null && strZoomToMap == "1");

        }

        /// <summary>
        /// Removes, by name from its parent, each layer whose generated uid equals uid. A match
        /// returns without descending, but the caller's loop continues, so every matching layer
        /// below node is removed.
        /// </summary>
        public void RemoveLayerByUid(string uid, Model.FavoriteTreeNode node)
        {
            if (node.MapLayer != null && node.MapLayer.GenerateUid().Equals(uid))
            {
                node.ParentNode.RemoveChile(node.Name);
                return;
            }
            else
            {
                if (node.Children != null && node.Children.Count > 0)
                {
                    // Iterates a copy because a recursive call can remove a child from
                    // node.Children, and changing an ObservableCollection while enumerating it
                    // throws.
                    foreach (var item in node.Children.ToList())
                    {
                        RemoveLayerByUid(uid, item);
                    }
                }
            }
        }
        //导入收藏
        public void ImportFavorites(string file)
        {
            if (RootNode.Children == null) RootNode.Children = new ObservableCollection<Model.FavoriteTreeNode>();

            ZwGeoManaged.FavoriteTreeNodeManaged favoriteTreeManaged = new ZwGeoManaged.FavoriteTreeNodeManaged();
            ZwGeoManaged.ZwMapServiceIOManaged.ReadMapFavorites(ref favoriteTreeManaged,file);

            // The folder is named after the file, with a counter if a direct child of the root
            // already uses it: with "fav" and "fav(1)" present, "fav" becomes "fav(1)", that
            // clashes and becomes "fav(2)", which is free.
            string name = System.IO.Path.GetFileNameWithoutExtension(file);
            int index = 1;
            bool isRepeat = true;
            string outname = name;
            
                while (isRepeat == true)
                {
                    isRepeat = false;
                    foreach (var item in RootNode.Children)
                    {
                        if (item.Name == outname)
                        {
                            outname = name + "(" + index + ")";
                            isRepeat = true;
                            break;
                        }
                    }
                    index++;
                }

                Model.FavoriteTreeNode newFavorite = new Model.FavoriteTreeNode(outname, Model.FavoriteTreeNodeType.Folder, true);
                newFavorite.AddChildByMgd(favoriteTreeManaged, false,true);
                // Inserted at the top, then the details pane is refreshed as if the root were
                // selected, showing its updated layer count with import disabled.
                RootNode.Children.Insert(0,newFavorite);
                CSSelectionChangedCommand_Excuse(RootNode);

        }
        //导出收藏
        public void ExportFavorites(string outputFile)
        {
            ZwGeoManaged.ZwMapServiceIOManaged.ExportMapFavorites(outputFile);
        }

        public void SaveFavorites()
        {
            // Converts the whole view-model tree back to the native form and writes it.
            ZwGeoManaged.ZwMapServiceIOManaged.WriteMapFavorites(RootNode.TreeNodeManaged());
        }

        bool isZoomToMap = true;
        public bool IsZoomToMap
        {
            get { return isZoomToMap; }
            set
            {
                isZoomToMap = value;
                RaisePropertyChanged("IsZoomToMap");
                ZwGeoManaged.ZwMapServiceUtilityManaged.SetZwMapConfig
                    ("ZWMAPZOOMTOMAP", isZoomToMap ? "1" : "0");
                // Mirrors the setting only when the link palette's ZoomToMapRecallBack is set; the
                // flag is lowered around the assignment so a setter there that checks it can skip
                // pushing the value back here.
                if (ViewModel.GISLinkManagePalette.GISLinkManagePaletteVM.Instance != null)
                {
                    if (ViewModel.GISLinkManagePalette.GISLinkManagePaletteVM.Instance.ZoomToMapRecallBack == true)
                    {
                        ViewModel.GISLinkManagePalette.GISLinkManagePaletteVM.Instance.ZoomToMapRecallBack = false;
                        ViewModel.GISLinkManagePalette.GISLinkManagePaletteVM.Instance.ZoomToMap = isZoomToMap;
                        ViewModel.GISLinkManagePalette.GISLinkManagePaletteVM.Instance.ZoomToMapRecallBack = true;
                    }

                }
            }
        }
        public bool ZoomToMapRecallBack = true;
        public bool enableImported;
        public bool EnableImported
        {
            get { return enableImported; }
            set
            {
                enableImported = value;
                RaisePropertyChanged("EnableImported");
            }
        }

        #region 事件
        public Utility.BaseCommand CSSelectionChangedCommand
        {
            get
            {
                return new Utility.BaseCommand(CSSelectionChangedCommand_Excuse);
            }
        }
        public Utility.BaseCommand ImportCommand
        {
            get
            {
                return new Utility.BaseCommand(ImportCommand_Excuse);
            }
        }
        // 详情面板折叠/展开事件
        public Utility.BaseCommand DetailMinMaxCommand
        {
            get
            {
                return new Utility.BaseCommand(DetailMinMax_Excuse);
            }
        }

        public void ImportCommand_Excuse(object sender)
        {
            if (!ZwGeoCmdsUtilManaged.IsInModelSpace())
            {
                WindowManager.WarningMessageWindow(Properties.BelbeRioRes.IDS_GEOCONTENT_ONLY_IN_MODELSPACE_LOCALNAME);
                return;
            }

            Model.FavoriteTreeNode node = sender as Model.FavoriteTreeNode;
            if (node == null ||node.MapLayer==null) return;

            FavoriteLayerManaged layerFavorite = node.MapLayer;
            // Stops if the import reports failure; zooming needs both the option on and known
            // extents.
            if(!layerFavorite.ImportToDb())return;
            if (!IsZoomToMap || layerFavorite.MapExtents==null) return;
            Utility.Utility.ZoomTo(layerFavorite.MapExtents);
        }

        public void CSSelectionChangedCommand_Excuse(object sender)
        {
            // Import is disabled and the pane cleared before any checks, so a null selection or a
            // layer node without MapLayer leaves an empty pane with import off.
            EnableImported = false;
            Model.FavoriteTreeNode node = sender as Model.FavoriteTreeNode;
            DetailDictionary.Clear();
            if (node == null)  return;
            if (node.NodeType == Model.FavoriteTreeNodeType.Layer)
            {
                if (node.MapLayer != null)
                {
                    DetailDictionary.Add(new KeyValuePair<string, string>(Properties.BelbeRioRes.IDS_ADDGEOMAP_NAME_LOCALANME, node.MapLayer.Name));
                    DetailDictionary.Add(new KeyValuePair<string, string>(Properties.BelbeRioRes.IDS_MAPCATALOGUE_TYPE_LOCALNAME, node.MapLayer.Type));
                    DetailDictionary.Add(new KeyValuePair<string, string>(Properties.BelbeRioRes.IDS_ADDGEOMAP_SERVICES_URL_LOCALNAME, node.MapLayer.Url));
                    DetailDictionary.Add(new KeyValuePair<string, string>(Properties.BelbeRioRes.IDS_MAP_LAYER_NAME, node.MapLayer.LayerIdentifier));
                    DetailDictionary.Add(new KeyValuePair<string, string>(Properties.BelbeRioRes.IDS_MAP_LAYER_REMARK, node.MapLayer.Description));
                    this.EnableImported = true;
                }
            }
            else
            {
                // Root and folder nodes show their name and the layer count from GetLayerCount.
                DetailDictionary.Add(new KeyValuePair<string, string>(Properties.BelbeRioRes.IDS_ADDGEOMAP_NAME_LOCALANME, node.Name));
                DetailDictionary.Add(new KeyValuePair<string, string>(Properties.BelbeRioRes.IDS_MAP_MAP_COUNT, node.GetLayerCount().ToString()));
            }
        }

        public bool _detailShow = true;
        public bool DetailShow
        {
            get { return _detailShow; }
            set
            {
                _detailShow = value;
                RaisePropertyChanged("DetailShow");
            }
        }

        public void DetailMinMax_Excuse(object sender)
        {
            DetailShow = !_detailShow;
        }
        #endregion

        /// <summary>
        /// Merges newTree into targetTree by name at each level: matched children recurse, and
        /// missing ones are inserted at the same index, built only from name, type and expansion
        /// state, without copying their children. For example, target [A,C] and new [A,B,C]: A
        /// recurses, B is inserted at 1 giving [A,B,C], and C recurses. With duplicate names the
        /// first match wins.
        /// </summary>
        public void UpdateMapFavoriteList(Model.FavoriteTreeNode targetTree, Model.FavoriteTreeNode newTree)
        {
            for (int i = 0; i < newTree.Children.Count; i++)
            {
                var item = newTree.Children[i];
                var matches = targetTree.Children.Where(delegate (Model.FavoriteTreeNode node)
                {
                    return node.Name.Equals(item.Name);
                }).ToList();

                if (matches.Count != 0)
                {
                    UpdateMapFavoriteList(matches[0], item);
                }
                else
                {
                    targetTree.Children.Insert(i, new Model.FavoriteTreeNode(item.Name, item.NodeType, item.IsExpanded));
                }
            }
        }
    }
}
