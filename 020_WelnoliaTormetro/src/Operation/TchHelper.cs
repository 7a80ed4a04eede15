/*
 * Reads the text and bounding box of entities whose COM object reports the class name IComLineText
 * or IComMutiText. The public overloads reset the outputs and wrap TryGetTextInternal. It takes
 * the ActiveX object behind a database object and branches on that class name. Late binding
 * supplies visibility, bounding box and, for single-line text, the string. Multi-line text is
 * exploded into plain text entities whose strings are joined. Exceptions are logged and reported
 * and the call returns false; the comException flag tells callers whether a COM error caused it.
 * The nested wrapper classes expose the same members through reflection.
 */
using com = Autodesk.AutoCAD.Interop.Common;
using System;
using System.ComponentModel;
using System.Security.Cryptography;
using System.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using System.Runtime.InteropServices;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.Analytics;
using static Autodesk.AutoCAD.LayerManager.LayerFilterTree;

namespace Welnolia.Tormetro.Operation
{
    internal class TCHHelper
    {
        /// <summary>
        /// 尝试获取文本（已包含所有实体类型的支持）
        /// </summary>
        public static bool TryGetText(DBObject dBObject, out string text, out Point3d min, out Point3d max)
        {
            text = string.Empty;
            min = Point3d.Origin;
            max = Point3d.Origin;

            try
            {
                // The COM-error flag is discarded here; callers that need it use the five-argument
                // overload.
                return TryGetText(dBObject, out text, out min, out max, out bool comException);
            }
            catch (Exception ex)
            {
                Logger.Default.Error("尝试获取对象文本失败", ex);
                new ExceptionAnalyticsItem(ex).UploadAsync();
                return false;
            }
        }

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
            catch(Exception ex)
            {
                Logger.Default.Error("尝试获取对象文本失败", ex);
                new ExceptionAnalyticsItem(ex).UploadAsync();
                return false;
            }
        }

        private static bool TryGetTextInternal(DBObject dBObject, out string text, out Point3d min, out Point3d max, out bool comException)
        {

            // Outputs start as empty text and origin points and stay so on early returns, but a
            // failure after the bounding box is read leaves min and max filled.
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

                // AcadObject gives the COM object behind the managed one; without it there is
                // nothing to query.
                object acObj = dBObject.AcadObject;
                if (acObj == null)
                {
                    return false;
                }

                // The class name comes from the COM object rather than the managed type; matching
                // ignores case, and any other name falls through to return false.
                var className = TypeDescriptor.GetClassName(acObj);
                if (className.Equals("IComLineText", StringComparison.OrdinalIgnoreCase))
                {
                    // dynamic defers member lookup to run time, so a missing Visible,
                    // GetBoundingBox or Text member throws and is caught below.
                    dynamic acLineText = acObj;
                    // Invisible text returns false with both points still at the origin.
                    if (!acLineText.Visible)
                    {
                        return false;
                    }
                    acLineText.GetBoundingBox(out object minPoint, out object maxPoint);
                    // Each corner comes back as a three-element array of x, y, z; for example {1,
                    // 2, 0} becomes Point3d(1, 2, 0).
                    double[] minPointArray = (double[])minPoint;
                    double[] maxPointArray = (double[])maxPoint;
                    min = new Point3d(minPointArray[0], minPointArray[1], minPointArray[2]);
                    max = new Point3d(maxPointArray[0], maxPointArray[1], maxPointArray[2]);
                    text = acLineText.Text;
                    return true;
                }
                else if (className.Equals("IComMutiText", StringComparison.OrdinalIgnoreCase))
                {
                    dynamic acMText = acObj;
                    if (!acMText.Visible)
                    {
                        return false;
                    }
                    acMText.GetBoundingBox(out object minPoint, out object maxPoint);
                    double[] minPointArray = (double[])minPoint;
                    double[] maxPointArray = (double[])maxPoint;
                    min = new Point3d(minPointArray[0], minPointArray[1], minPointArray[2]);
                    max = new Point3d(maxPointArray[0], maxPointArray[1], maxPointArray[2]);

                    // The string is not read from the COM object here; it comes from exploding the
                    // entity, so the result depends on the pieces that produces.
                    return TryGetMutiText(dBObject as Entity, out text);
                }
            }
            catch (COMException comEx)
            {
                // Only COM failures raise the flag; any other exception returns false with the
                // flag still false.
                comException = true;
                Logger.Default.Error("尝试获取对象文本失败", comEx);
                new ExceptionAnalyticsItem(comEx).UploadAsync();
            }
            catch (Exception ex)
            {
                Logger.Default.Error("尝试获取对象文本失败", ex);
                new ExceptionAnalyticsItem(ex).UploadAsync();
            }

            return false;
        }

        /// <summary>
        /// 获取多重文本对象
        /// </summary>
        private static bool TryGetMutiText(Entity entity, out string text)
        {
            text = string.Empty;
            if (entity == null)
            {
                return false;
            }

            using (DBObjectCollection collection = new DBObjectCollection())
            {

                try
                {
                    // Explode writes new objects into the collection without adding them to a
                    // database; any piece that is neither DBText nor MText fails the whole call.
                    entity.Explode(collection);
                    StringBuilder stringBuilder = new StringBuilder();
                    foreach (DBObject dbObject in collection)
                    {
                        DBText dbText = dbObject as DBText;
                        MText mText = dbObject as MText;

                        if (dbText != null)
                        {
                            stringBuilder.Append(dbText.TextString);
                        }
                        else if (mText != null)
                        {
                            // GetText returns the MText content without formatting codes, and
                            // pieces are joined with no separator, so pieces "AB" and "CD" give
                            // "ABCD".
                            stringBuilder.Append(mText.GetText());
                        }
                        else
                        {
                            return false;//发现不支持的对象类型
                        }
                    }
                    text = stringBuilder.ToString();
                    // An entity that explodes into nothing, or only into empty strings, also
                    // returns false.
                    return !string.IsNullOrEmpty(text);
                }
                finally
                {
                    // The exploded pieces belong only to this method, so each is disposed here,
                    // also after the early return above.
                    foreach (DBObject obj in collection)
                    {
                        obj.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// 文本接口 - 对应ActiveX组件
        /// </summary>
        public abstract class TchComTextBase
        {
            private object _acadObject;
            private System.ComponentModel.PropertyDescriptorCollection _properties;

            public bool Visible => GetValue<bool>("Visible");

            public TchComTextBase(object acadObject)
            {
                _acadObject = acadObject;
                // Property descriptors are fetched once here and reused by every GetValue call.
                _properties = TypeDescriptor.GetProperties(_acadObject);
            }

            /// <summary>
            /// 获得边界框
            /// </summary>
            /// <param name="minPoint">参数用来返回框的下左角的点</param>
            /// <param name="maxPoint">参数用来返回框的上右角的点</param>
            public void GetBoundingBox(out object minPoint, out object maxPoint)
            {
                // InvokeMember fills this array in place; both slots start null and receive the
                // two corners.
                object[] parameters = new object[2];
                // Marking both arguments as by-reference lets the COM method write the corners
                // back into the array, since it returns them through out parameters.
                var byrefModifier = new System.Reflection.ParameterModifier(2);
                byrefModifier[0] = true;
                byrefModifier[1] = true;
                _acadObject.GetType().InvokeMember("GetBoundingBox",
                    System.Reflection.BindingFlags.InvokeMethod, null, _acadObject, parameters,
                    new System.Reflection.ParameterModifier[] { byrefModifier }, null, null);

                minPoint = parameters[0];
                maxPoint = parameters[1];
            }

            protected TValue GetValue<TValue>(string propertyName)
            {
                // Looks the property up by name; a name the object does not expose gives a null
                // descriptor, so the call throws, and a value of another type fails the cast.
                return (TValue)_properties[propertyName].GetValue(_acadObject);
            }
        }

        /// <summary>
        /// 单行文本接口 - 对应ActiveX组件
        /// </summary>
        public class ComLineText : TchComTextBase
        {
            /// <summary>
            /// Reads the COM property named Text through the cached descriptors.
            /// </summary>
            public string Text => GetValue<string>(nameof(Text));

            public ComLineText(object acadObject) : base(acadObject) { }
        }

        /// <summary>
        /// 多行文本接口 - 对应ActiveX组件
        /// </summary>
        public class ComMutiText : TchComTextBase
        {
            public ComMutiText(object acadObject) : base(acadObject) { }
        }
    }
}
