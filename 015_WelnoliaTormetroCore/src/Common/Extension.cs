/*
 * Thin Json.NET wrappers using default settings, plus a join helper that turns a null sequence
 * into empty text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Welnolia.Tormetro.Core.Common
{
    /// <summary>
    ///     JSON 与集合的扩展方法
    /// </summary>
    internal static class Extension
    {
        public static string SerializeObject(this object value)
        {
            return JsonConvert.SerializeObject(value);
        }

        public static T DeserializeObject<T>(this string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

        /// <summary>
        ///     按 toString 转换后以 separator 连接
        /// </summary>
        public static string ListToString<T>(this IEnumerable<T> items, Func<T, string> toString, string separator)
        {
            if (items == null)
            {
                return string.Empty;
            }
            // ToArray selects the string.Join overload taking a string array; items 1, 2, 3 with x
            // => x.ToString() and "," give "1,2,3".
            return string.Join(separator, items.Select(toString).ToArray());
        }
    }
}
