/*
 * Keeps a library of named settings profiles on disk, where each profile is a zipped package in
 * the ConfigProfiles folder and index.json lists the names and the current one. Each operation
 * reads and checks the index, builds or copies packages in a temporary work folder, and proves
 * them with Inspect by extracting and parsing them. Changes are staged in a PendingImport, whose
 * Commit writes the packages and then the index, imports the selected profile into the active
 * settings, and rolls back from backups on failure. Commit compares the on-disk index with the
 * snapshot taken when the PendingImport was created, so any change in between is refused. Revision
 * and the three events tell listeners when active settings, frames or the list changed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Welnolia.Tormetro.Core.Common.Utility;
using Welnolia.Tormetro.Core.Entity;

namespace Welnolia.Tormetro.Core.Common
{
    internal static class ConfigurationLibrary
    {
        public static event EventHandler Applied;
        public static event EventHandler FramesChanged;
        public static event EventHandler ListChanged;
        /// <summary>
        /// Incremented by NotifyApplied and NotifyFramesChanged, so a reader can compare a stored
        /// value to tell whether anything was applied since.
        /// </summary>
        public static int Revision { get; private set; }

        public static string DirectoryPath
        {
            get { return Path.Combine(PathHelper.AppDataPath, "ConfigProfiles"); }
        }
        static string IndexPath { get { return Path.Combine(DirectoryPath, "index.json"); } }
        /// <summary>
        /// Validates before building the path, so every package lookup, including names read from
        /// the index, throws ArgumentException on a bad name.
        /// </summary>
        static string PackagePath(string name) { ValidateName(name); return Path.Combine(DirectoryPath, name + ".yctconfig"); }

        public static void ValidateName(string name)
        {
            // Accepts 1 to 40 characters with no surrounding whitespace, no trailing period and no
            // invalid file-name character; "a." and " a" are both rejected.
            if (string.IsNullOrEmpty(name) || name.Length > 40 || name != name.Trim()
                || name.EndsWith(".", StringComparison.Ordinal) || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0) throw new ArgumentException("配置名须为1～40个合法文件名字符，不能以空格或句点结尾。");
            // Reserved device names are checked on the part before the first dot, ignoring case,
            // so "nul.txt" maps to "NUL" and is rejected; "COM1" is rejected, but "COM0" and
            // "COM10" pass the length-4, digit 1–9 test.
            string base_ = name.Split('.')[0].ToUpperInvariant();
            if (base_ == "CON" || base_ == "PRN" || base_ == "AUX" || base_ == "NUL" || (base_.Length == 4 && (base_.StartsWith("COM") || base_.StartsWith("LPT")) && base_[3] >= '1' && base_[3] <= '9')) throw new ArgumentException("配置名不能使用Windows保留名称。");
        }
        public static Index ReadIndex()
        {
            // A missing index means an empty library with Current null, which EnsureCurrent treats
            // as needing a first profile.
            if (!File.Exists(IndexPath)) return new Index();
            Index index = ReadIndexFile(IndexPath, false);
            // Every listed profile must have its package file, so no operation runs against a
            // partial library.
            foreach (string name in index.Profiles)
                if (!File.Exists(PackagePath(name))) throw new IOException("配置文件缺失：" + name);
            return index;
        }
        /// <summary>
        /// Checks the raw JSON shape before deserializing, so wrong types give InvalidDataException
        /// rather than conversion errors; bundle is true for exported multi-profile archives, which
        /// must list at least one profile and name a current one.
        /// </summary>
        static Index ReadIndexFile(string path, bool bundle)
        {
            JObject root = JObject.Parse(File.ReadAllText(path));
            if (root["profiles"] == null || root["profiles"].Type != JTokenType.Array || root["current"] == null) throw new InvalidDataException("配置索引缺少配置列表或当前项。");
            if (root["current"].Type != JTokenType.Null && root["current"].Type != JTokenType.String) throw new InvalidDataException("配置索引的当前项必须是配置名称。");
            foreach (JToken token in root["profiles"]) if (token.Type != JTokenType.String) throw new InvalidDataException("配置索引包含无效名称。");
            Index index = root.ToObject<Index>();
            if (index == null || index.Profiles == null || (bundle && index.Profiles.Count == 0)) throw new InvalidDataException("配置索引为空或无效。");
            Dictionary<string, bool> seen = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
            // Duplicates are found ignoring case, so "Work" and "work" in one list are rejected.
            foreach (string p in index.Profiles) { ValidateName(p); if (seen.ContainsKey(p)) throw new InvalidDataException("配置名重复：" + p); seen.Add(p, true); }
            // && binds tighter than ||, so this fails when a bundle has no current, or when a
            // current is named but not listed.
            if (bundle && index.Current == null || (index.Current != null && !seen.ContainsKey(index.Current))) throw new InvalidDataException("配置索引的当前项不在列表中。");
            // Rewrites Current to the list's own spelling, so later ordinal comparisons against
            // list entries match.
            if (index.Current != null) index.Current = FindName(index, index.Current);
            return index;
        }
        static string FindName(Index index, string name)
        {
            // Returns the list's spelling of the name, or null when absent; callers use it both as
            // an existence test and to normalize case.
            return index.Profiles.Find(p => string.Equals(p, name, StringComparison.OrdinalIgnoreCase));
        }
        static string IndexIdentity(Index index)
        {
            // The serialized JSON is both the file content and the snapshot Commit compares, so
            // any difference in order, case or current counts as a change.
            return JsonConvert.SerializeObject(index);
        }
        static string NewTemp()
        {
            // Each call makes a fresh unique folder; callers pair it with Clean in a finally
            // block.
            string path = Path.Combine(PathHelper.TempPath, Guid.NewGuid().ToString("N")); Directory.CreateDirectory(path); return path;
        }
        /// <summary>
        /// Cleanup failures are only logged, so a Clean inside finally never replaces the exception
        /// that is already in flight.
        /// </summary>
        static void Clean(string path) { try { if (Directory.Exists(path)) Directory.Delete(path, true); } catch (Exception ex) { Logger.Default.Warn(ex); } }
        /// <summary>
        /// Checks every entry name before ZipHelper writes anything, so a bad archive is refused
        /// whole. Rooted paths, colons, empty, "." or ".." segments, segments ending in a dot or
        /// space, and entries that differ only in case are rejected; a trailing separator is
        /// trimmed so folder entries like "AllUsers/" pass. "../x" fails on its ".." segment.
        /// </summary>
        internal static void ExtractChecked(string fileName, string destination)
        {
            // Ending the prefix with a separator stops a sibling such as "work2" from matching
            // "work".
            string prefix = Path.GetFullPath(destination).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            Dictionary<string, bool> seen = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
            using (FileStream stream = File.OpenRead(fileName)) using (ICSharpCode.SharpZipLib.Zip.ZipFile zip = new ICSharpCode.SharpZipLib.Zip.ZipFile(stream))
            foreach (ICSharpCode.SharpZipLib.Zip.ZipEntry entry in zip)
            {
                string rel = entry.Name.Replace('/', Path.DirectorySeparatorChar);
                if (string.IsNullOrEmpty(rel) || Path.IsPathRooted(rel) || rel.IndexOf(':') >= 0) throw new InvalidDataException("配置包含无效路径。");
                foreach (string c in rel.TrimEnd(Path.DirectorySeparatorChar).Split(Path.DirectorySeparatorChar)) if (c == "." || c == ".." || c.Length == 0 || c.EndsWith(".") || c.EndsWith(" ") || c.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0) throw new InvalidDataException("配置包含无效路径。");
                string full = Path.GetFullPath(Path.Combine(destination, rel));
                // The containment test runs on the fully resolved path, so any entry that resolves
                // outside the destination is caught.
                if (!full.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) || seen.ContainsKey(full)) throw new InvalidDataException("配置包含越界或重复文件。");
                seen.Add(full, true);
            }
            ZipHelper.UnZipFile(fileName, destination);
        }
        /// <summary>
        /// Validates one extracted profile: an index.json or a nested ConfigProfiles folder would
        /// mean a bundle or a library, not a single profile. AllUsers/setting and AllUsers/frame
        /// must parse, and frames must be non-null with unique IDs.
        /// </summary>
        static YCTSettings ReadSettings(string directory)
        {
            if (File.Exists(Path.Combine(directory, "index.json"))) throw new InvalidDataException("单份配置中不能包含配置合集索引。");
            // The loop throws on the first match, so it works as an existence test.
            foreach (string nested in Directory.GetDirectories(directory, "ConfigProfiles", SearchOption.AllDirectories)) throw new InvalidDataException("单份配置中不能嵌套配置库。");
            string configDir = Path.Combine(directory, "AllUsers");
            string settingFile = Path.Combine(configDir, "setting");
            if (!File.Exists(settingFile)) throw new InvalidDataException("配置缺少AllUsers/setting。");
            YCTSettings settings = JsonConvert.DeserializeObject<YCTSettings>(File.ReadAllText(settingFile));
            if (settings == null) throw new InvalidDataException("配置设置无效。");
            string frameFile = Path.Combine(configDir, "frame");
            if (!File.Exists(frameFile)) throw new InvalidDataException("配置缺少AllUsers/frame。");
            List<Frame> frames = JsonConvert.DeserializeObject<List<Frame>>(File.ReadAllText(frameFile));
            if (frames == null) throw new InvalidDataException("配置图幅列表无效。");
            Dictionary<decimal, bool> ids = new Dictionary<decimal, bool>();
            foreach (Frame frame in frames) { if (frame == null || ids.ContainsKey(frame.ID)) throw new InvalidDataException("配置图幅为空或身份重复。"); ids.Add(frame.ID, true); }
            // Only the returned object gets the fallback scale of 100; the package is left
            // unchanged.
            if (settings.PaperScale == 0) settings.PaperScale = 100;
            return settings;
        }
        /// <summary>
        /// The validation gate used before any package enters the library or is applied; its
        /// temporary folder is removed even when reading throws.
        /// </summary>
        static YCTSettings Inspect(string fileName)
        {
            string work = NewTemp();
            try { ExtractChecked(fileName, work); return ReadSettings(work); }
            finally { Clean(work); }
        }
        public static YCTSettings Preview(string name) { return Inspect(PackagePath(name)); }
        public static void EnsureCurrent()
        {
            // When no current profile exists, exports the active state as a new profile under a
            // free default name; if the base name and the name with 2 are taken, the loop settles
            // on 3.
            Index index = ReadIndex(); if (index.Current != null) return;
            string name = "易出图（默认）"; int n = 2; while (FindName(index, name) != null) name = "易出图（默认）" + (n++);
            using (PendingImport pending = new PendingImport(index))
            {
                string package = Path.Combine(pending.Work, "current.yctconfig"); ConfigurationPackage.Export(package); Inspect(package);
                // Commit(false) records the profile without importing it, since the package was
                // just exported from the active state.
                pending.Changes.Add(name, package); pending.Merged.Profiles.Add(name); pending.Selected = name; pending.Commit(false);
            }
        }
        /// <summary>
        /// Starts from an export of the active state so the package keeps its full layout, then
        /// overwrites only setting and frame with defaults; any other files still come from the
        /// active state.
        /// </summary>
        static void WriteDefaultPackage(string work, string target)
        {
            string source = Path.Combine(work, "reference.yctconfig"); ConfigurationPackage.Export(source);
            string content = Path.Combine(work, "content"); ExtractChecked(source, content);
            string configDir = Path.Combine(content, "AllUsers");
            YCTSettings settings = YCTSettings.CreateDefault(); settings.ConfigVersion = 2;
            File.WriteAllText(Path.Combine(configDir, "setting"), JsonConvert.SerializeObject(settings));
            File.WriteAllText(Path.Combine(configDir, "frame"), JsonConvert.SerializeObject(FrameCollection.CreateDefaultFrames()));
            ZipHelper.ZipDirectory(target, content);
        }
        /// <summary>
        /// Returns an uncommitted batch that replaces the current profile with defaults; the caller
        /// must Commit or Dispose it.
        /// </summary>
        public static PendingImport PrepareReset()
        {
            Index index = ReadIndex(); if (index.Current == null) throw new InvalidOperationException("请选择当前配置。");
            PendingImport pending = new PendingImport(index); try
            {
                string package = Path.Combine(pending.Work, "default.yctconfig"); WriteDefaultPackage(pending.Work, package); Inspect(package);
                // IsReset makes Commit refuse any change of selection.
                pending.Changes.Add(index.Current, package); pending.IsReset = true; return pending;
            }
            catch { pending.Dispose(); throw; }
        }
        /// <summary>
        /// Compares the current profile's saved package with the live settings and frames; true
        /// means the live state differs from what is stored.
        /// </summary>
        public static bool HasActiveChanges()
        {
            Index index = ReadIndex(); if (index.Current == null) return false;
            string work = NewTemp();
            try
            {
                ExtractChecked(PackagePath(index.Current), work); YCTSettings saved = ReadSettings(work);
                // LastPlotDir is copied from the live settings so it never counts as a change.
                YCTSettings current = YCTSettings.Instance; saved.LastPlotDir = current.LastPlotDir;
                // Null lists become empty on both sides, so null against an empty list is not a
                // difference.
                if (saved.LastFileNameFormats == null) saved.LastFileNameFormats = new List<string>();
                if (saved.LastSmartFrameLayers == null) saved.LastSmartFrameLayers = new List<string>();
                if (saved.LastSmartTumingtuhaoLayers == null) saved.LastSmartTumingtuhaoLayers = new List<string>();
                // Round-trips the live settings through JSON so both sides are compared in the
                // same serialized form.
                YCTSettings normalized = JsonConvert.DeserializeObject<YCTSettings>(JsonConvert.SerializeObject(current));
                if (normalized.LastFileNameFormats == null) normalized.LastFileNameFormats = new List<string>();
                if (normalized.LastSmartFrameLayers == null) normalized.LastSmartFrameLayers = new List<string>();
                if (normalized.LastSmartTumingtuhaoLayers == null) normalized.LastSmartTumingtuhaoLayers = new List<string>();
                if (!JToken.DeepEquals(JObject.FromObject(saved), JObject.FromObject(normalized))) return true;
                string savedFrames = Path.Combine(Path.Combine(work, "AllUsers"), "frame");
                if (!File.Exists(savedFrames)) return true;
                // Refreshes FrameCollection.Instance through ReadFromFile before its frames are
                // copied for comparison.
                FrameCollection.Instance.ReadFromFile();
                List<Frame> saved2 = JsonConvert.DeserializeObject<List<Frame>>(File.ReadAllText(savedFrames));
                List<Frame> current2 = new List<Frame>(FrameCollection.Instance);
                // Both lists are sorted by ID so a difference only in order is not reported.
                saved2.Sort((a, b) => a.ID.CompareTo(b.ID)); current2.Sort((a, b) => a.ID.CompareTo(b.ID));
                return !JToken.DeepEquals(JArray.FromObject(saved2), JArray.FromObject(current2));
            }
            finally { Clean(work); }
        }
        /// <summary>
        /// Writes straight over the current profile's package without PendingImport, so there is no
        /// index change, backup or event.
        /// </summary>
        public static void SaveCurrent()
        {
            Index index = ReadIndex(); if (index.Current == null) return;
            string work = NewTemp();
            try
            {
                string temporary = Path.Combine(work, "current.yctconfig"); ConfigurationPackage.Export(temporary);
                Inspect(temporary); WriteFile(temporary, PackagePath(index.Current));
            }
            finally { Clean(work); }
        }
        static void WriteFile(string source, string target)
        {
            // Refuses to copy a file onto itself, comparing resolved paths without case.
            if (string.Equals(Path.GetFullPath(source), Path.GetFullPath(target), StringComparison.OrdinalIgnoreCase)) throw new IOException("不能覆盖正在使用的源配置文件。");
            string directory = Path.GetDirectoryName(Path.GetFullPath(target)); Directory.CreateDirectory(directory);
            // The temporary copy sits in the target's folder, so the replace or move stays on one
            // volume and the target is swapped whole.
            string temp = Path.Combine(directory, Guid.NewGuid().ToString("N") + ".tmp");
            try { File.Copy(source, temp, false); if (File.Exists(target)) File.Replace(temp, target, null); else File.Move(temp, target); }
            finally { if (File.Exists(temp)) File.Delete(temp); }
        }
        public static void Switch(string name)
        {
            // Looks the name up ignoring case and does nothing if it is already current; otherwise
            // Commit imports the package into the active settings.
            Index index = ReadIndex(); name = FindName(index, name);
            if (name == null) throw new ArgumentException("请选择存在的配置。"); if (string.Equals(index.Current, name, StringComparison.OrdinalIgnoreCase)) return;
            using (PendingImport pending = new PendingImport(index)) { pending.Selected = name; pending.Commit(); }
        }
        /// <summary>
        /// The new package comes from one of three sources: a copy of the reference profile when
        /// reference is given without edits, defaults when both are null, or an export of the
        /// active state with its setting replaced by currentEdits, in which case reference is
        /// ignored. The new profile becomes current on commit.
        /// </summary>
        public static void Create(string name, string reference, YCTSettings currentEdits)
        {
            ValidateName(name); Index index = ReadIndex(); if (FindName(index, name) != null) throw new ArgumentException("已存在同名配置。");
            using (PendingImport pending = new PendingImport(index))
            {
                string created = Path.Combine(pending.Work, "created"); Directory.CreateDirectory(created);
                string package = Path.Combine(created, name + ".yctconfig");
                if (reference != null && currentEdits == null)
                {
                    if (FindName(index, reference) == null) throw new ArgumentException("参考配置不存在。"); File.Copy(PackagePath(reference), package);
                }
                else if (currentEdits == null) WriteDefaultPackage(pending.Work, package);
                else
                {
                    string source = Path.Combine(pending.Work, "reference.yctconfig"); ConfigurationPackage.Export(source);
                    string content = Path.Combine(pending.Work, "content"); ExtractChecked(source, content);
                    File.WriteAllText(Path.Combine(Path.Combine(content, "AllUsers"), "setting"), JsonConvert.SerializeObject(currentEdits));
                    ZipHelper.ZipDirectory(package, content);
                }
                Inspect(package); pending.Changes.Add(name, package); pending.Merged.Profiles.Add(name); pending.Selected = name; pending.Commit();
            }
        }
        /// <summary>
        /// Rejects paths inside the library folder, so exports, backups and imports never work on
        /// library packages directly.
        /// </summary>
        static void CheckExternalTarget(string path)
        {
            string libraryPrefix = Path.GetFullPath(DirectoryPath).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            if (Path.GetFullPath(path).StartsWith(libraryPrefix, StringComparison.OrdinalIgnoreCase)) throw new IOException("请选择配置库目录以外的备份位置。");
        }
        public static void ExportAll(string target) { ExportSelected(target, ReadIndex().Profiles); }
        /// <summary>
        /// The bundle keeps library order, not selection order.
        /// </summary>
        public static void ExportSelected(string target, IList<string> selected)
        {
            CheckExternalTarget(target);
            Index index = ReadIndex(); if (index.Current == null) throw new InvalidOperationException("请先将当前设置保存为命名配置。");
            Index bundle = new Index();
            foreach (string profile in selected) if (FindName(index, profile) == null) throw new ArgumentException("请选择存在的配置。");
            foreach (string profile in index.Profiles) if (selected.Contains(profile)) bundle.Profiles.Add(profile);
            if (bundle.Profiles.Count == 0) throw new ArgumentException("请至少选择一份配置。");
            // The bundle's current is the library's current if it was exported, otherwise the
            // first exported; library [A,B,C] with current B and selection C,A gives [A,C] with
            // current A.
            bundle.Current = bundle.Profiles.Contains(index.Current) ? index.Current : bundle.Profiles[0];
            string work = NewTemp();
            try
            {
                string folder = Path.Combine(work, "contents"); Directory.CreateDirectory(folder);
                // Each package is validated again and copied flat next to index.json, which is the
                // layout the .yctconfigs branch of PrepareImport requires.
                foreach (string name in bundle.Profiles) { Inspect(PackagePath(name)); File.Copy(PackagePath(name), Path.Combine(folder, name + ".yctconfig")); }
                File.WriteAllText(Path.Combine(folder, "index.json"), IndexIdentity(bundle));
                string package = Path.Combine(work, "export.yctconfigs"); ZipHelper.ZipDirectory(package, folder); WriteFile(package, target);
            }
            finally { Clean(work); }
        }
        public static void Backup(string name, string target)
        {
            // Validates the package, then copies it unchanged to the outside target.
            CheckExternalTarget(target); if (FindName(ReadIndex(), name) == null) throw new ArgumentException("配置不存在。");
            Inspect(PackagePath(name)); WriteFile(PackagePath(name), target);
        }
        public static void Delete(string name)
        {
            Index index = ReadIndex(); name = FindName(index, name);
            // The last remaining profile and the current profile cannot be deleted.
            if (name == null) throw new ArgumentException("配置不存在。"); if (index.Profiles.Count <= 1) throw new InvalidOperationException("至少保留一份配置。");
            if (index.Current == name) throw new InvalidOperationException("请先切换到另一份配置，再删除当前配置。");
            // A null value in Changes tells Commit to delete that package.
            using (PendingImport pending = new PendingImport(index)) { pending.Changes.Add(name, null); pending.Merged.Profiles.Remove(name); pending.Commit(); }
        }
        public static PendingImport PrepareImport(string source, string legacyName, ResolveConfigurationConflict conflict)
        {
            return PrepareImport(new[] { source }, new[] { legacyName }, conflict);
        }
        /// <summary>
        /// Works in two passes: every source is first extracted and validated into its own incoming
        /// folder, so a bad file fails before the user is asked anything; then names are merged,
        /// with the conflict callback asked once per clash. Cancel disposes the batch and returns
        /// null, Skip keeps the existing profile, and any other action overwrites it under its
        /// existing spelling.
        /// </summary>
        public static PendingImport PrepareImport(IList<string> sources, IList<string> legacyNames, ResolveConfigurationConflict conflict)
        {
            if (sources == null || sources.Count == 0 || legacyNames == null || sources.Count != legacyNames.Count) throw new ArgumentException("请选择配置文件。");
            PendingImport pending = new PendingImport(ReadIndex());
            try
            {
                List<Index> incoming = new List<Index>(); List<string> incomingFolders = new List<string>();
                for (int i = 0; i < sources.Count; i++)
                {
                    string source = sources[i], fallback = legacyNames[i]; CheckExternalTarget(source);
                    string extension = Path.GetExtension(source); Index index; string folder = Path.Combine(pending.Work, "incoming-" + i); Directory.CreateDirectory(folder);
                    if (string.Equals(extension, ".yctconfig", StringComparison.OrdinalIgnoreCase))
                    {
                        // A single package takes its name from the matching legacyNames entry and
                        // is its own current.
                        ValidateName(fallback); File.Copy(source, Path.Combine(folder, fallback + ".yctconfig"));
                        index = new Index { Current = fallback, Profiles = new List<string> { fallback } };
                    }
                    else if (string.Equals(extension, ".yctconfigs", StringComparison.OrdinalIgnoreCase))
                    {
                        ExtractChecked(source, folder);
                        index = ReadIndexFile(Path.Combine(folder, "index.json"), true);
                        // The folder must hold only index.json and one file per profile with no
                        // subfolders; Inspect below then requires each listed package to exist.
                        if (Directory.GetDirectories(folder).Length != 0 || Directory.GetFiles(folder).Length != index.Profiles.Count + 1)
                            throw new InvalidDataException("多配置包的内容与索引不一致。");
                    }
                    else throw new InvalidDataException("请选择.yctconfig或.yctconfigs配置文件。");
                    foreach (string name in index.Profiles) Inspect(Path.Combine(folder, name + ".yctconfig"));
                    incoming.Add(index); incomingFolders.Add(folder);
                }
                for (int part = 0; part < incoming.Count; part++)
                {
                    Index index = incoming[part]; string folder = incomingFolders[part];
                    foreach (string name in index.Profiles)
                    {
                        // Merged already holds names added by earlier sources, so later sources
                        // can clash with them too, and the indexer below lets the later package
                        // win.
                        string existing = FindName(pending.Merged, name);
                        if (existing != null)
                        {
                            ConfigurationConflictAction action = conflict(existing);
                            if (action == ConfigurationConflictAction.Cancel) { pending.Dispose(); return null; }
                            if (action == ConfigurationConflictAction.Skip)
                            {
                                // CurrentSkipped is recorded only for a single source whose
                                // current profile was skipped.
                                if (sources.Count == 1 && string.Equals(name, index.Current, StringComparison.OrdinalIgnoreCase)) pending.CurrentSkipped = true;
                                continue;
                            }
                        }
                        string targetName = existing ?? name; if (existing == null) pending.Merged.Profiles.Add(targetName);
                        pending.Changes[targetName] = Path.Combine(folder, name + ".yctconfig");
                    }
                }
                bool singleImport = sources.Count == 1 && string.Equals(Path.GetExtension(sources[0]), ".yctconfig", StringComparison.OrdinalIgnoreCase);
                // With several sources the library's current is kept, or the first source's
                // current if the library had none. A skipped single .yctconfig keeps the library's
                // current. Otherwise the incoming current is selected, found in Merged so it uses
                // the library's spelling.
                pending.Selected = sources.Count > 1 ? (pending.Merged.Current ?? FindName(pending.Merged, incoming[0].Current)) : ((singleImport && pending.CurrentSkipped) ? pending.Merged.Current : FindName(pending.Merged, incoming[0].Current)); return pending;
            }
            catch { pending.Dispose(); throw; }
        }
        /// <summary>
        /// Copying the handler to a local first means an unsubscribe between the null check and the
        /// call cannot cause a null call.
        /// </summary>
        static void NotifyApplied() { Revision++; var handler = Applied; if (handler != null) handler(null, EventArgs.Empty); }
        internal static void NotifyFramesChanged() { Revision++; var handler = FramesChanged; if (handler != null) handler(null, EventArgs.Empty); }
        /// <summary>
        /// A staged batch: Changes maps profile names to source packages, with null meaning delete;
        /// Merged is the prospective index; Selected is the profile to become current. Work holds
        /// the staged files, and Dispose removes it unless a failed commit kept it as recovery
        /// material. A batch can finish only once.
        /// </summary>
        internal sealed class PendingImport : IDisposable
        {
            internal readonly string Work = ConfigurationLibrary.NewTemp();
            internal readonly Dictionary<string, string> Changes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            public readonly Index Merged;
            readonly string originalIndex;
            bool preserveRecovery, finished;
            public string Selected { get; set; }
            public bool CurrentSkipped { get; internal set; }
            public bool IsReset { get; internal set; }
            internal PendingImport(Index original)
            {
                originalIndex = ConfigurationLibrary.IndexIdentity(original);
                // The JSON round-trip gives Merged its own copy, so editing it leaves the caller's
                // index untouched.
                Merged = JsonConvert.DeserializeObject<Index>(originalIndex);
                Selected = original.Current;
            }
            public YCTSettings PreviewSelected()
            {
                // With no selection, returns a detached copy of the live settings; otherwise a
                // staged package takes precedence over the library's.
                if (Selected == null) return JsonConvert.DeserializeObject<YCTSettings>(JsonConvert.SerializeObject(YCTSettings.Instance));
                string source; if (!Changes.TryGetValue(Selected, out source)) source = ConfigurationLibrary.PackagePath(Selected);
                if (source == null) throw new InvalidOperationException("待删除配置不可选中。");
                return ConfigurationLibrary.Inspect(source);
            }
            public void Commit(bool applySelection = true)
            {
                if (finished) throw new InvalidOperationException("本次操作已经结束。");
                // The on-disk index must still match the snapshot, so changes made since the batch
                // was prepared are refused.
                Index current = ReadIndex(); if (ConfigurationLibrary.IndexIdentity(current) != originalIndex) throw new InvalidOperationException("配置列表已变化，请取消并重新导入。");
                if (Selected != null && FindName(Merged, Selected) == null) throw new ArgumentException("当前配置不在合并列表中。");
                if (Selected == null && current.Current != null) throw new ArgumentException("请选择当前配置。");
                if (IsReset && Selected != current.Current) throw new InvalidOperationException("重置目标不能切换。");
                // The active state changes only when applying and either the selection moves or
                // the selected profile's package is being replaced; Commit(false) never imports.
                bool activeChanged = applySelection && (Selected != current.Current || (Selected != null && Changes.ContainsKey(Selected)));
                // With nothing to write or apply, the batch ends without touching disk or raising
                // events.
                if (Changes.Count == 0 && !activeChanged) { finished = true; return; }
                // Validates the package that will be applied before anything is written.
                PreviewSelected();
                string backup = Path.Combine(Work, "backup"); Directory.CreateDirectory(backup);
                bool indexExisted = File.Exists(ConfigurationLibrary.IndexPath);
                if (indexExisted) File.Copy(ConfigurationLibrary.IndexPath, Path.Combine(backup, "index.json"));
                // Backs up the index and every package about to be touched, including the selected
                // one, before the first write.
                List<string> recovery = new List<string>(Changes.Keys); if (activeChanged && !recovery.Contains(Selected)) recovery.Add(Selected);
                foreach (string name in recovery) if (File.Exists(ConfigurationLibrary.PackagePath(name))) File.Copy(ConfigurationLibrary.PackagePath(name), Path.Combine(backup, name + ".yctconfig"));
                // The pre-import export stays in Work with the other recovery material.
                if (activeChanged) ConfigurationPackage.Export(Path.Combine(Work, "active-before.yctconfig"));
                bool previewUpdated = false;
                try
                {
                    foreach (KeyValuePair<string, string> change in Changes)
                    {
                        if (change.Value == null) File.Delete(ConfigurationLibrary.PackagePath(change.Key));
                        else ConfigurationLibrary.WriteFile(change.Value, ConfigurationLibrary.PackagePath(change.Key));
                    }
                    if (activeChanged)
                    {
                        previewUpdated = true;
                        // Imports the selected package, then exports and stores the result, so the
                        // library copy matches exactly what was applied.
                        ConfigurationPackage.ImportVerified(ConfigurationLibrary.PackagePath(Selected));
                        string normalized = Path.Combine(Work, "applied.yctconfig"); ConfigurationPackage.Export(normalized);
                        ConfigurationLibrary.WriteFile(normalized, ConfigurationLibrary.PackagePath(Selected));
                    }
                    // The index is written last, so Current moves only after the packages and the
                    // active state succeeded.
                    Merged.Current = Selected; string indexFile = Path.Combine(Work, "index.json"); File.WriteAllText(indexFile, ConfigurationLibrary.IndexIdentity(Merged)); ConfigurationLibrary.WriteFile(indexFile, ConfigurationLibrary.IndexPath);
                    finished = true;
                }
                catch (Exception ex)
                {
                    // Rollback restores backed-up packages, deletes packages that did not exist
                    // before, and restores or removes the index. Work is kept and its path is put
                    // in the message; the active settings are not rolled back.
                    finished = true; preserveRecovery = true; Exception restoreError = null;
                    try
                    {
                        foreach (string name in recovery)
                        {
                            string saved = Path.Combine(backup, name + ".yctconfig");
                            if (File.Exists(saved)) ConfigurationLibrary.WriteFile(saved, ConfigurationLibrary.PackagePath(name));
                            else if (File.Exists(ConfigurationLibrary.PackagePath(name))) File.Delete(ConfigurationLibrary.PackagePath(name));
                        }
                        if (indexExisted) ConfigurationLibrary.WriteFile(Path.Combine(backup, "index.json"), ConfigurationLibrary.IndexPath);
                        else if (File.Exists(ConfigurationLibrary.IndexPath)) File.Delete(ConfigurationLibrary.IndexPath);
                    }
                    catch (Exception recoverEx) { restoreError = recoverEx; }
                    // Listeners are told whenever the import started, since the live settings may
                    // have partly changed.
                    if (previewUpdated) ConfigurationLibrary.NotifyApplied();
                    throw new IOException("配置未完成保存。" + (previewUpdated ? "活动设置或纸张可能已部分更新。" : "") + (restoreError == null ? "本批配置库改动已恢复。" : "配置库恢复也失败：" + restoreError.Message) + "恢复材料：" + Work, ex);
                }
                // Events fire only after a successful commit, with ListChanged raised every time.
                if (activeChanged) ConfigurationLibrary.NotifyApplied(); var handler = ConfigurationLibrary.ListChanged; if (handler != null) handler(null, EventArgs.Empty);
            }
            public void Dispose() { if (!preserveRecovery) ConfigurationLibrary.Clean(Work); }
        }
        /// <summary>
        /// The JSON shape of index.json and of bundle indexes: the current profile name, possibly
        /// null, and the ordered profile list.
        /// </summary>
        internal sealed class Index
        {
            [JsonProperty("current")]
            public string Current { get; set; }
            [JsonProperty("profiles")]
            public List<string> Profiles { get; set; } = new List<string>();
        }
    }
}
