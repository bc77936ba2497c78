/*
 * Checks the language files shipped beside the test assembly under Lng/<language>/JalraRa.json. It
 * reads the en and cs files as flat string maps and makes three checks. English must have a name
 * for each variable type, subtype and save kind. Both files must share the same key set. For each
 * key, both texts must use the same numbered placeholders.
 */
using System.IO;
using System.Text.Json;
using System.Text.RegularExpressions;
using JalraRa;

public class LngTests : TestBase
{
    private static Dictionary<string, string> File(string lng) =>
        JsonSerializer.Deserialize<Dictionary<string, string>>(System.IO.File.ReadAllText(Path.Combine(
            Path.GetDirectoryName(typeof(StLng).Assembly.Location), "Lng", lng, "JalraRa.json")));

    [Fact]
    public void Files_NameEveryTypeSubtypeAndSave_AndMatchInKeysAndPlaceholders()
    {
        var en = File("en");
        var cs = File("cs");
        var keys = StVariables.Types.Select(t => "attr_type_" + t)
            .Concat(StVariables.Subtypes.Select(t => "attr_subtype_" + t))
            .Concat(StVariables.Saves.Select(t => "attr_save_" + t));
        Assert.Empty(keys.Where(k => !en.ContainsKey(k)));

        // Collects the {n} placeholders, which the regex limits to a single digit, and sorts them.
        // Their order in the text may differ between languages, but a repeated placeholder must
        // repeat in both.
        string Holes(string t) => string.Join(",", Regex.Matches(t, @"\{\d\}").Cast<Match>().Select(m => m.Value).OrderBy(s => s));
        Assert.Equal(en.Keys.OrderBy(k => k), cs.Keys.OrderBy(k => k));
        Assert.Empty(en.Keys.Where(k => Holes(en[k]) != Holes(cs[k])));
    }
}
