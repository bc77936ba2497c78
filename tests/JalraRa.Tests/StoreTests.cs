using System.IO;
using JalraRa;
using Microsoft.Win32;

public class StoreTests : TestBase
{
    private readonly string m_dir = Path.Combine(Path.GetTempPath(), "JalraRaTests_" + Guid.NewGuid().ToString("N"));
    private readonly string m_regPath = @"Software\JalraRaTests_" + Guid.NewGuid().ToString("N");

    public override void Dispose()
    {
        if (Directory.Exists(m_dir)) Directory.Delete(m_dir, true);
        Registry.CurrentUser.DeleteSubKeyTree(m_regPath, false);
        base.Dispose();
    }

    private string FilePath(string name = "ws.json") => Path.Combine(m_dir, name);
    private StStoreFile File(string name = "ws.json") => new StStoreFile(FilePath(name));

    [Fact]
    public void FileStore_KeepsOnlyValuesOtherThanDefault()
    {
        var v = Def("{'name':'v','type':'int','default':1,'save':'ws'}");
        var store = File();
        v.Value = 5;
        StVariables.StoreValue(v, store);
        Assert.Equal("{\n  \"v\": \"5\"\n}", System.IO.File.ReadAllText(FilePath()).Replace("\r\n", "\n"));

        v.Value = null;
        Assert.True(StVariables.ReadValue(v, File()));   // a new store reads the file back
        Assert.Equal(5, v.Value);

        v.Value = 1;
        StVariables.StoreValue(v, store);
        Assert.False(File().TryRead("V", out _));
        Assert.False(System.IO.File.Exists(FilePath() + ".tmp"));
    }

    [Theory]
    [InlineData("int", "'default':3", "5")]
    [InlineData("p3d", "'default':[1,2,3]", "4,5,6")]
    [InlineData("colSt", "'default':'1 (50%)'", "2 (50%)")]
    [InlineData("col", "", "1,2,3")]
    public void StoreValue_DeletesValueEqualToDefault(string type, string def, string other)
    {
        var v = Def("{'name':'v','type':'" + type + "'" + (def == "" ? "" : "," + def) + "}");
        var store = File();
        v.Value = v.Parse(other);
        StVariables.StoreValue(v, store);
        Assert.True(store.TryRead("v", out _));
        // An equal value, not the same object: read back from its stored text.
        v.Value = v.ToType(v.Parse(v.ToStorage(v.Default)));
        StVariables.StoreValue(v, store);
        Assert.False(store.TryRead("v", out _));
    }

    [Theory]
    [InlineData("abc")]     // not parsable
    [InlineData("11")]      // above max
    [InlineData(" ")]       // no value
    public void ReadValue_DeletesBadStoredValue_AndGivesDefault(string stored)
    {
        var v = Def("{'name':'v','type':'int','default':2,'max':10}");
        File().Write("v", stored);
        var store = File();
        Assert.False(StVariables.ReadValue(v, store));
        Assert.Equal(2, v.Value);
        Assert.False(File().TryRead("v", out _));
    }

    [Theory]
    [InlineData("{ not json")]
    [InlineData("null")]
    public void FileStore_UnreadableFile_IsEmpty_AndReplacedOnWrite(string content)
    {
        Directory.CreateDirectory(m_dir);
        System.IO.File.WriteAllText(FilePath(), content);
        var store = File();
        Assert.False(store.TryRead("a", out _));
        store.Write("c", "3");
        Assert.Equal("{\n  \"c\": \"3\"\n}", System.IO.File.ReadAllText(FilePath()).Replace("\r\n", "\n"));
    }

    [Fact]
    public void FileStore_KeepsNonStringValue_LockedFileThrows()
    {
        Directory.CreateDirectory(m_dir);
        System.IO.File.WriteAllText(FilePath(), "{\"a\":\"1\",\"b\":2}");
        File().Write("c", "3");
        Assert.Equal("{\n  \"a\": \"1\",\n  \"b\": \"2\",\n  \"c\": \"3\"\n}", System.IO.File.ReadAllText(FilePath()).Replace("\r\n", "\n"));
        using (new FileStream(FilePath(), FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            Assert.Throws<IOException>(() => File());
    }

    [Fact]
    public void RegistryStore_WritesReadsAndDeletes()
    {
        var store = new StStoreRegistry(m_regPath + @"\Config");
        Assert.False(store.TryRead("a", out _));   // no key yet
        store.Delete("a");                          // nothing to delete: no error
        store.Write("a", "0x12");
        Assert.True(new StStoreRegistry(m_regPath + @"\Config").TryRead("a", out string read));
        Assert.Equal("0x12", read);
        using (var key = Registry.CurrentUser.OpenSubKey(m_regPath + @"\Config", true))
            key.SetValue("n", 5, RegistryValueKind.DWord);
        Assert.False(store.TryRead("n", out _));    // not a string: absent
        store.Delete("a");
        Assert.False(store.TryRead("a", out _));
        Assert.Equal(@"Software\GallariaSro\Cad\V24\Config\Variables", StStoreRegistry.DefaultKeyPath("Cad", 24));
    }

    private const string Saves =
        "{'name':'ws','type':'int','save':'ws'},{'name':'reg','type':'int','save':'reg'}," +
        "{'name':'dwg','type':'int','save':'dwg'},{'name':'vport','type':'int','save':'vport'}," +
        "{'name':'not','type':'int'}";

    [Fact]
    public void UpdateValues_ReadsEachSaveKindFromItsStore()
    {
        Load(Saves);
        IStVariableStore ws = File("ws.json"), reg = new StStoreRegistry(m_regPath), dwg = File("dwg.json");
        foreach (var s in new[] { ws, reg, dwg })
            foreach (var n in StVariables.All.Keys)
                s.Write(n, s == ws ? "1" : s == reg ? "2" : "3");

        StVariables.UpdateValues(ws, reg, dwg);
        Assert.Equal(new object[] { 3, 0, 2, 0, 1 }, StVariables.All.Values.Select(v => v.Value)); // dwg, not, reg, vport, ws

        // Again: ws and reg keep the values they hold, dwg follows its store.
        foreach (var s in new[] { ws, reg, dwg }) s.Write(s == ws ? "ws" : s == reg ? "reg" : "dwg", "7");
        StVariables.All["not"].Value = 9;
        StVariables.UpdateValues(ws, reg, dwg);
        Assert.Equal(new object[] { 7, 0, 2, 0, 1 }, StVariables.All.Values.Select(v => v.Value));
    }

    [Fact]
    public void StoreByType_WritesOnlyToTheVariablesStore()
    {
        Load(Saves);
        IStVariableStore ws = File("ws.json"), reg = new StStoreRegistry(m_regPath), dwg = File("dwg.json");
        foreach (var v in StVariables.All.Values)
        {
            v.Value = 4;
            StVariables.StoreByType(v, ws, reg, dwg);
        }
        StVariables.StoreByType(StVariables.All["ws"], null, null, null);  // no store: nothing happens
        string Names(IStVariableStore s) =>
            string.Join(",", StVariables.All.Keys.Where(n => s.TryRead(n, out string t) && t == "4"));
        Assert.Equal(("ws", "reg", "dwg"), (Names(ws), Names(reg), Names(dwg)));
    }
}
