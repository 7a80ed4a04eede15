/*
 * Keeps the shared frame list behind a lazily loaded singleton. It loads from a JSON file, or from
 * the default standard sizes when the file is missing or unreadable. Edits and reads go through a
 * lock on the private list, and readers work on ToArray snapshots so later edits don't disturb
 * them. Save writes the JSON via a temp file and then pushes the frames into the plotter
 * configuration; SaveTextRegions writes only the JSON. KillInstance drops the singleton so the
 * next Instance read reloads from disk.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Welnolia.Tormetro.Core.Common;
using Welnolia.Tormetro.Core.Plotter;

namespace Welnolia.Tormetro.Core.Entity
{
    /// <summary>
    ///     图框列表，以JSON保存在 AllUsers\frame；文件不存在时为默认的标准图框(并写出)
    /// </summary>
    internal class FrameCollection : IEnumerable<Frame>
    {
        private static readonly object SyncRoot = new object();
        private static FrameCollection _instance;
        private readonly List<Frame> _frames = new List<Frame>();

        public static FrameCollection Instance
        {
            get
            {
                // Loading happens inside the lock, so concurrent first callers wait and share one
                // instance. If ReadFromFile throws, _instance stays null and the next access tries
                // again.
                lock (SyncRoot)
                {
                    if (_instance == null)
                    {
                        // The collection is filled completely before it is published, so no caller
                        // sees a half-loaded list.
                        var collection = new FrameCollection();
                        collection.ReadFromFile();
                        _instance = collection;
                    }
                    return _instance;
                }
            }
        }

        /// <summary>
        ///     图标库版本；大于0时可按图标库快速读取图框，未配置时为0
        /// </summary>
        public int IconLibraryVersion { get; set; }

        /// <summary>
        ///     丢弃单例，下次访问 Instance 时重新读取
        /// </summary>
        public void KillInstance()
        {
            lock (SyncRoot)
            {
                // Only the current singleton clears it; calling this on a stale or separately
                // created collection does nothing.
                if (ReferenceEquals(_instance, this))
                {
                    _instance = null;
                }
            }
        }

        /// <summary>
        ///     标准图幅 A0~A4 及其常用加长
        /// </summary>
        public static List<Frame> CreateDefaultFrames()
        {
            var frames = new List<Frame>();
            // One frame per size and extent pair in InitialExtents.
            foreach (var item in Frame.FrameQuerier.InitialExtents)
            {
                foreach (var extent in item.Value)
                {
                    frames.Add(new Frame(item.Key, extent));
                }
            }
            return frames;
        }

        public void ReadFromFile()
        {
            List<Frame> frames = null;
            string path = PathHelper.GetFramePath();
            if (File.Exists(path))
            {
                try
                {
                    frames = JsonConvert.DeserializeObject<List<Frame>>(File.ReadAllText(path));
                }
                catch (Exception ex)
                {
                    Logger.Default.Error("读取图框列表失败，使用默认图框：" + path, ex);
                }
            }
            // absent is computed before the defaults are filled in, so it is true only when no
            // file existed. A corrupt file, or one holding "null", gets defaults in memory but is
            // not overwritten on disk.
            bool absent = frames == null && !File.Exists(path);
            if (frames == null)
            {
                frames = CreateDefaultFrames();
            }
            // Null entries in the JSON array are dropped so later loops over frames need no null
            // checks.
            frames.RemoveAll(p => p == null);
            // Contents are swapped under the lock, so readers see either the old list or the new
            // one.
            lock (_frames)
            {
                _frames.Clear();
                _frames.AddRange(frames);
            }
            // 文件不存在时写出默认图框，配置库导出当前配置时需要它
            if (absent)
            {
                try
                {
                    // A write failure here is logged; the loaded frames stay in memory.
                    SaveTextRegions();
                }
                catch (Exception ex)
                {
                    Logger.Default.Error("写入默认图框失败：" + path, ex);
                }
            }
        }

        /// <summary>
        ///     保存图框列表并把图框写入打印机配置的自定义纸张。
        ///     RequireConfigurationWriteSuccess 时纸张写入失败会抛出，否则只记录日志
        /// </summary>
        public void Save()
        {
            SaveTextRegions();
            try
            {
                // This runs after the JSON is saved, so when a printer write failure is only
                // logged, the frame list on disk is already updated.
                PlotterConfigHelper.SaveCustomFrame(this, YCTSettings.Instance.PrintSettings.Padding);
            }
            catch (Exception ex)
            {
                if (PlotterConfigHelper.RequireConfigurationWriteSuccess)
                {
                    throw;
                }
                Logger.Default.Error("图框写入打印配置失败", ex);
            }
        }

        /// <summary>
        ///     只保存图框列表(含文字区域)，不改打印机配置
        /// </summary>
        public void SaveTextRegions()
        {
            string path = PathHelper.GetFramePath();
            string temp = path + ".tmp";
            // Writing to a temp file first means a failure mid-serialisation leaves the previous
            // file untouched.
            File.WriteAllText(temp, JsonConvert.SerializeObject(ToArray(), Formatting.Indented));
            if (File.Exists(path)) File.Delete(path);
            File.Move(temp, path);
        }

        public void Clear()
        {
            lock (_frames)
            {
                _frames.Clear();
            }
        }

        public void Add(Frame frame)
        {
            lock (_frames)
            {
                _frames.Add(frame);
            }
        }

        public bool Remove(Frame frame)
        {
            lock (_frames)
            {
                return _frames.Remove(frame);
            }
        }

        public Frame[] ToArray()
        {
            lock (_frames)
            {
                return _frames.ToArray();
            }
        }

        public bool ContainsName(string name)
        {
            // Matching is case-insensitive on DisplayName and runs over a snapshot, so the lock
            // isn't held during the loop.
            foreach (var frame in ToArray())
            {
                if (string.Equals(frame.DisplayName, name, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        ///     按图纸中保存的图框ID找图框。旧版标准图框ID不含方向，按尺寸与加长部分匹配
        /// </summary>
        public Frame ResolveStoredFrame(decimal id)
        {
            var frames = ToArray();
            foreach (var frame in frames)
            {
                if (frame.ID == id)
                {
                    return frame;
                }
            }
            // Exact ID matches are tried first. For IDs below 1,000,000, the first standard frame
            // whose low six digits match is returned; for example, ID 42 matches a standard frame
            // with ID 2000042.
            if (id >= 0 && id < 1000000)
            {
                foreach (var frame in frames)
                {
                    if (frame.IsStandard && frame.ID % 1000000 == id)
                    {
                        return frame;
                    }
                }
            }
            return null;
        }

        /// <summary>
        ///     所有图框的短边/长边比的最小值、最大值，以及最短的短边(mm)
        /// </summary>
        public void GetChangkuanbi(out double minChangkuanbi, out double maxChangkuanbi, out double minChangkuan)
        {
            minChangkuanbi = double.MaxValue;
            maxChangkuanbi = 0;
            minChangkuan = double.MaxValue;
            foreach (var frame in ToArray())
            {
                var size = frame.Measurement;
                double shortSide = Math.Min(size.Width, size.Height);
                double longSide = Math.Max(size.Width, size.Height);
                // Frames with no positive long side are skipped, which avoids dividing by zero.
                if (longSide <= 0) continue;
                // For example, A3 at 420 × 297 gives 297 / 420 ≈ 0.707.
                minChangkuanbi = Math.Min(minChangkuanbi, shortSide / longSide);
                maxChangkuanbi = Math.Max(maxChangkuanbi, shortSide / longSide);
                minChangkuan = Math.Min(minChangkuan, shortSide);
            }
            // maxChangkuanbi stays 0 when no positive ratio was found; then all three outputs
            // become 0 instead of staying at MaxValue.
            if (maxChangkuanbi == 0)
            {
                minChangkuanbi = 0;
                minChangkuan = 0;
            }
        }

        public IEnumerator<Frame> GetEnumerator()
        {
            // Enumerates a snapshot, so frames may be added or removed during a foreach without
            // affecting that loop.
            return ((IEnumerable<Frame>)ToArray()).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
