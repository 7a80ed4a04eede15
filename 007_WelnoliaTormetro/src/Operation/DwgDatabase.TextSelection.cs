/*
 * Builds a world-space selection box from a rectangle given in a frame's local coordinates, and
 * declares a record holding the state for reading texts through viewports. The constructor keeps
 * the inverse frame transform to map world points back into frame coordinates. It stores the local
 * corners and takes the axis-aligned world box around all four transformed corners.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Collections.Generic;

using PlatformApplication = EvnoTec.ZaldeLix.ApplicationServices.Application;

using EvnoTec.ZaldeLix.Geometry;
using EvnoTec.ZaldeLix.Runtime;
using EvnoTec.ZaldeLix.DatabaseServices;
using EvnoTec.ZaldeLix.Colors;
using EvnoTec.ZaldeLix.GraphicsInterface;
using EvnoTec.ZaldeLix.EditorInput;
using EvnoTec.ZaldeLix.ApplicationServices;
using EvnoTec.ZaldeLix.PlottingServices;
using EvnoTec.ZaldeLix.Internal;

using Welnolia.Tormetro.Core.Interface;
using Welnolia.Tormetro.Core.Entity;
using Welnolia.Tormetro.Core.Geometry;

using System.Windows;


namespace Welnolia.Tormetro.Operation
{
    internal partial class DwgDatabase : IDatabase
    {
        private sealed partial class FrameTextSelection
        {
            internal FrameTextSelection(FrameGeometry geometry, Rectangle localBounds)
            {
                var frameToWorld = DwgHelper.FrameToWorld(geometry);
                // The inverse maps world points into the frame's local system, where they can be
                // compared against Min and Max.
                WorldToLocal = frameToWorld.Inverse();
                Min = GeometryConverter.ToACPoint(localBounds.LeftBottom);
                Max = GeometryConverter.ToACPoint(localBounds.RightTop);
                // All four corners are needed because a rotated frame does not keep corners
                // ordered. For a 90° rotation with Min (0,0) and Max (2,1), Max lands at (-1,2),
                // which is left of where Min lands.
                var corners = new[]
                {
                    Min,
                    new Point3d(Max.X, Min.Y, 0),
                    Max,
                    new Point3d(Min.X, Max.Y, 0)
                };
                // Both running extremes start at a real transformed corner, so the Min/Max folding
                // below never includes a point outside the shape.
                var worldMin = GeometryConverter.ToYCTPoint(Min.TransformBy(frameToWorld));
                var worldMax = GeometryConverter.ToYCTPoint(Min.TransformBy(frameToWorld));
                foreach (var corner in corners)
                {
                    var world = corner.TransformBy(frameToWorld);
                    worldMin.X = Math.Min(worldMin.X, world.X);
                    worldMin.Y = Math.Min(worldMin.Y, world.Y);
                    worldMin.Z = Math.Min(worldMin.Z, world.Z);
                    worldMax.X = Math.Max(worldMax.X, world.X);
                    worldMax.Y = Math.Max(worldMax.Y, world.Y);
                    worldMax.Z = Math.Max(worldMax.Z, world.Z);
                }
                WorldBounds = new Rectangle { LeftBottom = worldMin, RightTop = worldMax };
            }
        }

        /// <summary>
        /// Groups the shared state for one viewport text read: the open transaction, the
        /// model-to-paper transform, the selection, and the layer and attribute filters.
        /// </summary>
        private sealed class ViewportTextRead
        {
            internal Transaction Transaction;
            /// <summary>
            /// Readonly and created with the object, so callers add to and remove from this one
            /// list rather than replacing it.
            /// </summary>
            internal readonly List<ObjectId> BlockPath = new List<ObjectId>();
            internal Matrix3d ModelToPaper;
            internal FrameTextSelection Selection;
            internal ObjectIdCollection Frozen;
            internal Point3D[] Rectangle;
            internal Point3D[] Clip;
            internal string AttName;
            internal string LayerName;
            internal string[] AllowedLayers;
            internal WenziShibieFangshi Mode;
            internal List<TextData> Texts;
        }
    }
}
