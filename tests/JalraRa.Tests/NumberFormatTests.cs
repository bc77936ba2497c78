/*
 * Checks StNumberFormat and the parsing of number variables against the decimalSeparator and
 * groupSeparator variables and the current culture. Separators defines and fills those variables
 * before each case, then formatting, parsing and a display-and-parse round trip are asserted.
 */
using JalraRa;

public class NumberFormatTests : TestBase
{
    /// <summary>Defines the separator variables and gives them values ("-" leaves the variable out).</summary>
    private static void Separators(string dec, string group)
    {
        var rows = new List<string>();
        if (dec != "-") rows.Add("{'name':'decimalSeparator','type':'str'}");
        if (group != "-") rows.Add("{'name':'groupSeparator','type':'str'}");
        if (rows.Count > 0) Load(rows.ToArray());
        if (dec != "-") StVariables.All["decimalSeparator"].Value = dec;
        if (group != "-") StVariables.All["groupSeparator"].Value = group;
    }

    /// <summary>
    /// Without variables cs-CZ groups with a no-break space and uses a decimal comma. An empty
    /// decimal text falls back to the culture, while an empty grouping text turns grouping off.
    /// </summary>
    [Theory]
    [InlineData("cs-CZ", "-", "-", "1\u00A0234\u00A0567,89")]
    [InlineData("cs-CZ", ".", "'", "1'234'567.89")]
    [InlineData("de-DE", ",", "-", "1.234.567,89")]
    [InlineData("en-US", null, null, "1,234,567.89")]   // defined, no value yet: culture
    [InlineData("en-US", "", "", "1234567.89")]         // empty decimal text: culture; empty grouping: none
    public void FromVariables_TakesSeparatorsFromVariablesElseCulture(string culture, string dec, string group, string shown)
    {
        SetCulture(culture);
        Separators(dec, group);
        Assert.Equal(shown, StNumberFormat.FromVariables().Format(1234567.891, 2));
    }

    [Theory]
    [InlineData(1234567.125, "1234567,125")]
    [InlineData(-1.5e-7, "-1,5E-07")]
    public void FormatExact_KeepsAllDigitsUngrouped(double value, string shown)
    {
        Separators(",", ".");
        Assert.Equal(shown, StNumberFormat.FromVariables().FormatExact(value));
    }

    [Theory]
    [InlineData(1234.5678, -1, "1.235")]
    [InlineData(0.125, 2, "0,13")]
    [InlineData(1234.5, 3, "1.234,500")]
    public void Format_RoundsToDecimals(double value, int decimals, string shown)
    {
        Separators(",", ".");
        Assert.Equal(shown, StNumberFormat.FromVariables().Format(value, decimals));
    }

    [Theory]
    [InlineData("en-US", "-", "-")]
    [InlineData("cs-CZ", "-", "-")]
    [InlineData("en-US", ".", ",")]
    [InlineData("en-US", ",", ".")]
    public void Parse_ReadsCommaAsDecimalPoint_NoGrouping(string culture, string dec, string group)
    {
        SetCulture(culture);
        Separators(dec, group);
        Load("{'name':'r','type':'real'}", "{'name':'i','type':'int'}");
        // A comma is read as a decimal point whatever the culture. Surrounding spaces and no-break
        // grouping spaces (U+00A0, U+202F) are ignored, so for an int variable "1,234" is not an
        // integer and throws.
        Assert.Equal(1.5, StVariables.All["r"].Parse(" 1,5 "));
        Assert.Equal(1234.5, StVariables.All["r"].Parse("1\u00A0234\u202F" + StNumberFormat.FromVariables().DecimalSeparator + "5"));
        Assert.Throws<StVariableException>(() => StVariables.All["i"].Parse("1,234"));
    }

    [Theory]
    [InlineData("en-US", "-", "-")]
    [InlineData("cs-CZ", "-", "-")]
    [InlineData("de-DE", "-", "-")]
    [InlineData("de-DE", ".", "'")]
    [InlineData("en-US", ",", ".")]
    public void Parse_ReadsBackWhatToDisplayWrote(string culture, string dec, string group)
    {
        SetCulture(culture);
        Separators(dec, group);
        Load("{'name':'r','type':'real'}", "{'name':'i','type':'int'}", "{'name':'s','type':'short'}");
        // These include 0.1 + 0.2 and the extremes of int and short, so ToDisplay must keep full
        // precision. Parse must also return the same boxed type, because Assert.Equal compares
        // with Equals.
        var checks = new (string Name, object Value)[]
        {
            ("r", 1234567.891), ("r", -0.5), ("r", 1.5e-7), ("r", -2.5e21), ("r", 0.1 + 0.2),
            ("i", -1234567), ("i", int.MaxValue), ("s", (short)-32768),
        };
        foreach (var (name, value) in checks)
        {
            var v = StVariables.All[name];
            string shown = v.ToDisplay(value);
            Assert.Equal(value, v.Parse(shown));
        }
    }
}
