/*
 * Checks how a variable's conditions are evaluated and applied. The Cond and Row helpers build
 * single-quoted JSON for one condition and one definition row, which Load or Def in TestBase turn
 * into variables. IsMet is first tested on hand-built conditions, then on conditions loaded from
 * definitions. RunAction is tested as it propagates a changed value to the modes and values of
 * dependent variables, and ApplyModes as it resolves several conditions on one variable.
 */
using JalraRa;

public class ConditionTests : TestBase
{
    /// <summary>
    /// values and thisValue go into the JSON unquoted, so callers pass JSON literals such as "[1]"
    /// or "true"; the other arguments are quoted here.
    /// </summary>
    private static string Cond(string inf, string type, string values, string attr, string thisValue) =>
        "{'influenceVar':'" + inf + "','conditionType':'" + type + "','influenceValues':" + values +
        ",'thisAttr':'" + attr + "','thisValue':" + thisValue + "}";

    /// <summary>
    /// With no conditions the 'condition' key is left out entirely, rather than written as an empty
    /// array.
    /// </summary>
    private static string Row(string name, string type, params string[] conds) =>
        "{'name':'" + name + "','type':'" + type + "'" +
        (conds.Length == 0 ? "" : ",'condition':[" + string.Join(",", conds) + "]") + "}";

    /// <summary>
    /// Worked cases: less [3,5] with 2 holds because 2 is below both values. hasOneOfBit [4] with 6
    /// (binary 110) holds, but [5] (101) fails because bit 1 is missing; [1,5,2] holds through 2.
    /// hasNotBits [1,2] with 6 fails because bit 2 is set. An empty value list or a null actual
    /// value is never met.
    /// </summary>
    [Theory]
    [InlineData("equal", new[] { 3 }, 3, true)]
    [InlineData("equal", new[] { 3 }, 4, false)]
    [InlineData("equal", new[] { 3, 4 }, 3, false)]        // every value must pass
    [InlineData("equalOneOf", new[] { 3, 4 }, 4, true)]
    [InlineData("equalOneOf", new[] { 3, 4 }, 5, false)]
    [InlineData("notEqual", new[] { 3, 4 }, 5, true)]
    [InlineData("notEqual", new[] { 3, 4 }, 4, false)]
    [InlineData("less", new[] { 3, 5 }, 2, true)]
    [InlineData("less", new[] { 3, 5 }, 3, false)]
    [InlineData("lessOrEqual", new[] { 3 }, 3, true)]
    [InlineData("lessOrEqual", new[] { 3 }, 4, false)]
    [InlineData("greater", new[] { 3 }, 4, true)]
    [InlineData("greater", new[] { 3 }, 3, false)]
    [InlineData("greaterOrEqual", new[] { 3 }, 3, true)]
    [InlineData("greaterOrEqual", new[] { 3 }, 2, false)]
    [InlineData("hasOneOfBit", new[] { 4 }, 6, true)]
    [InlineData("hasOneOfBit", new[] { 5 }, 6, false)]     // all bits of one value
    [InlineData("hasOneOfBit", new[] { 1, 5, 2 }, 6, true)]
    [InlineData("hasNotBits", new[] { 1, 8 }, 6, true)]
    [InlineData("hasNotBits", new[] { 1, 2 }, 6, false)]
    [InlineData("equal", new int[0], 3, false)]
    [InlineData("hasNotBits", new[] { 1 }, null, false)]
    public void IsMet_ComparesByType(string type, int[] values, object act, bool met)
    {
        // Enum.Parse is case-sensitive, so each InlineData type string must match an
        // StConditionType member name exactly.
        var c = new StCondition
        {
            Type = (StConditionType)Enum.Parse(typeof(StConditionType), type),
            InfluenceValues = values.Cast<object>().ToList(),
        };
        Assert.Equal(met, c.IsMet(act));
    }

    [Theory]
    [InlineData("str", "['b']", "b", true)]
    [InlineData("str", "['B']", "b", false)]
    [InlineData("real", "[2.5]", "2.4", true)]
    [InlineData("bool", "[true]", "true", true)]
    [InlineData("long", "['0x10']", "16", true)]
    public void LoadedCondition_ComparesValuesOfTheInfluencingType(string type, string values, string act, bool met)
    {
        string ctype = type == "real" ? "less" : "equal";
        // The thisAttr and thisValue are irrelevant here; only the comparison against m's value is
        // checked. For "real" the test uses less, so 2.4 < 2.5 holds.
        var v = Def(Row("m", type), Row("v", "int", Cond("m", ctype, values, "hidden", "true")));
        var m = StVariables.All["m"];
        // The actual text is parsed by m's own type, so '0x10' in the influence values and "16"
        // typed for a long compare equal, while "b" and 'B' do not match as strings.
        m.Value = m.Parse(act);
        Assert.Equal(met, v.Conditions[0].IsMet(m.Value));
    }

    [Fact]
    public void RunAction_SetsModesAndValuesOfDependentVariables()
    {
        Load(Row("m", "int"),
            Row("ro", "int", Cond("m", "equal", "[1]", "readonly", "true")),
            Row("hid", "int", Cond("m", "greaterOrEqual", "[2]", "hidden", "true")),
            Row("val", "p2d", Cond("m", "equal", "[1]", "value", "[5,6]")));
        // After UpdateValues with no stores, val holds [0,0], which is the old value the callback
        // reports below.
        StVariables.UpdateValues(null, null, null);
        var m = StVariables.All["m"];
        var changed = new List<(string, object)>();

        m.Value = 1;
        // The callback fires only for value changes: ro gains a mode, but only val appears in the
        // list.
        Assert.True(StVariables.RunAction(m, (v, old) => changed.Add((v.Name, old))));
        Assert.Equal("readonly", StVariables.All["ro"].Mode);
        Assert.Null(StVariables.All["hid"].Mode);
        Assert.Equal(new[] { 5.0, 6.0 }, (double[])StVariables.All["val"].Value);
        var c = Assert.Single(changed);
        Assert.Equal("val", c.Item1);
        Assert.Equal(new[] { 0.0, 0.0 }, (double[])c.Item2);
        // The value is a copy: editing it leaves the condition's value alone.
        ((double[])StVariables.All["val"].Value)[0] = 9;
        Assert.Equal(new[] { 5.0, 6.0 }, (double[])StVariables.All["val"].Conditions[0].ThisValue);

        // At 3 the greaterOrEqual 2 condition is met and hid becomes hidden. A second run changes
        // nothing and returns false, as does a run with a null value.
        m.Value = 3;
        Assert.True(StVariables.RunAction(m, null));
        Assert.Equal("hidden", StVariables.All["hid"].Mode);
        Assert.False(StVariables.RunAction(m, null));   // nothing left to change
        m.Value = null;
        Assert.False(StVariables.RunAction(m, null));
    }

    [Fact]
    public void RunAction_FollowsChains_AndStopsAtCycles()
    {
        // a, b, c, d form a chain, and a and b also form a cycle: a=1 sets b=1, b=1 sets c=7, c=7
        // sets d=8, but b=1 does not set a back to 2.
        Load(Row("a", "int", Cond("b", "equal", "[1]", "value", "2")),
            Row("b", "int", Cond("a", "equal", "[1]", "value", "1")),
            Row("c", "int", Cond("b", "equal", "[1]", "value", "7")),
            Row("d", "int", Cond("c", "equal", "[7]", "value", "8")));
        StVariables.UpdateValues(null, null, null);
        var names = new List<string>();
        var a = StVariables.All["a"];
        a.Value = 1;
        Assert.True(StVariables.RunAction(a, (v, _) => names.Add(v.Name)));
        // b follows a, c follows b, d follows c; a itself is not set back by b.
        Assert.Equal(new object[] { 1, 1, 7, 8 }, StVariables.All.Values.Select(v => v.Value));
        // The names are sorted so the assertion does not depend on the order in which the
        // callbacks fire.
        Assert.Equal(new[] { "b", "c", "d" }, names.OrderBy(n => n));
    }

    [Fact]
    public void ApplyModes_LastMetConditionWins_AndUnmetOnesLeaveTheDefault()
    {
        // v starts in readonly mode. Its three conditions test f's bits 1 and 2, and the absence
        // of all bits.
        Load("{'name':'f','type':'int','combi':{'1':'a','2':'b','4':'c'}}",
            "{'name':'v','type':'int','mode':'readonly','condition':[" +
                Cond("f", "hasOneOfBit", "[1]", "hidden", "true") + "," +
                Cond("f", "hasOneOfBit", "[2]", "readonly", "false") + "," +
                Cond("f", "hasNotBits", "[1,2,4]", "hidden", "true") + "]}");
        StVariables.UpdateValues(null, null, null);
        var f = StVariables.All["f"];
        var v = StVariables.All["v"];
        var modes = new List<string>();
        // 1 meets only the first condition (hidden). 4 meets none and keeps the readonly default.
        // 3 meets the first two, and the later one overrides hidden. 0 meets only the hasNotBits
        // condition (hidden).
        foreach (int bits in new[] { 1, 4, 3, 0 })
        {
            f.Value = bits;
            StVariables.ApplyModes();
            modes.Add(v.Mode);
        }
        Assert.Equal(new[] { "hidden", "readonly", "readonly", "hidden" }, modes);
    }
}
