using System;
using System.IO;
using System.Text.Json;

namespace JalraRa
{
    // Simple backend: one JSON file of name/value pairs.
    public class StStoreFile : IStVariableStore
    {
        public string Path { get; }

        // Per-user application data folder.
        public static string DefaultPath =>
            System.IO.Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "Gallaria",
                "JalraRaWorkspace.json");

        /// <summary>
        /// A parse failure leaves the store empty instead of throwing; a file that cannot be read
        /// (e.g. locked) throws, so its entries are not overwritten. A value that is not a string
        /// is kept as its JSON text. A file holding the JSON literal null makes d null, and the
        /// foreach then throws into the same catch.
        /// </summary>
        public StStoreFile(string path)
        {
            Path = path;
            m_map = new System.Collections.Generic.Dictionary<string, string>(
                System.StringComparer.OrdinalIgnoreCase);
            try
            {
                if (File.Exists(path))
                {
                    var d = JsonSerializer.Deserialize<
                        System.Collections.Generic.Dictionary<string, object>>(
                        File.ReadAllText(path));
                    foreach (var kv in d)
                    {
                        // The map ignores case, so file names that differ only in case collapse
                        // into one entry, and the later one wins.
                        m_map[kv.Key] = kv.Value?.ToString();
                    }
                }
            }
            catch (Exception e) when (!(e is IOException))
            {
                // Drop any entries copied before the failure. The next Write or Delete then
                // replaces the unreadable file with the current map.
                m_map.Clear();
            }
        }

        private readonly System.Collections.Generic.Dictionary<
            string, string> m_map;

        public bool TryRead(string name, out string value)
        {
            return m_map.TryGetValue(name, out value);
        }

        public void Write(string name, string value)
        {
            m_map[name] = value;
            Save();
        }

        public void Delete(string name)
        {
            // The file is only rewritten when an entry was actually removed.
            if (m_map.Remove(name))
            {
                Save();
            }
        }

        private void Save()
        {
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(Path));
            // Write to a side file and then replace the target, so a failed write leaves the
            // previous file intact.
            var tmp = Path + ".tmp";
            // Canonical order: alphabetical, so rewriting the file does not
            // reorder its entries.
            var ordered = new System.Collections.Generic.Dictionary<string, string>();
            var keys = new System.Collections.Generic.List<string>(m_map.Keys);
            keys.Sort(System.StringComparer.OrdinalIgnoreCase);
            foreach (var k in keys)
            {
                ordered[k] = m_map[k];
            }
            // UTF8Encoding(false) writes no byte-order mark.
            File.WriteAllText(tmp, JsonSerializer.Serialize(
                ordered,
                new JsonSerializerOptions { WriteIndented = true }),
                new System.Text.UTF8Encoding(false));
            File.Move(tmp, Path, true);
        }
    }
}
