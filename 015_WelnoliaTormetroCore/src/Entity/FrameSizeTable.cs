/*
 * Moves the frame list to and from a table of name, width and height rows, and stages edits to it
 * before writing them back. Import validates and de-duplicates the rows and pairs each one with an
 * existing frame by output size, so that frame's stored fields carry over. Otherwise it builds a
 * standard or custom frame, keeping frame IDs unique and custom frames at 200 or fewer. Edit
 * snapshots the frame collection and configuration when created and lets Read, Add and Remove
 * change a working copy. Commit writes that copy only if nothing changed meanwhile, keeping file
 * backups to roll back a failed save.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.Plotter;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Welnolia.Tormetro.Core.Entity
{
    internal static class FrameSizeTable
    {
        /// <summary>
        /// The key keeps orientation, so 420x297 and 297x420 are separate entries.
        /// </summary>
        private static string Key(int width, int height) { return width.ToString(CultureInfo.InvariantCulture) + 'x' + height.ToString(CultureInfo.InvariantCulture); }
        private static string AutomaticName(int width, int height) { return width.ToString(CultureInfo.InvariantCulture) + "mm×" + height.ToString(CultureInfo.InvariantCulture) + "mm"; }
        private static InvalidDataException Error(Row row, string text) { return new InvalidDataException("第" + row.Line.ToString(CultureInfo.CurrentCulture) + "行：" + text); }

        public static List<Row> Export(IEnumerable<Frame> frames)
        {
            List<Row> rows = new List<Row>();
            foreach (Frame frame in frames)
            {
                Size size = frame.Measurement;
                size = frame.MeasurementWithDirection;
                // Rows carry the directional measurement and are numbered from 2 upward in list
                // order.
                rows.Add(new Row(rows.Count + 2, frame.DisplayName,
                    size.Width, size.Height));
            }
            return rows;
        }
        public static int CountCustom(IEnumerable<Frame> frames)
        {
            int count = 0;
            foreach (Frame frame in frames) if (!FrameSizeRules.IsStandardSeries(frame)) count++;
            return count;
        }
        /// <summary>
        /// The first pass checks every row and keeps only the first row for each exact width and
        /// height; the second pass turns each kept row into a frame. Nothing is returned, and so
        /// nothing is replaced, unless every check passes.
        /// </summary>
        public static List<Frame> Import(IEnumerable<Row> input, IEnumerable<Frame> existing)
        {
            List<Row> rows = new List<Row>();
            Dictionary<string, Row> by = new Dictionary<string, Row>();
            foreach (Row row in input)
            {
                if (row.Width < 1 || row.Width > 999999 || row.Height < 1 || row.Height > 999999) throw Error(row, "宽度和高度必须是1～999999的整数毫米值。");
                FrameSize size; FrameExtent extent; FrameRounding rounding;
                bool standard = FrameSizeRules.TryClassify(
                    new Size(row.Width, row.Height), out size, out extent, out rounding);
                string name = (row.Name ?? "").Trim();
                // The 10-character limit applies only to names of non-standard sizes, and a name
                // equal to the automatic name in either orientation is let through however long it
                // is.
                if (!standard && name.Length > 10 && name != AutomaticName(row.Width, row.Height)
                    && name != AutomaticName(row.Height, row.Width))
                    throw Error(row, "图幅名称不能超过10个字符。");
                string key = Key(row.Width, row.Height);
                if (!by.ContainsKey(key)) { by.Add(key, row); rows.Add(row); }
            }
            // Refuses an empty table rather than return an empty list that would replace every
            // frame.
            if (rows.Count == 0) throw new InvalidDataException("图幅表没有有效尺寸，不能用空表覆盖当前图幅列表。");

            List<Frame> oldFrames = new List<Frame>(existing);
            List<Frame> result = new List<Frame>();
            Dictionary<decimal, bool> frameIds = new Dictionary<decimal, bool>();
            foreach (Row row in rows)
            {
                // A row whose swapped size is also in the table gets a direction: with rows
                // 420×297 and 297×420, the first becomes Landscape and the second Portrait. A lone
                // row or a square one gets None.
                bool hasCounter = row.Width != row.Height && by.ContainsKey(Key(row.Height, row.Width));
                DirectionMode rowDirection = !hasCounter ? DirectionMode.None
                    : (row.Width > row.Height ? DirectionMode.Landscape : DirectionMode.Portrait);
                Size canonical = new Size(Math.Max(row.Width, row.Height), Math.Min(row.Width, row.Height));
                FrameSize size; FrameExtent extent; FrameRounding rounding;
                bool standardCanonical = FrameSizeRules.TryClassify(canonical, out size, out extent, out rounding);
                // Standard sizes always take the computed standard name, whatever the row says;
                // other sizes use the row's name or, when it is blank, the automatic one.
                string rowName = standardCanonical
                    ? Frame.ComputeStandardDisplayFrameName(size, extent)
                    : (row.Name ?? "").Trim();
                if (rowName.Length == 0) rowName = AutomaticName(row.Width, row.Height);

                List<Frame> matches = new List<Frame>();
                foreach (Frame frame in oldFrames)
                {
                    Size oldMeasure = frame.Measurement;
                    Size output = frame.MeasurementWithDirection;
                    bool matchesRow = output.Width == row.Width && output.Height == row.Height;
                    // An old frame without a direction may also match a lone row by canonical
                    // size, so a row listed in either orientation can keep that frame.
                    if (!hasCounter && frame.DirectionMode == DirectionMode.None)
                        matchesRow = Math.Max(oldMeasure.Width, oldMeasure.Height) == canonical.Width
                            && Math.Min(oldMeasure.Width, oldMeasure.Height) == canonical.Height;
                    if (matchesRow) matches.Add(frame);
                }
                if (matches.Count > 1)
                    throw Error(row, "当前库有多个相同输出尺寸的旧图幅身份，三列表无法唯一保留方向和字段；请使用完整配置包备份。");

                Frame target;
                Size fixedOutput;
                // A single match is reused only when a paired row's direction agrees with it.
                // Reuse goes through a JSON copy carrying the new name, so the old Frame object
                // stays unchanged and fields outside the table carry over.
                if (matches.Count == 1 && (!hasCounter || matches[0].DirectionMode == rowDirection))
                {
                    JObject current = JObject.FromObject(matches[0]);
                    current["Name"] = rowName;
                    if (!matches[0].IsStandard && rowName != matches[0].DisplayName) current["Name2"] = rowName;
                    target = current.ToObject<Frame>();
                }
                else
                {
                    // A new standard frame is built only when all three rounding flags are set,
                    // meaning the long side is exactly the stretched base length, and when any
                    // fixed size for that size and extent equals the canonical size. It is kept
                    // only if its own measurement matches; otherwise a custom frame takes the row
                    // name.
                    Frame candidate = standardCanonical
                        && (rounding & (FrameRounding.Nearest | FrameRounding.Down | FrameRounding.Up))
                            == (FrameRounding.Nearest | FrameRounding.Down | FrameRounding.Up)
                        && (!Frame.FrameQuerier.TryGetFixedSize(size, extent, out fixedOutput) || fixedOutput == canonical)
                        ? new Frame(size, extent, rowDirection) : null;
                    target = candidate != null && candidate.Measurement == canonical
                        ? candidate : new Frame(rowName, canonical, rowDirection);
                }
                if (frameIds.ContainsKey(target.ID)) throw Error(row, "尺寸方向不能唯一映射到旧图幅身份，未覆盖当前图幅列表。");
                frameIds.Add(target.ID, true); result.Add(target);
            }
            // The 200 limit is checked on the final list only, so the caller's frames are
            // untouched when it fails.
            if (CountCustom(result) > 200)
                throw new InvalidDataException("最终自定义图幅超过200个，未导入任何图幅。");
            return result;
        }

        /// <summary>
        /// Builds a comparable snapshot: a copy sorted by ID and serialized to JSON, so the order
        /// of the collection does not affect it.
        /// </summary>
        private static string Identity(IEnumerable<Frame> frames)
        {
            List<Frame> list = new List<Frame>(frames);
            foreach (Frame frame in list) { Size synchronize = frame.Measurement; }
            list.Sort(delegate (Frame a, Frame b) { return a.ID.CompareTo(b.ID); });
            return JsonConvert.SerializeObject(list);
        }

        internal sealed class Row
        {
            public int Line;
            public string Name;
            public int Width;
            public int Height;

            public Row(int line, string name, int width, int height) { Line = line; Name = name; Width = width; Height = height; }
        }

        internal sealed class Edit
        {
            private readonly string originalIdentity;
            private readonly string configuration;
            private readonly int revision;
            public readonly List<Frame> Original;
            public List<Frame> Frames { get; private set; }
            public bool HasImport { get; private set; }

            /// <summary>
            /// Reloads the collection from file, then deserializes Original and Frames separately
            /// from one snapshot so working edits never reach Original. The configuration name and
            /// revision recorded here are what Commit checks later.
            /// </summary>
            public Edit()
            {
                FrameCollection.Instance.ReadFromFile();
                originalIdentity = Identity(FrameCollection.Instance);
                Original = JsonConvert.DeserializeObject<List<Frame>>(originalIdentity);
                Frames = JsonConvert.DeserializeObject<List<Frame>>(originalIdentity);
                configuration = ConfigurationLibrary.ReadIndex().Current;
                revision = ConfigurationLibrary.Revision;
            }

            public void Read(string path)
            {
                // Import matches against Original, not the working list, and replaces Frames
                // entirely, so earlier Add and Remove calls are dropped.
                List<Frame> imported = FrameSizeTable.Import(FrameTableWorkbook.Read(path), Original);
                Frames = imported;
                HasImport = true;
            }
            public void Add(Frame frame)
            {
                if (frame == null) throw new ArgumentNullException("frame");
                // Rejects a frame that shares an ID or a display name, ignoring case; the custom
                // limit applies only when the new frame is itself custom.
                foreach (Frame item in Frames)
                    if (item.ID == frame.ID || string.Equals(item.DisplayName, frame.DisplayName, StringComparison.OrdinalIgnoreCase))
                        throw new InvalidOperationException("已存在同名或相同尺寸的图幅。");
                if (!FrameSizeRules.IsStandardSeries(frame) && FrameSizeTable.CountCustom(Frames) >= 200)
                    throw new InvalidOperationException("自定义图幅最多200个，请先删除不需要的图幅。");
                Frames.Add(frame); HasImport = true;
            }
            public void Remove(IList<Frame> selected)
            {
                // All selected frames are checked before any is removed, so a single standard
                // frame blocks the whole removal.
                foreach (Frame frame in selected) if (FrameSizeRules.IsStandardSeries(frame)) throw new InvalidOperationException("内置标准图幅和标准加长图幅不能删除。");
                foreach (Frame frame in selected) Frames.Remove(frame);
                if (selected.Count > 0) HasImport = true;
            }
            public void Commit()
            {
                // Nothing is written unless an import, add or remove has happened since creation
                // or since the last successful commit.
                if (!HasImport) return;
                // Refuses to write over changes made elsewhere: the revision, the current
                // configuration and the frame snapshot must all still equal those taken in the
                // constructor.
                if (revision != ConfigurationLibrary.Revision || configuration != ConfigurationLibrary.ReadIndex().Current
                    || originalIdentity != Identity(FrameCollection.Instance)) throw new InvalidOperationException("当前配置或图幅已变化，请重新打开图幅管理后再确认。");
                string recovery = Path.Combine(PathHelper.TempPath, Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(recovery);
                string framePath = PathHelper.GetFramePath(), settingsPath = PathHelper.GetSettingsPath();
                bool frameExisted = File.Exists(framePath), settingExisted = File.Exists(settingsPath);
                bool committed = false, touched = false;
                bool oldPlottingGuard = PlotterConfigHelper.RequireConfigurationWriteSuccess;
                List<Frame> oldFrames = new List<Frame>(FrameCollection.Instance);
                int oldVersion = YCTSettings.Instance.ConfigVersion;
                try
                {
                    ConfigurationPackage.Export(Path.Combine(recovery, "before.yctconfig"));
                    if (frameExisted) File.Copy(framePath, Path.Combine(recovery, "frame"));
                    if (settingExisted) File.Copy(settingsPath, Path.Combine(recovery, "setting"));
                    // Once the backups exist, touched is set; a failure before this point is
                    // rethrown as is, and the recovery folder is deleted.
                    touched = true;
                    PlotterConfigHelper.RequireConfigurationWriteSuccess = true;
                    FrameCollection.Instance.Clear();
                    foreach (Frame frame in Frames) FrameCollection.Instance.Add(frame);
                    YCTSettings.Instance.ConfigVersion = 2;
                    YCTSettings.Instance.Save();
                    FrameCollection.Instance.Save();
                    ConfigurationLibrary.SaveCurrent();
                    HasImport = false;
                }
                catch (Exception error)
                {
                    if (!touched) throw;
                    // Setting committed keeps the recovery folder, so its path, given in the
                    // message, still exists.
                    committed = true;
                    Exception restoreError = null;
                    // Each file is restored on its own: copied back if it existed, deleted if it
                    // did not. A restore failure is kept and reported, and if both restores fail
                    // only the later one is reported.
                    try { if (frameExisted) File.Copy(Path.Combine(recovery, "frame"), framePath, true); else if (File.Exists(framePath)) File.Delete(framePath); }
                    catch (Exception e) { restoreError = e; }
                    try { if (settingExisted) File.Copy(Path.Combine(recovery, "setting"), settingsPath, true); else if (File.Exists(settingsPath)) File.Delete(settingsPath); }
                    catch (Exception e) { restoreError = e; }
                    YCTSettings.Instance.ConfigVersion = oldVersion;
                    FrameCollection.Instance.Clear();
                    foreach (Frame frame in oldFrames) FrameCollection.Instance.Add(frame);
                    throw new IOException("图幅列表未完成保存。纸张可能已部分更新，请检查后重试。" + (restoreError == null ? "原图幅列表已恢复。" : "数据文件恢复失败：" + restoreError.Message) + "恢复材料：" + recovery, error);
                }
                finally
                {
                    // Restores the previous guard value on every path; the frames-changed
                    // notification fires on success and on a failed save alike, once backups were
                    // made.
                    PlotterConfigHelper.RequireConfigurationWriteSuccess = oldPlottingGuard;
                    if (!committed) { try { Directory.Delete(recovery, true); } catch (Exception cleanup) { Logger.Default.Warn(cleanup); } }
                    if (touched) ConfigurationLibrary.NotifyFramesChanged();
                }
            }
        }
    }
}
