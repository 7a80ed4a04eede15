/*
 * Finds drawing frames and visible extents inside AutoCAD-style block references, and converts
 * points, rotations and extents between nested block spaces. The private ComputeExtent walks a
 * block definition and keeps the largest axis-aligned rectangle it finds, either from a polyline
 * or from four separate edge lines. It recurses into nested block references and transforms the
 * winner into the space that holds the reference. When a parent list is passed, IsFrameVisible
 * checks every candidate against the spatial clip filters of those parents. ComputeFrameExtent and
 * ComputeVisibleExtent push each reference onto the shared parent list before descending and pop
 * it in a finally block, so the list always mirrors the current nesting chain.
 */
using Gssoft.Gscad.DatabaseServices;
using Gssoft.Gscad.DatabaseServices.Filters;
using Gssoft.Gscad.Geometry;
using System;
using Welnolia.Tormetro.Core.Entity;
using Welnolia.Tormetro.Core.Geometry;
using Microsoft.Win32;
using System.Drawing;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.Analytics;
using Gssoft.Gscad.ApplicationServices;
using GrxCAD.Interop;
using System.Drawing.Drawing2D;
using System.Collections.Generic;
using Welnolia.Tormetro.Core.Common.Bll;

namespace Welnolia.Tormetro.Operation
{
	/// <summary>
	/// Stateless helpers: every method works only on its arguments, the active document, or the
	/// application preferences.
	/// </summary>
	internal static class DwgHelper
	{
		/// <summary>
		/// 为图层名加反引号转义 CAD 特殊字符
		/// 这里先进行粗略版本，先加入主要字符；还有些字符比较冷门，先不加入：? ` ' / \ ( )
		/// </summary>
		internal static string EscapeLayerName(string layerName)
		{
			// Null and empty names come back unchanged. Otherwise each listed special character
			// gets a backtick before it, so "A-B.1" becomes "A`-B`.1".
			if (string.IsNullOrEmpty(layerName)) return layerName;
			var builder = new System.Text.StringBuilder(layerName.Length);
			foreach (char c in layerName)
			{
				if ("`#@.*?~[],-".IndexOf(c) >= 0)
				{
					builder.Append('`');
				}
				builder.Append(c);
			}
			return builder.ToString();
		}

		/// <summary>
		/// Builds a matrix that maps the world origin to the frame origin. It maps world X and Y to
		/// the vectors from the origin to PointAt(1,0) and PointAt(0,1), divided by Width and
		/// Height, and maps Z to their cross product.
		/// </summary>
		internal static Matrix3d FrameToWorld(FrameGeometry geometry)
		{
			Point3d origin = geometry.Origin.ToACPoint();
			Point3d xPoint = geometry.PointAt(1d, 0d).ToACPoint();
			Point3d yPoint = geometry.PointAt(0d, 1d).ToACPoint();
			// A zero Width or Height makes these divisions produce infinite or NaN components.
			var xvector = new Vector3d(
				(xPoint.X - origin.X) / geometry.Width,
				(xPoint.Y - origin.Y) / geometry.Width,
				(xPoint.Z - origin.Z) / geometry.Width);
			var yvector = new Vector3d(
				(yPoint.X - origin.X) / geometry.Height,
				(yPoint.Y - origin.Y) / geometry.Height,
				(yPoint.Z - origin.Z) / geometry.Height);
			return Matrix3d.AlignCoordinateSystem(
				Point3d.Origin,
				Vector3d.XAxis,
				Vector3d.YAxis,
				Vector3d.ZAxis,
				origin,
				xvector,
				yvector,
				xvector.CrossProduct(yvector));
		}

		/// <summary>
		/// White is returned when the current background counts as near black, and black otherwise,
		/// so the frame stays visible against either.
		/// </summary>
		public static Color FrameColor
		{
			get
			{
				if (DwgHelper.IsBackgroundNearBlack())
				{
					return Color.FromArgb(255, 255, 255);
				}
				return Color.FromArgb(0, 0, 0);
			}
		}

		/// <summary>
		/// 获取Drawing扩展字典中的文本值
		/// </summary>
		/// <param name="tx">数据库</param>
		/// <param name="extDict">扩展字典</param>
		/// <param name="name">字典关键字</param>
		/// <param name="value">搜索结果</param>
		/// <returns>是否找到值</returns>
		public static bool GetTextValue(Transaction tx, DBDictionary extDict, string name, out string value)
		{
			// The out value stays null whenever false is returned.
			value = null;
			ObjectId id = ObjectId.Null;
			// Any exception from the lookup, for example a missing key, is treated the same as an
			// absent entry.
			try
			{
				id = extDict.GetAt(name);
			}
			catch (Exception)
			{
				id = ObjectId.Null;
			}

			if (id != ObjectId.Null)
			{
				// The record is opened even if it is erased or on a locked layer, and the using
				// block disposes it on every exit path.
				using (Xrecord xrecord = tx.GetObject(id, OpenMode.ForRead, true, true) as Xrecord)
				{
					if (xrecord != null)
					{
						if (xrecord.Data != null)
						{
							// 获取值
							var rbEnumerator = xrecord.Data.GetEnumerator();
							while (rbEnumerator.MoveNext())
							{
								var typedValue = rbEnumerator.Current;
								// Only the first entry with a plain text DXF code is returned.
								// Later text entries and entries of other types are ignored.
								if (typedValue.TypeCode == (short)DxfCode.Text)
								{
									value = (string)typedValue.Value;
									return true;
								}
							}
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// 判断是否是一个外部参照<br />
		///   1. 使用Xdraw导入的外部xref文件时，cad应是插入了一个匿名的块，他属于这个块<br />
		///   2. 使用Attach引用外部参照时，cad会建立一个以这个的dwg文件名为名字的块，并插入到图纸上，插入的块就是外部参照本身。<br />
		/// 判断条件：(参考:http://through-the-interface.typepad.com/through_the_interface/2007/08/detecting_xrefs.html)<br />
		///   1. 对于每一个块，首先要检测bTableRecord的IsFromExternalReference为true or IsFromOverlayReference<br />
		/// </summary>
		public static bool IsExternalReference(Transaction tr, BlockReference blockReference)
		{
			try
			{
				// The check is made on the block definition that the reference points to. Either
				// the attach flag or the overlay flag is enough.
				using (BlockTableRecord r = tr.GetObject(blockReference.BlockTableRecord, OpenMode.ForRead, true, true) as BlockTableRecord)
				{
					return r.IsFromExternalReference ||
							 r.IsFromOverlayReference;
				}
			}
			catch (Exception e)
			{
				// Any failure, such as a definition that is not a BlockTableRecord, is logged and
				// reported as not an external reference.
				Logger.Default.Error("IsExternalReference error", e);
				// 忽略错误
			}
			return false;
		}

		/// <summary>
		/// 从范围计算局部坐标
		/// </summary>
		/// <param name="extents">全局坐标的范围</param>
		/// <param name="blockReferences">父级</param>
		/// <param name="current">排除最后一级</param>
		public static Extents3d GetLocalExtents(Extents3d extents, List<BlockReference> blockReferences, bool current = false)
		{
			Extents3d result = extents;
			// Walks from the innermost parent, the last in the list, out to the outermost. With
			// current set, the innermost parent is skipped. An empty list, or a single parent with
			// current set, returns the extents unchanged.
			for (int i = blockReferences.Count - (current ? 2 : 1); i >= 0; i--)
			{
				result = result.LocalToWCS(blockReferences[i]);
			}
			return result;
		}

		public static Rotation GetLocalRotation(double rotation)
		{
			// Rounds radians to the nearest quarter turn and folds the result into 0–3. For
			// example -π/2 gives round(-1) = -1, then (-1 % 4 + 4) % 4 = 3. Math.Round rounds
			// halves to even, so π/4 (0.5) becomes 0.
			return (Rotation)(((int)Math.Round((rotation / Math.PI) * 2) % 4 + 4) % 4);
		}

		/// <summary>
		/// 从坐标角度计算局部坐标角度
		/// </summary>
		/// <param name="rotation">全局坐标角度</param>
		/// <param name="blockReferences">父级</param>
		/// <param name="current">排除最后一级</param>
		public static Rotation GetLocalRotation(double rotation, List<BlockReference> blockReferences, bool current = false)
		{
			// The parents' own rotations are added to the angle before it is quantized, skipping
			// the innermost parent when current is set.
			for (int i = blockReferences.Count - (current ? 2 : 1); i >= 0; i--)
			{
				rotation += blockReferences[i].Rotation;
			}

			return GetLocalRotation(rotation);
		}

		/// <summary>
		/// 从局部坐标计算全局坐标
		/// </summary>
		/// <param name="localPt">局部坐标</param>
		/// <param name="blockReferences">父级</param>
		/// <param name="current">排除最后一级</param>
		public static Point3D GetLocalPoint(Point3D localPt, List<BlockReference> blockReferences, bool current = false)
		{
			Point3D result = localPt;
			// Each parent maps the point one level outward, starting at the innermost parent, so
			// the result lies in the space of the outermost reference.
			for (int i = blockReferences.Count - (current ? 2 : 1); i >= 0; i--)
			{
				result = GetWCSFromLocal(result, blockReferences[i]);
			}
			return result;
		}

		public static bool InModelSpace()
		{
			// TileMode is true while the Model tab is active, so layouts read the layout
			// background colour instead.
			return Application.DocumentManager.MdiActiveDocument.Database.TileMode;
		}

		/// <summary>
		/// 判断有没有设置背景为全深色
		/// </summary>
		public static bool IsBackgroundNearBlack()
		{
			try
			{
				var preferences = (GcadPreferences)Application.Preferences;
				uint bkColorInt = 0;
				if (DwgHelper.InModelSpace())
				{
					bkColorInt = preferences.Display.GraphicsWinModelBackgrndColor;
				}
				else
				{
					bkColorInt = preferences.Display.GraphicsWinLayoutBackgrndColor;
				}
				// The colour value is split into bytes with the red byte highest. For example
				// 0x202020 gives r = 32, g = 32 and b = 32.
				uint r = bkColorInt / 256 / 256;
				uint g = (bkColorInt - r * 256 * 256) / 256;
				uint b = bkColorInt - (r * 256 * 256) - (g * 256);

				uint yuzhi = 128;

				// Each channel must be below the yuzhi threshold of 128. Mid-grey 0x808080
				// therefore counts as not near black.
				return (b < yuzhi && g < yuzhi && r < yuzhi);
			}
			catch (Exception ex)
			{
				Logger.Default.Error(ex);
				new ExceptionAnalyticsItem(ex, "").UploadAsync();
			}
			return false;
		}

		/// <summary>
		/// 画一个矩形
		///    Upper-Left  Upper-Right  Lower-Right  Lower-Left
		///       3              2         1           0
		/// </summary>
		public static Polyline GenerateRectangle(Point3d leftBottom, double xLength, double yLength, System.Drawing.Color color)
		{
			// Four placeholder vertices are added first, because the overload below only moves
			// existing vertices and needs at least four.
			var polyline = new Polyline(4);
			polyline.AddVertexAt(0, new Point2d(), 0.0, 0.0, 0.0);
			polyline.AddVertexAt(1, new Point2d(), 0.0, 0.0, 0.0);
			polyline.AddVertexAt(2, new Point2d(), 0.0, 0.0, 0.0);
			polyline.AddVertexAt(3, new Point2d(), 0.0, 0.0, 0.0);
			polyline.Color = Gssoft.Gscad.Colors.Color.FromColor(color);
			DwgHelper.GenerateRectangle(leftBottom, xLength, yLength, polyline);
			return polyline;
		}

		// 生成一个矩形，与上面的加新增的顶点不同的是，向提供的对象修改顶点---------------------------------
		public static void GenerateRectangle(Point3d leftBottom, double xLength, double yLength, Polyline polyline)
		{
			// Vertex order is lower-left, lower-right, upper-right, upper-left, which runs
			// counter-clockwise for positive lengths. For example (0,0), 100 and 50 gives (0,0),
			// (100,0), (100,50), (0,50).
			var upperLeft = new Point2d(leftBottom.X, leftBottom.Y + yLength);
			var rightBottom = new Point2d(leftBottom.X + xLength, leftBottom.Y);
			var rightUpper = new Point2d(leftBottom.X + xLength, leftBottom.Y + yLength);
			polyline.SetPointAt(0, new Point2d(leftBottom.X, leftBottom.Y));
			polyline.SetPointAt(1, rightBottom);
			polyline.SetPointAt(2, rightUpper);
			polyline.SetPointAt(3, upperLeft);
			// Closing the polyline adds the edge from upper-left back to lower-left without a
			// fifth vertex.
			polyline.Closed = true;
		}

		/// <summary>
		/// Starts at nesting level 0 with no clip parents, so spatial clips are ignored and no
		/// frame geometry is produced.
		/// </summary>
		public static Extents3d? ComputeExtent(BlockReference blockRef, Transaction tran, ref bool hasPolyline)
		{
			return ComputeExtent(blockRef, tran, 0, ref hasPolyline);
		}

		internal static bool IsFrameEntityVisible(Entity entity, Transaction tran, List<BlockReference> parents, Matrix3d? entityToLocal = null)
		{
			return IsFrameVisible(entity, null, tran, parents, entityToLocal);
		}

		private static bool IsFrameExtentVisible(Extents3d extent, Transaction tran, List<BlockReference> parents)
		{
			return IsFrameVisible(null, extent, tran, parents, null);
		}

		private static bool IsFrameVisible(Entity entity, Extents3d? original, Transaction tran, List<BlockReference> parents, Matrix3d? entityToLocal)
		{
			// An entity with no enclosing references cannot be clipped, so it counts as visible.
			if (parents == null || parents.Count == 0)
			{
				return true;
			}

			// entityToLocal brings extents that live outside the innermost definition, such as
			// attribute references, into that definition's coordinates.
			Matrix3d transform = entityToLocal ?? Matrix3d.Identity;
			// Parents run from innermost to outermost. After each one, its BlockTransform is
			// folded in, so the extents reach the next outer definition space before that parent's
			// clip is checked.
			for (int i = parents.Count - 1; i >= 0; i--)
			{
				BlockReference parent = parents[i];
				// A clip is stored in the reference's extension dictionary under ACAD_FILTER, then
				// SPATIAL. A reference without this chain, or with a disabled filter, does not
				// restrict visibility.
				if (!parent.ExtensionDictionary.IsNull)
				{
					var extDict = (DBDictionary)tran.GetObject(parent.ExtensionDictionary, OpenMode.ForRead);
					if (extDict.Contains("ACAD_FILTER"))
					{
						var filterDict = (DBDictionary)tran.GetObject(extDict.GetAt("ACAD_FILTER"), OpenMode.ForRead);
						if (filterDict.Contains("SPATIAL"))
						{
							var filter = tran.GetObject(filterDict.GetAt("SPATIAL"), OpenMode.ForRead) as SpatialFilter;
							if (filter != null && filter.Definition.Enabled)
							{
								// Extents are read lazily, only when some parent actually has an
								// enabled spatial clip. A candidate whose extents cannot be read
								// is treated as visible, as on the unclipped path.
								original = original ?? entity.TryGetExtent(tran);
								if (original == null)
								{
									return true;
								}
								Extents3d visible = original.Value;
								visible.TransformBy(transform);
								if (!IsVisibleInFrameClip(filter, visible))
								{
									return false;
								}
							}
						}
					}
				}

				// Composing on the left applies the inner transforms first, then this parent's
				// insertion transform.
				transform = parent.BlockTransform * transform;
			}
			return true;
		}

		private static bool IsVisibleInFrameClip(SpatialFilter filter, Extents3d bounds)
		{
			SpatialFilterDefinition definition = filter.Definition;

			// This transform maps clip-space coordinates into the block-definition coordinates
			// that the bounds use. Its inverse below carries the bounds into clip space, where Z
			// is the clip depth.
			Matrix3d transform = filter.OriginalInverseBlockTransform * filter.ClipSpaceToWorldCoordinateSystemTransform;
			Extents3d local = bounds;
			Matrix3d localToClip = transform.Inverse();
			local.TransformBy(localToClip);
			// Depth check with a 1e-7 tolerance. For example, FrontClip 10 and BackClip 5 keep Z
			// in [-5, 10]. A normal clip hides bounds lying wholly outside that range. An inverted
			// clip shows bounds that reach beyond either end.
			if (filter.Inverted)
			{
				if (local.MinPoint.Z < -definition.BackClip - 1e-7 ||
					local.MaxPoint.Z > definition.FrontClip + 1e-7)
				{
					return true;
				}
			}
			else if (local.MinPoint.Z > definition.FrontClip + 1e-7 ||
				local.MaxPoint.Z < -definition.BackClip - 1e-7)
			{
				return false;
			}

			// If the clip's depth axis is parallel to the local Z axis, the clip plane is parallel
			// to local XY. The test then runs in local space with the boundary transformed.
			// Otherwise it runs in clip space with the raw boundary.
			Vector3d worldZInLocal = Vector3d.ZAxis.TransformBy(transform);
			bool orthogonalToCamera = Math.Abs(worldZInLocal.X) <= 1e-7 * worldZInLocal.Length &&
				Math.Abs(worldZInLocal.Y) <= 1e-7 * worldZInLocal.Length;
			Extents3d currentPlane = orthogonalToCamera ? bounds : local;
			var clip = definition.GetPoints();
			// A two-point boundary is a rectangle given by opposite corners. It is expanded into
			// four corners in order: first, (second.X, first.Y), second, (first.X, second.Y).
			var polygon = new Point3D[clip.Count == 2 ? 4 : clip.Count];
			for (int i = 0; i < polygon.Length; ++i)
			{
				var point = clip.Count == 2
					? (i == 0 ? clip[0] : i == 1 ? new Point2d(clip[1].X, clip[0].Y) :
						i == 2 ? clip[1] : new Point2d(clip[0].X, clip[1].Y))
					: clip[i];
				var clipPoint = new Point3d(point.X, point.Y, 0);
				polygon[i] = (orthogonalToCamera ? clipPoint.TransformBy(transform) : clipPoint).ToYCTPoint();
			}

			var min = currentPlane.MinPoint.ToYCTPoint();
			var max = currentPlane.MaxPoint.ToYCTPoint();
			// A normal clip shows the bounds when they touch the boundary polygon. An inverted
			// clip shows them unless the polygon fully covers them.
			if (!filter.Inverted)
			{
				return ViewportTextClip.IntersectsRectangle(polygon, min, max);
			}

			// A zero-width or zero-height box, such as a flat line, is widened by 1e-7 on each
			// side before the containment test.
			if (max.X - min.X <= 1e-7)
			{
				min.X -= 1e-7;
				max.X += 1e-7;
			}
			if (max.Y - min.Y <= 1e-7)
			{
				min.Y -= 1e-7;
				max.Y += 1e-7;
			}

			return !ViewportTextClip.ContainsRectangle(polygon, min, max);
		}

		internal static Extents3d? ComputeFrameExtent(BlockReference blockRef, Transaction tran, int level, ref bool hasPolyline, List<BlockReference> parents, out FrameGeometry geometry)
		{
			// The reference is pushed before descending and popped in the finally block, so an
			// exception cannot leave it in the shared parent list.
			parents.Add(blockRef);
			try
			{
				return ComputeExtent(blockRef, tran, level, ref hasPolyline, parents, out geometry);
			}
			finally
			{
				parents.RemoveAt(parents.Count - 1);
			}
		}

		internal static Extents3d? ComputeExtent(BlockReference blockRef, Transaction tran, int level, ref bool hasPolyline)
		{
			FrameGeometry geometry;
			return ComputeExtent(blockRef, tran, level, ref hasPolyline, null, out geometry);
		}

		/// <summary>
		/// Keeps the largest-area rectangle found in this definition and returns it in the space
		/// that holds blockRef, or null if none is found. geometry is filled only when clipParents
		/// is not null.
		/// </summary>
		private static Extents3d? ComputeExtent(BlockReference blockRef, Transaction tran, int level, ref bool hasPolyline, List<BlockReference> clipParents, out FrameGeometry geometry)
		{
			geometry = null;
			double maxArea = 0;
			Extents3d? result = null;
			Extents3d temp = new Extents3d();

			double maxLineWidth = 0;					// 最长横边
			double maxLineHeight = 0;					// 最长竖边
			var lines = new Line3D[4];					// 收集四条边

			// Entities are opened even if erased or on locked layers. Erased polylines and lines
			// are filtered out below.
			using (var bTableRec = tran.GetObject(blockRef.BlockTableRecord, OpenMode.ForRead, true, true) as BlockTableRecord)
			{
				foreach (var id in bTableRec)
				{
					var dbObj = tran.GetObject(id, OpenMode.ForRead, true, true);
					var entity = dbObj as Entity;
					if (entity != null)
					{
						/* 
						 * blockDefRef有很多Entity是插立面图纸的，当图层关掉的时候IsVisible属性仍为true，故需要先判断图层是否隐藏
						 */
						using (var layerTableRec = (LayerTableRecord)tran.GetObject(entity.LayerId, OpenMode.ForRead))
						{
							// Off and frozen layers are skipped for every object type, nested
							// references included.
							if (layerTableRec.IsOff ||
								layerTableRec.IsFrozen)
							{
								continue;
							}
						}

						// Only polylines are checked against parent clips here. Lines are checked
						// later, as a whole rectangle, in the fallback.
						if (entity is Polyline)
						{
							if (!IsFrameEntityVisible(entity, tran, clipParents))
							{
								continue;
							}
						}
					}

					// polyline情况比较简单，直接计算length求最大值，认为最大边界区域应该是外层多段线
					// 把四个边算成Line，最后判断四个边是否是矩形的四个边
					if (dbObj is Polyline)
					{
						var pl = dbObj as Polyline;
						if (pl.Visible && !pl.IsErased)
						{
							// Walks the vertices and keeps up to four corners in a rotating slot
							// array. A vertex within 1 unit of the current corner is ignored. A
							// step along only one axis, within 1 unit, starts a new corner. A
							// diagonal step rejects the whole polyline.
							if (pl.NumberOfVertices >= 4)
							{
								bool valid = false;
								int index = 0;
								Point3d[] points = new Point3d[4] { Point3d.Origin, Point3d.Origin, Point3d.Origin, Point3d.Origin };
								points[0] = pl.GetPoint3dAt(0);
								Point3d tmpPt = Point3d.Origin;

								for (int i = 1; i < pl.NumberOfVertices; i++)
								{
									// 横竖相间
									tmpPt = pl.GetPoint3dAt(i);
									if (Math.Abs(tmpPt.X - points[index].X) < 1 && Math.Abs(tmpPt.Y - points[index].Y) < 1)
									{
										continue;
									}
									if (Math.Abs(tmpPt.X - points[index].X) < 1 || Math.Abs(tmpPt.Y - points[index].Y) < 1)
									{
										index++;
										// Past the fourth slot the index wraps to 0, so in a
										// longer polyline later corners overwrite earlier ones.
										if (index == points.Length)
										{
											index = 0;
										}
										points[index] = tmpPt;
										if (index == points.Length - 1)
										{
											valid = true;
										}
									}
									else
									{
										valid = false;
										break;
									}
								}

								// Example: (0,0), (100,0), (100,50), (0,50) fills all four slots.
								// Its box is (0,0)–(100,50) with area 5000, and it replaces the
								// result only if no earlier candidate was larger.
								if (valid)
								{
									Point3d minPt = new Point3d(
										Math.Min(Math.Min(Math.Min(points[0].X, points[1].X), points[2].X), points[3].X),
										Math.Min(Math.Min(Math.Min(points[0].Y, points[1].Y), points[2].Y), points[3].Y),
										Math.Min(Math.Min(Math.Min(points[0].Z, points[1].Z), points[2].Z), points[3].Z));
									Point3d maxPt = new Point3d(
										Math.Max(Math.Max(Math.Max(points[0].X, points[1].X), points[2].X), points[3].X),
										Math.Max(Math.Max(Math.Max(points[0].Y, points[1].Y), points[2].Y), points[3].Y),
										Math.Max(Math.Max(Math.Max(points[0].Z, points[1].Z), points[2].Z), points[3].Z));

									temp = new Extents3d(minPt, maxPt);

									double area = (temp.MaxPoint.X - temp.MinPoint.X) * (temp.MaxPoint.Y - temp.MinPoint.Y);

									// 记录面积（理想最大值）
									if (area > maxArea)
									{
										maxArea = area;
										result = temp;
										// 假定外部外参内部只有一个带宽的 Polyline
										geometry = clipParents == null ? null : FrameGeometryFromExtent(temp);
									}
								}
							}
							else if (clipParents != null && pl.NumberOfVertices == 2 && !pl.Closed && !pl.HasWidth && pl.GetBulgeAt(0) == 0)
							{
								// In clip mode, a straight open two-vertex polyline without width
								// is treated as a loose edge, the same as a Line.
								AccumulateFrameLine(pl.GetPoint3dAt(0), pl.GetPoint3dAt(1), lines, ref maxLineWidth, ref maxLineHeight);
							}
						}
					} // Line（复杂图纸中绘制的外框，有时不是由Polyline绘制的）-------------------------------------------
					else if (dbObj is Line)
					{
						// Lines are gathered as possible frame edges for the line-based rectangle
						// fallback after the loop.
						var ln = dbObj as Line;
						if (ln.Visible && !ln.IsErased)
						{
							AccumulateFrameLine(ln.StartPoint, ln.EndPoint, lines, ref maxLineWidth, ref maxLineHeight);
						}
					} // ---------------------------------------------------------------------------------------------
					else if (level >= 0 && level < 3 && dbObj is BlockReference)
					{
						var bRef = dbObj as BlockReference;
						if (bRef.Visible && !bRef.IsErased)
						{
							// 添加判断，避免单一嵌套导致循环
							FrameGeometry childGeometry = null;
							// Recursion runs while level is 0, 1 or 2, so references nested deeper
							// than three levels are ignored. The child result is already in this
							// definition's coordinates, so the areas compare directly.
							Extents3d? extent = clipParents == null
								? ComputeExtent(dbObj as BlockReference, tran, level + 1, ref hasPolyline)
								: ComputeFrameExtent(dbObj as BlockReference, tran, level + 1, ref hasPolyline, clipParents, out childGeometry);
							if (extent != null && extent.HasValue)
							{
								double area = (extent.Value.MaxPoint.X - extent.Value.MinPoint.X) *
									   (extent.Value.MaxPoint.Y - extent.Value.MinPoint.Y);
								if (area > maxArea)
								{
									maxArea = area;
									result = extent.Value;
									// 假定外部外参内部只有一个带宽的 Polyline
									geometry = childGeometry;
								}
							}
						}
					} // ------------------------------------------------------------------------------
				}
			}

			// 再用Line收集四个点判断，如果没有多段线但有零星的直接组成的四边形，用Line来判断
			// 按照规则，最外侧的线应该是最长的线段
			if (maxLineWidth > 0 && maxLineHeight > 0)
			{
				// The line fallback is tried only when there are both horizontal and vertical
				// edges, and only if no polyline rectangle exists or the longest lines span at
				// least its width and height.
				if (!result.HasValue || maxLineWidth >= Math.Abs(result.Value.MaxPoint.X - result.Value.MinPoint.X)
					  && maxLineHeight >= Math.Abs(result.Value.MaxPoint.Y - result.Value.MinPoint.Y))
				{
					// The slots hold the left edge (0, 1), the top edge (2, 3), the right edge (4,
					// 5) and the bottom edge (6, 7). Within each edge the points are ordered so
					// that consecutive points meet at a corner.
					Point3D[] points = new Point3D[8]
					{
				new Point3D(lines[0].Start.X,	Math.Min(lines[0].Start.Y,	lines[0].End.Y),	0),
				new Point3D(lines[0].Start.X,	Math.Max(lines[0].Start.Y,	lines[0].End.Y),	0),
				new Point3D(Math.Min(lines[1].Start.X,	lines[1].End.X),	lines[1].Start.Y,		0),
				new Point3D(Math.Max(lines[1].Start.X,	lines[1].End.X),	lines[1].Start.Y,		0),
				new Point3D(lines[2].Start.X,	Math.Max(lines[2].Start.Y,	lines[2].End.Y),	0),
				new Point3D(lines[2].Start.X,	Math.Min(lines[2].Start.Y,	lines[2].End.Y),	0),
				new Point3D(Math.Max(lines[3].Start.X,	lines[3].End.X),	lines[3].Start.Y,		0),
				new Point3D(Math.Min(lines[3].Start.X,	lines[3].End.X),	lines[3].Start.Y,		0),
					};

					// 判断是否是矩形
					if (points[2].X <= points[1].X + 1 && points[1].Y >= points[2].Y - 1
						&& points[3].X >= points[4].X - 1 && points[4].Y >= points[3].Y - 1
						&& points[6].X >= points[5].X - 1 && points[5].Y <= points[6].Y + 1
						&& points[7].X <= points[0].X + 1 && points[0].Y <= points[7].Y + 1)
					{
						// Each pair of neighbouring edges must meet within 1 unit. The box runs
						// from the left edge X and bottom Y to the right edge X and top Y.
						temp = new Extents3d(new Point3d(points[0].X, points[7].Y, 0),
							new Point3d(points[4].X, points[3].Y, 0));
						double area = (temp.MaxPoint.X - temp.MinPoint.X) *
							   (temp.MaxPoint.Y - temp.MinPoint.Y);
						// The assembled rectangle must beat every earlier candidate's area and
						// pass the parent clip check as one extent.
						if (area > maxArea && IsFrameExtentVisible(temp, tran, clipParents))
						{
							result = temp;
							geometry = clipParents == null ? null : FrameGeometryFromExtent(temp);
						}
					}
				}
			}

			if (result != null)
			{
				Extents3d tmp = result.Value;
				// BlockTransform carries the extents from definition coordinates into the space
				// that holds blockRef. This transformed box is an axis-aligned extent, not the
				// exact rotated frame.
				tmp.TransformBy(blockRef.BlockTransform);
				if (geometry != null)
				{
					// The frame's three defining points are transformed one by one, so rotation
					// and scale are kept exactly, unlike in the axis-aligned extents.
					geometry = new FrameGeometry(
						geometry.Origin.ToACPoint().TransformBy(blockRef.BlockTransform).ToYCTPoint(),
						geometry.PointAt(1d, 0d).ToACPoint().TransformBy(blockRef.BlockTransform).ToYCTPoint(),
						geometry.PointAt(0d, 1d).ToACPoint().TransformBy(blockRef.BlockTransform).ToYCTPoint());
				}
				return tmp;
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Tracks the outermost, longest edges on each side. Index 0 is left, 1 top, 2 right and 3
		/// bottom.
		/// </summary>
		private static void AccumulateFrameLine(Point3d start, Point3d end, Line3D[] lines, ref double maxLineWidth, ref double maxLineHeight)
		{
			// Only exactly horizontal or vertical segments count. There is no tolerance here,
			// unlike in the polyline walk.
			if (start.X != end.X && start.Y != end.Y)
			{
				return;
			}
			Line3D line = new Line3D() {Start = start.ToYCTPoint(), End = end.ToYCTPoint()};
			if (line.Start.X == line.End.X)
			{
				double len = Math.Abs(line.Start.Y - line.End.Y);
				maxLineHeight = maxLineHeight < len ? len : maxLineHeight;
				// The first vertical line seeds both the left and right slots with separate
				// copies, so later updates to one slot do not change the other.
				if (lines[0] == null)
				{
					lines[0] = new Line3D() {Start = line.Start, End = line.End};
					lines[2] = new Line3D() {Start = line.Start, End = line.End};
					return;
				}

				double nowLeftLen = Math.Abs(lines[0].Start.Y - lines[0].End.Y);
				double nowRigLen = Math.Abs(lines[2].Start.Y - lines[2].End.Y);
				// A line replaces the left edge only if it is at least as long and at or left of
				// the current left edge. A short line further out is therefore ignored.
				if (len >= nowLeftLen && line.Start.X <= lines[0].Start.X)
				{
					lines[0].Start = line.Start;
					lines[0].End = line.End;
				}
				if (len >= nowRigLen && line.Start.X >= lines[2].Start.X)
				{
					lines[2].Start = line.Start;
					lines[2].End = line.End;
					return;
				}
			}
			else if (line.Start.Y == line.End.Y)
			{
				double len = Math.Abs(line.Start.X - line.End.X);
				maxLineWidth = maxLineWidth < len ? len : maxLineWidth;
				if (lines[1] == null)
				{
					lines[1] = new Line3D() {Start = line.Start, End = line.End};
					lines[3] = new Line3D() {Start = line.Start, End = line.End};
					return;
				}

				double nowUpLen = Math.Abs(lines[1].Start.X - lines[1].End.X);
				double nowDownLen = Math.Abs(lines[3].Start.X - lines[3].End.X);
				// Top and bottom follow the same rule as the sides: the larger Y wins the top, and
				// the smaller Y wins the bottom.
				if (len >= nowUpLen && line.Start.Y >= lines[1].Start.Y)
				{
					lines[1].Start = line.Start;
					lines[1].End = line.End;
				}
				if (len >= nowDownLen && line.Start.Y <= lines[3].Start.Y)
				{
					lines[3].Start = line.Start;
					lines[3].End = line.End;
				}
			}
		}

		private static FrameGeometry FrameGeometryFromExtent(Extents3d extent)
		{
			Point3d min = extent.MinPoint;
			Point3d max = extent.MaxPoint;
			// The frame is axis-aligned at the minimum Z. For example (0,0)–(100,50) gives origin
			// (0,0,0), X point (100,0,0) and Y point (0,50,0).
			return new FrameGeometry(
				min.ToYCTPoint(),
				new Point3D(max.X, min.Y, min.Z),
				new Point3D(min.X, max.Y, min.Z));
		}

		/// <summary>
		/// A fresh path list starts each top-level call. clipParents is used as a stack and is left
		/// as it was passed in.
		/// </summary>
		internal static Extents3d? ComputeVisibleExtent(BlockReference blockRef, Transaction tran, ref bool hasHidden, List<BlockReference> clipParents)
		{
			return ComputeVisibleExtent(blockRef, tran, new List<ObjectId>(), ref hasHidden, clipParents);
		}

		private static Extents3d? ComputeVisibleExtent(BlockReference blockRef, Transaction tran, List<ObjectId> path, ref bool hasHidden, List<BlockReference> clipParents)
		{
			// The path holds the definitions on the current nesting chain. Meeting one again means
			// a cycle, which is cut and reported as hidden content.
			if (path.Contains(blockRef.BlockTableRecord))
			{
				hasHidden = true;
				return null;
			}

			// Both lists are popped in the finally block, so sibling references to the same
			// definition are still visited.
			path.Add(blockRef.BlockTableRecord);
			clipParents.Add(blockRef);
			try
			{
				Extents3d? merged = null;
				var bTableRec = tran.GetObject(blockRef.BlockTableRecord, OpenMode.ForRead) as BlockTableRecord;
				foreach (ObjectId id in bTableRec)
				{
					if (id.IsNull || id.IsErased)
					{
						continue;
					}

					var ee = tran.GetObject(id, OpenMode.ForRead) as Entity;
					if (ee == null)
					{
						continue;
					}
					var l = (LayerTableRecord)tran.GetObject(ee.LayerId, OpenMode.ForRead);
					var attDef = ee as AttributeDefinition;
					// Block references skip the direct clip test here. Their contents are tested
					// one level down, where this reference is already on the clip stack.
					if (!ee.Visible || l.IsOff || l.IsFrozen || (attDef != null && attDef.Invisible) ||
						(!(ee is BlockReference) && !IsFrameEntityVisible(ee, tran, clipParents)))
					{
						hasHidden = true;
						continue;
					}

					BlockReference bRef = ee as BlockReference;
					// Leaf entities use their own extents. Nested references recurse, and their
					// results come back already in this definition's coordinates.
					Extents3d? temp = bRef == null
						? ee.TryGetExtent(tran)
						: ComputeVisibleExtent(bRef, tran, path, ref hasHidden, clipParents);
					if (temp != null)
					{
						if (merged == null)
						{
							merged = temp;
						}
						else
						{
							Extents3d tmp = merged.Value;
							tmp.AddExtents(temp.Value);
							merged = tmp;
						}
					}
				}

				// The union is moved into the space that holds blockRef before the attributes are
				// added, because attribute references already live in that space.
				if (merged != null)
				{
					Extents3d value = merged.Value;
					value.TransformBy(blockRef.BlockTransform);
					merged = value;
				}

				// An attribute reference is hidden by its own flags, its layer, or a clip. For the
				// clip test it is first mapped back into definition space with the inverse
				// BlockTransform.
				foreach (ObjectId attId in blockRef.AttributeCollection)
				{
					if (attId.IsNull || attId.IsErased)
					{
						continue;
					}

					AttributeReference att = (AttributeReference)tran.GetObject(attId, OpenMode.ForRead);
					var attLayer = (LayerTableRecord)tran.GetObject(att.LayerId, OpenMode.ForRead);
					if (!att.Visible || att.Invisible || attLayer.IsOff || attLayer.IsFrozen
						|| !IsFrameEntityVisible(att, tran, clipParents,
							blockRef.BlockTransform.Inverse()))
					{
						hasHidden = true;
						continue;
					}

					Extents3d? temp = att.TryGetExtent(tran);
					if (temp != null)
					{
						if (merged == null)
						{
							merged = temp;
						}
						else
						{
							Extents3d tmp = merged.Value;
							tmp.AddExtents(temp.Value);
							merged = tmp;
						}
					}
				}

				return merged;
			}
			finally
			{
				// Returns null when no visible content with readable extents is found. hasHidden
				// stays set once any part is skipped.
				path.RemoveAt(path.Count - 1);
				clipParents.RemoveAt(clipParents.Count - 1);
			}
		}

		/// <summary>
		/// 计算polyline的Aabb
		/// </summary>
		public static Extents3d? ComputeExtent(Polyline pl, Transaction tran)
		{
			// Applies the corner walk from the block version to a single polyline and returns null
			// unless it forms a rectangle.
			double maxArea = 0;
			Extents3d? result = null;
			Extents3d temp = new Extents3d();
			double maxLineWidth = 0;                    // 最长横边
			double maxLineHeight = 0;                    // 最长竖边
			var lines = new Line3D[4];                    // 收集四条边

			if (pl.NumberOfVertices >= 4)
			{
				bool valid = false;
				int index = 0;
				Point3d[] points = new Point3d[4] { Point3d.Origin, Point3d.Origin, Point3d.Origin, Point3d.Origin };
				points[0] = pl.GetPoint3dAt(0);

				Point3d tmpPt = Point3d.Origin;
				for (int i = 1; i < pl.NumberOfVertices; i++)
				{
					// 横竖相间
					tmpPt = pl.GetPoint3dAt(i);
					if (Math.Abs(tmpPt.X - points[index].X) < 1 && Math.Abs(tmpPt.Y - points[index].Y) < 1)
					{
						continue;
					}
					if (Math.Abs(tmpPt.X - points[index].X) < 1 || Math.Abs(tmpPt.Y - points[index].Y) < 1)
					{
						index++;
						if (index == points.Length)
						{
							index = 0;
						}
						points[index] = tmpPt;
						if (index == points.Length - 1)
						{
							valid = true;
						}
					}
					else
					{
						valid = false;
						break;
					}
				}

				// A polyline with a diagonal step, or one that never reaches a fourth corner, is
				// rejected.
				if (!valid)
				{
					return null;
				}

				// 如果valid为真，说明这多段线是个矩形，其他情况抛衍生图
				valid = false;

				// 验证是否矩形只需判断其对角线对齐，横线在一起，纵线一起
				// 坐标对齐误差在1mm认为是对齐的
				if ((Math.Abs(points[0].X - points[1].X) < 2
					 && Math.Abs(points[1].Y - points[2].Y) < 2
					 && Math.Abs(points[2].X - points[3].X) < 2
					 && Math.Abs(points[3].Y - points[0].Y) < 2))
				{
					// The corners must also line up in pairs within 2 units. For (0,0), (100,0),
					// (100,50), (0,50) the second pattern matches, because the Y values are equal
					// across each horizontal edge and the X values across each vertical edge.
					valid = true;
				}
				else if ((Math.Abs(points[0].Y - points[1].Y) < 2
					 && Math.Abs(points[1].X - points[2].X) < 2
					 && Math.Abs(points[2].Y - points[3].Y) < 2
					 && Math.Abs(points[3].X - points[0].X) < 2))
				{
					valid = true;
				}

				if (!valid)
				{
					return null;
				}

				Point3d minPt = new Point3d(
					Math.Min(Math.Min(Math.Min(points[0].X, points[1].X), points[2].X), points[3].X),
					Math.Min(Math.Min(Math.Min(points[0].Y, points[1].Y), points[2].Y), points[3].Y),
					Math.Min(Math.Min(Math.Min(points[0].Z, points[1].Z), points[2].Z), points[3].Z));

				Point3d maxPt = new Point3d(
					Math.Max(Math.Max(Math.Max(points[0].X, points[1].X), points[2].X), points[3].X),
					Math.Max(Math.Max(Math.Max(points[0].Y, points[1].Y), points[2].Y), points[3].Y),
					Math.Max(Math.Max(Math.Max(points[0].Z, points[1].Z), points[2].Z), points[3].Z));

				// The box is converted to the core point type and flattened to Z = 0. Min and max
				// are taken again, so the corners stay ordered.
				Point3D tmp0 = minPt.ToYCTPoint();
				Point3D tmp1 = maxPt.ToYCTPoint();
				temp = new Extents3d(new Point3d(Math.Min(tmp0.X, tmp1.X), Math.Min(tmp0.Y, tmp1.Y), 0)
					, new Point3d(Math.Max(tmp0.X, tmp1.X), Math.Max(tmp0.Y, tmp1.Y), 0));

				double area = (temp.MaxPoint.X - temp.MinPoint.X) * (temp.MaxPoint.Y - temp.MinPoint.Y);

				// 记录面积（理想最大值）
				if (area > maxArea)
				{
					maxArea = area;
					result = temp;
				}

				// 功能函数，再用Line收集四个点判断，如果没有多段线但有零星的直接组成的四边形，用Line来判断
				//--------------------------------------
				//  按照规则，最外侧的线应该是最长的线段
				if (maxLineWidth > 0 && maxLineHeight > 0)
				{
					if (!result.HasValue || maxLineWidth >= Math.Abs(result.Value.MaxPoint.X - result.Value.MinPoint.X)
						  && maxLineHeight >= Math.Abs(result.Value.MaxPoint.Y - result.Value.MinPoint.Y))
					{
						Point3D[] points2 = new Point3D[8]
						{
					new Point3D(lines[0].Start.X,Math.Min(lines[0].Start.Y, lines[0].End.Y),0),
					new Point3D(lines[0].Start.X,Math.Max(lines[0].Start.Y, lines[0].End.Y),0),
					new Point3D(Math.Min(lines[1].Start.X, lines[1].End.X),lines[1].Start.Y,0),
					new Point3D(Math.Max(lines[1].Start.X, lines[1].End.X),lines[1].Start.Y,0),
					new Point3D(lines[2].Start.X,Math.Max(lines[2].Start.Y, lines[2].End.Y),0),
					new Point3D(lines[2].Start.X,Math.Min(lines[2].Start.Y, lines[2].End.Y),0),
					new Point3D(Math.Max(lines[3].Start.X, lines[3].End.X),lines[3].Start.Y,0),
					new Point3D(Math.Min(lines[3].Start.X, lines[3].End.X),lines[3].Start.Y,0),
						};

						// 判断是否是矩形
						if (points2[2].X <= points2[1].X + 1 && points2[1].Y >= points2[2].Y - 1
							&& points2[3].X >= points2[4].X - 1 && points2[4].Y >= points2[3].Y - 1
							&& points2[6].X >= points2[5].X - 1 && points2[5].Y <= points2[6].Y + 1
							&& points2[7].X <= points2[0].X + 1 && points2[0].Y <= points2[7].Y + 1)
						{
							temp = new Extents3d(new Point3d(points2[0].X, points2[7].Y, 0), new Point3d(points2[4].X, points2[3].Y, 0));
							double area2 = (temp.MaxPoint.X - temp.MinPoint.X) * (temp.MaxPoint.Y - temp.MinPoint.Y);
							if (area2 > maxArea)
							{
								result = temp;
							}
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// 把局部坐标变为世界坐标
		/// </summary>
		public static Point3D GetWCSFromLocal(Point3D localPt, BlockReference blockRef)
		{
			// Maps a local point with scale and a quarter-turn rotation, without a full matrix.
			Scale3d scale = blockRef.ScaleFactors;
			Point3D pos = blockRef.Position.ToYCTPoint();
			// The default offset is the insertion point multiplied by the scale factors. A nonzero
			// translation in the compound object transform replaces it.
			Point3D offset = new Point3D(pos.X * scale.X, pos.Y * scale.Y, pos.Z * scale.Z);
			Rotation rotation = blockRef.GetYCTRotation();
			Matrix3d compoundTransform = blockRef.CompoundObjectTransform;
			Vector3d moveOffset = compoundTransform != default(Matrix3d) ? compoundTransform.Translation : default(Vector3d);
			if (moveOffset != default(Vector3d))
			{
				offset = new Point3D(moveOffset.X, moveOffset.Y, moveOffset.Z);
			}

			// Scaling comes before rotation. For example local (10,5,0), scale 1, offset
			// (100,200,0) and R90 give (95,210).
			Point3D localRotate = new Point3D(localPt.X * scale.X, localPt.Y * scale.Y, localPt.Z * scale.Z);
			Point3D result = localRotate + offset;
			// R90 maps (x,y) to (-y,x), R270 to (y,-x) and R180 to (-x,-y). Any other rotation
			// adds the offset without turning.
			if (rotation == Rotation.R90)
			{
				result = new Point3D(offset.X - localRotate.Y,
					offset.Y + localRotate.X,
					 localRotate.Z);
			}
			else if (rotation == Rotation.R270)
			{
				result = new Point3D(offset.X + localRotate.Y,
					offset.Y - localRotate.X,
					localRotate.Z);
			}
			else if (rotation == Rotation.R180)
			{
				result = new Point3D(offset.X - localRotate.X,
					offset.Y - localRotate.Y,
					localRotate.Z);
			}
			return result;
		}
	}
}
