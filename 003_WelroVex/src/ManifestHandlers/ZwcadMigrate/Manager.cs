/*
 * Loads a main customization file and, breadth first, every partial file that it or any loaded
 * partial names, keeping each database under its file name without extension, compared ignoring
 * case. One shared instance, made on first request through GetManager, holds the set. Each load
 * replaces the whole set. MainDatabase is the file the load was asked for.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ZcUd;

namespace WelroVex.ManifestHandlers.ZwcadMigrate
{
    /// <summary>
    /// Loads a main CUIX file with the partial CUIX files it names, and keeps them by name until
    /// they are unloaded.
    /// </summary>
    public class Manager
    {
        private static Manager sManager = null;

        public static Manager GetManager()
        {
            if (sManager == null)
                sManager = new Manager();
            return sManager;
        }

        public class NamedDatabaseSet
        {
            public Dictionary<string, Database> NamedDicts { get; } = new Dictionary<string, Database>(StringComparer.OrdinalIgnoreCase);
        }

        public NamedDatabaseSet InternalNamedDatabaseSet { get; } = new NamedDatabaseSet();

        public Database MainDatabase { get; private set; }

        /// <summary>Loads the main file, then each partial file it names that exists (once).</summary>
        public FilerStatus loadCuix(string path)
        {
            // Clearing first means a failed open of the main file leaves the set empty and
            // MainDatabase null, not holding the previous file's databases.
            unloadAllCuix();
            Database main = new Database();
            FilerStatus status = main.Open(path);
            if (status != FilerStatus.kFileOk)
                return status;
            MainDatabase = main;
            InternalNamedDatabaseSet.NamedDicts[Path.GetFileNameWithoutExtension(path)] = main;

            Queue<Database> toScan = new Queue<Database>();
            toScan.Enqueue(main);
            while (toScan.Count > 0)
            {
                foreach (string partial in toScan.Dequeue().PartialCuixFiles)
                {
                    string name = Path.GetFileNameWithoutExtension(partial);
                    // Skipping names already held stops a partial named twice, or partial files
                    // naming each other, from loading again; "Tools.cuix" and "TOOLS.CUIX" count
                    // as one.
                    if (InternalNamedDatabaseSet.NamedDicts.ContainsKey(name))
                        continue;
                    Database db = new Database();
                    // A partial that fails to open is skipped, and the load still returns kFileOk.
                    if (db.Open(partial) != FilerStatus.kFileOk)
                        continue;
                    InternalNamedDatabaseSet.NamedDicts[name] = db;
                    toScan.Enqueue(db);
                }
            }
            return FilerStatus.kFileOk;
        }

        public void unloadAllCuix()
        {
            InternalNamedDatabaseSet.NamedDicts.Clear();
            MainDatabase = null;
        }
    }
}
