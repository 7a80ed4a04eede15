/*
 * Lets plot output be written to a uniquely named temporary file beside the target and only then
 * moved into place, so a partial plot does not land at the target path. Callers write to Path,
 * call Commit on success and always dispose; Dispose removes the temporary file only when no
 * commit happened.
 */
using System;
using System.IO;

namespace Welnolia.Tormetro.Core.Common
{
    /// <summary>
    ///     先写到目标旁的临时文件(扩展名相同)，Commit 时替换目标；未提交即释放则删除临时文件
    /// </summary>
    internal sealed class PendingPlotFile : IDisposable
    {
        private readonly string _finalPath;
        private bool _committed;

        public PendingPlotFile(string finalPath)
        {
            _finalPath = System.IO.Path.GetFullPath(finalPath);
            string directory = System.IO.Path.GetDirectoryName(_finalPath);
            Directory.CreateDirectory(directory);
            // For example, D:\out\A1.pdf gives D:\out\~A1.<32 hex digits>.pdf; the GUID keeps
            // concurrent plots to the same target from sharing a temporary file.
            Path = System.IO.Path.Combine(directory,
                "~" + System.IO.Path.GetFileNameWithoutExtension(_finalPath) + "." + Guid.NewGuid().ToString("N") +
                System.IO.Path.GetExtension(_finalPath));
        }

        /// <summary>
        ///     临时文件路径
        /// </summary>
        public string Path { get; private set; }

        public string FinalPath
        {
            get { return _finalPath; }
        }

        /// <summary>
        ///     用临时文件替换目标文件
        /// </summary>
        public void Commit()
        {
            if (_committed)
            {
                return;
            }
            if (!File.Exists(Path))
            {
                throw new FileNotFoundException("打印文件未生成：" + Path, Path);
            }
            if (File.Exists(_finalPath))
            {
                // The old target is deleted first because File.Move throws when the destination
                // already exists.
                File.Delete(_finalPath);
            }
            File.Move(Path, _finalPath);
            _committed = true;
        }

        public void Dispose()
        {
            if (_committed)
            {
                return;
            }
            try
            {
                if (File.Exists(Path))
                {
                    File.Delete(Path);
                }
            }
            catch (Exception ex)
            {
                // A failed cleanup is only logged, so Dispose does not throw out of a using block.
                Logger.Default.Warn("删除临时打印文件失败：" + Path, ex);
            }
        }
    }
}
