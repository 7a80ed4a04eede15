/*
 * Extracts the visible text and bounding box of a drawing object. It handles a native entity whose
 * DXF class name is IAEC_MTEXT, and objects whose COM wrapper reports class IComLineText,
 * IComMutiText or IComText. The public TryGetText overloads wrap TryGetTextInternal, which picks a
 * path by the object's kind and checks visibility. It then either reads a text property through
 * dynamic COM calls or explodes the entity and joins the pieces via TryGetMutiText. Failures are
 * logged and reported through ExceptionAnalyticsItem, and they yield false with empty text and
 * origin points.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using Gssoft.Gscad.DatabaseServices;
using Gssoft.Gscad.Geometry;
using Welnolia.Tormetro.Core.Analytics;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.DotNetPart;

namespace Welnolia.Tormetro.Operation
{
	internal class TCHHelper
	{
        /// <summary>
        /// Base wrapper around a COM object. Its property descriptors are fetched once in the
        /// constructor and reused by GetValue for every read.
        /// </summary>
        public abstract class TchComTextBase
        {
            private object _acadObject;

            private PropertyDescriptorCollection _properties;

            public bool Visible
            {
                get
                {
                    return GetValue<bool>("Visible");
                }
            }

            public TchComTextBase(object acadObject)
            {
                _acadObject = acadObject;
                // TypeDescriptor.GetProperties on a COM object returns descriptors for its
                // dispatch properties, so properties can then be read by name.
                _properties = TypeDescriptor.GetProperties(_acadObject);
            }

            public void GetBoundingBox(out object minPoint, out object maxPoint)
            {
                object[] array = new object[2];
                // Marks both arguments as by-reference so the late-bound call can write the two
                // corner points back into array, where they are read afterwards.
                ParameterModifier[] parameterModifier = new ParameterModifier[1] { new ParameterModifier(2) };
                parameterModifier[0][0] = true;
                parameterModifier[0][1] = true;
                _acadObject.GetType().InvokeMember("GetBoundingBox", BindingFlags.InvokeMethod, null, _acadObject, array, parameterModifier, null, null);
                minPoint = array[0];
                maxPoint = array[1];
            }

            protected TValue GetValue<TValue>(string propertyName)
            {
                // The collection indexer returns null for an unknown name, so a missing property
                // throws NullReferenceException here, and a value of another type throws
                // InvalidCastException.
                return (TValue)_properties[propertyName].GetValue(_acadObject);
            }
        }

        public class ComLineText : TchComTextBase
        {
            public string Text
            {
                get
                {
                    return GetValue<string>("Text");
                }
            }

            public ComLineText(object acadObject)
                : base(acadObject)
            {
            }
        }

        public class ComMutiText : TchComTextBase
        {
            public ComMutiText(object acadObject)
                : base(acadObject)
            {
            }
        }

        /// <summary>
        /// Gives the same result as the five-argument overload but does not report whether a
        /// COMException occurred.
        /// </summary>
        public static bool TryGetText(DBObject dBObject, out string text, out Point3d min, out Point3d max)
        {
            // The out values are preset before the try so that they hold defined defaults when the
            // catch path returns false.
            text = string.Empty;
            min = Point3d.Origin;
            max = Point3d.Origin;
            bool comException = false;
            try
            {
                return TryGetText(dBObject, out text, out min, out max, out comException);
            }
            catch (Exception ex)
            {
                Logger.Default.Error("尝试获取对象文本失败", ex);
                new ExceptionAnalyticsItem(ex, "", false).UploadAsync();
                return false;
            }
        }

        /// <summary>
        /// Returns true only when text was found. comException becomes true when a COMException was
        /// raised while reading, so callers can tell COM failures from other misses.
        /// </summary>
        public static bool TryGetText(DBObject dBObject, out string text, out Point3d min, out Point3d max, out bool comException)
        {
            text = string.Empty;
            min = Point3d.Origin;
            max = Point3d.Origin;
            comException = false;
            try
            {
                return TryGetTextInternal(dBObject, out text, out min, out max, out comException);
            }
            catch (Exception ex)
            {
                Logger.Default.Error("尝试获取对象文本失败", ex);
                new ExceptionAnalyticsItem(ex, "", false).UploadAsync();
                return false;
            }
        }

        /// <summary>
        /// Checks the object in a fixed order: null, then native IAEC_MTEXT entity, then the COM
        /// class name. Anything matching none of these returns false with empty text and origin
        /// points.
        /// </summary>
        private static bool TryGetTextInternal(DBObject dBObject, out string text, out Point3d min, out Point3d max, out bool comException)
        {
            text = string.Empty;
            min = Point3d.Origin;
            max = Point3d.Origin;
            comException = false;
            try
            {
                if (dBObject == null)
                {
                    return false;
                }

                // The native check runs before AcadObject is read, so these entities take the
                // managed extents path.
                if (IsNativeMutiText(dBObject))
                {
                    Entity entity = (Entity)dBObject;
                    if (!entity.Visible)
                    {
                        return false;
                    }

                    Extents3d geometricExtents = entity.GeometricExtents;
                    min = geometricExtents.MinPoint;
                    max = geometricExtents.MaxPoint;
                    return TryGetMutiText(entity, out text);
                }

                object acadObject = dBObject.AcadObject;
                if (acadObject == null)
                {
                    return false;
                }

                // The class-name match ignores case; a name outside the three handled ones falls
                // through to return false.
                string value = TypeDescriptor.GetClassName(acadObject);
                if (value.Equals("IComLineText", StringComparison.OrdinalIgnoreCase))
                {
                    dynamic obj = acadObject;
                    if (!obj.Visible)
                    {
                        return false;
                    }

                    // The corners come back as variant arrays, cast to double[] and read as x, y,
                    // z. For example, min {0,0,0} and max {10,5,0} become Point3d(0,0,0) and
                    // Point3d(10,5,0).
                    obj.GetBoundingBox(out object minPoint, out object maxPoint);
                    double[] minCoords = (double[])minPoint;
                    double[] maxCoords = (double[])maxPoint;
                    min = new Point3d(minCoords[0], minCoords[1], minCoords[2]);
                    max = new Point3d(maxCoords[0], maxCoords[1], maxCoords[2]);
                    text = obj.Text;
                    return true;
                }

                if (value.Equals("IComMutiText", StringComparison.OrdinalIgnoreCase))
                {
                    dynamic obj = acadObject;
                    if (!obj.Visible)
                    {
                        return false;
                    }

                    obj.GetBoundingBox(out object minPoint, out object maxPoint);
                    double[] minCoords = (double[])minPoint;
                    double[] maxCoords = (double[])maxPoint;
                    min = new Point3d(minCoords[0], minCoords[1], minCoords[2]);
                    max = new Point3d(maxCoords[0], maxCoords[1], maxCoords[2]);
                    // Bounds come from COM, but text comes from exploding the managed entity. The
                    // as cast yields null for a non-entity, which TryGetMutiText turns into false.
                    return TryGetMutiText(dBObject as Entity, out text);
                }

                if (value.Equals("IComText", StringComparison.OrdinalIgnoreCase))
                {
                    dynamic obj = acadObject;
                    if (!obj.Visible)
                    {
                        return false;
                    }

                    obj.GetBoundingBox(out object minPoint, out object maxPoint);
                    double[] minCoords = (double[])minPoint;
                    double[] maxCoords = (double[])maxPoint;
                    min = new Point3d(minCoords[0], minCoords[1], minCoords[2]);
                    max = new Point3d(maxCoords[0], maxCoords[1], maxCoords[2]);
                    // This kind exposes its string as Content rather than Text.
                    text = obj.Content;
                    return true;
                }
            }
            catch (COMException comEx)
            {
                comException = true;
                Logger.Default.Error("尝试获取对象文本失败", comEx);
                new ExceptionAnalyticsItem(comEx, "", false).UploadAsync();
            }
            catch (Exception ex)
            {
                Logger.Default.Error("尝试获取对象文本失败", ex);
                new ExceptionAnalyticsItem(ex, "", false).UploadAsync();
            }

            return false;
        }

        /// <summary>
        /// Returns false for non-entities and ProxyEntity instances; otherwise it compares the
        /// runtime class DXF name with IAEC_MTEXT, ignoring case.
        /// </summary>
        internal static bool IsNativeMutiText(DBObject value)
        {
            if (value is not Entity entity || entity is ProxyEntity)
            {
                return false;
            }

            return string.Equals(entity.GetRXClass().DxfName, "IAEC_MTEXT", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Explodes the entity and joins the pieces in collection order: DBText contributes
        /// TextString and MText its GetText result. For example, pieces DBText "AB" and MText "CD"
        /// give "ABCD".
        /// </summary>
        private static bool TryGetMutiText(Entity entity, out string text, bool expandNativeLine = true)
        {
            text = string.Empty;
            if (entity == null)
            {
                return false;
            }

            using DBObjectCollection dBObjectCollection = new DBObjectCollection();
            try
            {
                entity.Explode(dBObjectCollection);
                StringBuilder stringBuilder = new StringBuilder();
                foreach (DBObject item in dBObjectCollection)
                {
                    DBText dBText = item as DBText;
                    MText mText = item as MText;
                    if (dBText != null)
                    {
                        stringBuilder.Append(dBText.TextString);
                        continue;
                    }

                    if (mText != null)
                    {
                        stringBuilder.Append(mText.GetText());
                        continue;
                    }

                    if (expandNativeLine && item is Entity && string.Equals(item.GetRXClass().DxfName, "IAEC_TEXT", StringComparison.OrdinalIgnoreCase))
                    {
                        // An IAEC_TEXT piece is exploded once more with expandNativeLine false. An
                        // IAEC_TEXT found at that second level is therefore treated as an
                        // unsupported piece and fails.
                        if (!TryGetMutiText((Entity)item, out var lineText, false))
                        {
                            return false;
                        }

                        stringBuilder.Append(lineText);
                        continue;
                    }

                    // Any piece that is neither text type nor an expandable IAEC_TEXT rejects the
                    // whole entity instead of returning partial text.
                    return false;
                }

                text = stringBuilder.ToString();
                // An empty join returns false, while whitespace-only text counts as success.
                return !string.IsNullOrEmpty(text);
            }
            finally
            {
                // The exploded objects are created by Explode here, and each is disposed even on
                // an early return; the collection itself is disposed by the using declaration.
                foreach (DBObject item in dBObjectCollection)
                {
                    item.Dispose();
                }
            }
        }
    }
}
