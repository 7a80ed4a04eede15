/*
 * Reads the text and 3D bounding box of TCH text objects from a drawing object. Native multi-line
 * text, recognised by the DXF name TCH_MTEXT, is handled directly: its extents come from
 * GeometricExtents and its text from exploding it into DBText and MText pieces. Any other object
 * is handled through its COM object, whose class name selects single-line text (read from its Text
 * property) or multi-line text (exploded like the native kind). The public overloads wrap the
 * internal method, log and upload any error and return false; the five-argument one also reports
 * whether a COM exception occurred. The nested classes wrap a COM object through TypeDescriptor
 * and reflection.
 */
using Welnolia.Tormetro.Core.Analytics;
using Welnolia.Tormetro.Core.Common;
using System;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using EvnoTec.ZaldeLix.DatabaseServices;
using EvnoTec.ZaldeLix.Geometry;

namespace Welnolia.Tormetro.Operation
{
    /// <summary>
    /// 天正（TCH）对象文本获取助手
    /// </summary>
    internal class TCHHelper
    {
        /// <summary>
        /// 传入一个Entity对象来获取文本
        /// </summary>
        /// <param name="dBObject"></param>
        /// <param name="text"></param>
        /// <param name="min"></param>
        /// <param name="max"></param>
        /// <returns></returns>
        public static bool TryGetText(DBObject dBObject, out string text, out Point3d min, out Point3d max)
        {
            // The outputs are assigned before the try, so callers get empty text and origin points
            // whenever false is returned.
            text = string.Empty;
            min = Point3d.Origin;
            max = Point3d.Origin;
            try
            {
                // Discards the COM-exception flag that the other overload exposes.
                return TryGetText(dBObject, out text, out min, out max, out _);
            }
            catch (Exception ex)
            {
                Logger.Default.Error("尝试获取对象文本失败", ex);
                new ExceptionAnalyticsItem(ex).UploadAsync();
                return false;
            }
        }

        /// <summary>
        /// 尝试获取对象文本——既支持天正原生多行文本对象，也支持天正COM文本对象
        /// </summary>
        /// <param name="dBObject"></param>
        /// <param name="text"></param>
        /// <param name="comException"></param>
        /// <returns></returns>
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
                new ExceptionAnalyticsItem(ex).UploadAsync();
                return false;
            }
        }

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

                Entity entity = dBObject as Entity;
                // entity is null when the object is not an Entity, and IsNativeMutiText then
                // returns false, so such objects go down the COM path.
                if (IsNativeMutiText(entity))
                {
                    // A hidden object returns false with its points still at the origin.
                    if (!entity.Visible)
                    {
                        return false;
                    }

                    Extents3d extents3d = entity.GeometricExtents;
                    min = extents3d.MinPoint;
                    max = extents3d.MaxPoint;
                    return TryGetMutiText(entity, out text);
                }

                object acadObject = dBObject.AcadObject;
                if (acadObject == null)
                {
                    return false;
                }

                // net3.5做不到Is返回类型，不要使用GetType().Is()扩展方法!
                string className = TypeDescriptor.GetClassName(acadObject);
                // The comparison ignores case; a class name matching neither branch falls through
                // to return false.
                if (className.Equals("IComLineText", StringComparison.OrdinalIgnoreCase))
                {
                    dynamic comText = acadObject;
                    if (!comText.Visible)
                    {
                        return false;
                    }

                    object objMin, objMax;
                    comText.GetBoundingBox(out objMin, out objMax);
                    // dynamic 使用 double[] 可能会报错，要用object接收

                    double[] minPoint = (double[])objMin;
                    double[] maxPoint = (double[])objMax;
                    min = new Point3d(minPoint[0], minPoint[1], minPoint[2]);
                    max = new Point3d(maxPoint[0], maxPoint[1], maxPoint[2]);
                    // Returns true even when the text is empty, unlike the multi-line branch,
                    // which rejects empty text.
                    text = comText.Text;
                    return true;
                }
                else if (className.Equals("IComMutiText", StringComparison.OrdinalIgnoreCase))
                {
                    dynamic comText = acadObject;
                    if (!comText.Visible)
                    {
                        return false;
                    }

                    object objMin, objMax;
                    comText.GetBoundingBox(out objMin, out objMax);
                    // dynamic 使用 double[] 可能会报错，要用object接收
                    double[] minPoint = (double[])objMin;
                    double[] maxPoint = (double[])objMax;

                    min = new Point3d(minPoint[0], minPoint[1], minPoint[2]);
                    max = new Point3d(maxPoint[0], maxPoint[1], maxPoint[2]);

                    // When dBObject is not an Entity this passes null, and TryGetMutiText returns
                    // false.
                    return TryGetMutiText((dBObject as Entity), out text);
                }
            }
            catch (COMException ex)
            {
                // Lets callers of the five-argument overload tell a COM failure apart from other
                // failures; either way the method returns false.
                comException = true;
                Logger.Default.Error("尝试获取对象文本失败", ex);
                new ExceptionAnalyticsItem(ex).UploadAsync();
            }
            catch (Exception ex)
            {
                Logger.Default.Error("尝试获取对象文本失败", ex);
                new ExceptionAnalyticsItem(ex).UploadAsync();
            }

            return false;
        }

        internal static bool IsNativeMutiText(DBObject value)
        {
            Entity entity = value as Entity;
            // Proxy entities are excluded even when their DXF name matches.
            return (entity != null) && (!(entity is ProxyEntity)) && string.Equals(entity.GetRXClass().DxfName, "TCH_MTEXT", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Joins the pieces without separators, for example pieces "AB" and "CD" give "ABCD". A
        /// piece that is neither DBText nor MText makes the whole call return false, as does an
        /// empty result.
        /// </summary>
        private static bool TryGetMutiText(Entity entity, out string text)
        {
            text = string.Empty;
            if (entity == null) return false;

            using (DBObjectCollection dbObjectCollection = new DBObjectCollection())
            {
                try
                {
                    entity.Explode(dbObjectCollection);
                    StringBuilder stringBuilder = new StringBuilder();
                    foreach (DBObject dbObject in dbObjectCollection)
                    {
                        var dbText = dbObject as DBText;
                        var mtext = dbObject as MText;
                        if (dbText != null)
                        {
                            stringBuilder.Append(dbText.TextString);
                        }
                        else if (mtext != null)
                        {
                            stringBuilder.Append(mtext.GetText());
                        }
                        else
                        {
                            return false;
                        }
                    }
                    text = stringBuilder.ToString();
                    return !string.IsNullOrEmpty(text);
                }
                finally
                {
                    // Every exploded piece is disposed here, including after the early return
                    // false inside the loop.
                    foreach (DBObject dbObject in dbObjectCollection)
                    {
                        dbObject.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// 定义动态填充文本类,通过IDispatch实例获取属性或调用方法
        /// </summary>
        public abstract class TchComTextBase
        {
            private object _acadObject;
            /// <summary>
            /// Read once in the constructor; every property read goes through this cached
            /// collection.
            /// </summary>
            private PropertyDescriptorCollection _properties;

            public bool Visible => GetValue<bool>(nameof(Visible));

            public TchComTextBase(object acadObject)
            {
                this._acadObject = acadObject;
                this._properties = TypeDescriptor.GetProperties(this._acadObject);
            }

            /// <summary>
            /// 通过InvokeMember调用GetBoundingBox方法，两个参数按引用传出
            /// </summary>
            /// <param name="minPoint"></param>
            /// <param name="maxPoint"></param>
            public void GetBoundingBox(out object minPoint, out object maxPoint)
            {
                object[] args = new object[2];
                // Marks both arguments as by-reference, so InvokeMember writes the two outputs
                // back into args.
                ParameterModifier[] modifiers = new ParameterModifier[1] { new ParameterModifier(2) };
                modifiers[0][0] = true;
                modifiers[0][1] = true;

                // 使用反射直接调用IDispatch方法
                this._acadObject.GetType().InvokeMember("GetBoundingBox", System.Reflection.BindingFlags.InvokeMethod, null, this._acadObject, args, modifiers, null, null);

                minPoint = args[0];
                maxPoint = args[1];
            }

            protected TValue GetValue<TValue>(string propertyName)
            {
                // A name that is not in the cached collection gives a null descriptor and the call
                // throws.
                return (TValue)this._properties[propertyName].GetValue(_acadObject);
            }
        }

        public class ComLineText : TchComTextBase
        {
            public string Text => GetValue<string>(nameof(Text));

            public ComLineText(object acadObject) : base(acadObject) { }
        }

        public class ComMutiText : TchComTextBase
        {
            public ComMutiText(object acadObject) : base(acadObject) { }
        }
    }
}
