using JalraRa;

public class VariableValueTests : TestBase
{
    [Theory]
    [InlineData("bool", "1", "true", "true")]
    [InlineData("bool", "False", "false", "false")]
    [InlineData("short", "-1234", "-1234", "-1234")]
    [InlineData("int", "1 234", "1234", "1234")]
    [InlineData("long", "255", "0xFF", "0xFF")]
    [InlineData("long", "0x1234", "0x1234", "0x1234")]
    [InlineData("long", "0x12345", "0x012345", "0x012345")]
    [InlineData("long", "-1", "0xFFFFFFFF", "0xFFFFFFFF")]
    [InlineData("real", "1234,5", "1234.5", "1234.5")]
    [InlineData("real", "1e-7", "1E-07", "1E-07")]
    [InlineData("str", "  a b ", "a b", "a b")]
    [InlineData("p2d", "1; 2.5", "1, 2.5", "1, 2.5")]
    [InlineData("p3d", "1,2", "1, 2, 0", "1, 2, 0")]
    [InlineData("oId", "12345", "0", "0")]
    [InlineData("col", "0x80FF0000", "128, 255, 0, 0", "128, 255, 0, 0")]
    [InlineData("col", "0xFF0000", "255, 255, 0, 0", "255, 255, 0, 0")]
    [InlineData("col", "10;20;30", "255, 10, 20, 30", "255, 10, 20, 30")]
    [InlineData("colAc", "1 (50%)", "1", "1")]
    [InlineData("colAc", "bylayer", "ByLayer", "ByLayer")]
    [InlineData("colSt", "1 (50%)", "1 (50%)", "1 (50%)")]
    [InlineData("colSt", "10, 20, 30 (ByBlock)", "10,20,30 (ByBlock)", "10,20,30 (ByBlock)")]
    [InlineData("colSt", "0x80FF0000", "255,0,0 (50%)", "255,0,0 (50%)")]
    public void Parse_StoresAndShows_AndReadsItsStorageBack(string type, string input, string storage, string display)
    {
        var v = Var(type);
        object value = v.ToType(v.Parse(input));
        Assert.IsType(StVariable.ClrType(type), value);
        Assert.Equal(storage, v.ToStorage(value));
        Assert.Equal(display, v.ToDisplay(value));
        Assert.True(StVariable.SameValue(value, v.ToType(v.Parse(storage))));
    }

    [Theory]
    [InlineData("bool", "yes", "Cannot read the value \"yes\".")]
    [InlineData("short", "40000", "Cannot read the value \"40000\".")]
    [InlineData("int", "1.5", "Cannot read the value \"1.5\".")]
    [InlineData("int", "1,234", "Cannot read the value \"1,234\".")]
    [InlineData("long", "0xG1", "Cannot read the value \"0xG1\".")]
    [InlineData("real", "1.2.3", "Cannot read the value \"1.2.3\".")]
    [InlineData("p2d", "1,2,3", "Wrong number of coordinates: 1,2,3")]
    [InlineData("p2d", "1,x", "Cannot read the value \"1,x\".")]
    [InlineData("col", "1,2", "Cannot read the value \"1,2\".")]
    [InlineData("col", "256,0,0", "Cannot read the value \"256,0,0\".")]
    [InlineData("colAc", "300", "Cannot read the value \"300\".")]
    [InlineData("colSt", "1 (abc)", "Cannot read the value \"1 (abc)\".")]
    public void Parse_RejectsBadText(string type, string text, string message)
    {
        var v = Var(type);
        Assert.Equal(message, Message(() => v.Parse(text)));
        Assert.Null(v.Parse("  "));
    }

    [Fact]
    public void ToType_ConvertsCopiesAndRejects()
    {
        Assert.Equal(new[] { 1.0, 2.0, 0.0 }, Var("p3d").ToType(new[] { 1.0, 2.0 }));
        StVariables.Clear();
        var p2 = Var("p2d");
        var src = new[] { 1.0, 2.0 };
        Assert.NotSame(src, p2.ToType(src));
        Assert.Equal("Wrong number of coordinates: 1, 2, 3", Message(() => p2.ToType(new[] { 1.0, 2.0, 3.0 })));
        Assert.Equal("Invalid value: 5", Message(() => p2.ToType(5)));
        StVariables.Clear();
        Assert.Equal("Invalid value: x", Message(() => Var("int").ToType("x")));
        StVariables.Clear();
        Assert.Equal(3.0, Var("real").ToType(3L));

        StColor.TryParse("10,20,30 (50%)", out var sc);
        StVariables.Clear();
        var ac = (StColor)Var("colAc").ToType(sc);
        Assert.Equal(("10,20,30", "10,20,30 (50%)"), (ac.ToString(), sc.ToString()));
        StVariables.Clear();
        Assert.Equal(sc.SystemColor, Var("col").ToType(sc));   // with its alpha
        StVariables.Clear();
        Assert.Equal("Invalid value: red", Message(() => Var("colSt").ToType("red")));
    }

    [Theory]
    [InlineData("'type':'int','min':0,'max':10", "-1", "The value is less than the minimum 0.")]
    [InlineData("'type':'int','min':0,'max':10", "11", "The value is greater than the maximum 10.")]
    [InlineData("'type':'int','min':0,'max':10", "10", null)]
    [InlineData("'type':'real','max':1234.5", "1234.6", "The value is greater than the maximum 1234.5.")]
    [InlineData("'type':'int','default':1,'choose':{'1':'a','2':'b'}", "3", "The value 3 is not one of the choices.")]
    [InlineData("'type':'int','default':1,'choose':{'1':'a','2':'b'}", "2", null)]
    [InlineData("'type':'str','default':'a','choose':{'a':'x','b':'y'}", "A", "The value A is not one of the choices.")]
    [InlineData("'type':'int','combi':{'1':'a','2':'b','4':'c'}", "5", null)]
    [InlineData("'type':'int','combi':{'1':'a','2':'b','4':'c'}", "9", "The value 9 has bits that none of the options covers.")]
    [InlineData("'type':'long','combi':{'1':'a','256':'b'}", "0x101", null)]
    [InlineData("'type':'long','combi':{'1':'a','256':'b'}", "0x102", "The value 0x0102 has bits that none of the options covers.")]
    [InlineData("'type':'int','default':2,'choose':{'1':'a','2':'b'},'combi':{'1':'a','2':'b'}", "3", "The value 3 is not one of the choices.")]
    public void Validate_ChecksLimitsChoicesAndBits(string def, string text, string message)
    {
        var v = Def("{'name':'v'," + def + "}");
        object value = v.ToType(v.Parse(text));
        if (message == null) v.Validate(value);
        else Assert.Equal(message, Message(() => v.Validate(value)));
    }
}
