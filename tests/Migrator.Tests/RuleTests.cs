/*
 * Unit checks of migrator building blocks that need no sandbox install: the timestamp trailer
 * around a pack, packing a file under a chosen entry name, the verdict line of a log, and the
 * lookup of path handlers that looks past profile names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using WelroVex;
using Xunit;
using ZwXML;
using static WelroVex.MigrateManifastReader;

namespace Migrator.Tests
{
    public class RuleTests
    {
        [Fact]
        public void APackWithoutTimestampIsRefusedAndAStampedOneGivesBackItsBytesAndTime()
        {
            byte[] zip = { 0x50, 0x4B, 0x05, 0x06, 1, 2, 3 };
            using (var plain = new MemoryStream(zip))
                Assert.Null(LORVATECTimeStampHelper.RemoveTimeStampAndWriteTo(plain, new MemoryStream()));

            DateTime when = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc);
            var stamped = new MemoryStream();
            LORVATECTimeStampHelper.AddTimeStampAndWriteTo(new MemoryStream(zip), when, stamped);
            var back = new MemoryStream();
            // The stream is rewound because stamping left it at the end. Removing the stamp must
            // then give back the exact time and the original bytes.
            stamped.Position = 0;

            Assert.Equal(when, LORVATECTimeStampHelper.RemoveTimeStampAndWriteTo(stamped, back));
            Assert.Equal(zip, back.ToArray());
        }

        [Fact]
        public void AFileIsPackedUnderAnEntryNameOtherThanItsPath()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "oem");
            var bytes = new MemoryStream();
            // With leaveOpen set to true, disposing the archive writes its central directory but
            // keeps the MemoryStream usable for the read below.
            using (var zip = new ZipArchive(bytes, ZipArchiveMode.Create, true))
                new DirectBinaryFileZipCompresser(zip, @"OEMData\oem.zip", file, 0).Compress();
            File.Delete(file);

            using (var zip = new ZipArchive(bytes))
            using (var r = new StreamReader(zip.GetEntry(@"OEMData\oem.zip").Open()))
                Assert.Equal("oem", r.ReadToEnd());
        }

        [Fact]
        public void ALogWithoutFaultsSaysTheJobSucceeded()
        {
            // The resource object is created for en-US before any reporter exists and is not
            // referenced again.
            new MigResourceUtil("en-US");
            string log = Path.GetTempFileName();
            using (var reporter = new ZwMigrateReporter())
                reporter.Flush(log);

            string text = File.ReadAllText(log);
            File.Delete(log);
            // A reporter flushed with nothing recorded writes the success key and not the failure
            // one.
            Assert.Contains("LogSuccessResult", text);
            Assert.DoesNotContain("LogFailResult", text);
        }

        [Fact]
        public void AProfileSettingIsFoundUnderAnyProfileButAWholePathWins()
        {
            ManifastItemHandler inProfile = (c, e, p) => { };
            ManifastItemHandler whole = (c, e, p) => { };
            var handlers = new Dictionary<XMLPath, ManifastItemHandler>
            {
                { new XMLPath(@"Config\PLOTCONFIGPATH"), inProfile },
                { new XMLPath(@"Profiles\Config\PLOTCONFIGPATH"), whole },
            };
            var comparer = new ProfileXMLPathComparer();

            // A path with a profile name (User1) in the middle falls back to the handler keyed
            // without the Profiles part. An exact key wins over that fallback, and a different
            // value name finds nothing.
            Assert.Same(inProfile, comparer.FindHandler(handlers, new XMLPath(@"Profiles\User1\Config\PLOTCONFIGPATH")));
            Assert.Same(whole, comparer.FindHandler(handlers, new XMLPath(@"Profiles\Config\PLOTCONFIGPATH")));
            Assert.Null(comparer.FindHandler(handlers, new XMLPath(@"Profiles\User1\Config\PLOTSTYLEPATH")));
        }
    }
}
