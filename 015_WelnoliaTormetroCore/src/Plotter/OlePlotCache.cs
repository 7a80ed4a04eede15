/*
 * Converts a DXF that holds one OLE object into a PNG. ReadOleData turns the hex payload of the
 * first OLE2FRAME into bytes, and FindImageOffsets lazily yields each offset where a known image
 * signature starts. RenderSingleDxf tries those offsets in order and saves the first one GDI+ can
 * load. If every offset fails, it throws InvalidDataException.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace Welnolia.Tormetro.Core.Plotter
{
    /// <summary>
    ///     把只含一个OLE对象的DXF转成PNG：从 OLE2FRAME 的二进制数据(组码310)中取出对象的显示图像
    ///     (PNG、JPEG、GIF、BMP 或 EMF/WMF 元文件)
    /// </summary>
    internal static class OlePlotCache
    {
        public static void RenderSingleDxf(string dxfFileName, string pngFileName)
        {
            byte[] data = ReadOleData(dxfFileName);
            // Offsets are produced lazily, so the scan stops as soon as one candidate renders.
            foreach (int offset in FindImageOffsets(data))
            {
                try
                {
                    // The stream runs from the candidate offset to the end of the payload, so
                    // whatever follows the image is included in it.
                    using (var stream = new MemoryStream(data, offset, data.Length - offset))
                    using (var image = Image.FromStream(stream))
                    using (var bitmap = new Bitmap(image.Width, image.Height))
                    {
                        using (var graphics = Graphics.FromImage(bitmap))
                        {
                            // Drawing onto a white bitmap of the image's own size fills
                            // transparent areas with white and rasterizes metafiles at their
                            // reported width and height.
                            graphics.Clear(Color.White);
                            graphics.DrawImage(image, 0, 0, image.Width, image.Height);
                        }
                        bitmap.Save(pngFileName, ImageFormat.Png);
                        return;
                    }
                }
                catch (ArgumentException)
                {
                    // 此处不是有效图像，继续找下一个
                }
                catch (ExternalException)
                {
                }
            }
            // Reached when the payload has no candidate offset or every candidate threw.
            throw new InvalidDataException("OLE对象中没有可显示的图像：" + dxfFileName);
        }

        /// <summary>
        ///     读出第一个 OLE2FRAME 的全部 310 组数据
        /// </summary>
        private static byte[] ReadOleData(string dxfFileName)
        {
            if (!File.Exists(dxfFileName))
            {
                throw new InvalidDataException("临时DXF不存在：" + dxfFileName);
            }
            string[] lines = File.ReadAllLines(dxfFileName, Encoding.Default);
            var data = new List<byte>();
            bool inOle = false;
            // The DXF is read as pairs of lines, group code then value; a trailing unpaired line
            // is ignored.
            for (int i = 0; i + 1 < lines.Length; i += 2)
            {
                string code = lines[i].Trim();
                string value = lines[i + 1].Trim();
                if (code == "0")
                {
                    // The next group-code-0 record after the OLE2FRAME ends it, so only the first
                    // frame's 310 data is collected.
                    if (inOle) break;
                    inOle = value == "OLE2FRAME";
                    continue;
                }
                if (inOle && code == "310")
                {
                    // Each 310 value is a run of hex digit pairs, e.g. "0A1B2C" adds 0x0A, 0x1B
                    // and 0x2C; an odd last digit is dropped.
                    for (int j = 0; j + 1 < value.Length; j += 2)
                    {
                        data.Add(byte.Parse(value.Substring(j, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture));
                    }
                }
            }
            if (data.Count == 0)
            {
                throw new InvalidDataException("临时DXF中没有OLE对象数据：" + dxfFileName);
            }
            return data.ToArray();
        }

        private static IEnumerable<int> FindImageOffsets(byte[] data)
        {
            // The loop stops once fewer than 8 bytes remain, so no signature starting in the last
            // 7 bytes is reported.
            for (int i = 0; i + 8 <= data.Length; i++)
            {
                if (Match(data, i, 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A)   // PNG
                    || Match(data, i, 0xFF, 0xD8, 0xFF)                               // JPEG
                    || Match(data, i, 0x47, 0x49, 0x46, 0x38)                         // GIF
                    || Match(data, i, 0xD7, 0xCD, 0xC6, 0x9A)                         // 可放置WMF
                    || Match(data, i, 0x42, 0x4D) && i + 14 < data.Length && data[i + 14] == 40 // BMP
                    || Match(data, i, 0x01, 0x00, 0x00, 0x00) && i + 44 <= data.Length
                       && Match(data, i + 40, 0x20, 0x45, 0x4D, 0x46))                // EMF
                {
                    yield return i;
                }
            }
        }

        private static bool Match(byte[] data, int offset, params byte[] signature)
        {
            // A signature that would run past the end of the data counts as a non-match instead of
            // raising an index error.
            if (offset + signature.Length > data.Length) return false;
            for (int i = 0; i < signature.Length; i++)
            {
                if (data[offset + i] != signature[i]) return false;
            }
            return true;
        }
    }
}
