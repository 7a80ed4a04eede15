/*
 * Extracts drawing data for a frame in the active document. Analyze wraps the work and turns any
 * exception into a logged, uploaded Fail result instead of throwing. The main path validates the
 * frame, records document metadata, then opens one transaction. Inside it, the nearest non-frame
 * block reference to the frame position is chosen and its attributes, texts and lines are read.
 * Texts found by a crossing-window selection over the frame extents are added, and all coordinates
 * are rounded to two decimals. ClassifyLines and ComputeIntersectionPoints split lines into
 * horizontal and vertical sets and find where those sets cross.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using System.Linq;
using EvnoTec.ZaldeLix.ApplicationServices;
using EvnoTec.ZaldeLix.DatabaseServices;
using EvnoTec.ZaldeLix.Geometry;
using EvnoTec.ZaldeLix.Runtime;
using Welnolia.Tormetro.Core.Analytics;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.Entity;
using Welnolia.Tormetro.Core.Geometry;
using Welnolia.Tormetro.Core.Interface;
using ACADApplication = EvnoTec.ZaldeLix.ApplicationServices.Application;
using EvnoTec.ZaldeLix.EditorInput;

namespace Welnolia.Tormetro.Operation
{
    class FrameAnalyzer : IFrameAnalyzer
    {
        /// <summary>
        /// Callers get a result in every case: on success the filled data with Result Success, on
        /// any exception a new object with Result Fail and only ErrorMsg set.
        /// </summary>
        public FrameAnalysisData Analyze(FrameBlock frameBlock)
        {            
            try
            {
                return InternalAnalyze(frameBlock);
            }
            catch (System.Exception e)
            {
                Logger.Default.ErrorFormat("Fail to analyze frame: {0}", e);

                new ExceptionAnalyticsItem(e).UploadAsync();

                var data = new FrameAnalysisData()
                {
                    Result = FrameAnalysisData.AnalysisResult.Fail,
                    ErrorMsg = e.Message,
                };
                return data;
            }           
        }

        private FrameAnalysisData InternalAnalyze(FrameBlock frameBlock)
        {
            FrameAnalysisData data = new FrameAnalysisData();
            // A null frame, Frame or Position throws here, so Analyze reports it as a Fail result
            // rather than a null dereference later.
            if (!Valid(frameBlock))
            {
                throw new System.Exception("Invalid frameBlock.");
            }

            Logger.Default.DebugFormat("Begin to analyze:{0}", frameBlock.Name);

            var doc = ACADApplication.DocumentManager.MdiActiveDocument;

            data.DwgName = doc.Name;
            data.FrameName = frameBlock.Name;
            data.ACADVer = ACADApplication.Version.ToString();
            // doc.Name is used both as the drawing name and as the file path whose MD5 is
            // computed.
            data.MD5 = UtilityHelper.GetFileMD5(doc.Name);

            DwgDatabase dwgDatabase = new DwgDatabase();

            using (Transaction trans = doc.Database.TransactionManager.StartTransaction())
            {
                // The block search runs inside the transaction, so the references it returns stay
                // open while they are read; a null result means no non-frame block reference was
                // found within range.
                BlockReference blockRef = FindNearestBlockRef(frameBlock, dwgDatabase);
                if (blockRef == null)
                {
                    throw new System.Exception("Cannot find block reference.");
                }

                data.Attributes = ExtractAttributes(blockRef, trans);

                List<TextData> texts;
                List<Line3D> lines;
                // The block reference must come first because both the attribute values and the
                // block-local content depend on it.
                this.ExtractContent(blockRef, frameBlock, dwgDatabase, trans, out texts, out lines);
                Logger.Default.DebugFormat("Number of texts: {0}", texts.Count);
                Logger.Default.DebugFormat("Number of lines: {0}", lines.Count);

                // Rounding runs after the in-block and out-of-block results are merged, so every
                // stored coordinate ends up with two decimals, e.g. 12.3456 becomes 12.35.
                lines.ForEach(l => l.TwoDigit());
                texts.ForEach(t => t.Position.TwoDigit());

                data.Texts = texts;
                data.Lines = lines;
            }

            data.Result = FrameAnalysisData.AnalysisResult.Success;
            Logger.Default.DebugFormat("End to analyze:{0}", frameBlock.Name);

            return data;
        }

        private bool Valid(FrameBlock frameBlock)
        {
            if (frameBlock == null || frameBlock.Frame == null || frameBlock.Position == null)
            {
                return false;
            }

            return true;
        }

        private BlockReference FindNearestBlockRef(FrameBlock frameBlock, DwgDatabase dwgDatabase)
        {
            // References farther than this starting distance are never chosen, and when no
            // candidate remains the method returns null.
            double minDistance = 1000000;
            BlockReference minRef = null;
            foreach (var blockRef in dwgDatabase.FindAllBlockReference())
            {
                // References that pass IsFrameBlock are skipped, so the frame cannot be picked as
                // its own content block.
                if (blockRef.IsFrameBlock())
                {
                    // 跳过图框块
                    continue;
                }

                var p1 = blockRef.Position.ToYCTPoint();

                var distance = p1.Distance(frameBlock.Position);
                // The strict comparison keeps the first reference found when two lie at the same
                // distance.
                if (distance < minDistance)
                {
                    minDistance = distance;
                    minRef = blockRef;
                }                
            }
            Logger.Default.DebugFormat("Block Ref Distance: {0}", minDistance);
            return minRef;
        }

        private List<AttributeData> ExtractAttributes(BlockReference blockRef, Transaction trans)
        {
            List<AttributeData> list = new List<AttributeData>();

            foreach (ObjectId id in blockRef.AttributeCollection)
            {
                // Each attribute id is opened for read in the caller's transaction; objects that
                // are not AttributeReference are skipped, so the list holds only tag and text
                // pairs.
                AttributeReference attrRef = trans.GetObject(id, OpenMode.ForRead, true, true) as AttributeReference;

                if (attrRef != null)
                {
                    list.Add(new AttributeData()
                    {
                        Tag = attrRef.Tag,
                        Text = attrRef.TextString,
                    });
                }
            }

            return list;
        }

        /// <summary>
        /// 从图框中提取图纸内容
        /// </summary>
        private void ExtractContent(BlockReference blockRef, FrameBlock frameBlock, DwgDatabase dwgDatabase, Transaction tran, out List<TextData> texts, out List<Line3D> lines)
        {
            // 取得图框内的文字与线条
            this.ExtractContentFromBlock(blockRef, dwgDatabase, tran, out texts, out lines);
    
            // 取得图框外的文字和线条，主要是在三维API中存在文字在图框外的现象
            List<TextData> textData2;
            List<Line3D> line2;
            // The out-of-block texts are merged only after ExtractContentFromBlock has already
            // moved its own results to world coordinates, so these selected texts, which already
            // carry world positions, are not transformed a second time.
            this.ExtractContentOutOfBlock(frameBlock, dwgDatabase, tran, out textData2, out line2);
            texts.AddRange(textData2);
            lines.AddRange(line2);

        }

        /// <summary>
        /// 查找图框外的文字和线条
        /// </summary>
        /// <param name="frameBlock"></param>
        /// <param name="dwgDatabase"></param>
        /// <param name="tran"></param>
        /// <param name="texts"></param>
        /// <param name="lines"></param>
        private void ExtractContentOutOfBlock(FrameBlock frameBlock, DwgDatabase dwgDatabase, Transaction tran, out List<TextData> texts, out List<Line3D> lines)
        {
            // The selection filter below admits only TEXT and MTEXT, so the line list returned
            // from here stays empty.
            lines = new List<Line3D>();
            texts = new List<TextData>();

            // 取得图框外文字和线条
            Editor ed = ACADApplication.DocumentManager.MdiActiveDocument.Editor;
            // 只选择文字
            SelectionFilter filter = new SelectionFilter(new TypedValue[]{
                new TypedValue((int)DxfCode.Operator, "<or"),
                new TypedValue((int)DxfCode.Start, "MTEXT"),
                new TypedValue((int)DxfCode.Start, "TEXT"),
                new TypedValue((int)DxfCode.Operator, "or>"),
            });
            // The crossing window spans the frame's left-bottom and right-top corners, so text
            // that only partly overlaps the frame is also picked up.
            PromptSelectionResult psr = ed.SelectCrossingWindow(frameBlock.LeftBottom().ToACPoint(), frameBlock.RightTop().ToACPoint(), filter);
            // Any status other than OK, such as an empty selection, leaves both lists empty.
            if (psr.Status == PromptStatus.OK)
            {
                // 取得选择到的图框外文字
                foreach (SelectedObject item in psr.Value)
                {
                    ObjectId id = item.ObjectId;
                    using (DBObject obj = tran.GetObject(id, OpenMode.ForRead, true, true))
                    {
                        // DBText supplies its Position and MText its Location as the anchor, with
                        // MText content read through GetText.
                        if (obj is DBText)
                        {
                            DBText text = obj as DBText;
                            texts.Add(new TextData()
                            {
                                Text = text.TextString,
                                Position = text.Position.ToYCTPoint(),
                            });
                        }
                        else if (obj is MText)
                        {
                            MText text = obj as MText;
                            texts.Add(new TextData()
                            {
                                Text = text.GetText(),
                                Position = text.Location.ToYCTPoint(),
                            });
                        }
                    }
                }
            }
        }

        // 图框相对图块的相对偏移
        private void ExtractContentFromBlock(BlockReference blockRef, DwgDatabase dwgDatabase, Transaction tran, out List<TextData> texts, out List<Line3D> lines)
        {
            texts = new List<TextData>();
            lines = new List<Line3D>();

            // Entities are read from the block definition, so their coordinates are local to the
            // block and are converted to world coordinates at the end of this method.
            using (BlockTableRecord btr = tran.GetObject(blockRef.BlockTableRecord, OpenMode.ForRead, true, true) as BlockTableRecord)
            {
                foreach (ObjectId id in btr)
                {
                    using (DBObject obj = tran.GetObject(id, OpenMode.ForRead, true, true))
                    {
                        if (obj is Line)
                        {
                            lines.Add((obj as Line).ToYCTLine());
                        }
                        else if (obj is Polyline)
                        {
                            Polyline polyline = obj as Polyline;
                            // A polyline with n vertices yields n-1 segments between consecutive
                            // vertices; only vertex points are read, so each segment is a straight
                            // line between them.
                            for (int i = 0; i < polyline.NumberOfVertices - 1; i++)
                            {
                                Point3d p1 = polyline.GetPoint3dAt(i);
                                Point3d p2 = polyline.GetPoint3dAt(i + 1);
                                lines.Add(new Line3D()
                                {
                                    Start = p1.ToYCTPoint(),
                                    End = p2.ToYCTPoint(),
                                });
                            }
                            // 闭合的多段线需要闭合
                            if (polyline.Closed)
                            {
                                lines.Add(new Line3D()
                                {
                                    Start = polyline.GetPoint3dAt(polyline.NumberOfVertices - 1).ToYCTPoint(),
                                    End = polyline.GetPoint3dAt(0).ToYCTPoint(),
                                });
                            }
                        }
                        else if (obj is AttributeDefinition)
                        {
                            // 找到AttributeDefiniton关联的AttributeReference，通过AttributeReference取得修改值
                            // 然后这里取得的AttributeDefinition的位置
                            string text;
                            Extents3d? extent;
                            double rotation = 0;
                            // The value text comes from the matching AttributeReference on this
                            // insertion, while the position is taken from the definition;
                            // definitions without a match add nothing.
                            if (dwgDatabase.FindAttributeText(obj as AttributeDefinition, blockRef.AttributeCollection, tran, out text, out extent, out _, ref rotation))
                            {
                                texts.Add(new TextData()
                                {
                                    Text = text,
                                    Position = (obj as AttributeDefinition).Position.ToYCTPoint(),
                                });
                            }
                        }
                        else if (obj is DBText)
                        {
                            texts.Add((obj as DBText).ToYCTText());
                        }
                        else if (obj is MText)
                        {
                            texts.Add((obj as MText).ToYCTText());
                        }
                    }
                }
            }

            // 文字直接拿Position属性作为文字的锚点
            texts.ForEach(t =>
            {
                // Each position and line end is mapped from block-local space to world coordinates
                // through the insertion's transform.
                t.Position = t.Position.LocalToWCS(blockRef);
            });

            lines.ForEach(l =>
            {
                l.Start = l.Start.LocalToWCS(blockRef);
                l.End = l.End.LocalToWCS(blockRef);
            });
        }

        /// <summary>
        /// 把所有的line，分别划分为水平线和垂直线
        /// </summary>
        /// <param name="lines"></param>
        /// <param name="horizonLines"></param>
        /// <param name="verticalLines"></param>
        private void ClassifyLines(List<Line3D> lines, out List<Line3D> horizonLines, out List<Line3D> verticalLines, double tolerance = 1)
        {
            verticalLines = new List<Line3D>();
            horizonLines = new List<Line3D>();
            foreach (var line in lines)
            {
                
                // The vertical test runs first, so a short line whose X and Y both match within
                // tolerance is classed as vertical; lines matching neither test are dropped.
                if (line.Start.X.DoubleEqual(line.End.X, tolerance))
                {
                    // 竖线，X坐标相等
                    double lowY = Math.Min(line.Start.Y, line.End.Y);
                    double uppY = Math.Max(line.Start.Y, line.End.Y);
                    // Vertical lines are rebuilt with Start at the lower Y and both ends at
                    // Start.X with Z 0, e.g. (3,9)-(3,2) becomes (3,2,0)-(3,9,0).
                    Line3D newLine = new Line3D()
                    {
                        Start = new Point3D(line.Start.X, lowY, 0),
                        End = new Point3D(line.Start.X, uppY, 0),
                    };

                    verticalLines.Add(newLine);
                }
                else if (line.Start.Y.DoubleEqual(line.End.Y, tolerance))
                {
                    // 横线，y坐标相等, 从最左端出发
                    double lowX = Math.Min(line.Start.X, line.End.X);
                    double uppX = Math.Max(line.Start.X, line.End.X);
                    // Horizontal lines are rebuilt left to right with Z 0; the
                    // ComputeIntersectionPoints range checks depend on this Start-before-End
                    // order.
                    Line3D newLine = new Line3D()
                    {
                        Start = new Point3D(lowX, line.Start.Y, 0),
                        End = new Point3D(uppX, line.End.Y, 0),
                    };
                    horizonLines.Add(newLine);
                }
            }
        }

        private List<Point3D> ComputeIntersectionPoints(List<Line3D> horizonLines, List<Line3D> verticalLines, double tol = 1)
        {
            // Every horizontal line is paired with every vertical one; points are not
            // deduplicated, so overlapping lines can yield the same point more than once.
            List<Point3D> intersects = new List<Point3D>();
            // 对端点，检查其他横竖线是否重叠
            for (int i = 0; i < horizonLines.Count; i++)
            {
                var hor = horizonLines[i];
                for (int j = 0; j < verticalLines.Count; j++)
                {
                    var ver = verticalLines[j];
                    // The candidate takes X from the vertical line and Y from the horizontal one,
                    // e.g. horizontal (0,5)-(10,5) and vertical (4,0)-(4,8) give (4,5).
                    var pt = new Point3D(ver.Start.X, hor.Start.Y, ver.Start.Z);
                    // The candidate is kept only if it lies within both segments' ranges, with tol
                    // allowing ends that fall slightly short of each other.
                    if (pt.X.DoubleLargerEqual(hor.Start.X, tol)
                        && pt.X.DoubleLessEqual(hor.End.X, tol)
                        && pt.Y.DoubleLargerEqual(ver.Start.Y, tol)
                        && pt.Y.DoubleLessEqual(ver.End.Y, tol))
                    {
                        intersects.Add(pt);
                    }
                }
            }

            return intersects;
        }
    }
}
