/*
 * Rotates a finished plot file in place. Apply checks the extension and that the file exists, then
 * hands PDFs to RotatePdf and images to RotateImage. Both read the whole file into memory and ask
 * PlotRotationPolicy for a clockwise angle, based on the settings and the output's page or pixel
 * size. They overwrite the file only when that angle is non-zero. Failures reach the caller as
 * PlotRotationFileException.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using iTextSharp.text.pdf;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.Entity;

namespace Welnolia.Tormetro.Core.Plotter
{
    /// <summary>
    ///     打印完成后按 PlotRotationPolicy 转动结果文件：PDF 改页面 /Rotate，PNG/JPG 旋转图像
    /// </summary>
    internal static class OutputPostRotation
    {
        public static bool Supports(string extension)
        {
            // A null extension is treated as empty and rejected, and matching ignores case, so
            // ".PDF" is accepted.
            switch ((extension ?? string.Empty).ToLowerInvariant())
            {
                case ".pdf":
                case ".png":
                case ".jpg":
                case ".jpeg":
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        ///     转动待提交的文件；返回转动的顺时针角度
        /// </summary>
        public static int Apply(PendingPlotFile pendingFile, int mode, int direction, int angle, Rotation frameRotation,
            bool isA4)
        {
            string path = pendingFile.Path;
            string extension = Path.GetExtension(path);
            if (!Supports(extension))
            {
                throw new PlotRotationFileException("不支持转向的输出格式：" + extension);
            }
            if (!File.Exists(path))
            {
                throw new PlotRotationFileException("打印文件未生成，无法转向：" + path);
            }
            try
            {
                // PDF is detected case-insensitively; every other supported extension is handled
                // as an image.
                return string.Equals(extension, ".pdf", StringComparison.OrdinalIgnoreCase)
                    ? RotatePdf(path, mode, direction, angle, frameRotation, isA4)
                    : RotateImage(path, mode, direction, angle, frameRotation, isA4);
            }
            catch (PlotRotationFileException)
            {
                // This method's own exceptions pass through unchanged. Any other exception is
                // wrapped with the original kept as the inner exception, so callers catch a single
                // type.
                throw;
            }
            catch (Exception ex)
            {
                throw new PlotRotationFileException("打印文件转向失败：" + ex.Message, ex);
            }
        }

        private static int RotatePdf(string path, int mode, int direction, int angle, Rotation frameRotation, bool isA4)
        {
            // The bytes are read first so the reader holds no handle on the file, which is
            // rewritten further down.
            byte[] source = File.ReadAllBytes(path);
            var reader = new PdfReader(source);
            try
            {
                if (reader.NumberOfPages < 1)
                {
                    throw new PlotRotationFileException("打印文件没有页面，无法转向：" + path);
                }
                // Only the first page's size, with its current rotation applied, decides the angle
                // for all pages.
                var size = reader.GetPageSizeWithRotation(1);
                int degrees = PlotRotationPolicy.GetClockwiseDegrees(mode, direction, angle, frameRotation, isA4,
                    size.Width, size.Height);
                // A zero angle returns before anything is written, so the file is left untouched.
                if (degrees == 0)
                {
                    return 0;
                }
                for (int page = 1; page <= reader.NumberOfPages; page++)
                {
                    var dictionary = reader.GetPageN(page);
                    // The angle is added to each page's existing rotation, e.g. an existing 90
                    // plus 270 gives 360 % 360 = 0.
                    dictionary.Put(PdfName.Rotate, new PdfNumber((reader.GetPageRotation(page) + degrees) % 360));
                }
                using (var output = new MemoryStream())
                {
                    // Closing the stamper writes the reader's modified page dictionaries into the
                    // memory stream, whose bytes then replace the file.
                    var stamper = new PdfStamper(reader, output);
                    stamper.Close();
                    File.WriteAllBytes(path, output.ToArray());
                }
                return degrees;
            }
            finally
            {
                reader.Close();
            }
        }

        private static int RotateImage(string path, int mode, int direction, int angle, Rotation frameRotation, bool isA4)
        {
            Bitmap bitmap;
            using (var stream = new MemoryStream(File.ReadAllBytes(path)))
            using (var image = Image.FromStream(stream))
            {
                // An image from Image.FromStream needs its stream kept open. Copying it into a new
                // Bitmap detaches the pixels, so the stream can be disposed and the path
                // overwritten.
                bitmap = new Bitmap(image);
            }
            using (bitmap)
            {
                int degrees = PlotRotationPolicy.GetClockwiseDegrees(mode, direction, angle, frameRotation, isA4,
                    bitmap.Width, bitmap.Height);
                if (degrees == 0)
                {
                    return 0;
                }
                // The policy can only yield 90, 180 or 270 here, so any value other than 90 or 180
                // is taken as 270.
                bitmap.RotateFlip(degrees == 90 ? RotateFlipType.Rotate90FlipNone
                    : degrees == 180 ? RotateFlipType.Rotate180FlipNone : RotateFlipType.Rotate270FlipNone);
                bool png = string.Equals(Path.GetExtension(path), ".png", StringComparison.OrdinalIgnoreCase);
                // Anything other than .png, meaning .jpg or .jpeg, is saved back as JPEG.
                bitmap.Save(path, png ? ImageFormat.Png : ImageFormat.Jpeg);
                return degrees;
            }
        }
    }
}
