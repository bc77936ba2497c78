/*
 * Checks StColor's text parsing and printing, its hex formats and its index and alpha properties,
 * the StAci palette with its nearest-index search, and the StColorCad conversions to and from the
 * Teigha colour and transparency types. Most tests are round trips: text is parsed, printed in
 * canonical form and parsed again, or is sent through a CAD type and back, then compared with
 * Equal.
 */
using JalraRa;
using Teigha.Colors;

// StColor / StAci text forms and palette, and StColorCad through the Teigha stand-in.
public class ColorTests
{
    static StColor Parse(string text)
    {
        Assert.True(StColor.TryParse(text, out StColor c), text);
        return c;
    }

    [Fact]
    public void ParsedColourPrintsAndParsesBack()
    {
        StColor c = Parse("10,20,30 (50%)");
        Assert.True(c.IsRGB);
        Assert.Equal("10,20,30 (50%)", c.ToString());
        Assert.Equal(c, Parse(c.ToString()));
    }

    // Text in → canonical text out, and that text parses back to the same colour.
    [Theory]
    [InlineData("7", "7")]
    [InlineData(" byLayer ", "ByLayer")]
    [InlineData("BYBLOCK", "ByBlock")]
    [InlineData("0", "ByBlock")]
    [InlineData("256", "ByLayer")]
    [InlineData("255", "255")]
    [InlineData("255, 128, 0", "255,128,0")]
    [InlineData("0xFF8000", "255,128,0")]
    [InlineData("0x80FF8000", "255,128,0 (50%)")]
    [InlineData("1 50%", "1 (50%)")]
    [InlineData("7 (ByLayer)", "7 (ByLayer)")]
    [InlineData("ByLayer (ByBlock)", "ByLayer (ByBlock)")]
    [InlineData("5 (47%)", "5 (45%)")]
    [InlineData("5 (93%)", "5 (90%)")]
    [InlineData("5 (2%)", "5")]
    public void TextForms(string text, string expected)
    {
        // The cases show that 0 reads as ByBlock and 256 as ByLayer, that an 0x80 alpha byte reads
        // as 50%, and that percentages go down to a multiple of 5: 47 becomes 45, 93 becomes 90,
        // and 2 becomes 0, which is not printed.
        StColor c = Parse(text);
        Assert.Equal(expected, c.ToString());
        Assert.Equal(c, Parse(c.ToString()));
        // Value must hold everything, since FromValue alone has to rebuild an equal colour.
        Assert.Equal(c, StColor.FromValue(c.Value));
    }

    /// <summary>
    /// Refused are out-of-range indexes and channels, a channel missing, bad hex, a percentage
    /// without its sign or without a number, and a percentage with no colour.
    /// </summary>
    [Theory]
    [InlineData(null)]
    [InlineData("  ")]
    [InlineData("abc")]
    [InlineData("257")]
    [InlineData("-1")]
    [InlineData("1,2")]
    [InlineData("256,0,0")]
    [InlineData("0xZZ")]
    [InlineData("5 (50)")]
    [InlineData("5 (abc)")]
    [InlineData("50%")]
    public void BadTextIsRefused(string? text)
    {
        Assert.False(StColor.TryParse(text, out StColor c));
        // A failed parse also sets the out value to null.
        Assert.Null(c);
    }

    /// <summary>
    /// In X8 the alpha byte leads: 50% prints as 0x7F, while 0x80 parses as 50%. X6 leaves the
    /// alpha out, "+X6" puts the spaced text first, and an index colour keeps its plain text.
    /// </summary>
    [Theory]
    [InlineData("255,128,0 (50%)", "X8", "0x7FFF8000")]
    [InlineData("255,128,0 (50%)", "X6", "0xFF8000")]
    [InlineData("255,128,0 (50%)", "+X6", "255, 128, 0 (50%) 0xFF8000")]
    [InlineData("7", "X6", "7")]
    public void HexFormats(string text, string format, string expected)
        => Assert.Equal(expected, Parse(text).ToString(format));

    [Fact]
    public void Index255IsNotByLayer()
    {
        // Setting 256 first makes it ByLayer; moving to 255 must clear that, since 255 is an
        // ordinary palette index.
        var c = new StColor { ColorIndex = 256 };
        c.ColorIndex = 255;
        Assert.False(c.IsByLayer);
        Assert.Equal(255, c.ColorIndex);
        // FromArgb(255, …) forces full alpha on both sides before they are compared.
        Assert.Equal(StAci.Rgb(255), System.Drawing.Color.FromArgb(255, c.SystemColor));
    }

    [Fact]
    public void AlphaGoesThroughPercentSteps()
    {
        var c = Parse("1");
        // Alpha 200 is about 21.6% transparency, which is stored as 20%, so reading back gives 255
        // × 0.8 = 204.
        c.TransparencyAlpha = 200;
        Assert.Equal(20, c.TransparencyPercent);
        Assert.Equal(204, c.TransparencyAlpha);
        Assert.Equal(System.Drawing.Color.FromArgb(204, 255, 0, 0), c.SystemColor);
    }

    [Theory]
    [InlineData(1, 255, 0, 0)]
    [InlineData(7, 255, 255, 255)]
    [InlineData(8, 128, 128, 128)]
    [InlineData(250, 51, 51, 51)]
    [InlineData(171, 127, 127, 255)]
    public void AciTableAndNearest(short index, int r, int g, int b)
    {
        Assert.Equal(System.Drawing.Color.FromArgb(r, g, b), StAci.Rgb(index));
        Assert.Equal(index, StAci.NearIndex((byte)r, (byte)g, (byte)b));
        // Parsing the RGB text of a palette entry finds that entry's index.
        Assert.Equal(index, Parse($"{r},{g},{b}").ColorIndex);
    }

    /// <summary>
    /// 250,5,5 lies nearest to index 1, pure red.
    /// </summary>
    [Fact]
    public void NearIndexTakesClosestEntry() => Assert.Equal(1, StAci.NearIndex(250, 5, 5));

    [Theory]
    [InlineData("10,20,30")]
    [InlineData("7")]
    [InlineData("255")]
    [InlineData("ByLayer")]
    [InlineData("ByBlock")]
    public void CadColourRoundTrip(string text)
    {
        StColor c = Parse(text);
        var viaColor = new StColor();
        StColorCad.FromAcColor(viaColor, StColorCad.ToAcColor(c));
        // The round trip must work both through Color and through the plain EntityColor base.
        Assert.Equal(c, viaColor);
        var viaEntity = new StColor();
        StColorCad.FromEntityColor(viaEntity, StColorCad.ToEntityColor(c));
        Assert.Equal(c, viaEntity);
    }

    [Theory]
    [InlineData("ByLayer", ColorMethod.ByLayer, 256)]
    [InlineData("ByBlock", ColorMethod.ByBlock, 0)]
    [InlineData("255", ColorMethod.ByAci, 255)]
    [InlineData("1,2,3", ColorMethod.ByColor, 0)]
    public void CadColourMethod(string text, ColorMethod method, short index)
    {
        Teigha.Colors.Color t = StColorCad.ToAcColor(Parse(text));
        Assert.Equal(method, t.ColorMethod);
        // A true colour reports index 0.
        Assert.Equal(index, t.ColorIndex);
    }

    [Theory]
    [InlineData("5", TransparencyMethod.ByAlpha, 255)]
    [InlineData("5 (5%)", TransparencyMethod.ByAlpha, 242)]
    [InlineData("5 (50%)", TransparencyMethod.ByAlpha, 127)]
    [InlineData("5 (90%)", TransparencyMethod.ByAlpha, 26)]
    [InlineData("5 (ByLayer)", TransparencyMethod.ByLayer, 255)]
    [InlineData("5 (ByBlock)", TransparencyMethod.ByBlock, 255)]
    public void CadTransparencyRoundTrip(string text, TransparencyMethod method, byte alpha)
    {
        StColor c = Parse(text);
        Transparency t = StColorCad.ToTransparency(c);
        Assert.Equal(method, t.Method);
        // ByLayer and ByBlock carry alpha 255; 5% gives 242, 50% gives 127 and 90% gives 26.
        Assert.Equal(alpha, t.Alpha);
        var back = Parse("5");
        StColorCad.FromTransparency(back, t);
        Assert.Equal(c, back);
    }

    [Fact]
    public void CadColourKeepsTransparency()
    {
        StColor c = Parse("7 (50%)");
        // A CAD colour replaces only the RGB part, so the 50% is kept.
        StColorCad.FromAcColor(c, Teigha.Colors.Color.FromRgb(1, 2, 3));
        Assert.Equal("1,2,3 (50%)", c.ToString());
    }
}
