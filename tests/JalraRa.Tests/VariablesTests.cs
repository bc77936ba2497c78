/*
 * Tests for StVariables.Load, which turns a JSON tree of categories, nodes and rows into category
 * and node tags plus a case-insensitive map of variables, with conditions linking one variable to
 * another. One test loads a full tree and then a second source, checking that loads add to the
 * same store and that a condition on a variable defined later becomes active at that point. The
 * theories feed single bad rows or bad files and compare the localized message, which opens with
 * the source name passed to Load. The last test switches to Czech and checks the same error text
 * in Czech, plus StLng's fallbacks.
 */
using JalraRa;

public class VariablesTests : TestBase
{
    [Fact]
    public void Load_BuildsTreeVariablesAndLinkedConditions()
    {
        // The second argument is the source name; the error tests show it appearing in the message
        // header.
        StVariables.Load(J(@"{'categories':[
            {'name':'draw','module':7,'nodes':[
                {'name':'lines','rows':[
                    {'group':'g1','state':'wraping'},
                    {'name':'width','type':'real','default':0.5,'min':0,'max':10,'save':'reg'},
                    {'group':'g2'},
                    {'name':'Lock','type':'bool','mode':'hidden','condition':[
                        {'influenceVar':'width','conditionType':'greater','influenceValues':[2],
                         'thisAttr':'ReadOnly','thisValue':true},
                        {'influenceVar':'later','conditionType':'equal','influenceValues':[1],
                         'thisAttr':'value','thisValue':true}]}]}]},
            {'name':'misc','rows':[{'name':'mask','type':'int','combi':{'1':'a','2':'b'},'default':3}]}]}"), "a.json");

        var draw = StVariables.Categories[0];
        // The category's module 7 is read as an unsigned value.
        Assert.Equal((StVariableNodeTag.NodeType.Cats, 7u), (draw.Type, draw.ModuleId));
        var lines = Assert.Single(draw.Nodes);
        // The node has no module of its own and carries its category's 7.
        Assert.Equal((StVariableNodeTag.NodeType.Vars, 7u), (lines.Type, lines.ModuleId));
        // Group rows keep their place among the variable rows, so the order here is the file
        // order.
        Assert.Equal(new[] { "g1", "width", "g2", "Lock" }, lines.Rows.Select(r => r.Name));
        // The state string "wraping" is mapped to IsWraping.
        Assert.Equal(StVariable.GroupState.IsWraping, lines.Rows[0].Group);
        // A group with no state gets IsExpanded.
        Assert.Equal(StVariable.GroupState.IsExpanded, lines.Rows[2].Group);
        // A category without "module" gets 0.
        Assert.Equal(0u, StVariables.Categories[1].ModuleId);
        // Group rows are not variables; names are found without case.
        Assert.Equal(new[] { "Lock", "mask", "width" }, StVariables.All.Keys);
        Assert.Same(lines.Rows[3], StVariables.All["lock"]);

        var width = StVariables.All["width"];
        // The casts to double would throw if Min had been kept as the JSON integer 0, so every
        // bound of a real variable is stored as a double.
        Assert.Equal((0.5, 0.0, 10.0, "reg"), ((double)width.Default, (double)width.Min, (double)width.Max, width.Save));
        var lck = StVariables.All["Lock"];
        // ModeDefault starts as the given mode, and a missing "save" becomes "not".
        Assert.Equal(("hidden", "hidden", "not"), (lck.Mode, lck.ModeDefault, lck.Save));
        // The default 3 is not a key of "combi" but equals 1 | 2, and it is accepted.
        Assert.Equal(3, StVariables.All["mask"].Default);

        var c = lck.Conditions[0];
        Assert.True(c.Active);
        // "ReadOnly" from the file is stored lower-cased.
        Assert.Equal(("readonly", StConditionType.greater), (c.ThisAttr, c.Type));
        Assert.Equal(new object[] { 2.0 }, c.InfluenceValues);   // typed like the influencing var
        Assert.Equal(true, c.ThisValue);
        // The link is also kept in reverse: width lists the variables whose conditions depend on
        // it.
        Assert.Equal(new[] { "Lock" }, width.ActionVars);
        // A condition on a variable not (yet) defined stays inactive ...
        Assert.False(lck.Conditions[1].Active);

        // ... and is linked when a later file defines it.
        StVariables.Load(Cat("{'name':'later','type':'short'}"), "b.json");
        // The second Load adds to the variables already loaded rather than replacing them.
        Assert.True(lck.Conditions[1].Active);
        // The values are now read with the type of "later", so 1 becomes a short.
        Assert.Equal(new object[] { (short)1 }, lck.Conditions[1].InfluenceValues);
        Assert.Equal(new[] { "Lock" }, StVariables.All["later"].ActionVars);
        // Linking "later" adds no second "Lock" to width's list.
        Assert.Equal(new[] { "Lock" }, width.ActionVars);
    }

    /// <summary>
    /// The checks of conditionType, influenceValues, thisAttr and thisValue fire even where b is
    /// never defined. The "invalid condition on b" cases define b first, because the influence
    /// values are read with b's type ('one' fails as int). The value 10 is checked against v's own
    /// maximum of 9. Names are compared without case, so v and V count as a duplicate, and the
    /// string '0' is not accepted as a conditionType.
    /// </summary>
    [Theory]
    [InlineData("{'name':'v','type':'int','colour':1}", "Unknown key \"colour\".")]
    [InlineData("{'name':'v','type':'int'},{'name':'V','type':'int'}", "Variable V is defined twice.")]
    [InlineData("{'name':'v','type':'integer'}", "Variable v: unknown type \"integer\".")]
    [InlineData("{'name':'v','type':'int','save':'file'}", "Variable v: unknown save \"file\".")]
    [InlineData("{'name':'v','type':'int','flags':['notEmpty','big']}", "Variable v: unknown flag \"big\".")]
    [InlineData("{'group':'g','state':'closed'}", "Group g: unknown state \"closed\".")]
    [InlineData("{'type':'int'}", "A row has no name.")]
    [InlineData("{'name':'v','type':'int','default':5,'max':3}",
        "Variable v: invalid value, minimum, maximum or choice.\nThe maximum is less than the default value.")]
    [InlineData("{'name':'v','type':'int','default':-1,'min':0}",
        "Variable v: invalid value, minimum, maximum or choice.\nThe minimum is greater than the default value.")]
    [InlineData("{'name':'v','type':'int','max':3,'min':5}",
        "Variable v: invalid value, minimum, maximum or choice.\nThe minimum must be less than the maximum.")]
    [InlineData("{'name':'v','type':'int','default':'x'}",
        "Variable v: invalid value, minimum, maximum or choice.\nCannot read the value \"x\".")]
    [InlineData("{'name':'v','type':'int','choose':{'1':'one','2':'two'}}",
        "Variable v: invalid value, minimum, maximum or choice.\nThe value 0 is not one of the choices.")]
    [InlineData("{'name':'v','type':'int','combi':{'x':'one'}}", "Variable v: invalid value, minimum, maximum or choice.")]
    [InlineData("{'name':'v','type':'int','condition':[]}", "Variable v: the condition must be a non-empty list.")]
    [InlineData("{'name':'v','type':'int','condition':[{'influenceVar':'b','conditionType':'hasBits','influenceValues':[1],'thisAttr':'hidden','thisValue':true}]}",
        "Variable v: the condition on b has an unknown conditionType.")]
    [InlineData("{'name':'v','type':'int','condition':[{'influenceVar':'b','conditionType':'0','influenceValues':[1],'thisAttr':'hidden','thisValue':true}]}",
        "Variable v: the condition on b has an unknown conditionType.")]
    [InlineData("{'name':'v','type':'int','condition':[{'influenceVar':'b','conditionType':'equal','influenceValues':[],'thisAttr':'hidden','thisValue':true}]}",
        "Variable v: the condition on b needs a non-empty influenceValues list.")]
    [InlineData("{'name':'v','type':'int','condition':[{'influenceVar':'b','conditionType':'equal','influenceValues':[1],'thisAttr':'disabled','thisValue':true}]}",
        "Variable v: the condition on b has an unknown thisAttr.")]
    [InlineData("{'name':'v','type':'int','condition':[{'influenceVar':'b','conditionType':'equal','influenceValues':[1],'thisAttr':'hidden','thisValue':1}]}",
        "Variable v: the condition on b needs true or false as thisValue for \"hidden\".")]
    [InlineData("{'name':'v','type':'int','condition':[{'influenceVar':'b','conditionType':'equal','influenceValues':[1],'thisAttr':'hidden'}]}",
        "Variable v: the condition on b has no thisValue.")]
    [InlineData("{'name':'b','type':'int'},{'name':'v','type':'int','condition':[{'influenceVar':'b','conditionType':'hasOneOfBit','influenceValues':[1],'thisAttr':'hidden','thisValue':true}]}",
        "Variable v: invalid condition on b.\nInvalid value: combi")]
    [InlineData("{'name':'b','type':'p2d'},{'name':'v','type':'int','condition':[{'influenceVar':'b','conditionType':'equal','influenceValues':[[1,2]],'thisAttr':'hidden','thisValue':true}]}",
        "Variable v: invalid condition on b.\nType p2d cannot be used here.")]
    [InlineData("{'name':'b','type':'int'},{'name':'v','type':'int','max':9,'condition':[{'influenceVar':'b','conditionType':'equal','influenceValues':[1],'thisAttr':'value','thisValue':10}]}",
        "Variable v: invalid condition on b.\nThe value is greater than the maximum 9.")]
    [InlineData("{'name':'b','type':'int'},{'name':'v','type':'int','condition':[{'influenceVar':'b','conditionType':'equal','influenceValues':['one'],'thisAttr':'hidden','thisValue':true}]}",
        "Variable v: invalid condition on b.\nCannot read the value \"one\".")]
    public void Load_RejectsBadRow_WithSourceAndDetail(string rows, string detail)
    {
        var ex = Assert.Throws<StVariableException>(() => StVariables.Load(Cat(rows), "bad.json"));
        // The exception's localized text is the header plus the detail, joined by a newline.
        Assert.Equal("Error in the variable definitions in bad.json:\n" + detail, StLng.Get(ex));
    }

    /// <summary>
    /// The expected values are boxed, so Assert.Equal also checks the type. "int" must give an int
    /// and "oId" a long. 9007199254740993 is 2^53 + 1, which a double cannot hold exactly, so the
    /// value must not pass through one.
    /// </summary>
    [Theory]
    [InlineData("int", "3.0", 3)]
    [InlineData("oId", "9007199254740993", 9007199254740993L)]
    public void Load_WholeNumberDefault_KeepsItsValue(string type, string json, object expected)
        => Assert.Equal(expected, Def("{'name':'v','type':'" + type + "','default':" + json + "}").Default);

    [Theory]
    [InlineData("{'categories':[", "The file is not valid JSON: ")]
    [InlineData("{'cats':[]}", "The \"categories\" list is missing.")]
    [InlineData("{'categories':[{'rows':[]}]}", "A category has no name.")]
    [InlineData("{'categories':[{'name':'x','rows':[],'nodes':[]}]}", "Category x must have either \"nodes\" or \"rows\".")]
    public void Load_RejectsBadFile(string json, string detail)
    {
        var ex = Assert.Throws<StVariableException>(() => StVariables.Load(J(json), "bad.json"));
        // StartsWith is used because the invalid-JSON case is followed by the parser's own
        // message.
        Assert.StartsWith("Error in the variable definitions in bad.json:\n" + detail, StLng.Get(ex));
    }

    [Fact]
    public void LoadError_IsShownInCzech_WhenUiIsCzech()
    {
        SetCulture("cs-CZ", "cs-CZ");
        // The same out-of-range default as in the English theory, so only the language differs.
        var ex = Assert.Throws<StVariableException>(() => Load("{'name':'v','type':'int','default':5,'max':3}"));
        Assert.Equal("Chyba v definici proměnných v test.json:\nProměnná v: neplatná hodnota, minimum, maximum nebo možnost."
            + "\nMaximum je menší než výchozí hodnota.", StLng.Get(ex));
        // Per key: the current language, English on request, else the key itself.
        Assert.Equal(("Zrušit", "Cancel", "no_such_key"), (StLng.Get("dlgCancel"), StLng.GetEn("dlgCancel"), StLng.Get("no_such_key")));
    }
}
