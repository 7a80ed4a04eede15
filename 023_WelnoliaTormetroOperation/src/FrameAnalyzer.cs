/*
 * Turns one drawing frame in the active AutoCAD drawing into a FrameAnalysisData record of drawing
 * details, attribute values, text items and line segments. Analyze wraps InternalAnalyze, so any
 * exception becomes a Fail result instead of reaching the caller. InternalAnalyze checks the frame
 * and picks the block reference nearest the frame position. Inside one transaction it reads that
 * reference's attributes, then its definition's lines and texts in world coordinates. It adds TEXT
 * and MTEXT found inside the frame window and rounds all coordinates to two decimals.
 * DoubleConvert supplies that in-place rounding, and ClassifyLines with ComputeIntersectionPoints
 * split lines into axis-aligned sets and find where they cross.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using System.Collections.Generic;

using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;

using Welnolia.Tormetro.Core.Analytics;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.Entity;
using Welnolia.Tormetro.Core.Geometry;
using Welnolia.Tormetro.Core.Interface;

namespace Welnolia.Tormetro.Operation
{
    /// <summary>
    /// Holds no state, so one instance can analyze any number of frames, one call at a time.
    /// </summary>
    class FrameAnalyzer : IFrameAnalyzer
    {
        /// <summary>
        /// Never lets an exception escape: a failure is logged, reported to analytics and returned
        /// as a Fail result carrying the exception message, so callers must check Result rather
        /// than catch.
        /// </summary>
        public FrameAnalysisData Analyze(FrameBlock frameBlock)
        {
            try
            {
                return InternalAnalyze(frameBlock);
            }
            catch (System.Exception ex)
            {
                Logger.Default.ErrorFormat("Fail to analyze frame: {0}", ex);

                // The upload is started and not awaited, so the Fail result is returned without
                // waiting for it.
                new ExceptionAnalyticsItem(ex, string.Empty, false).UploadAsync();

                return new FrameAnalysisData()
                {
                    Result = FrameAnalysisData.AnalysisResult.Fail,
                    ErrorMsg = ex.Message
                };
            }
        }

        /// <summary>
        /// Throws on a bad frame or when no block reference is found; Analyze turns both into a
        /// Fail result.
        /// </summary>
        private FrameAnalysisData InternalAnalyze(FrameBlock frameBlock)
        {
            FrameAnalysisData data = new FrameAnalysisData();

            if (!Valid(frameBlock))
            {
                throw new System.Exception("Invalid frameBlock.");
            }

            Logger.Default.DebugFormat("Begin to analyze:{0}", frameBlock.Name);

            // Works on whichever document is active when called, so the frame must belong to that
            // document.
            Document acadDoc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;

            data.DwgName = acadDoc.Name;
            data.FrameName = frameBlock.Name;
            data.ACADVer = Autodesk.AutoCAD.ApplicationServices.Application.Version.ToString();
            // The hash is taken from the file at the document's path.
            data.MD5 = UtilityHelper.GetFileMD5(acadDoc.Name);

            // Data source
            DwgDatabase db = new DwgDatabase();

            // Analyze
            using (Transaction trans = acadDoc.Database.TransactionManager.StartTransaction())
            {
                // Searched inside the transaction, so the references found stay open while read.
                BlockReference blockRef = FindNearestBlockRef(frameBlock, db);
                if (blockRef == null)
                {
                    throw new System.Exception("Cannot find block reference.");
                }

                // Attribute
                data.Attributes = ExtractAttributes(blockRef, trans);

                // Geometry
                List<TextData> texts;
                List<Line3D> lines;
                ExtractContent(blockRef, frameBlock, db, trans, out texts, out lines);
                Logger.Default.DebugFormat("Number of texts: {0}", texts.Count);
                Logger.Default.DebugFormat("Number of lines: {0}", lines.Count);

                // Rounding happens after the counts are logged and before the lists are stored, so
                // every stored coordinate, in-block or not, has at most two decimals.
                lines.ForEach(l => l.TwoDigit());
                texts.ForEach(t => t.Position.TwoDigit());

                data.Texts = texts;
                data.Lines = lines;
            }

            data.Result = FrameAnalysisData.AnalysisResult.Success;

            Logger.Default.DebugFormat("End to analyze:{0}", frameBlock.Name);

            return data;
        }

        // =============== Basic operation ===============
        private bool Valid(FrameBlock frameBlock)
        {
            // Frame and Position are both needed later: Position picks the block reference and the
            // frame corners bound the text selection.
            if (frameBlock == null || frameBlock.Frame == null
                || frameBlock.Position == null)
            {
                return false;
            }

            return true;
        }

        private BlockReference FindNearestBlockRef(FrameBlock frameBlock, DwgDatabase dwgDatabase)
        {
            // Starting at 1e6 means a reference that far or farther from the frame position is
            // never picked, and the method returns null if nothing is closer.
            double dist = 1e6;
            BlockReference target = null;
            // References for which IsFrameBlock() is true are skipped. The strict less-than keeps
            // the first reference found when two are equally near.
            foreach (BlockReference br in dwgDatabase.FindAllBlockReference())
            {
                if (br.IsFrameBlock())
                {
                    continue;
                }

                YCTPoint brPosition = br.Position.ToYCTPoint();
                double currDist = brPosition.Distance(frameBlock.Position);
                if (currDist < dist)
                {
                    dist = currDist;
                    target = br;
                }
            }

            Logger.Default.DebugFormat("Block Ref Distance: {0}", dist);

            return target;
        }

        // =============== Attribute extraction ===============
        private List<AttributeData> ExtractAttributes(BlockReference blockRef, Transaction trans)
        {
            List<AttributeData> attrDataList = new List<AttributeData>();
            foreach (ObjectId attrId in blockRef.AttributeCollection)
            {
                // The two true arguments let erased attributes and those on locked layers be
                // opened too. Ids that do not open as an AttributeReference are skipped.
                AttributeReference attrRef = trans.GetObject(attrId, OpenMode.ForRead, true, true)
                    as AttributeReference;

                if (attrRef != null)
                {
                    AttributeData attrData = new AttributeData()
                    {
                        Tag = attrRef.Tag,
                        Text = attrRef.TextString,
                    };

                    attrDataList.Add(attrData);
                }
            }
            return attrDataList;
        }

        // =============== Content extraction ===============
        private void ExtractContent(BlockReference blockRef, FrameBlock frameBlock, DwgDatabase dwgDatabase, 
            Transaction tran, out List<TextData> texts, out List<Line3D> lines)
        {
            // In-block content comes first, so its items precede the selected texts in the merged
            // lists.
            ExtractContentFromBlock(blockRef, dwgDatabase, tran, out texts, out lines);
            
            List<TextData> outTexts;
            List<Line3D> outLines;
            // The out-of-block pass only collects texts, so outLines is always an empty list.
            ExtractContentOutOfBlock(frameBlock, dwgDatabase, tran, out outTexts, out outLines);
            texts.AddRange(outTexts);
            lines.AddRange(outLines);
        }

        private void ExtractContentOutOfBlock(FrameBlock frameBlock, DwgDatabase dwgDatabase, Transaction tran,
            out List<TextData> texts, out List<Line3D> lines)
        {
            lines = new List<Line3D>();
            texts = new List<TextData>();

            Editor ed = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor;
            
            // The filter keeps only entities whose type name is MTEXT or TEXT, grouped by the <or
            // ... or> operators.
            SelectionFilter filter = new SelectionFilter(new TypedValue[]
            {
                new TypedValue((int)DxfCode.Operator, "<or"),
                new TypedValue((int)DxfCode.Start, "MTEXT"),
                new TypedValue((int)DxfCode.Start, "TEXT"),
                new TypedValue((int)DxfCode.Operator, "or>")
            });
            
            // A crossing window also picks texts that only partly overlap the frame area. Only
            // TEXT and MTEXT entities pass the filter. Any other status, such as nothing selected,
            // leaves the text list empty.
            // Selection only sees what is on screen, so the view is moved to the frame area for
            // the selection and put back afterwards.
            Point3d leftBottom = frameBlock.LeftBottom().ToACPoint();
            Point3d rightTop = frameBlock.RightTop().ToACPoint();
            PromptSelectionResult result;
            // Two copies of the current view are taken: one is changed to frame the selection
            // area, the other is kept unchanged to put the view back.
            using (ViewTableRecord savedView = ed.GetCurrentView())
            using (ViewTableRecord frameView = ed.GetCurrentView())
            {
                // A top-down view with no twist keeps the window corners aligned with the screen.
                // Centre and size come from the frame corners, e.g. corners (0,0) and (420,297)
                // give centre (210,148.5), width 420, height 297.
                frameView.ViewDirection = Vector3d.ZAxis;
                frameView.Target = Point3d.Origin;
                frameView.ViewTwist = 0.0;
                frameView.CenterPoint = new Point2d((leftBottom.X + rightTop.X) / 2, (leftBottom.Y + rightTop.Y) / 2);
                frameView.Width = Math.Abs(rightTop.X - leftBottom.X);
                frameView.Height = Math.Abs(rightTop.Y - leftBottom.Y);
                ed.SetCurrentView(frameView);
                try
                {
                    result = ed.SelectCrossingWindow(leftBottom, rightTop, filter);
                }
                finally
                {
                    // Restoring in finally puts the user's view back even if the selection throws.
                    ed.SetCurrentView(savedView);
                }
            }

            if (result.Status == PromptStatus.OK)
            {
                foreach (SelectedObject selObj in result.Value)
                {
                    // The second branch reads Location instead of Position and takes the plain
                    // string from GetText(). Points are used as returned by the API with no block
                    // transform.
                    using (DBObject obj = tran.GetObject(selObj.ObjectId, OpenMode.ForRead, true, true) as DBObject)
                        if (obj is DBText)
                        {
                            DBText txt = obj as DBText;
                            texts.Add(new TextData()
                            {
                                Text = txt.TextString,
                                Position = txt.Position.ToYCTPoint()  
                            });
                        }
                        else if (obj is MText)
                        {
                            MText mtext = obj as MText;
                            texts.Add(new TextData()
                            {
                                Text = mtext.GetText(),
                                Position = mtext.Location.ToYCTPoint()
                            });
                        }
                }
            }
        }

        private void ExtractContentFromBlock(BlockReference blockRef, DwgDatabase dwgDatabase, Transaction tran,
            out List<TextData> texts, out List<Line3D> lines)
        {
            texts = new List<TextData>();
            lines = new List<Line3D>();
            // The block definition holds the geometry in the block's own coordinates; those points
            // are moved to world space after the loop.
            using (BlockTableRecord btr = tran.GetObject(blockRef.BlockTableRecord, OpenMode.ForRead, true, true) as BlockTableRecord)
            {
                foreach (ObjectId objId in btr)
                {
                    using (DBObject obj = tran.GetObject(objId, OpenMode.ForRead, true, true))
                    {
                        // Line-level objects
                        if (obj is Line)
                        {
                            // Only Line and lightweight Polyline give segments. Other curve types,
                            // such as arcs or circles, are ignored.
                            lines.Add((obj as Line).ToYCTLine());
                        }
                        else if (obj is Polyline)
                        {
                            Polyline ply = obj as Polyline;
                            // A polyline with n vertices gives n-1 segments, plus one closing
                            // segment when Closed, e.g. a closed rectangle of 4 vertices gives
                            // 3+1=4. Bulged segments are recorded as straight chords between
                            // vertices.
                            for (int i = 0; i < ply.NumberOfVertices - 1; i++)
                            {
                                Point3d pt1 = ply.GetPoint3dAt(i);
                                Point3d pt2 = ply.GetPoint3dAt(i + 1);
                                lines.Add(new Line3D()
                                {
                                    Start = pt1.ToYCTPoint(),
                                    End = pt2.ToYCTPoint()
                                });
                            }

                            if (ply.Closed)
                            {
                                lines.Add(new Line3D()
                                {
                                    Start = ply.GetPoint3dAt(ply.NumberOfVertices - 1).ToYCTPoint(),
                                    End = ply.GetPoint3dAt(0).ToYCTPoint()
                                });
                            }
                        }
                        else if (obj is AttributeDefinition)
                        {
                            string attStr;
                            Extents3d? ext;
                            // The text comes from the matching attribute on the reference, while
                            // the position is the definition's, which is local and converted
                            // below. Definitions with no matching attribute add nothing.
                            if (dwgDatabase.FindAttributeText(obj as AttributeDefinition, blockRef.AttributeCollection, tran, out attStr, out ext))
                            {
                                texts.Add(new TextData()
                                {
                                    Text = attStr,
                                    Position = (obj as AttributeDefinition).Position.ToYCTPoint()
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

            // This runs only on in-block items, which is why it is done here and not after the
            // lists are merged with the selected texts.
            texts.ForEach(t => t.Position = blockRef.LocalToWCS(t.Position));
            lines.ForEach(l =>
            {
                l.Start = blockRef.LocalToWCS(l.Start);
                l.End = blockRef.LocalToWCS(l.End);
            });
        }

        /// <summary>
        /// Vertical is tested first, so a short line within tolerance on both axes, e.g. (0,0) to
        /// (0.5,0.5), counts as vertical. Lines fitting neither test are dropped. Output endpoints
        /// are ordered so Start holds the smaller coordinate and Z is 0.
        /// </summary>
        private void ClassifyLines(List<Line3D> lines, out List<Line3D> horizonLines,
            out List<Line3D> verticalLines, double tolerance = 1.0)
        {
            verticalLines = new List<Line3D>();
            horizonLines = new List<Line3D>();
            foreach (var line in lines)
            {
                if (UtilityHelper.DoubleEqual(line.Start.X, line.End.X, tolerance))
                {
                    double startY = Math.Min(line.Start.Y, line.End.Y);
                    double endY = Math.Max(line.Start.Y, line.End.Y);
                    Line3D vLine = new Line3D
                    {
                        Start = new Point3D(line.Start.X, startY, 0.0),
                        End = new Point3D(line.Start.X, endY, 0.0)
                    };

                    verticalLines.Add(vLine);
                }
                else if (UtilityHelper.DoubleEqual(line.Start.Y, line.End.Y, tolerance))
                {
                    double startX = Math.Min(line.Start.X, line.End.X);
                    double endX = Math.Max(line.Start.X, line.End.X);
                    Line3D hLine = new Line3D
                    {
                        Start = new Point3D(startX, line.Start.Y, 0.0),
                        End = new Point3D(endX, line.End.Y, 0.0)
                    };
                    horizonLines.Add(hLine);
                }
            }
        }

        /// <summary>
        /// Relies on the ordered endpoints from ClassifyLines. Each pair gives a candidate at the
        /// vertical's X and horizontal's Y, kept only if it lies within both segments' ranges
        /// widened by tol. E.g. horizontal (0,5)-(10,5) with vertical (3,0)-(3,8) gives (3,5). A
        /// vertical at X=20 gives nothing. Overlapping lines can produce repeated points.
        /// </summary>
        private List<Point3D> ComputeIntersectionPoints(List<Line3D> horizonLines, List<Line3D> verticalLines, double tol = 1.0)
        {
            List<Point3D> points = new List<Point3D>();
            foreach (var hl in horizonLines)
            {
                foreach (var vl in verticalLines)
                {
                    Point3D isec = new Point3D(vl.Start.X, hl.Start.Y, vl.Start.Z);

                    if (UtilityHelper.DoubleLargerEqual(isec.X, hl.Start.X, tol) &&
                        UtilityHelper.DoubleLessEqual(isec.X, hl.End.X, tol) &&
                        UtilityHelper.DoubleLargerEqual(isec.Y, vl.Start.Y, tol) &&
                        UtilityHelper.DoubleLessEqual(isec.Y, vl.End.Y, tol))
                    {
                        points.Add(isec);
                    }
                }
            }

            return points;
        }


    }

    /// <summary>
    /// The extension methods change the points in place and return nothing, so every holder of the
    /// same Line3D or Point3D sees the rounded values.
    /// </summary>
    static class DoubleConvert
    {
        public static void TwoDigit(this Line3D line)
        {
            line.Start.TwoDigit();
            line.End.TwoDigit();
        }

        public static void TwoDigit(this Point3D pt)
        {
            // Formatting with "0.00" and parsing back rounds each coordinate to two decimals, e.g.
            // 7.006 becomes 7.01. Both steps use the current culture, so the decimal separator
            // matches on the way back.
            pt.X = Convert.ToDouble(pt.X.ToString("0.00"));
            pt.Y = Convert.ToDouble(pt.Y.ToString("0.00"));
            pt.Z = Convert.ToDouble(pt.Z.ToString("0.00"));
        }
    }
}
