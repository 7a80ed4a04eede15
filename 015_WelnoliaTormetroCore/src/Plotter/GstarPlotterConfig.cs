/*
 * Keeps a CAD program's plotter folder supplied with YCT_*.pc3 plotter configurations and
 * registers a custom paper size for each drawing frame in them. SaveCustomFrame creates the source
 * folder, then CopyToSource fills it from the workspace, then CopyToPlotter copies its files into
 * the CAD plot folders. For versions outside 16–19, CopyToPlotter also deletes older YCT files
 * first and calls SavePc3 on each copied PC3. SavePc3 adds each paper through a native
 * AddCustomPaper export. On version 26 PNG/JPG devices it first parses the PC3, paper list and PMP
 * files so it can skip papers that are already stored with the same size.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Welnolia.Tormetro.Core.Entity;
using Welnolia.Tormetro.Core.Common;
using Microsoft.VisualBasic.FileIO;
using Welnolia.Tormetro.Core.App;
using Welnolia.Tormetro.Core.Analytics;
using System.IO;
using System.Runtime.InteropServices;
using System.Drawing;

namespace Welnolia.Tormetro.Core.Plotter
{
  internal class GstarPlotterConfig : IPlotterConfig
  {
    /// <summary>
    /// Unit label appended to non-raster paper names built in SavePc3.
    /// </summary>
    private static readonly string MM = Welnolia.Tormetro.Core.Properties.Resources.mm;

    /// <summary>
    /// Process-wide cache for PlotterPath1, built on first read and shared by all instances.
    /// </summary>
    private static string _plotterPath1 = null;

    /// <summary>
    /// Process-wide cache for PlotterPath1New, built on first read.
    /// </summary>
    private static string _plotterPath1New = null;

    /// <summary>
    /// Per-instance cache for PlotterPath; a new instance, such as the one in TryReadRasterPapers,
    /// builds it again.
    /// </summary>
    private string _plotterPath = null;

    private string _plotterPathNew = null;

    public string PlotterPath
    {
      get
      {
        // Builds AppData\Gstarsoft\<product>\<folder>\zh-CN\Plot. For major 16 or 17 the folder
        // keeps the minor part, so "17.2" gives "R17.2"; any other major drops it, so "24.1" gives
        // "R24". For 16 and 17, RVersion must contain a dot or indexing [1] throws.
        if (this._plotterPath == null) this._plotterPath = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "Gstarsoft\\" + AppHelper.AcadInfo.ProductName + "\\" + (AppHelper.AcadInfo.RVersion.Split(new char[] { '.' })[0] == "16" || AppHelper.AcadInfo.RVersion.Split(new char[] { '.' })[0] == "17" ? ("R" + AppHelper.AcadInfo.RVersion.Split(new char[] { '.' })[0] + "." + AppHelper.AcadInfo.RVersion.Split(new char[] { '.' })[1]) : "R" + AppHelper.AcadInfo.RVersion.Split(new char[] { '.' })[0]) + "\\zh-CN\\Plot");
        return this._plotterPath;
      }
    }

    public string PlotterPathNew
    {
      get
      {
        // Same layout as PlotterPath but with a "B" prefix, so "17.2" gives "B17.2".
        if (this._plotterPathNew == null) this._plotterPathNew = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "Gstarsoft\\" + AppHelper.AcadInfo.ProductName + "\\" + (AppHelper.AcadInfo.RVersion.Split(new char[] { '.' })[0] == "16" || AppHelper.AcadInfo.RVersion.Split(new char[] { '.' })[0] == "17" ? ("B" + AppHelper.AcadInfo.RVersion.Split(new char[] { '.' })[0] + "." + AppHelper.AcadInfo.RVersion.Split(new char[] { '.' })[1]) : "B" + AppHelper.AcadInfo.RVersion.Split(new char[] { '.' })[0]) + "\\zh-CN\\Plot");
        return this._plotterPathNew;
      }
    }

    /// <summary>
    /// Prefers the R folder, then the B folder. If neither exists it still returns the R path, so
    /// callers get a non-null path and Directory.GetFiles on it throws later.
    /// </summary>
    public string CadPlotterPath()
    {
      if (System.IO.Directory.Exists(PlotterPath))
      {
        return PlotterPath;
      }
      else if (System.IO.Directory.Exists(PlotterPathNew))
      {
        return PlotterPathNew;
      }
      else
      {
        return PlotterPath;
      }
    }

    public static string PlotterPath1
    {
      get
      {
        // Unlike PlotterPath, for majors 16 and 17 the minor part is always ".0", so "17.2" gives
        // "R17.0". For other majors it equals PlotterPath.
        if (GstarPlotterConfig._plotterPath1 == null) GstarPlotterConfig._plotterPath1 = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "Gstarsoft\\" + AppHelper.AcadInfo.ProductName + "\\" + (AppHelper.AcadInfo.RVersion.Split(new char[] { '.' })[0] == "16" || AppHelper.AcadInfo.RVersion.Split(new char[] { '.' })[0] == "17" ? ("R" + AppHelper.AcadInfo.RVersion.Split(new char[] { '.' })[0] + ".0") : "R" + AppHelper.AcadInfo.RVersion.Split(new char[] { '.' })[0]) + "\\zh-CN\\Plot");
        return GstarPlotterConfig._plotterPath1;
      }
    }

    public static string PlotterPath1New
    {
      get
      {
        // B-prefixed counterpart of PlotterPath1, with the same ".0" rule for majors 16 and 17.
        if (GstarPlotterConfig._plotterPath1New == null) GstarPlotterConfig._plotterPath1New = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "Gstarsoft\\" + AppHelper.AcadInfo.ProductName + "\\" + (AppHelper.AcadInfo.RVersion.Split(new char[] { '.' })[0] == "16" || AppHelper.AcadInfo.RVersion.Split(new char[] { '.' })[0] == "17" ? ("B" + AppHelper.AcadInfo.RVersion.Split(new char[] { '.' })[0] + ".0") : "B" + AppHelper.AcadInfo.RVersion.Split(new char[] { '.' })[0]) + "\\zh-CN\\Plot");
        return GstarPlotterConfig._plotterPath1New;
      }
    }

    /// <summary>
    /// Same R-then-B preference and R fallback as CadPlotterPath, applied to the ".0" paths.
    /// </summary>
    public static string GetPlotterPath1()
    {
      if (System.IO.Directory.Exists(PlotterPath1))
      {
        return PlotterPath1;
      }
      else if (System.IO.Directory.Exists(PlotterPath1New))
      {
        return PlotterPath1New;
      }
      else
      {
        return PlotterPath1;
      }
    }

    public void SaveCustomFrame(FrameCollection frames, Padding padding)
    {
      UtilityHelper.TryAction(() =>
      {
        // The source folder must exist before CopyToSource copies into it. CopyToSource must run
        // before CopyToPlotter, because CopyToPlotter reads the source folder.
        if (!System.IO.Directory.Exists(PlotterConfigPath.PlottersConfigSourcePlottersPath))
          System.IO.Directory.CreateDirectory(PlotterConfigPath.PlottersConfigSourcePlottersPath);

        CopyToSource();

        CopyToPlotter(frames, padding);
      }, 5, true);
    }

    /// <summary>
    /// Overload that uses the standard source and target plotter folders.
    /// </summary>
    public bool ResetPlotterConfig(string plotterConfig)
    {
      return ResetPlotterConfig(PlotterConfigPath.PlottersConfigSourcePlottersPath, PlotterConfigPath.PlottersSourcePath, plotterConfig);
    }

    /// <summary>
    /// Copies one named config from the source tree over the target. It returns true only if the
    /// target's last write time changed. A missing target counts as DateTime.MinValue, so a first
    /// copy gives true. A Windows copy keeps the source's write time, so re-copying an unchanged
    /// source gives false. A missing source file also gives false.
    /// </summary>
    public bool ResetPlotterConfig(string plottersConfigSourcePlottersPath, string plottersSourcePath, string plotterConfig)
    {
      try
      {
        string targetPlotterConfig = System.IO.Path.Combine(plottersConfigSourcePlottersPath, plotterConfig);
        string sourcePlotterConfig = System.IO.Path.Combine(plottersSourcePath, plotterConfig);

        if (System.IO.File.Exists(sourcePlotterConfig))
        {
          // Creates the target's parent folder, which may be a subfolder when plotterConfig
          // contains a relative path.
          if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(targetPlotterConfig)))
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(targetPlotterConfig));

          var targetFileLastWriteTime = System.IO.File.Exists(targetPlotterConfig) ? System.IO.File.GetLastWriteTime(targetPlotterConfig) : DateTime.MinValue;
          System.IO.File.Copy(sourcePlotterConfig, targetPlotterConfig, true);
          if (!targetFileLastWriteTime.Equals(System.IO.File.GetLastWriteTime(targetPlotterConfig)))
            return true;
        }
      }
      catch (Exception ex)
      {
        // In strict mode the failure propagates to the caller. Otherwise it is logged, reported
        // and turned into false.
        if (PlotterConfigHelper.RequireConfigurationWriteSuccess)
          throw;

        Logger.Default.Error(ex);
        new ExceptionAnalyticsItem(ex, "", false).UploadAsync();
      }
      return false;
    }

    private void CopyToPlotter(FrameCollection frames, Padding padding)
    {
      // Versions 16–19 keep files the user already has: existing plotter files are not deleted or
      // overwritten, and no papers are added here. Only prefixes with a dot match, so "16" alone
      // falls into the old path.
      bool useNewGenerationWay =
        AppHelper.AcadInfo.RVersion.StartsWith("16.") ||
        AppHelper.AcadInfo.RVersion.StartsWith("17.") ||
        AppHelper.AcadInfo.RVersion.StartsWith("18.") ||
        AppHelper.AcadInfo.RVersion.StartsWith("19.");

      UtilityHelper.TryAction(() =>
      {
        if (!useNewGenerationWay)
        {
          // Old path: removes every existing YCT_*.pc3 and its AddCustomPaper PMP so the copies
          // below start from the source files.
          string[] pc3Files = System.IO.Directory.GetFiles(CadPlotterPath(), "YCT_*.pc3");
          foreach (string f in pc3Files)
          {
            Microsoft.VisualBasic.FileIO.FileSystem.DeleteFile(f);
          }

          // The PMP subfolder is checked first because Directory.GetFiles throws on a missing
          // folder.
          string[] pmpFiles = System.IO.Directory.Exists(CadPlotterPath() + @"\PMP") ? System.IO.Directory.GetFiles(CadPlotterPath() + @"\PMP", "YCT_*.pc3_AddCustomPaperPMP.pmp") : new string[0];
          foreach (string f in pmpFiles)
          {
            FileSystem.DeleteFile(f);
          }
        }
        string destDir1 = CadPlotterPath();
        // When both folders resolve to the same path, the second copy is skipped. The paths are
        // compared as ordinal, case-sensitive strings.
        string destDir2 = GetPlotterPath1();

        string[] new1Pc3Files = System.IO.Directory.GetFiles(PlotterConfigPath.PlottersConfigSourcePlottersPath, "YCT_*.pc3");
        foreach (string f in new1Pc3Files)
        {
          string destFile1 = System.IO.Path.Combine(destDir1, System.IO.Path.GetFileName(f));
          // Old path overwrites every file; new path copies only files absent at the destination.
          if (!useNewGenerationWay || !System.IO.File.Exists(destFile1))
            Microsoft.VisualBasic.FileIO.FileSystem.CopyFile(f, destFile1, true);

          if (destDir2 != destDir1)
          {
            string destFile2 = System.IO.Path.Combine(destDir2, System.IO.Path.GetFileName(f));
            if (!useNewGenerationWay || !System.IO.File.Exists(destFile2))
              Microsoft.VisualBasic.FileIO.FileSystem.CopyFile(f, destFile2, true);
          }
        }
      }, 5, PlotterConfigHelper.RequireConfigurationWriteSuccess);

      // Runs outside the TryAction above, so SavePc3 failures reach the caller directly. Only the
      // file name is passed, and SavePc3 hands it to the native call as is.
      if (!useNewGenerationWay)
      {
        var pc3FilePaths = System.IO.Directory.GetFiles(CadPlotterPath(), "YCT_*.pc3");
        foreach (string pc3FilePath in pc3FilePaths)
        {
          SavePc3(System.IO.Path.GetFileName(pc3FilePath), frames, padding);
        }
      }
    }
    /// <summary>
    /// Copies workspace YCT_*.pc3 files into the source folder only when that name is not there
    /// yet, so existing source files are never replaced.
    /// </summary>
    private static void CopyToSource()
    {
      UtilityHelper.TryAction(() =>
      {
        string[] pc3Files = System.IO.Directory.GetFiles(System.IO.Path.Combine(PathHelper.Workspace, "Gstar\\" + PlotterConfigPath.CNS_PLOTTERS), "YCT_*.pc3");
        foreach (string f in pc3Files)
        {
          string dir = System.IO.Path.Combine(PlotterConfigPath.PlottersConfigSourcePlottersPath, System.IO.Path.GetFileName(f));
          if (!System.IO.File.Exists(dir))
          {
            FileSystem.CopyFile(f, dir, true);
          }
        }
      }, 5, PlotterConfigHelper.RequireConfigurationWriteSuccess);
    }

    /// <summary>
    /// Reads a marked UTF-16LE string. The little-endian UInt16 65279 plus byte 255 is the byte
    /// sequence FF FE FF, the same marker the PC3 scan looks for. Then one byte gives the character
    /// count; 255 is the extended-length form, which is rejected here. For example, count 9 reads
    /// 18 bytes. The decoder throws on invalid UTF-16.
    /// </summary>
    private static string ReadRasterString(BinaryReader reader)
    {
      if (reader.ReadUInt16() != 65279 || reader.ReadByte() != 255)
        throw new InvalidDataException("Raster Unicode string marker");

      var count = reader.ReadByte();
      if (count == 255)
        throw new InvalidDataException("Unsupported raster string length");

      var bytes = reader.ReadBytes(count * 2);
      if (bytes.Length != count * 2)
        throw new EndOfStreamException();

      return new System.Text.UnicodeEncoding(false, false, true).GetString(bytes);
    }

    /// <summary>
    /// Parses a paper list (pmp false) or a PMP file (pmp true) into name to seven-int size
    /// entries, keeping only names starting "YCT ". A null value marks a paper that exists but must
    /// not be reused.
    /// </summary>
    private static Dictionary<string, int[]> ReadRasterPaperFile(string path, bool pmp, string driver)
    {
      var result = new Dictionary<string, int[]>(StringComparer.Ordinal);
      using (var reader = new BinaryReader(new MemoryStream(System.IO.File.ReadAllBytes(path))))
      {
        if (pmp)
        {
          // The PMP header must name the expected driver; the eight strings after it are skipped.
          if (ReadRasterString(reader) != "PMPVER1.0" || ReadRasterString(reader) != driver)
            throw new InvalidDataException("Raster PMP header");
          for (var i = 0; i < 8; i++)
            ReadRasterString(reader);
        }
        else if (reader.ReadInt32() != 24 || System.Text.Encoding.ASCII.GetString(reader.ReadBytes(20)) != "GCADPAPER20120910\0\0\0")
          throw new InvalidDataException("Raster PER header");

        var count = reader.ReadInt32();
        if (pmp && reader.ReadInt64() != 0)
          throw new InvalidDataException("Raster PMP header flags");

        // Fixed record length: 164 bytes in PMP files, 160 in paper lists. The bytes left must
        // equal count times length exactly, so with pmp and count 3, 492 bytes must remain; any
        // mismatch rejects the whole file.
        var length = pmp ? 164 : 160;
        if (count < 0 || reader.BaseStream.Length - reader.BaseStream.Position != (long)count * length)
          throw new InvalidDataException("Raster record count/length");

        for (var i = 0; i < count; i++)
        {
          var record = reader.ReadBytes(length);
          // The name starts at offset 4 and ends at the first zero UTF-16 unit found at an even
          // offset. It is capped at offset 132, which is at most 64 characters.
          var nameEnd = 4;
          while (nameEnd < 132 && (record[nameEnd] != 0 || record[nameEnd + 1] != 0))
            nameEnd += 2;

          var name = new System.Text.UnicodeEncoding(false, false, true).GetString(record, 4, nameEnd - 4);
          if (name.StartsWith("YCT ", StringComparison.Ordinal))
          {
            var size = new int[7];
            for (var j = 0; j < size.Length; j++)
              size[j] = BitConverter.ToInt32(record, 132 + 4 * j);

            // In a PMP record, the int at 160 must be 2, the unit SavePc3 passes for raster
            // papers. Otherwise the entry becomes null.
            if (pmp && BitConverter.ToInt32(record, 160) != 2)
              size = null;

            int[] existing;
            // A duplicate name with a different size becomes null, so an ambiguous paper is never
            // reused.
            if (result.TryGetValue(name, out existing) && !SameRasterPaper(existing, size))
              size = null;

            result[name] = size;
          }
        }
      }
      return result;
    }

    /// <summary>
    /// Equal only when both arrays are non-null and their first seven values match. Both arrays
    /// need at least seven elements.
    /// </summary>
    private static bool SameRasterPaper(int[] left, int[] right)
    {
      if (left == null || right == null)
        return false;

      for (var i = 0; i < 7; i++)
        if (left[i] != right[i])
          return false;

      return true;
    }

    /// <summary>
    /// Returns the raster papers that both the paper list and the device's PMP store with identical
    /// sizes. It returns null when reuse is not possible: not version 26, not the GJPG or GPNG
    /// device, or any parsing or consistency failure.
    /// </summary>
    private static Dictionary<string, int[]> TryReadRasterPapers(string pc3Name)
    {
      if (!AppHelper.AcadInfo.RVersion.StartsWith("26.", StringComparison.Ordinal))
        return null;

      try
      {
        var plotDevice = System.IO.Path.GetFileNameWithoutExtension(pc3Name);
        var mediaType = string.Equals(plotDevice, Devices.GJPG, StringComparison.OrdinalIgnoreCase) ? "JPG" :
                        string.Equals(plotDevice, Devices.GPNG, StringComparison.OrdinalIgnoreCase) ? "PNG" : null;
        if (mediaType == null)
          return null;

        var plotterPath = new GstarPlotterConfig().CadPlotterPath();
        // The CAD's configured printer folders must resolve to this plotter folder and its PMP
        // subfolder. Otherwise the files read here may not be the ones the CAD uses.
        if (AppHelper.AcadInfo.PrinterConfigDir == null || AppHelper.AcadInfo.PrinterDescDir == null ||
            !string.Equals(System.IO.Path.GetFullPath(AppHelper.AcadInfo.PrinterConfigDir()).TrimEnd('\\'), System.IO.Path.GetFullPath(plotterPath).TrimEnd('\\'), StringComparison.OrdinalIgnoreCase) ||
            !string.Equals(System.IO.Path.GetFullPath(AppHelper.AcadInfo.PrinterDescDir()).TrimEnd('\\'), System.IO.Path.GetFullPath(System.IO.Path.Combine(plotterPath, "PMP")).TrimEnd('\\'), StringComparison.OrdinalIgnoreCase))
          throw new InvalidDataException("Raster search paths differ from the inspected files");

        var pmpName = "Plot\\PMP\\PublishToWeb " + mediaType + ".pmp";
        var pc3Bytes = System.IO.File.ReadAllBytes(System.IO.Path.Combine(plotterPath, System.IO.Path.GetFileName(pc3Name)));
        using (var reader = new BinaryReader(new MemoryStream(pc3Bytes)))
          if (ReadRasterString(reader) != "PC3Version 1.1")
            throw new InvalidDataException("PC3 version");

        var driver = mediaType == "JPG" ? "Icad Raster JEPG.1.0" : "Icad Raster PNG.1.0";
        int pmpReferences = 0, driverReferences = 0;
        // Scans the PC3 for every marked string: FF FE FF, a length byte, and a UInt16 length when
        // that byte is 255. After each match, i jumps past the string so marker bytes inside its
        // text are not matched. For example, a length of 5 covers 10 bytes.
        for (var i = 0; i <= pc3Bytes.Length - 4; i++)
        {
          if (pc3Bytes[i] != 255 || pc3Bytes[i + 1] != 254 || pc3Bytes[i + 2] != 255)
            continue;

          int length = pc3Bytes[i + 3];
          var start = i + 4;
          if (length == 255)
          {
            if (start + 2 > pc3Bytes.Length)
              throw new EndOfStreamException();
            length = BitConverter.ToUInt16(pc3Bytes, start);
            start += 2;
            if (length == 65535)
              throw new InvalidDataException("Unsupported PC3 string length");
          }
          if (start + length * 2 > pc3Bytes.Length)
            throw new EndOfStreamException();
          var value = new System.Text.UnicodeEncoding(false, false, true).GetString(pc3Bytes, start, length * 2);
          if (value.EndsWith(".pmp", StringComparison.OrdinalIgnoreCase))
          {
            if (value != pmpName)
              throw new InvalidDataException("Unexpected PC3 PMP reference");
            pmpReferences++;
          }
          if (value.StartsWith("Icad Raster ", StringComparison.Ordinal))
          {
            if (value != driver)
              throw new InvalidDataException("Unexpected PC3 raster driver");
            driverReferences++;
          }
          i = start + length * 2 - 1;
        }
        // Exactly one PMP reference and one raster driver are required, so the PMP read below is
        // known to belong to this device.
        if (pmpReferences != 1 || driverReferences != 1)
          throw new InvalidDataException("Ambiguous PC3 raster configuration");

        var configured = ReadRasterPaperFile(System.IO.Path.Combine(plotterPath, "Paper\\RasterPaper.per"), false, null);
        var selected = ReadRasterPaperFile(System.IO.Path.Combine(plotterPath, "PMP\\PublishToWeb " + mediaType + ".pmp"), true, driver);
        // Iterates over a copy of the keys because entries are removed from configured inside the
        // loop.
        foreach (var name in new List<string>(configured.Keys))
        {
          int[] size;
          if (!selected.TryGetValue(name, out size) || !SameRasterPaper(configured[name], size))
            configured.Remove(name);
        }
        return configured;
      }
      catch (Exception ex)
      {
        // Any failure falls back to null, so SavePc3 adds every paper as if none existed.
        Logger.Default.Error("读取浩辰栅格纸张失败，按不存在处理并保留原生成流程", ex);
        return null;
      }
    }

    public static void SavePc3(string pc3Name, FrameCollection frames, Padding padding)
    {
      var plotDevice = System.IO.Path.GetFileNameWithoutExtension(pc3Name);
      // Raster devices get raster media names. Values for them are scaled ×10 and rounded, and the
      // unit code is 2 instead of 1.
      var useRasterMediaName = string.Equals(plotDevice, Devices.GPNG, StringComparison.OrdinalIgnoreCase) ||
                               string.Equals(plotDevice, Devices.GJPG, StringComparison.OrdinalIgnoreCase);
      var rasterPapers = TryReadRasterPapers(pc3Name);

      foreach (Frame frame in frames)
      {
        var origFrameSize = frame.MeasurementWithDirection;
        // For raster devices, a non-square frame is registered in both orientations; a square
        // frame is registered once.
        var frameSizes = useRasterMediaName && origFrameSize.Width != origFrameSize.Height
          ? new[] { origFrameSize, new Size(origFrameSize.Height, origFrameSize.Width) }
          : new[] { origFrameSize };

        foreach (var frameSize in frameSizes)
        {
          SizeF size = new SizeF(frameSize.Width, frameSize.Height);
          size = new SizeF(size.Width + padding.Horizontal, size.Height + padding.Vertical);
          // A non-raster name is, for example, MediaName A3 at 420×297 giving "YCT A3 (420.00 x
          // 297.00 " followed by the unit label and ")".
          var paperName = useRasterMediaName ? PlotterConfigHelper.GetRasterMediaName(frame.MediaName, frameSize) : string.Format("YCT {0} ({1:F2} x {2:F2} {3})", frame.MediaName, frameSize.Width, frameSize.Height, MM);
          int[] existingRaster;
          // Reuse needs all four margins equal and the stored values to match. For example, a
          // 100×50 frame with Horizontal and Vertical padding of 10 and every margin 5 gives size
          // 110×60, so the expected values are {1100, 600, 50, 50, 50, 50, -1}.
          if (rasterPapers != null && padding.Left == padding.Top && padding.Left == padding.Right && padding.Left == padding.Bottom &&
              rasterPapers.TryGetValue(paperName, out existingRaster) && SameRasterPaper(existingRaster, new[] {
                (int)Math.Round(size.Width * 10), (int)Math.Round(size.Height * 10), (int)Math.Round(padding.Left * 10), (int)Math.Round(padding.Top * 10), (int)Math.Round(padding.Right * 10), (int)Math.Round(padding.Bottom * 10), -1 }))
          {
            Logger.Default.Debug(string.Format("复用已存在图幅：{0}", paperName));
            continue;
          }

          int retval = -1;

          // Selects the gplot.dll export on newer hosts and gplt.dll otherwise. Both receive
          // size.Height as the first paper dimension and size.Width as the second.
          if (AppHelper.IsGStart2023Up)
          {
            retval = Gstar23PlotWarp.AddCustomPaper(
              pc3Name,
              paperName,
              useRasterMediaName ? Math.Round(size.Height * 10.0) : size.Height,
              useRasterMediaName ? Math.Round(size.Width * 10.0) : size.Width,
              useRasterMediaName ? Math.Round(padding.Left * 10.0) : padding.Left,
              useRasterMediaName ? Math.Round(padding.Top * 10.0) : padding.Top,
              useRasterMediaName ? Math.Round(padding.Right * 10.0) : padding.Right,
              useRasterMediaName ? Math.Round(padding.Bottom * 10.0) : padding.Bottom,
              useRasterMediaName ? 2 : 1);
          }
          else
          {
            retval = GstarPlotWarp.AddCustomPaper(
              pc3Name,
              paperName,
              useRasterMediaName ? Math.Round(size.Height * 10.0) : size.Height,
              useRasterMediaName ? Math.Round(size.Width * 10.0) : size.Width,
              useRasterMediaName ? Math.Round(padding.Left * 10.0) : padding.Left,
              useRasterMediaName ? Math.Round(padding.Top * 10.0) : padding.Top,
              useRasterMediaName ? Math.Round(padding.Right * 10.0) : padding.Right,
              useRasterMediaName ? Math.Round(padding.Bottom * 10.0) : padding.Bottom,
              useRasterMediaName ? 2 : 1);
          }

          Logger.Default.Debug(string.Format("添加图幅：{0}，{1}", paperName, retval));
          // A nonzero return fails only in strict mode; otherwise it is just logged.
          if (PlotterConfigHelper.RequireConfigurationWriteSuccess && retval != 0)
            throw new IOException("浩辰纸张写入失败：" + paperName + "，错误码：" + retval);
        }
      }
    }
    /// <summary>
    /// Native AddCustomPaper export of gplt.dll with Unicode strings. SavePc3 treats a return of 0
    /// as success.
    /// </summary>
    class GstarPlotWarp
    {
      [DllImport("gplt.dll", EntryPoint = "AddCustomPaper", CharSet = CharSet.Unicode)]
      internal static extern int AddCustomPaper(
        string pPc3, string pPaperName,
        double dPaperWidht, double dPaperHeight,
        double dLeftMar, double dTopMar,
        double dRightMar, double dBottomMar,
        int iPaperUnit);
    }
    /// <summary>
    /// Same signature bound to gplot.dll, which SavePc3 uses when AppHelper.IsGStart2023Up is true.
    /// </summary>
    class Gstar23PlotWarp
    {
      [DllImport("gplot.dll", EntryPoint = "AddCustomPaper", CharSet = CharSet.Unicode)]
      internal static extern int AddCustomPaper(
        string pPc3, string pPaperName,
        double dPaperWidht, double dPaperHeight,
        double dLeftMar, double dTopMar,
        double dRightMar, double dBottomMar,
        int iPaperUnit);
    }
  }
}
