/*
 * Finds the supported CAD installations in the registry, installs and registers a loader module
 * for each of their language variants, checks installed module versions against a SHA-256
 * manifest, and installs or removes the manager itself. Everything is static and keyed by the CAD
 * code from Supported, and all paths derive from GallariaDir under LocalApplicationData. FindCads
 * builds the StCadInfo list that the other calls take, and Register, SetAutoLoad and Uninstall
 * update its Registered and Installed fields to match what they write. Deletions go to the Recycle
 * Bin through Recycle, and many methods catch exceptions and report failure through false, null or
 * empty returns or the failed list.
 */
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text.Json;
using Microsoft.VisualBasic.FileIO;
using Microsoft.Win32;

namespace StSpravce
{
    internal static class StSpravceSystem
    {
        /// <summary>
        /// InstallSelf writes this as DisplayVersion when no plugin version is given.
        /// </summary>
        public const string SpravceVersion = "2026.1";
        public static bool Uninstalled;
        /// <summary>
        /// Each entry pairs a CAD code, used in folder names and AutoLoad value names, with a
        /// display name and an HKLM key whose subkeys are taken as language variants.
        /// </summary>
        private static readonly (string Cad, string Name, string Key)[] Supported =
        {
            ("BCAD26", "BricsCAD V26", @"SOFTWARE\Bricsys\BricsCAD\V26x64"),
            ("BCAD27", "BricsCAD V27", @"SOFTWARE\Bricsys\BricsCAD\V27x64"),
        };
        private const string UninstallKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\GallariaSpravce";
        /// <summary>
        /// Holds one DWORD per CAD code; a value of 0 marks that the user turned auto-load off.
        /// </summary>
        private const string AutoLoadKey = @"Software\GallariaSro\Spravce\AutoLoad";

        public static string GallariaDir =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Gallaria");

        public static string VersionsDir(string cad) => Path.Combine(GallariaDir, "Verze", cad);

        public static string LoaderPath(string cad) => Path.Combine(GallariaDir, cad, "GallariaLoader.dll");

        private static string OldLoaderPath(string cad) => Path.Combine(GallariaDir, cad, "StBase.dll");

        public static string SpravcePack => Path.Combine(GallariaDir, "Spravce", "GallariaBase.stp");

        public static string ProgramDir => Path.Combine(GallariaDir, "Spravce", "Program");

        public static string ProgramExe => Path.Combine(ProgramDir, "Správce GALLARIA.exe");

        /// <summary>
        /// Falls back to the base directory when the process path is unknown.
        /// </summary>
        private static string RunExe => Environment.ProcessPath ?? Path.Combine(AppContext.BaseDirectory, "Správce GALLARIA.exe");

        /// <summary>
        /// True when the running executable's folder differs from AppContext.BaseDirectory;
        /// InstallSelf then copies only the executable instead of the whole folder.
        /// </summary>
        private static bool SingleFile =>
            !string.Equals(Path.GetFullPath(Path.GetDirectoryName(RunExe)!).TrimEnd(Path.DirectorySeparatorChar),
                Path.GetFullPath(AppContext.BaseDirectory).TrimEnd(Path.DirectorySeparatorChar),
                StringComparison.OrdinalIgnoreCase);

        private static string StartMenuLink =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs), StSpravceLng.Get("spr_title") + ".lnk");

        /// <summary>
        /// Returns one StCadInfo per Supported entry whose HKLM key has at least one language
        /// subkey. A CAD is marked Registered when any of its languages has the module key under
        /// HKCU, and Installed receives the highest version folder that has a manifest.
        /// </summary>
        public static List<StCadInfo> FindCads()
        {
            var list = new List<StCadInfo>();
            foreach (var (cad, name, key) in Supported)
            {
                var c = new StCadInfo { Cad = cad, Name = name, Key = key };
                try
                {
                    // Language subkeys are read from HKLM, while the registration keys are read
                    // from HKCU.
                    using (var root = Registry.LocalMachine.OpenSubKey(key))
                        if (root != null) c.Langs.AddRange(root.GetSubKeyNames());
                    foreach (string lang in c.Langs)
                    {
                        using var app = Registry.CurrentUser.OpenSubKey(AppKey(c, lang));
                        if (app != null) c.Registered = true;
                    }
                }
                catch (Exception) { /* registr nedostupný → CAD se prostě neukáže */ }
                // A CAD with no languages, including one whose registry read threw, is left out of
                // the list.
                if (c.Langs.Count > 0)
                {
                    c.Installed = InstalledVersion(cad);
                    list.Add(c);
                }
            }
            return list;
        }

        /// <summary>
        /// Built from the HKLM key path but opened under HKCU; WriteAppKeys, SetAutoLoad and
        /// Uninstall use the same path.
        /// </summary>
        private static string AppKey(StCadInfo c, string lang) => c.Key + "\\" + lang + "\\Applications\\GALLARIA";

        /// <summary>Nejvyšší nainstalovaná verze modulu (složka s manifestem).</summary>
        public static string InstalledVersion(string cad)
        {
            // Returns an empty string when the folder is missing or unreadable, or has no valid
            // version folder.
            string best = "";
            int[] bestVals = null;
            try
            {
                string dir = VersionsDir(cad);
                if (!Directory.Exists(dir)) return "";
                foreach (string d in Directory.GetDirectories(dir))
                {
                    string name = Path.GetFileName(d);
                    int[] vals = ParseVersion(name);
                    // Folders whose names are not dotted numbers, or that lack a manifest, are
                    // skipped.
                    if (vals == null || !File.Exists(Path.Combine(d, "gallaria.manifest.json"))) continue;
                    // Only a strictly greater version replaces the best, so of 1.2 and 1.2.0,
                    // which compare equal, the first enumerated wins. 1.10 beats 1.9 because parts
                    // compare as numbers.
                    if (bestVals == null || Compare(vals, bestVals) > 0) { bestVals = vals; best = name; }
                }
            }
            catch (Exception) { /* nedostupná složka = žádná instalace */ }
            return best;
        }

        /// <summary>
        /// Returns null for an empty part (as in 1..2 or a trailing dot), for a part longer than
        /// nine digits, which keeps every value within int, or for a part with a sign, space or
        /// other character, since NumberStyles.None allows digits only.
        /// </summary>
        private static int[] ParseVersion(string s)
        {
            var parts = s.Split('.');
            var vals = new int[parts.Length];
            for (int i = 0; i < parts.Length; i++)
                if (parts[i].Length == 0 || parts[i].Length > 9
                    || !int.TryParse(parts[i], System.Globalization.NumberStyles.None, null, out vals[i])) return null;
            return vals;
        }

        private static int Compare(int[] a, int[] b)
        {
            // Missing trailing parts count as zero, so [1,2] equals [1,2,0] and [1,2,1] is greater
            // than both.
            for (int i = 0; i < Math.Max(a.Length, b.Length); i++)
            {
                int x = i < a.Length ? a[i] : 0, y = i < b.Length ? b[i] : 0;
                if (x != y) return x.CompareTo(y);
            }
            return 0;
        }

        /// <summary>Nejnovější GallariaBase.stp — ve všech verzích mimo dočasné, pak stará Spravce/Zkouska.</summary>
        public static string FindPack()
        {
            // Among all packs under Verze, the one with the latest write time wins, not the
            // highest version number. Only when none is found are the older Spravce and Zkouska
            // locations tried.
            try
            {
                string versions = Path.Combine(GallariaDir, "Verze");
                if (Directory.Exists(versions))
                {
                    string best = null;
                    DateTime bestTime = DateTime.MinValue;
                    foreach (string f in Directory.GetFiles(versions, "GallariaBase.stp", System.IO.SearchOption.AllDirectories))
                    {
                        // Matches any path segment ending in .tmp, so a pack inside a folder such
                        // as 1.3.tmp is ignored.
                        if (f.Contains(".tmp" + Path.DirectorySeparatorChar)) continue;   // dočasné instalace se přeskakují
                        if (File.GetLastWriteTimeUtc(f) > bestTime) { bestTime = File.GetLastWriteTimeUtc(f); best = f; }
                    }
                    if (best != null) return best;
                }
            }
            catch (Exception) { /* nedostupné Verze → spadne na staré balíčky */ }
            foreach (string cand in new[] { "Spravce", "Zkouska" })                      // zpětná kompatibilita
            {
                string p = Path.Combine(GallariaDir, cand, "GallariaBase.stp");
                if (File.Exists(p)) return p;
            }
            // Returned even when the file does not exist, so callers always get a path and never
            // null.
            return SpravcePack;
        }

        public static bool CadRunning()
        {
            // Matches by process name; an error while listing processes counts as not running.
            try { return Process.GetProcessesByName("bricscad").Length > 0; }
            catch (Exception) { return false; }
        }

        /// <summary>Zkopíruje zavaděč (při vlastním zdroji) a zaregistruje modul; stará instalace jde do koše.</summary>
        public static bool Register(StCadInfo c, string loaderSource)
        {
            // Returns false when no loader is at the target after the optional copy, or on any
            // exception. Returns true also when auto-load is off, in which case no registry keys
            // are written.
            try
            {
                string target = LoaderPath(c.Cad);
                Directory.CreateDirectory(Path.GetDirectoryName(target)!);
                // A null or missing source keeps the loader already at the target, which
                // MigrateLoader relies on when it passes null.
                if (!string.IsNullOrEmpty(loaderSource) && File.Exists(loaderSource))
                    File.Copy(loaderSource, target, true);
                if (!File.Exists(target)) return false;       // není z čeho zaregistrovat → ruční Load

                // The old loader is recycled before the auto-load check, so it is removed even
                // when no keys are written.
                RecycleOldLoader(c.Cad);
                if (AutoLoadOff(c.Cad)) return true;          // uživatel auto-load vypnul — respektovat to
                WriteAppKeys(c, target);
                return true;
            }
            catch (Exception) { return false; }
        }

        /// <summary>Standardní klíč Applications/GALLARIA pro každou zjištěnou jazykovou mutaci.</summary>
        private static void WriteAppKeys(StCadInfo c, string target)
        {
            // Writes one key per language found by FindCads; CreateSubKey opens an existing key,
            // so repeated calls overwrite the same values.
            foreach (string lang in c.Langs)
                using (var key = Registry.CurrentUser.CreateSubKey(AppKey(c, lang)))
                {
                    key.SetValue("DESCRIPTION", "GALLARIA", RegistryValueKind.String);
                    key.SetValue("LOADER", target, RegistryValueKind.String);
                    key.SetValue("MANAGED", 1, RegistryValueKind.DWord);
                    key.SetValue("LOADCTRLS", 2, RegistryValueKind.DWord);
                }
            // Set only after the loop; an exception in any key leaves Registered unchanged and
            // propagates to the caller.
            c.Registered = true;
        }

        /// <summary>Uživatel auto-load ručně vypnul (hodnota 0 v HKCU) — položky se neobnovují.</summary>
        public static bool AutoLoadOff(string cad)
        {
            try
            {
                using var key = Registry.CurrentUser.OpenSubKey(AutoLoadKey);
                // Only a stored int of 0 counts. A missing key or value, or a value of another
                // type, means auto-load is on.
                return key?.GetValue(cad) is int v && v == 0;
            }
            catch (Exception) { return false; }
        }

        /// <summary>Tlačítkem ze správce: obnovit nebo vypnout auto-load pro mutaci.</summary>
        public static bool SetAutoLoad(StCadInfo c, bool on)
        {
            try
            {
                // Turning on clears the opt-out value before writing the keys, so a later Register
                // writes them again. Turning off stores 0, so Register skips the keys, and removes
                // every language key.
                if (on)
                {
                    string target = LoaderPath(c.Cad);
                    // Without a loader on disk, nothing is changed and false is returned.
                    if (!File.Exists(target)) return false;
                    using (var k = Registry.CurrentUser.CreateSubKey(AutoLoadKey)) k.DeleteValue(c.Cad, false);
                    WriteAppKeys(c, target);
                }
                else
                {
                    using (var k = Registry.CurrentUser.CreateSubKey(AutoLoadKey)) k.SetValue(c.Cad, 0, RegistryValueKind.DWord);
                    foreach (string lang in c.Langs)
                        Registry.CurrentUser.DeleteSubKeyTree(AppKey(c, lang), false);
                    c.Registered = false;
                }
                return true;
            }
            catch (Exception) { return false; }
        }

        /// <summary>GallariaLoader.dll dané verze ze složky _zavadec, nebo null.</summary>
        public static string LoaderFromVersion(string cad, string version)
        {
            // Loaders are kept per version under _zavadec in the CAD's versions folder, for
            // example Verze\<cad>\_zavadec\1.4\GallariaLoader.dll.
            string p = Path.Combine(VersionsDir(cad), "_zavadec", version, "GallariaLoader.dll");
            return File.Exists(p) ? p : null;
        }

        /// <summary>Verze na disku neodpovídá manifestu (chybějící soubor nebo jiný SHA-256).</summary>
        public static bool VersionDamaged(string cad, string version)
        {
            // A missing manifest, unreadable JSON, or a manifest without the expected files, path
            // or sha256 properties all count as undamaged. Only a listed file that is missing or
            // whose hash differs returns true.
            try
            {
                string dir = Path.Combine(VersionsDir(cad), version);
                string manPath = Path.Combine(dir, "gallaria.manifest.json");
                if (!File.Exists(manPath)) return false;
                using var doc = JsonDocument.Parse(File.ReadAllText(manPath));
                using var sha = SHA256.Create();
                foreach (var f in doc.RootElement.GetProperty("files").EnumerateArray())
                {
                    // Manifest paths use forward slashes and are resolved relative to the version
                    // folder.
                    string file = Path.Combine(dir, f.GetProperty("path").GetString().Replace('/', Path.DirectorySeparatorChar));
                    if (!File.Exists(file)) return true;
                    using var fs = File.OpenRead(file);
                    // ToHexString gives uppercase hex, so the comparison ignores case to accept
                    // lowercase hashes in the manifest.
                    string hex = Convert.ToHexString(sha.ComputeHash(fs));
                    if (!string.Equals(hex, f.GetProperty("sha256").GetString(), StringComparison.OrdinalIgnoreCase)) return true;
                }
                return false;
            }
            catch (Exception) { return false; }
        }

        /// <summary>Přesune poškozenou verzi stranou. Vrací cestu k odloženým souborům pro FinishAside().</summary>
        public static string MoveVersionAside(string cad, string version)
        {
            // The folder is renamed with a .poskozena suffix, so 1.4 becomes 1.4.poskozena; null
            // is returned if the move fails.
            try
            {
                string src = Path.Combine(VersionsDir(cad), version);
                string aside = src + ".poskozena";
                // Directory.Move fails when the target exists, so an earlier leftover is recycled
                // first.
                if (Directory.Exists(aside)) Recycle(aside, new List<string>());               // starý zbytek z minula
                Directory.Move(src, aside);
                return aside;
            }
            catch (Exception) { return null; }
        }

        /// <summary>
        /// Called after restoring a version moved aside by MoveVersionAside. If ok is true and the
        /// folder is back, the aside copy is recycled. If the folder is missing, the aside copy is
        /// moved back whatever ok says. If ok is false but the folder exists, the aside copy stays
        /// where it is.
        /// </summary>
        public static void FinishAside(string aside, string cad, string version, bool ok)
        {
            try
            {
                string dst = Path.Combine(VersionsDir(cad), version);
                if (ok && Directory.Exists(dst)) Recycle(aside, new List<string>());           // obnoveno v pořádku → koš
                else if (!Directory.Exists(dst)) Directory.Move(aside, dst);                   // selhalo → vrátit zpátky
            }
            catch (Exception) { /* zůstane ve Verze jako cizí složka — nevadí */ }
        }

        /// <summary>Převod instalací se starým zavaděčem (StBase.dll) na GallariaLoader.dll: bez nového zavaděče
        /// se vezme ten s nejvyšší verzí z _zavadec, modul se zaregistruje a staré soubory jdou do koše.
        /// Vrací názvy převedených CADů.</summary>
        public static List<string> MigrateLoader(IEnumerable<StCadInfo> cads)
        {
            var converted = new List<string>();
            if (CadRunning()) return converted;        // jen při zavřeném bricscadu; jinak se zkusí příště
            foreach (var c in cads)
            {
                try
                {
                    // Only CADs that still have StBase.dll are converted. For example, with the
                    // old loader present and no GallariaLoader.dll, the highest version under
                    // _zavadec is copied in and registered, and the CAD's name is added to the
                    // result.
                    if (!File.Exists(OldLoaderPath(c.Cad))) continue;       // běží moderní zavaděč (nebo není co)
                    // A null source tells Register to keep the loader already in place.
                    string source = File.Exists(LoaderPath(c.Cad)) ? null : NewestLoader(c.Cad);
                    // The CAD is skipped when neither an existing loader nor a version loader is
                    // available.
                    if (source == null && !File.Exists(LoaderPath(c.Cad))) continue;
                    // A false return leaves the old loader in place and skips the CAD.
                    if (!Register(c, source)) continue;
                    converted.Add(c.Name);
                }
                catch (Exception) { /* jedna mutace nesmí shodit ostatní */ }
            }
            return converted;
        }

        /// <summary>Zavaděč s nejvyšší verzí ve složce _zavadec, nebo null.</summary>
        private static string NewestLoader(string cad)
        {
            // Folder names are parsed with System.Version, so 1.10 beats 1.9, and a single-number
            // name such as 2 is ignored because TryParse needs two to four parts.
            string dir = Path.Combine(VersionsDir(cad), "_zavadec");
            if (!Directory.Exists(dir)) return null;
            string best = null;
            Version bestVer = null;
            foreach (string sub in Directory.GetDirectories(dir))
            {
                string dll = Path.Combine(sub, "GallariaLoader.dll");
                if (File.Exists(dll) && Version.TryParse(Path.GetFileName(sub), out Version v)
                    && (bestVer == null || v > bestVer)) { bestVer = v; best = dll; }
            }
            return best;
        }

        private static void RecycleOldLoader(string cad)
        {
            // Does nothing while the CAD process runs, which leaves the old files for a later
            // call.
            if (CadRunning()) return;
            string dll = OldLoaderPath(cad);
            if (File.Exists(dll)) Recycle(dll, new List<string>());
            // The deps file beside the old loader is recycled as well.
            string deps = Path.Combine(GallariaDir, cad, "StBase.deps.json");
            if (File.Exists(deps)) Recycle(deps, new List<string>());
        }

        /// <summary>Trvalá kopie správce v %LocalAppData%\Gallaria\Spravce\Program, zástupce v nabídce
        /// Start a záznam pro odinstalaci.</summary>
        public static void InstallSelf(string pluginVersion)
        {
            try
            {
                if (SingleFile)
                {
                    // The copy is skipped when the manager already runs from the install location,
                    // so the file is not copied onto itself.
                    if (!string.Equals(Path.GetFullPath(RunExe), Path.GetFullPath(ProgramExe), StringComparison.OrdinalIgnoreCase))
                    {
                        Directory.CreateDirectory(ProgramDir);
                        File.Copy(RunExe, ProgramExe, true);
                    }
                }
                else
                {
                    // For a layout that is not single-file, the whole base directory, subfolders
                    // included, is copied to ProgramDir.
                    string src = AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
                    if (!string.Equals(Path.GetFullPath(src), Path.GetFullPath(ProgramDir), StringComparison.OrdinalIgnoreCase))
                        CopyDir(src, ProgramDir);
                }
                // The shortcut and the uninstall entry point at ProgramExe, the installed copy,
                // not at the running file.
                CreateShortcut(StartMenuLink, ProgramExe);
                using (var key = Registry.CurrentUser.CreateSubKey(UninstallKey))
                {
                    key.SetValue("DisplayName", StSpravceLng.Get("spr_title"));
                    // Falls back to SpravceVersion when no plugin version is given.
                    key.SetValue("DisplayVersion", string.IsNullOrEmpty(pluginVersion) ? SpravceVersion : pluginVersion);
                    key.SetValue("Publisher", "GALLARIA s.r.o.");
                    key.SetValue("DisplayIcon", ProgramExe);
                    key.SetValue("InstallLocation", ProgramDir);
                    // Windows runs this command to uninstall, which reaches the --odinstalovat
                    // branch in Main.
                    key.SetValue("UninstallString", "\"" + ProgramExe + "\" --odinstalovat");
                    key.SetValue("NoModify", 1, RegistryValueKind.DWord);
                    key.SetValue("NoRepair", 1, RegistryValueKind.DWord);
                }
            }
            catch (Exception) { /* správce poběží i odsud */ }
        }

        /// <summary>
        /// Copies every file under src into dst with the same relative path, creating folders as
        /// needed and overwriting existing files; empty folders are not recreated.
        /// </summary>
        private static void CopyDir(string src, string dst)
        {
            Directory.CreateDirectory(dst);
            foreach (string f in Directory.GetFiles(src, "*", System.IO.SearchOption.AllDirectories))
            {
                string rel = Path.GetRelativePath(src, f);
                string target = Path.Combine(dst, rel);
                Directory.CreateDirectory(Path.GetDirectoryName(target)!);
                File.Copy(f, target, true);
            }
        }

        /// <summary>Zkratka přes WScript.Shell (COM, dynamická vazba);
        /// chybějící prostředí prostě zástupce nevytvoří.</summary>
        private static void CreateShortcut(string link, string target)
        {
            // Late-bound COM through the ProgID needs no compile-time reference; if the ProgID is
            // not registered, no shortcut is made.
            Type t = Type.GetTypeFromProgID("WScript.Shell");
            if (t == null) return;
            dynamic shell = Activator.CreateInstance(t);
            try
            {
                dynamic sc = shell.CreateShortcut(link);
                sc.TargetPath = target;
                sc.WorkingDirectory = Path.GetDirectoryName(target);
                // The ,0 suffix selects the first icon in the executable.
                sc.IconLocation = target + ",0";
                sc.Description = StSpravceLng.Get("spr_title");
                sc.Save();
                // COM objects are released explicitly; the shell object is released in finally
                // even when saving fails.
                Marshal.FinalReleaseComObject(sc);
            }
            finally { Marshal.FinalReleaseComObject(shell); }
        }

        /// <summary>
        /// Collects the paths or CAD names that could not be removed; Main lists them in its
        /// message.
        /// </summary>
        public static List<string> Uninstall(IEnumerable<StCadInfo> cads, bool removeLicence)
        {
            var failed = new List<string>();
            foreach (var c in cads)
            {
                foreach (string lang in c.Langs)
                    try { Registry.CurrentUser.DeleteSubKeyTree(AppKey(c, lang), false); }
                    catch (Exception) { failed.Add(c.Name); }
                c.Registered = false;
                // The StCadInfo objects are reset so callers see these CADs as unregistered and
                // not installed.
                c.Installed = "";
                // Removes the loader folder and all installed versions of this CAD, including
                // _zavadec.
                Recycle(Path.Combine(GallariaDir, c.Cad), failed);
                Recycle(VersionsDir(c.Cad), failed);
                // Errors here are ignored and not added to failed.
                try { Registry.CurrentUser.DeleteSubKeyTree(@"Software\GallariaSro\Verze\" + c.Cad, false); }
                catch (Exception) { }
            }
            // The licence pack is kept unless removeLicence is true.
            if (removeLicence) Recycle(SpravcePack, failed);
            Recycle(StartMenuLink, failed);
            try { Registry.CurrentUser.DeleteSubKeyTree(UninstallKey, false); } catch (Exception) { }
            // Removing this key also drops the AutoLoad opt-out values.
            try { Registry.CurrentUser.DeleteSubKeyTree(@"Software\GallariaSro\Spravce", false); } catch (Exception) { }
            return failed;
        }

        /// <summary>Bezpečné smazání = do koše; co smazat nejde, přidá do seznamu failed.</summary>
        public static void Recycle(string path, List<string> failed)
        {
            // A path that exists as neither a folder nor a file is ignored without adding to
            // failed.
            try
            {
                if (Directory.Exists(path))
                    FileSystem.DeleteDirectory(path, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin);
                else if (File.Exists(path))
                    FileSystem.DeleteFile(path, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin);
            }
            catch (Exception) { failed.Add(path); }
        }

        /// <summary>Samosmazání v běhu nejde: když správce běží z instalační složky Program, spustí
        /// PowerShell, který po ukončení procesu tuto složku přesune do koše.</summary>
        public static void RecycleProgramAfterExit()
        {
            try
            {
                // Acts only when the running executable's folder is ProgramDir, compared
                // case-insensitively after normalising both paths.
                if (!string.Equals(Path.GetFullPath(Path.GetDirectoryName(RunExe)!).TrimEnd(Path.DirectorySeparatorChar),
                        Path.GetFullPath(ProgramDir), StringComparison.OrdinalIgnoreCase))
                    return;                                      // běží odjinud — nic nemazat
                // Single quotes are doubled because the path is placed inside a PowerShell
                // single-quoted string.
                string d = ProgramDir.Replace("'", "''");
                // Wait-Process blocks until this process exits, so the folder is recycled only
                // after the manager stops running. The Visual Basic FileSystem call then sends the
                // folder to the Recycle Bin, just as Recycle does.
                string cmd = "Wait-Process -Id " + Environment.ProcessId
                           + " -ErrorAction SilentlyContinue; Add-Type -AssemblyName Microsoft.VisualBasic; "
                           + "[Microsoft.VisualBasic.FileIO.FileSystem]::DeleteDirectory('" + d + "','OnlyErrorDialogs','SendToRecycleBin')";
                // The temp folder is used as the working directory so the child process does not
                // run inside the folder it deletes.
                Process.Start(new ProcessStartInfo("powershell.exe", "-NoProfile -WindowStyle Hidden -Command \"" + cmd + "\"")
                {
                    UseShellExecute = false, CreateNoWindow = true, WorkingDirectory = Path.GetTempPath()
                });
            }
            catch (Exception) { /* zůstane Program pod Gallaria — nevadí */ }
        }
    }
}
