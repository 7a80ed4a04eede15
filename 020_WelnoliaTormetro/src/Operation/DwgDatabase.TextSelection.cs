/*
 * Holds the working state for picking up text inside a drawing frame. A frame selection turns the
 * frame's local rectangle into a world-space bounding box and keeps the inverse transform. A
 * viewport read bundles the transaction, transforms, layer filters and output list that the
 * reading steps share.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Acc = Autodesk.AutoCAD;
using AcDb = Autodesk.AutoCAD.DatabaseServices;
using AcGi = Autodesk.AutoCAD.GraphicsInterface;
using AcGe = Autodesk.AutoCAD.Geometry;
using AcPr = Autodesk.AutoCAD.ApplicationServices;
using AcEd = Autodesk.AutoCAD.EditorInput;
using AcCm = Autodesk.AutoCAD.Colors;
using YCT = Welnolia.Tormetro.Core.Entity;
using YGeo = Welnolia.Tormetro.Core.Geometry;
using YCTool = Welnolia.Tormetro.Core.CoreTool;
using Welnolia.Tormetro.Core;
using Welnolia.Tormetro.Core.Geometry;
using Exception = System.Exception;
using Welnolia.Tormetro.Core.Interface;

namespace Welnolia.Tormetro.Operation
{
     partial class DwgDatabase : IDatabase
    {
        private sealed class FrameTextSelection
        {
            internal readonly Autodesk.AutoCAD.Geometry.Matrix3d WorldToLocal;
            internal readonly Autodesk.AutoCAD.Geometry.Point3d Min;
            internal readonly Autodesk.AutoCAD.Geometry.Point3d Max;
            internal readonly Rectangle WorldBounds;

            /// <summary>
            /// The local-to-world matrix comes from the frame geometry, and the local rectangle's
            /// corners are given as Min and Max.
            /// </summary>
            internal FrameTextSelection(FrameGeometry geometry, Rectangle localBounds)
            {
                var localToWorld = DwgHelper.FrameToWorld(geometry);
                // The inverse maps world points back into frame-local space, where they can be
                // checked directly against Min and Max.
                WorldToLocal = localToWorld.Inverse();
                Min = GeometryConverter.ToACPoint(localBounds.LeftBottom);
                Max = GeometryConverter.ToACPoint(localBounds.RightTop);
                // The four corners run in order around the rectangle: left-bottom, right-bottom,
                // right-top, left-top.
                var corners = new[]
                {
                    Min, new Autodesk.AutoCAD.Geometry.Point3d(Max.X, Min.Y, 0), Max,
                    new Autodesk.AutoCAD.Geometry.Point3d(Min.X, Max.Y, 0)
                };
                // Both extremes start at the first corner's world position, so the min/max loop
                // never compares against an arbitrary zero.
                var lb = GeometryConverter.ToYCTPoint(Min.TransformBy(localToWorld));
                var rt = GeometryConverter.ToYCTPoint(Min.TransformBy(localToWorld));
                foreach (var p in corners)
                {
                    var w = p.TransformBy(localToWorld);
                    lb.X = Math.Min(lb.X, w.X); lb.Y = Math.Min(lb.Y, w.Y); lb.Z = Math.Min(lb.Z, w.Z);
                    rt.X = Math.Max(rt.X, w.X); rt.Y = Math.Max(rt.Y, w.Y); rt.Z = Math.Max(rt.Z, w.Z);
                }
                // The box is axis-aligned and encloses the rotated frame. For a square frame
                // rotated 45°, the box's width is about 1.41 times the side.
                WorldBounds = new Rectangle { LeftBottom = lb, RightTop = rt };
            }
        }

        private sealed class ViewportTextRead
        {
            internal AcDb.Transaction Transaction;
            internal Autodesk.AutoCAD.Geometry.Matrix3d ModelToPaper;
            internal FrameTextSelection Selection;
            internal AcDb.ObjectIdCollection Frozen;
            internal Point3D[] Rectangle;
            internal Point3D[] Clip;
            internal string AttName;
            internal string LayerName;
            internal string[] AllowedLayers;
            internal YCT.WenziShibieFangshi Mode;
            internal List<YCT.TextData> Texts;
            /// <summary>
            /// This list is created with the object and cannot be reassigned, so it is never null.
            /// </summary>
            internal readonly List<AcDb.ObjectId> BlockPath = new List<AcDb.ObjectId>();
        }
    }
}
