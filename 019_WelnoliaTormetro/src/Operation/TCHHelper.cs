/*
 * Reads the displayed string and bounding corners of CAD text entities whose runtime class is
 * IAEC_MTEXT, or whose COM class name is IComLineText, IComMutiText or IComText. The public
 * TryGetText overloads call TryGetTextInternal, which takes a native path for non-proxy IAEC_MTEXT
 * entities and otherwise makes late-bound dynamic calls chosen by that COM class name.
 * TryGetMutiText builds multi-line text by exploding the entity and joining the pieces, going one
 * level into nested IAEC_TEXT pieces. Failures are logged and uploaded as analytics items, and the
 * method returns false. The nested wrapper classes reach a COM object through TypeDescriptor
 * properties and reflection calls.
 */
using Newtonsoft.Json;
using System;
using GrxCAD.EditorInput;
using GrxCAD.Windows;
using GrxCAD.ApplicationServices;
using GrxCAD.DatabaseServices;
using GrxCAD.Geometry;
using GrxCAD.Runtime;
using Welnolia.Tormetro.Core;
using Welnolia.Tormetro.Core.Common;
using System.Reflection;
using System.Text;
using Welnolia.Tormetro.Core.Analytics;
using GrxCAD.Colors;
using System.ComponentModel;

namespace Welnolia.Tormetro.Operation
{
    /// <summary>
    /// CAD天正文字相关的操作
    /// </summary>
    class TCHHelper
    {
        /// <summary>
        /// Calls the five-argument overload and drops its COM-error flag; any exception that
        /// escapes is logged, uploaded and turned into false.
        /// </summary>
        public static bool TryGetText(DBObject dBObject, out string text, out Point3d min, out Point3d max)
        {
            // The out values are set before the try because C# needs them assigned on every path,
            // including the catch.
            text = string.Empty;
            min = Point3d.Origin;
            max = Point3d.Origin;

            try
            {
                return TryGetText(dBObject, out text, out min, out max, out _);
            }
            catch (Exception ex)
            {
                Logger.Default.Error("尝试获取对象文本失败", ex);

                var item = new Welnolia.Tormetro.Core.Analytics.ExceptionAnalyticsItem(ex, string.Empty).UploadAsync();
            }

            return false;
        }

        /// <summary>
        /// Same result as the shorter overload, but comException reports whether the internal code
        /// caught a COMException, so a caller can tell a COM failure apart from an object that
        /// simply is not text.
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

                var item = new Welnolia.Tormetro.Core.Analytics.ExceptionAnalyticsItem(ex, string.Empty).UploadAsync();
            }

            return false;
        }

        /// <summary>
        /// A null object, a hidden entity, an unknown COM class name or a caught exception all give
        /// false.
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

                // Native multi-line text is checked first because it is read through the managed
                // entity and needs no COM object.
                if (IsNativeMutiText(dBObject))
                {
                    var line = (Entity)dBObject;
                    // Hidden text gives false, so invisible labels are never reported.
                    if (!line.Visible)
                    {
                        return false;
                    }

                    var bounds = line.GeometricExtents;
                    min = bounds.MinPoint;
                    max = bounds.MaxPoint;
                    return TryGetMutiText(line, out text);
                }

                // Non-native objects go through their COM wrapper; without one there is nothing to
                // ask.
                var acadObject = dBObject.AcadObject;
                if (acadObject == null)
                {
                    return false;
                }

                // The COM class name picks the branch, compared case-insensitively, so an object
                // with any other name falls through to false.
                var type = System.ComponentModel.TypeDescriptor.GetClassName(acadObject);
                if (type.Equals("IComLineText", StringComparison.OrdinalIgnoreCase))
                {
                    // The calls are bound at run time; a missing member throws, and the general
                    // catch below turns that into false.
                    dynamic comObject = acadObject;
                    if (!comObject.Visible)
                    {
                        return false;
                    }

                    // The COM call hands back each corner as an array of three doubles (x, y, z),
                    // which is copied into a Point3d.
                    comObject.GetBoundingBox(out object p1, out object p2);
                    var pp1 = (double[])p1;
                    var pp2 = (double[])p2;
                    min = new Point3d(pp1[0], pp1[1], pp1[2]);
                    max = new Point3d(pp2[0], pp2[1], pp2[2]);
                    text = comObject.Text;
                    return true;
                }
                else if (type.Equals("IComMutiText", StringComparison.OrdinalIgnoreCase))
                {
                    dynamic comObject = acadObject;
                    if (!comObject.Visible)
                    {
                        return false;
                    }

                    comObject.GetBoundingBox(out object p1, out object p2);
                    var pp1 = (double[])p1;
                    var pp2 = (double[])p2;
                    min = new Point3d(pp1[0], pp1[1], pp1[2]);
                    max = new Point3d(pp2[0], pp2[1], pp2[2]);
                    // For COM multi-line text, only the bounds come from COM; the string comes
                    // from exploding the entity, and a non-Entity becomes null, which
                    // TryGetMutiText rejects.
                    return TryGetMutiText(dBObject as Entity, out text);
                }
                else if (type.Equals("IComText", StringComparison.OrdinalIgnoreCase))
                {
                    dynamic comObject = acadObject;
                    if (!comObject.Visible)
                    {
                        return false;
                    }

                    comObject.GetBoundingBox(out object p1, out object p2);
                    var pp1 = (double[])p1;
                    var pp2 = (double[])p2;
                    min = new Point3d(pp1[0], pp1[1], pp1[2]);
                    max = new Point3d(pp2[0], pp2[1], pp2[2]);
                    // This class exposes its string as Content, not Text.
                    text = comObject.Content;
                    return true;
                }
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                // min and max may already hold values read before the failure, while text may
                // still be empty.
                comException = true;
                Logger.Default.Error("尝试获取对象文本失败", ex);
                var item = new Welnolia.Tormetro.Core.Analytics.ExceptionAnalyticsItem(ex, string.Empty).UploadAsync();
            }
            catch (Exception ex)
            {
                Logger.Default.Error("尝试获取对象文本失败", ex);

                var item = new Welnolia.Tormetro.Core.Analytics.ExceptionAnalyticsItem(ex, string.Empty).UploadAsync();
            }

            return false;
        }

        /// <summary>
        /// True only for an Entity that is not a ProxyEntity and whose runtime class has the DXF
        /// name IAEC_MTEXT.
        /// </summary>
        internal static bool IsNativeMutiText(DBObject value)
        {
            var entity = value as Entity;
            return entity != null &&
                   entity is not ProxyEntity &&
                   string.Equals(entity.GetRXClass().DxfName, "IAEC_MTEXT", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Explodes the entity and joins, in explode order, DBText strings, MText text and the text
        /// of nested IAEC_TEXT pieces; recursion runs with expandNativeLine false, so a deeper
        /// IAEC_TEXT piece fails the call, as does any other piece type.
        /// </summary>
        private static bool TryGetMutiText(Entity entity, out string text, bool expandNativeLine = true)
        {
            text = string.Empty;
            if (entity == null)
            {
                return false;
            }

            // Explode creates new objects that this method owns, so the finally block disposes
            // each one as well as the collection.
            using var objects = new DBObjectCollection();
            try
            {
                entity.Explode(objects);
                var sb = new StringBuilder();
                foreach (DBObject obj in objects)
                {
                    if (obj is DBText dbText)
                    {
                        sb.Append(dbText.TextString);
                    }
                    else if (obj is MText mText)
                    {
                        sb.Append(mText.GetText());
                    }
                    else if (expandNativeLine && obj is Entity nestedEntity &&
                             string.Equals(nestedEntity.GetRXClass().DxfName, "IAEC_TEXT", StringComparison.OrdinalIgnoreCase) &&
                             TryGetMutiText(nestedEntity, out var nestedText, false))
                    {
                        sb.Append(nestedText);
                    }
                    else
                    {
                        // Returning here still runs the finally block, so the pieces made so far
                        // are disposed.
                        return false;
                    }
                }

                text = sb.ToString();
                // Pieces "AB" and "C" give "ABC" and true; an entity that explodes into no pieces
                // gives "" and false.
                return !string.IsNullOrEmpty(text);
            }
            finally
            {
                foreach (DBObject obj in objects)
                {
                    obj.Dispose();
                }
            }
        }

        /// <summary>
        /// Caches the COM object's property descriptors once in the constructor; GetValue reads
        /// them by name.
        /// </summary>
        public abstract class TchComTextBase
        {
            private object _acadObject;
            private PropertyDescriptorCollection _properties;


            public bool Visible => GetValue<bool>(nameof(Visible));

            public TchComTextBase(object acadObject)
            {
                _acadObject = acadObject;
                _properties = TypeDescriptor.GetProperties(_acadObject);
            }

            /// <summary>
            /// Calls the COM GetBoundingBox method by name through reflection and returns its two
            /// results as untyped objects.
            /// </summary>
            public void GetBoundingBox(out object minPoint, out object maxPoint)
            {
                var parameters = new object[2];
                var param = new System.Reflection.ParameterModifier[] { new System.Reflection.ParameterModifier(2) };
                // Both arguments are marked by-reference so the values written by the COM call are
                // copied back into the parameters array.
                param[0][0] = true;
                param[0][1] = true;
                _acadObject.GetType().InvokeMember(nameof(GetBoundingBox), System.Reflection.BindingFlags.InvokeMethod, null, _acadObject, parameters, param, null, null);
                minPoint = parameters[0];
                maxPoint = parameters[1];
            }

            protected TValue GetValue<TValue>(string propertyName)
            {
                // A property name that is not found gives a null descriptor and throws; a value of
                // another type throws InvalidCastException.
                return (TValue)_properties[propertyName].GetValue(_acadObject)!;
            }
        }

        public class ComLineText : TchComTextBase
        {
            public ComLineText(object acadObject) : base(acadObject)
            {
            }

            public string Text => GetValue<string>(nameof(Text));
        }

        /// <summary>
        /// Adds no members of its own; callers get only Visible and GetBoundingBox.
        /// </summary>
        public class ComMutiText : TchComTextBase
        {
            public ComMutiText(object acadObject) : base(acadObject)
            {
            }
        }
    }
}
