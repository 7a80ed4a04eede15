/*
 * Supplies the images and icon embedded in this assembly, finding each one by the file name at the
 * end of its manifest resource name. The public factories forward to CreateIcon or CreateBitmap,
 * which decode the raw bytes from GetBytes and cache the result. GetBytes also caches the bytes,
 * so each resource is read and decoded at most once per process. All three caches share one lock,
 * and the same Bitmap or Icon instance is returned to every caller.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
namespace Welnolia.Tormetro.Views.Properties
{
	internal static class ViewAssets
	{
		/// <summary>
		/// Raw resource bytes keyed by the file name passed in, not by the full manifest name.
		/// </summary>
		private static readonly Dictionary<string, byte[]> CachedBytes = new Dictionary<string, byte[]>();
		private static readonly Dictionary<string, Bitmap> CachedBitmaps = new Dictionary<string, Bitmap>();
		private static readonly Dictionary<string, Icon> CachedIcons = new Dictionary<string, Icon>();
		private static readonly object SyncRoot = new object();
		public static Icon CreateLogoIcon()
		{
			return CreateIcon("logo.ico");
		}
		public static Bitmap CreateSelectBitmap()
		{
			return CreateBitmap("select.png");
		}
		public static Bitmap CreateSelect2Bitmap()
		{
			return CreateBitmap("select2.png");
		}
		public static Bitmap CreateResetBitmap()
		{
			return CreateBitmap("reset.png");
		}
		public static Bitmap CreatePenBitmap()
		{
			return CreateBitmap("pen.png");
		}
		public static Bitmap CreateUpBitmap()
		{
			return CreateBitmap("up.png");
		}
		public static Bitmap CreateDownBitmap()
		{
			return CreateBitmap("down.png");
		}
		public static Bitmap CreateShareBitmap()
		{
			return CreateBitmap("615c560d03f4e9a0c49e425e0988ebd.png");
		}
		private static Icon CreateIcon(string fileName)
		{
			// Monitor locks are reentrant, so the nested lock taken inside GetBytes on the same
			// thread does not block.
			lock (SyncRoot)
			{
				Icon icon;
				if (CachedIcons.TryGetValue(fileName, out icon))
				{
					return icon;
				}
				using (MemoryStream stream = new MemoryStream(GetBytes(fileName), false))
				{
					using (Icon source = new Icon(stream))
					{
						// The icon is decoded from a stream that is disposed right after, so
						// cloning gives the cache a copy that outlives both the stream and the
						// temporary source.
						icon = (Icon)source.Clone();
					}
				}
				CachedIcons[fileName] = icon;
				return icon;
			}
		}
		private static Bitmap CreateBitmap(string fileName)
		{
			lock (SyncRoot)
			{
				Bitmap bitmap;
				if (CachedBitmaps.TryGetValue(fileName, out bitmap))
				{
					return bitmap;
				}
				using (MemoryStream stream = new MemoryStream(GetBytes(fileName), false))
				{
					using (Bitmap source = new Bitmap(stream))
					{
						// GDI+ expects a stream-backed bitmap's stream to stay open, so copying
						// into a new Bitmap frees the cached image from the stream disposed below.
						bitmap = new Bitmap(source);
					}
				}
				CachedBitmaps[fileName] = bitmap;
				return bitmap;
			}
		}
		private static byte[] GetBytes(string fileName)
		{
			lock (SyncRoot)
			{
				byte[] bytes;
				if (CachedBytes.TryGetValue(fileName, out bytes))
				{
					return bytes;
				}
				Assembly assembly = typeof(ViewAssets).Assembly;
				string resourceName = null;
				foreach (string name in assembly.GetManifestResourceNames())
				{
					// Takes the first manifest name that ends with ".Resources." plus the file
					// name, ignoring case; a name ending in ".Resources.Pen.PNG" matches
					// "pen.png".
					if (name.EndsWith(".Resources." + fileName, StringComparison.OrdinalIgnoreCase))
					{
						resourceName = name;
						break;
					}
				}
				if (resourceName == null)
				{
					throw new InvalidOperationException("找不到嵌入资源：" + fileName);
				}
				using (Stream stream = assembly.GetManifestResourceStream(resourceName))
				{
					if (stream == null)
					{
						throw new InvalidOperationException("无法读取嵌入资源：" + resourceName);
					}
					bytes = new byte[stream.Length];
					int offset = 0;
					// Read may return fewer bytes than asked for, so this loops until the buffer
					// is full; if the stream ends early, the rest of the array stays zero.
					while (offset < bytes.Length)
					{
						int read = stream.Read(bytes, offset, bytes.Length - offset);
						if (read <= 0)
						{
							break;
						}
						offset += read;
					}
				}
				CachedBytes[fileName] = bytes;
				return bytes;
			}
		}
	}
}
