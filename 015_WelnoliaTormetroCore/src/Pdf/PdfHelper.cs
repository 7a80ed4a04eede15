/*
 * Merges several PDF files into one output, builds a top-level bookmark outline and carries over
 * each source's optional content (layer) definitions. MergePdfFilesWithBookMark checks its inputs,
 * puts an existing output in front when appending, and has MergePdfs write to a PendingPlotFile
 * path before calling Commit. MergePdfs reads the sources in order, moves their bookmarks to the
 * merged page positions, gives every named source a numbered outline entry, copies all its pages
 * and then calls CopyLayers. LayerPreservingCopy gathers groups, default state and alternate
 * configurations from every source and adds them to the catalog in its GetCatalog override.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using iTextSharp.text;
using iTextSharp.text.pdf;
using System.util;
using Welnolia.Tormetro.Core.Common;

namespace Welnolia.Tormetro.Core.Pdf
{
    /// <summary>
    /// Pdf处理类
    /// </summary>
    class PdfHelper
    {
        #region Pdf合并

        /// <summary>
        /// 合并多个PDF并添加书签
        /// </summary>
        /// <param name="sourcePdfs">要合并的PDF列表</param>
        /// <param name="names">PDF名称</param>
        /// <param name="outputPdf">输出路径</param>
        /// <param name="mergeAppend">是否覆盖原文件</param>
        /// <exception cref="ArgumentException">源PDF位空或者没有源PDF时抛出异常</exception>
        public static void MergePdfFilesWithBookMark(string[] sourcePdfs,string[] names, string outputPdf,bool mergeAppend)
        {
            // A null or empty source list is rejected before anything touches the file system.
            if ((null == sourcePdfs) || (sourcePdfs.Length == 0))
            {
                throw (new ArgumentException("No PDF files to merge", "sourcePdfs"));
            }

            // Names pair one to one with sourcePdfs; an existing output added later is not counted
            // here, and MergePdfs handles that through markIndex.
            if ((null == names) ||(names.Length != sourcePdfs.Length))
            {
                throw (new ArgumentException("Each PDF requires a name", "names"));
            }

            // Making the path absolute means GetDirectoryName returns a real folder even for a
            // bare name such as "out.pdf".
            outputPdf = Path.GetFullPath(outputPdf);
            Directory.CreateDirectory(Path.GetDirectoryName(outputPdf));

            // The order of this list is the page order of the result: the existing output first
            // when appending, then sourcePdfs as given.
            List<string> sourceFiles = new List<string>();
            // 如果拼接已有的
            if (mergeAppend && File.Exists(outputPdf))
            {
                sourceFiles.Add(outputPdf);
            }

            // 添加要合并的列表
            sourceFiles.AddRange(sourcePdfs);

            // The merge writes to pendingOutput.Path rather than outputPdf, and Commit is reached
            // only when MergePdfs returns without throwing.
            using (PendingPlotFile pendingOutput = new PendingPlotFile(outputPdf))
            {
                MergePdfs(sourceFiles, names, pendingOutput.Path);
                pendingOutput.Commit();
            }
        }

        /// <summary>
        /// 合并PDF主方法。生成PDF文件的顶级菜单
        /// </summary>
        /// <param name="sources">要合并的PDF文件列表</param>
        /// <param name="names">PDF中的标记名称</param>
        /// <param name="outputPdf">输出PDF路径</param>
        private static void MergePdfs(List<string> sources, string[] names, string outputPdf)
        {
            // CreateNew throws if a file already exists at this path.
            using (FileStream fs = new FileStream(outputPdf, FileMode.CreateNew))
            {
                Document document = new Document();
                // Pages are added through copy, not document, and the writer must be created
                // before document.Open.
                LayerPreservingCopy copy = new LayerPreservingCopy(document, fs);

                document.Open();

                var mainMark = new List<INullValueDictionary<string, object>>();
                var totalNumber = 0;
                // Counts leading sources that have no name: 1 when the existing output was put in
                // front, otherwise 0. With 3 sources and 2 names, markIndex is 1, so sources[1]
                // takes names[0].
                var markIndex = sources.Count - names.Length;
                for (var i = 0; i < sources.Count; i++)
                {
                    PdfReader reader = new PdfReader(sources[i]);

                    try
                    {
                        // Named destinations are resolved into page references so the bookmarks
                        // read next point at pages that can be shifted.
                        reader.ConsolidateNamedDestinations();

                        var marks = SimpleBookmark.GetBookmark(reader);
                        var current = new NullValueDictionary<string, object>();
                    
                        if (marks != null)
                        {
                            // Moves this file's bookmarks to where its pages will land; with 10
                            // pages already copied, a bookmark to page 3 becomes page 13.
                            SimpleBookmark.ShiftPageNumbers(marks, totalNumber, null);
                        }

                        // The existing output's bookmarks go to the top level unchanged, with no
                        // numbered wrapper.
                        if (i < markIndex)
                        {
                            if (marks != null)
                            {
                                mainMark.AddRange(marks);
                            }
                        }
                        else
                        {       
                            // Numbering follows the current top-level count, so if the existing
                            // output gave 2 entries, the first new source is titled "3. name".
                            current["Title"] = (mainMark.Count + 1) + ". " + names[i - markIndex];
                            current["Action"] = "GoTo";
                            // Targets the first page of this source in the merged file, e.g. "11
                            // Fit" after 10 pages.
                            current["Page"] = (totalNumber + 1) + " Fit";
                            // The entry starts collapsed, and the source's own bookmarks become
                            // its children.
                            current["Open"] = "false";
                            if (marks != null)
                            {
                                current["Kids"] = marks;
                            }

                            mainMark.Add(current);
                        }
                        
                        for (int pageNumber = 1; pageNumber <= reader.NumberOfPages; pageNumber++)
                        {
                            copy.AddPage(copy.GetImportedPage(reader, pageNumber));
                        }

                        // Layers are read while this reader is still open, before FreeReader
                        // releases it.
                        copy.CopyLayers(reader);
                        // Updated only after the shift above, so it becomes the page offset for
                        // the next source.
                        totalNumber += reader.NumberOfPages;
                        copy.FreeReader(reader);
                    }
                    finally
                    {
                        // The reader is closed even when copying throws.
                        reader.Close();
                    }
                }

                // The outline is set only when at least one entry exists.
                if (mainMark.Count > 0)
                {
                    copy.Outlines = mainMark;
                }                

                // Asks viewers to open with the bookmark panel shown.
                copy.ViewerPreferences = PdfWriter.PageModeUseOutlines;

                // Closing the document finishes the file, which is when the catalog, and with it
                // the gathered layer data, is written.
                document.Close();
            }
        }

        /// <summary>
        /// 图层拷贝
        /// 重写PdfCopy,进行图层拷贝
        /// </summary>
        private sealed class LayerPreservingCopy : PdfCopy
        {
            // 是否有图层
            private bool hasLayers;

            // 组列表
            private readonly PdfArray groups = new PdfArray();

            // 默认设置
            private readonly PdfDictionary defaults = new PdfDictionary();

            // 可选配置集
            private readonly PdfArray configurations = new PdfArray();

            /// <summary>
            /// 构造函数
            /// </summary>
            /// <param name="document">源PDF文档</param>
            /// <param name="output">输出流</param>
            internal LayerPreservingCopy(iTextSharp.text.Document document, Stream output) : base(document, output)
            {
            }

            /// <summary>
            /// 拷贝图层方法
            /// </summary>
            /// <param name="source">源PDF</param>
            internal void CopyLayers(PdfReader source)
            {
                // Sources without OCProperties add nothing and leave hasLayers as it is.
                var ocProperties = source.Catalog.GetAsDict(new PdfName("OCProperties"));
                if (ocProperties == null)
                {
                    return;
                }

                // Makes this reader the current one, so CopyObject in ImportArray and
                // CopyDictionary resolves its references.
                SetFromReader(source);

                // Groups from every source are joined in source order.
                var importedGroups = ImportArray(ocProperties.Get(new PdfName("OCGs")));
                Append(this.groups, importedGroups);

                var defaultConfig = ocProperties.GetAsDict(PdfName.D);
                // A missing default configuration counts as empty, so NormalizeState puts every
                // group of this source in ON.
                var import = defaultConfig == null ? new PdfDictionary() : ImportConfiguration(defaultConfig);
                // Lists every group of this source explicitly as ON or OFF, which stays right
                // after the merged defaults are given BaseState ON.
                NormalizeState(import, importedGroups);
                
                foreach (var key in new[] { new PdfName("ON"), PdfName.OFF, new PdfName("Order"), new PdfName("RBGroups"), new PdfName("Locked"), new PdfName("AS") })
                {
                    // ON and OFF come from the normalized copy; the other keys are copied from the
                    // raw default configuration.
                    var source2 = key.Equals(new PdfName("ON")) || key.Equals(PdfName.OFF) ? import.GetAsArray(key)
                                                                                    : ((defaultConfig == null) ? null : ImportArray(defaultConfig.Get(key)));
                    if (source2 != null)
                    {
                        var target = this.defaults.GetAsArray(key);
                        if (target == null)
                        {
                            // Arrays are created only on first use, so a key that no source has
                            // stays absent.
                            this.defaults.Put(key, target = new PdfArray());
                        }

                        Append(target, source2);
                    }
                }

                // Name, Creator, Intent and ListMode come only from the first source that has
                // layers; later sources do not override them.
                if (!this.hasLayers)
                {
                    foreach (var key in new[] { new PdfName("Name"), new PdfName("Creator"), new PdfName("Intent"), new PdfName("ListMode") })
                    {
                        if (import.Get(key) != null)
                        {
                            this.defaults.Put(key, import.Get(key));   
                        }
                    }
                }

                var configs = ocProperties.GetAsArray(new PdfName("Configs"));
                if (configs != null)
                {                    
                    foreach (PdfObject config in configs.ArrayList)
                    {
                        var importedConfig = ImportConfiguration((PdfDictionary)PdfReader.GetPdfObject(config));
                        // Configurations already marked Unchanged keep their lists; the others get
                        // explicit ON and OFF lists for this source's groups.
                        if (!new PdfName("Unchanged").Equals(importedConfig.GetAsName(new PdfName("BaseState"))))
                        {
                            NormalizeState(importedConfig, importedGroups);
                        }

                        // Set to Unchanged after normalizing, so these lists apply on top of the
                        // defaults without resetting other sources' groups.
                        importedConfig.Put(new PdfName("BaseState"), new PdfName("Unchanged"));
                        this.configurations.Add(importedConfig);
                    }
                }

                // Set only after a source with OCProperties has been imported, which turns on the
                // catalog output in GetCatalog.
                this.hasLayers = true;
            }

            private PdfDictionary ImportConfiguration(PdfDictionary source)
            {
                // The dictionary is copied first; ON and OFF are then replaced by copies made with
                // ImportArray.
                var config = CopyDictionary(source);
                foreach (var key in new[] { new PdfName("ON"), PdfName.OFF })
                {
                    if (source.Get(key) != null)
                    {
                        config.Put(key, ImportArray(source.Get(key)));
                    }
                }

                return config;
            }

            private PdfArray ImportArray(PdfObject value)
            {
                // Null in gives null out; an indirect reference is resolved before the array is
                // copied.
                return value != null ? (PdfArray)CopyObject(PdfReader.GetPdfObject(value)) : null;
            }

            private static void Append(PdfArray target, PdfArray source)
            {
                // A null source is ignored, so callers may pass missing arrays.
                if (source != null)
                {
                    foreach (PdfObject value in source.ArrayList)
                    {
                        target.Add(value);
                    }
                }
            }

            private static bool Contains(PdfArray values, PdfObject value)
            {
                if (values != null)
                {
                    foreach (PdfObject existing in values.ArrayList)
                    {
                        // Entries match by their ToString text, not by object identity.
                        if (existing.ToString() == value.ToString())
                        {
                            return true;
                        }
                    }
                }

                return false;
            }

            private static void NormalizeState(PdfDictionary config, PdfArray sourceGroups)
            {
                var on = config.GetAsArray(new PdfName("ON"));
                var off = config.GetAsArray(PdfName.OFF);
                var newOn = new PdfArray();
                var newOff = new PdfArray();
                // The base counts as ON unless BaseState is explicitly OFF, so a missing BaseState
                // means ON.
                var baseOn = !PdfName.OFF.Equals(config.GetAsName(new PdfName("BaseState")));

                if (sourceGroups != null)
                {
                    // A group goes to OFF if OFF lists it, or if the base is OFF and ON does not
                    // list it; with base OFF, group A in ON and group B unlisted, A ends ON and B
                    // ends OFF.
                    foreach (PdfObject group in sourceGroups.ArrayList)
                    {
                        (Contains(off, group) || (!baseOn && !Contains(on, group)) ? newOff : newOn).Add(group);
                    }
                }

                // The old lists are replaced whole, so entries not among sourceGroups are dropped.
                config.Put(new PdfName("ON"), newOn);
                config.Put(PdfName.OFF, newOff);
            }

            protected override PdfDictionary GetCatalog(PdfIndirectReference root)
            {
                var catalog = base.GetCatalog(root);
                // Without any imported layers, the catalog is returned unchanged.
                if (this.hasLayers)
                {                
                    var ocProperties = new PdfDictionary();
                    ocProperties.Put(new PdfName("OCGs"), this.groups);
                    // BaseState ON is set here because every source's groups are already listed
                    // explicitly in ON or OFF.
                    this.defaults.Put(new PdfName("BaseState"), new PdfName("ON"));                                      
                    ocProperties.Put(PdfName.D, this.defaults);

                    // Configs is written only when some source had alternate configurations.
                    if (this.configurations.Size > 0)
                    {                    
                        ocProperties.Put(new PdfName("Configs"), this.configurations);
                    }

                    catalog.Put(new PdfName("OCProperties"), ocProperties);
                }

                return catalog;
            }
        }

        #endregion
    }
}
