/*
 * Tests for StSpravceSystem's file layout under a per-test data folder: where the Gallaria and
 * version folders sit, which version counts as installed, manifest hash checks, the search for the
 * newest pack, moving a version aside and back, and copying the loader. They also check
 * StSpravceNative.Text and the Czech and English StSpravceLng texts, including that both language
 * files have the same keys and placeholders. The Version and Touch helpers build the folders,
 * manifests and file times that the tests inspect. xUnit creates a fresh instance per test, so
 * each test gets a new temporary root, which Dispose removes.
 */
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using StSpravce;

// The rules share GallariaDir and the loaded texts, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace StSpravce.Tests;

/// <summary>Each test gets its own empty LocalApplicationData (XDG_DATA_HOME off Windows).</summary>
public sealed class StSpravceSystemTests : IDisposable
{
    /// <summary>
    /// The folder is created when the instance is constructed, before the constructor body points
    /// XDG_DATA_HOME at it.
    /// </summary>
    private readonly string _root = Directory.CreateTempSubdirectory("stspravce").FullName;

    /// <summary>
    /// GallariaDir is expected to follow this variable on every test, so it must not be fixed after
    /// its first use.
    /// </summary>
    public StSpravceSystemTests() => Environment.SetEnvironmentVariable("XDG_DATA_HOME", _root);

    public void Dispose() => Directory.Delete(_root, true);

    /// <summary>A version folder of the CAD, with a manifest when files are given (path → content).</summary>
    private static string Version(string cad, string name, params (string Path, string Text)[] files)
    {
        // The folder is made even when no files are given.
        string dir = Path.Combine(StSpravceSystem.VersionsDir(cad), name);
        Directory.CreateDirectory(dir);
        foreach (var f in files)
        {
            // The parent is created so nested paths such as "sub/b.dll" work.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(dir, f.Path))!);
            File.WriteAllText(Path.Combine(dir, f.Path), f.Text);
        }
        // Convert.ToHexString gives upper-case hex, and VersionDamaged_HashCaseDoesNotMatter
        // lowercases it.
        var entries = files.Select(f => new { path = f.Path, sha256 = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(f.Text))) });
        // A manifest is written even with no files (an empty "files" list), so the bare Version
        // calls count as installed versions.
        File.WriteAllText(Path.Combine(dir, "gallaria.manifest.json"), System.Text.Json.JsonSerializer.Serialize(new { files = entries }));
        return dir;
    }

    private static string Touch(string path, DateTime time)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, "");
        // FindPack picks by write time, so the time is set after the write, which would otherwise
        // overwrite it.
        File.SetLastWriteTimeUtc(path, time);
        return path;
    }

    [Fact]
    public void GallariaDir_HangsOffLocalApplicationData()
    {
        Assert.Equal(Path.Combine(_root, "Gallaria"), StSpravceSystem.GallariaDir);
        Assert.Equal(Path.Combine(_root, "Gallaria", "Verze", "BCAD26"), StSpravceSystem.VersionsDir("BCAD26"));
    }

    [Fact]
    public void InstalledVersion_IsTheHighestDottedVersionWithAManifest()
    {
        // With no versions the result is an empty string, not null.
        Assert.Equal("", StSpravceSystem.InstalledVersion("BCAD26"));
        Version("BCAD26", "1.9");
        Version("BCAD26", "1.10");
        Version("BCAD26", "1.10.poskozena");
        Version("BCAD26", "_zavadec");
        Directory.CreateDirectory(Path.Combine(StSpravceSystem.VersionsDir("BCAD26"), "2.0"));   // no manifest
        // "1.10" beats "1.9", so the parts are compared as numbers rather than as text.
        // ".poskozena", "_zavadec" and the folder without a manifest are skipped.
        Assert.Equal("1.10", StSpravceSystem.InstalledVersion("BCAD26"));
    }

    [Fact]
    public void VersionDamaged_WhenAFileIsMissingOrItsHashDiffers()
    {
        string dir = Version("BCAD26", "1.0", ("a.dll", "a"), ("sub/b.dll", "b"));
        Assert.False(StSpravceSystem.VersionDamaged("BCAD26", "1.0"));
        File.WriteAllText(Path.Combine(dir, "sub", "b.dll"), "changed");
        Assert.True(StSpravceSystem.VersionDamaged("BCAD26", "1.0"));
        File.Delete(Path.Combine(dir, "sub", "b.dll"));
        Assert.True(StSpravceSystem.VersionDamaged("BCAD26", "1.0"));
        File.Delete(Path.Combine(dir, "gallaria.manifest.json"));
        // Without a manifest a version is treated as intact.
        Assert.False(StSpravceSystem.VersionDamaged("BCAD26", "1.0"));     // nothing to check against
    }

    [Fact]
    public void VersionDamaged_HashCaseDoesNotMatter()
    {
        string dir = Version("BCAD26", "1.0", ("a.dll", "a"));
        string man = Path.Combine(dir, "gallaria.manifest.json");
        File.WriteAllText(man, File.ReadAllText(man).ToLowerInvariant());
        Assert.False(StSpravceSystem.VersionDamaged("BCAD26", "1.0"));
    }

    [Fact]
    public void FindPack_TakesTheNewestPackOfAllVersionsButUnfinishedOnes()
    {
        string g = StSpravceSystem.GallariaDir;
        Touch(Path.Combine(g, "Verze", "BCAD26", "1.0", "GallariaBase.stp"), new DateTime(2025, 1, 1));
        string newest = Touch(Path.Combine(g, "Verze", "BCAD27", "0.9", "GallariaBase.stp"), new DateTime(2025, 6, 1));
        Touch(Path.Combine(g, "Verze", "BCAD26", "2.0.tmp", "GallariaBase.stp"), new DateTime(2026, 1, 1));
        Touch(Path.Combine(g, "Spravce", "GallariaBase.stp"), new DateTime(2026, 1, 1));
        // The 2026 pack in "2.0.tmp" and the Spravce pack are newer yet ignored; the newest across
        // all CADs' versions wins.
        Assert.Equal(newest, StSpravceSystem.FindPack());
    }

    [Fact]
    public void FindPack_FallsBackOnSpravceThenZkouskaThenTheManagersPack()
    {
        string g = StSpravceSystem.GallariaDir;
        // With nothing on disk, the manager's own pack path is returned anyway.
        Assert.Equal(StSpravceSystem.SpravcePack, StSpravceSystem.FindPack());     // even when missing
        string old = Touch(Path.Combine(g, "Zkouska", "GallariaBase.stp"), DateTime.UtcNow);
        Assert.Equal(old, StSpravceSystem.FindPack());
        Touch(Path.Combine(g, "Spravce", "GallariaBase.stp"), new DateTime(2020, 1, 1));
        // Spravce wins over Zkouska although its file is older, so the fallback goes by presence,
        // not by time.
        Assert.Equal(StSpravceSystem.SpravcePack, StSpravceSystem.FindPack());
    }

    [Fact]
    public void LoaderFromVersion_OnlyWhenTheLoaderExists()
    {
        Assert.Null(StSpravceSystem.LoaderFromVersion("BCAD26", "1.0"));
        // The loader is looked up at _zavadec/<version>/GallariaLoader.dll under the CAD's
        // versions folder.
        string dll = Touch(Path.Combine(StSpravceSystem.VersionsDir("BCAD26"), "_zavadec", "1.0", "GallariaLoader.dll"), DateTime.UtcNow);
        Assert.Equal(dll, StSpravceSystem.LoaderFromVersion("BCAD26", "1.0"));
    }

    [Fact]
    public void MoveVersionAside_AndFinishAside_PutTheVersionBackWhenNoneReplacedIt()
    {
        string dir = Version("BCAD26", "1.0", ("a.dll", "a"), ("GallariaBase.stp", "pack"));
        // A version that does not exist gives null.
        Assert.Null(StSpravceSystem.MoveVersionAside("BCAD26", "9.9"));
        string aside = StSpravceSystem.MoveVersionAside("BCAD26", "1.0");
        Assert.Equal(dir + ".poskozena", aside);
        Assert.False(Directory.Exists(dir));
        // While aside, the version's pack is still found, in the ".poskozena" folder.
        Assert.Equal(Path.Combine(aside, "GallariaBase.stp"), StSpravceSystem.FindPack());   // the pack the download gets
        // With true and no new 1.0 folder, the old version is moved back and the aside folder is
        // gone.
        StSpravceSystem.FinishAside(aside, "BCAD26", "1.0", true);     // ok, yet nothing came in its place
        Assert.True(File.Exists(Path.Combine(dir, "a.dll")));
        Assert.False(Directory.Exists(aside));
        aside = StSpravceSystem.MoveVersionAside("BCAD26", "1.0");
        // With false the version is also put back.
        StSpravceSystem.FinishAside(aside, "BCAD26", "1.0", false);
        Assert.True(File.Exists(Path.Combine(dir, "a.dll")));
    }

    [Fact]
    public void Register_CopiesTheLoaderAndFailsWithoutOne()
    {
        var c = new StCadInfo { Cad = "BCAD26", Name = "CAD", Key = "K" };
        // Without a loader, Register returns false and leaves Registered false.
        Assert.False(StSpravceSystem.Register(c, null));
        Assert.False(c.Registered);
        string src = Touch(Path.Combine(_root, "GallariaLoader.dll"), DateTime.UtcNow);
        // The return value is ignored; only the copy of the loader to LoaderPath is checked.
        StSpravceSystem.Register(c, src);      // the registry part fails off Windows
        Assert.True(File.Exists(StSpravceSystem.LoaderPath("BCAD26")));
    }

    [Fact]
    public void Registry_Unreachable_NoCadAndAutoLoadOn()
    {
        // Where the registry cannot be read, no CAD is found and auto-load counts as on.
        Assert.Empty(StSpravceSystem.FindCads());
        Assert.False(StSpravceSystem.AutoLoadOff("BCAD26"));
    }

    [Fact]
    public void NativeText_StopsAtTheFirstZero()
    {
        // The bytes are decoded as UTF-8 (the two-byte "ó") and cut at the first zero; all zeros
        // give "".
        Assert.Equal("Kód", StSpravceNative.Text(Encoding.UTF8.GetBytes("Kód\0xyz")));
        Assert.Equal("abc", StSpravceNative.Text(Encoding.UTF8.GetBytes("abc")));
        Assert.Equal("", StSpravceNative.Text(new byte[8]));
    }

    [Fact]
    public void Lng_CzechForCzechElseEnglish()
    {
        var ui = CultureInfo.CurrentUICulture;
        // The UI culture is restored in finally so later tests see the original one.
        try
        {
            CultureInfo.CurrentUICulture = new CultureInfo("cs-CZ");
            // The language is taken when Load runs, so Load is called again after each culture
            // change.
            StSpravceLng.Load();
            Assert.Equal("cs", StSpravceLng.Lng);
            Assert.Equal("Zavřít", StSpravceLng.Get("spr_close"));
            CultureInfo.CurrentUICulture = new CultureInfo("sk-SK");
            StSpravceLng.Load();
            Assert.Equal("en", StSpravceLng.Lng);
            Assert.Equal("Close", StSpravceLng.Get("spr_close"));
        }
        finally { CultureInfo.CurrentUICulture = ui; }
    }

    [Fact]
    public void Lng_KeyWhenNoTextAndFormatsOnlyWithArguments()
    {
        StSpravceLng.Load();
        Assert.Equal("spr_no_such_key", StSpravceLng.Get("spr_no_such_key"));
        // Without arguments the text is not formatted, so "{0}" stays as written.
        Assert.Equal("x{0}", StSpravceLng.Get("x{0}"));
        Assert.Equal("x5", StSpravceLng.Get("x{0}", 5));
        Assert.Equal(StSpravceLng.Get("spr_mod_base"), StSpravceLng.Module(1));
        // Module 6 has no text and gives "?".
        Assert.Equal("?", StSpravceLng.Module(6));
    }

    [Fact]
    public void Lng_BothFilesHaveTheSameKeysAndPlaceholders()
    {
        Dictionary<string, string> Read(string lng) => System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, string>>(
            File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Lng", lng, "StSpravce.json")))!;
        var en = Read("en");
        var cs = Read("cs");
        // The key sets are sorted before comparing, so the order in the files does not matter.
        Assert.Equal(en.Keys.Order(), cs.Keys.Order());
        foreach (var k in en.Keys)
            Assert.Equal(System.Text.RegularExpressions.Regex.Matches(en[k], @"\{\d[^}]*\}").Select(m => m.Value).Order(),
                System.Text.RegularExpressions.Regex.Matches(cs[k], @"\{\d[^}]*\}").Select(m => m.Value).Order());
    }
}
