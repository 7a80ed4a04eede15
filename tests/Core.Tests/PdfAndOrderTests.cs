/*
 * Checks that PdfHelper merges PDFs with one numbered bookmark per source, can append to an
 * existing result, leaves no stray files and rejects mismatched titles. Also checks that
 * NaturalOrderComparer orders digit runs by value.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.Pdf;
using Xunit;

namespace Core.Tests
{
    public class PdfAndOrderTests
    {
        /// <summary>
        /// Writes an A4 PDF with one paragraph per page, each naming the file and page index. A
        /// page break goes before every page but the first.
        /// </summary>
        private static string MakePdf(string directory, string name, int pages)
        {
            string path = Path.Combine(directory, name + ".pdf");
            using (var stream = new FileStream(path, FileMode.Create))
            {
                var document = new Document(PageSize.A4);
                PdfWriter.GetInstance(document, stream);
                document.Open();
                for (int i = 0; i < pages; i++)
                {
                    if (i > 0) document.NewPage();
                    document.Add(new Paragraph(name + " " + i));
                }
                // Closing the document finishes the PDF before the using block disposes the
                // stream.
                document.Close();
            }
            return path;
        }

        [Fact]
        public void MergedPdfHasAllPagesAndANumberedBookmarkPerSource()
        {
            string directory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(directory);
            try
            {
                string output = Path.Combine(directory, "out", "merged.pdf");
                PdfHelper.MergePdfFilesWithBookMark(new[] { MakePdf(directory, "a", 2), MakePdf(directory, "b", 1) },
                    new[] { "first", "second" }, output, false);
                // The last argument true appends to the existing output, so the result has 2 + 1 +
                // 1 = 4 pages and bookmark numbering continues at 3.
                PdfHelper.MergePdfFilesWithBookMark(new[] { MakePdf(directory, "c", 1) }, new[] { "third" }, output, true);

                var reader = new PdfReader(output);
                try
                {
                    Assert.Equal(4, reader.NumberOfPages);
                    var titles = SimpleBookmark.GetBookmark(reader).Select(b => (string)b["Title"]).ToList();
                    Assert.Equal(new List<string> { "1. first", "2. second", "3. third" }, titles);
                }
                finally
                {
                    reader.Close();
                }
                // Only merged.pdf remains in the output folder, so no working copy is left behind.
                Assert.Single(Directory.GetFiles(Path.Combine(directory, "out")));
                // One file with no titles throws ArgumentException.
                Assert.Throws<ArgumentException>(() =>
                    PdfHelper.MergePdfFilesWithBookMark(new[] { "x.pdf" }, new string[0], output, false));
            }
            finally
            {
                Directory.Delete(directory, true);
            }
        }

        [Fact]
        public void NaturalOrderComparesDigitRunsByValue()
        {
            // Digit runs compare as numbers, so 2 precedes 10 and 1-3 precedes 1-10. Null sorts
            // first, and "A" precedes the "图" names.
            var sorted = new[] { "图10", "图2", "图1-3", "图1-10", null, "A" }.OrderBy(s => s, NaturalOrderComparer.Instance).ToArray();
            Assert.Equal(new[] { null, "A", "图1-3", "图1-10", "图2", "图10" }, sorted);
        }
    }
}
