/*
 * Loads images and icons embedded in this assembly, looked up by file name, and keeps each one in
 * a cache so that every later call for the same name returns the same shared instance. CreateIcon
 * and CreateBitmap both read raw content through GetBytes, which also caches it. All three caches
 * are guarded by one lock.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;

namespace Welnolia.Tormetro.Views.Properties;

/// <summary>
/// 从嵌入资源中读取图像与图标。
/// </summary>
internal static class ViewAssets
{
    /// <summary>
    /// Each cache is keyed by the file name passed in. No entry is ever removed.
    /// </summary>
    private static readonly Dictionary<string, byte[]> CachedBytes = new();
    private static readonly Dictionary<string, Bitmap> CachedBitmaps = new();
    private static readonly Dictionary<string, Icon> CachedIcons = new();
    /// <summary>
    /// GetBytes takes this lock again while CreateIcon or CreateBitmap already holds it. A C# lock
    /// lets the same thread re-enter, so this nesting does not block.
    /// </summary>
    private static readonly object SyncRoot = new();

    /// <summary>
    /// 使用指定资源创建应用程序图标。
    /// </summary>
    public static Icon CreateLogoIcon() => CreateIcon("logo.ico");

    /// <summary>
    /// 创建选择按钮图像。
    /// </summary>
    public static Bitmap CreateSelectBitmap() => CreateBitmap("select.png");

    /// <summary>
    /// 创建列选择按钮图像。
    /// </summary>
    public static Bitmap CreateSelect2Bitmap() => CreateBitmap("select2.png");

    /// <summary>
    /// 创建重置按钮图像。
    /// </summary>
    public static Bitmap CreateResetBitmap() => CreateBitmap("reset.png");

    /// <summary>
    /// 创建画笔按钮图像。
    /// </summary>
    public static Bitmap CreatePenBitmap() => CreateBitmap("pen.png");

    /// <summary>
    /// 创建前移按钮图像。
    /// </summary>
    public static Bitmap CreateUpBitmap() => CreateBitmap("up.png");

    /// <summary>
    /// 创建后移按钮图像。
    /// </summary>
    public static Bitmap CreateDownBitmap() => CreateBitmap("down.png");

    /// <summary>
    /// 创建分享按钮图像。
    /// </summary>
    public static Bitmap CreateShareBitmap() => CreateBitmap("615c560d03f4e9a0c49e425e0988ebd.png");

    /// <summary>
    /// 创建嵌入图标实例。
    /// </summary>
    private static Icon CreateIcon(string fileName)
    {
        lock (SyncRoot)
        {
            if (CachedIcons.TryGetValue(fileName, out Icon? cachedIcon))
            {
                return cachedIcon;
            }

            using MemoryStream stream = new(GetBytes(fileName), writable: false);
            using Icon sourceIcon = new(stream);

            // The copy is cached instead of sourceIcon, because sourceIcon is disposed together
            // with its stream when this scope ends.
            cachedIcon = (Icon)sourceIcon.Clone();
            CachedIcons[fileName] = cachedIcon;
            return cachedIcon;
        }
    }

    /// <summary>
    /// 创建嵌入图片实例。
    /// </summary>
    private static Bitmap CreateBitmap(string fileName)
    {
        lock (SyncRoot)
        {
            if (CachedBitmaps.TryGetValue(fileName, out Bitmap? cachedBitmap))
            {
                return cachedBitmap;
            }

            using MemoryStream stream = new(GetBytes(fileName), writable: false);
            using Bitmap sourceBitmap = new(stream);

            // GDI+ needs a bitmap built from a stream to keep that stream open. Copying into a new
            // Bitmap detaches the cached image from the stream disposed below.
            cachedBitmap = new Bitmap(sourceBitmap);
            CachedBitmaps[fileName] = cachedBitmap;
            return cachedBitmap;
        }
    }

    /// <summary>
    /// 读取指定资源原始内容。
    /// </summary>
    private static byte[] GetBytes(string fileName)
    {
        lock (SyncRoot)
        {
            if (CachedBytes.TryGetValue(fileName, out byte[]? cachedBytes))
            {
                return cachedBytes;
            }

            Assembly assembly = typeof(ViewAssets).Assembly;
            string? resourceName = null;

            foreach (string candidate in assembly.GetManifestResourceNames())
            {
                // Matches by suffix, ignoring case, and the first match wins. For example,
                // "pen.png" matches a manifest name such as "Some.Namespace.Resources.pen.png".
                if (candidate.EndsWith($".Resources.{fileName}", StringComparison.OrdinalIgnoreCase))
                {
                    resourceName = candidate;
                    break;
                }
            }

            if (resourceName is null)
            {
                // The exception escapes the lock, and nothing is cached for this name, so a later
                // call searches again.
                throw new InvalidOperationException($"找不到嵌入资源：{fileName}");
            }

            using Stream? stream = assembly.GetManifestResourceStream(resourceName);

            if (stream is null)
            {
                throw new InvalidOperationException($"无法读取嵌入资源：{resourceName}");
            }

            byte[] bytes = new byte[stream.Length];
            int offset = 0;

            // Stream.Read may return fewer bytes than requested, so reading repeats until the
            // array is full or the stream reports no more data.
            while (offset < bytes.Length)
            {
                int read = stream.Read(bytes, offset, bytes.Length - offset);

                if (read <= 0)
                {
                    break;
                }

                offset += read;
            }

            CachedBytes[fileName] = bytes;
            return bytes;
        }
    }
}
