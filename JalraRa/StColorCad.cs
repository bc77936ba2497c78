/*
 * Converts StColor to and from Teigha's Color, EntityColor and Transparency. The To methods build
 * a new Teigha value, testing direct RGB first, then ByLayer, ByBlock, and finally a color index.
 * The From methods write into an existing StColor in place. Color conversions change only the
 * color bytes and RGB flag, so transparency carried by the StColor survives them, and transparency
 * conversions leave the color untouched.
 */
using Teigha.Colors;
using TTColor = Teigha.Colors.Color;
using TTEntityColor = Teigha.Colors.EntityColor;

namespace JalraRa;

/// <summary>
/// StColor 与 Teigha Color/EntityColor/Transparency 互转
/// </summary>
public static class StColorCad
{
    /// <summary>
    /// StColor 转 Teigha Color
    /// </summary>
    public static TTColor ToAcColor(StColor c)
    {
        if (c.IsRGB) return TTColor.FromRgb(c.R, c.G, c.B);
        if (c.IsByLayer) return TTColor.FromColorIndex(ColorMethod.ByLayer, 256);
        if (c.IsByBlock) return TTColor.FromColorIndex(ColorMethod.ByBlock, 0);
        // Reached only for indexed colors, so ColorIndex returns the stored index 1–255.
        return TTColor.FromColorIndex(ColorMethod.ByAci, c.ColorIndex);
    }

    /// <summary>
    /// Teigha Color 转 StColor
    /// </summary>
    public static void FromAcColor(StColor c, TTColor value)
    {
        if (value.IsByLayer) { c.IsByLayer = true; return; }
        if (value.IsByBlock) { c.IsByBlock = true; return; }
        // Any other color method falls through to the RGB components.
        if (value.IsByAci) { c.ColorIndex = value.ColorIndex; return; }
        c.SetRGB(value.Red, value.Green, value.Blue);
    }

    /// <summary>
    /// StColor 转 Teigha EntityColor
    /// </summary>
    public static TTEntityColor ToEntityColor(StColor c)
    {
        if (c.IsRGB) return new TTEntityColor(c.R, c.G, c.B);
        if (c.IsByLayer) return new TTEntityColor(ColorMethod.ByLayer, 256);
        if (c.IsByBlock) return new TTEntityColor(ColorMethod.ByBlock, 0);
        return new TTEntityColor(ColorMethod.ByAci, c.ColorIndex);
    }

    /// <summary>
    /// Teigha EntityColor 转 StColor
    /// </summary>
    public static void FromEntityColor(StColor c, TTEntityColor value)
    {
        if (value.IsByLayer) { c.IsByLayer = true; return; }
        if (value.IsByBlock) { c.IsByBlock = true; return; }
        if (value.IsByAci) { c.ColorIndex = value.ColorIndex; return; }
        c.SetRGB(value.Red, value.Green, value.Blue);
    }

    /// <summary>
    /// StColor 转 Teigha Transparency
    /// </summary>
    public static Transparency ToTransparency(StColor c)
    {
        if (c.IsTransparencyByBlock) return new Transparency(TransparencyMethod.ByBlock);
        if (c.IsTransparencyByLayer) return new Transparency(TransparencyMethod.ByLayer);
        // A color without transparency has percent 0 and yields alpha 255.
        return new Transparency(StColor.GetTransparencyAlpha(c.TransparencyPercent));
    }

    /// <summary>
    /// Teigha Transparency 转 StColor.TransparencyPercent
    /// </summary>
    public static void FromTransparency(StColor c, Transparency value)
    {
        // Alpha 255 maps to 0%, which clears the transparency bit instead of storing 0%.
        if (value.IsByBlock) c.IsTransparencyByBlock = true;
        else if (value.IsByLayer) c.IsTransparencyByLayer = true;
        else c.TransparencyPercent = StColor.GetTransparencyPercent(value.Alpha);
    }
}
