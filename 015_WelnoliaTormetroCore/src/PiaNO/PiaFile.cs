/*
 * Reads and writes the PIA container behind pc3 and pmp files: a fixed 48-byte ASCII header, then
 * three little-endian 32-bit fields, then a zlib stream. ReadContent checks the header prefix,
 * inflates exactly the stated length and verifies the Adler-32. WriteContent deflates the content,
 * writes the same layout to a temp file and moves it over the target. PiaFileV3 only inspects the
 * version text in the header.
 */
using System;
using System.IO;
using System.Text;
using ICSharpCode.SharpZipLib.Zip.Compression;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;

namespace Welnolia.Tormetro.PiaNO
{
    /// <summary>
    ///     PIA 文件(pc3/pmp)的外壳：48字节文本头("PIAFILEVERSION_x.0,类型VER1,compress\r\npmzlibcodec")，
    ///     随后是内容的 Adler-32、原长、压缩长(各4字节小端)与 zlib 压缩的内容
    /// </summary>
    internal static class PiaFile
    {
        public const int HeaderLength = 48;

        public static string ReadHeader(string fileName)
        {
            using (var stream = File.OpenRead(fileName))
            {
                var buffer = new byte[HeaderLength];
                // No validation here; a file shorter than 48 bytes just returns fewer characters.
                int read = stream.Read(buffer, 0, HeaderLength);
                return Encoding.ASCII.GetString(buffer, 0, read);
            }
        }

        public static byte[] ReadContent(string fileName, out string header)
        {
            using (var reader = new BinaryReader(File.OpenRead(fileName)))
            {
                var head = reader.ReadBytes(HeaderLength);
                if (head.Length < HeaderLength) throw new InvalidDataException("PIA文件头不完整：" + fileName);
                header = Encoding.ASCII.GetString(head);
                if (!header.StartsWith("PIAFILEVERSION_", StringComparison.Ordinal))
                    throw new InvalidDataException("不是PIA文件：" + fileName);
                // BinaryReader reads little-endian, in the same order WriteContent writes:
                // checksum, original length, compressed length.
                uint checksum = reader.ReadUInt32();
                int length = reader.ReadInt32();
                int compressedLength = reader.ReadInt32();
                var compressed = reader.ReadBytes(compressedLength);
                var content = new byte[length];
                // InflaterInputStream expects the zlib wrapper that DeflaterOutputStream writes,
                // not raw deflate.
                using (var inflater = new InflaterInputStream(new MemoryStream(compressed)))
                {
                    int offset = 0;
                    // Read may return fewer bytes than requested, so it loops until the stated
                    // length is filled; a stream that ends early throws instead of leaving zero
                    // padding.
                    while (offset < length)
                    {
                        int n = inflater.Read(content, offset, length - offset);
                        if (n <= 0) throw new InvalidDataException("PIA文件内容不完整：" + fileName);
                        offset += n;
                    }
                }
                // The checksum covers the inflated content, not the compressed bytes.
                if (Adler32(content) != checksum) throw new InvalidDataException("PIA文件校验失败：" + fileName);
                return content;
            }
        }

        public static void WriteContent(string fileName, string header, byte[] content)
        {
            var compressed = new MemoryStream();
            using (var deflater = new DeflaterOutputStream(compressed, new Deflater(Deflater.BEST_COMPRESSION)))
            {
                // Leaves the MemoryStream open when the deflater is disposed; disposal flushes the
                // last compressed block before compressed.Length is read below.
                deflater.IsStreamOwner = false;
                deflater.Write(content, 0, content.Length);
            }
            var head = Encoding.ASCII.GetBytes(header);
            // Checked before any file is touched; CreateHeader output is exactly 48 bytes only for
            // a single-digit version, and version 10 would make it 49.
            if (head.Length != HeaderLength) throw new ArgumentException("PIA文件头须为48字节", "header");
            var temp = fileName + ".tmp";
            using (var writer = new BinaryWriter(File.Create(temp)))
            {
                writer.Write(head);
                writer.Write(Adler32(content));
                writer.Write(content.Length);
                writer.Write((int)compressed.Length);
                writer.Write(compressed.ToArray());
            }
            // The temp file is complete before the original is deleted and replaced.
            if (File.Exists(fileName)) File.Delete(fileName);
            File.Move(temp, fileName);
        }

        /// <summary>
        ///     按扩展名组成文件头，如 pc3 → "PIAFILEVERSION_2.0,PC3VER1,compress\r\npmzlibcodec"
        /// </summary>
        public static string CreateHeader(string fileName, int version)
        {
            // "plot.pc3" gives "PC3"; an extension that is missing or not three letters falls back
            // to PMP.
            string type = Path.GetExtension(fileName).TrimStart('.').ToUpperInvariant();
            if (type.Length != 3) type = "PMP";
            return string.Format("PIAFILEVERSION_{0}.0,{1}VER1,compress\r\npmzlibcodec", version, type);
        }

        public static uint Adler32(byte[] data)
        {
            // Standard Adler-32 with modulus 65521. For the single byte 0x41 (65): a=66, b=66,
            // result 0x00420042.
            uint a = 1, b = 0;
            foreach (byte value in data)
            {
                a = (a + value) % 65521;
                b = (b + a) % 65521;
            }
            return (b << 16) | a;
        }
    }

    /// <summary>
    ///     第3版 PIA 文件(内容为JSON)
    /// </summary>
    internal static class PiaFileV3
    {
        public static bool IsV3(string fileName, Encoding encoding)
        {
            // False for a missing file; true only when the header text starts with version 3.
            return File.Exists(fileName) && PiaFile.ReadHeader(fileName).StartsWith("PIAFILEVERSION_3.", StringComparison.Ordinal);
        }
    }
}
