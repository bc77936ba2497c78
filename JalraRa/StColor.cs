/*
 * Packs a CAD-style color into four bytes: three color bytes plus a flag byte. In the flag byte,
 * bit 0 selects direct RGB versus indexed color, bit 1 marks that transparency is present, and
 * bits 3–7 hold a 5-bit transparency code. Every property reads or writes those bytes, with flag
 * access going through SetBits and GetBits. Color setters touch only bit 0 of the flag byte, so
 * existing transparency survives a color change. Indexed colors resolve to RGB through StAci's Rgb
 * table, and RGB colors map to an index through NearIndex. Value exposes the raw packed bytes,
 * while ARGB, SystemColor, ToString and TryParse translate to and from display or text forms.
 */
using System;
using System.Globalization;
using System.Drawing;
using static JalraRa.StAci;

namespace JalraRa;

/// <summary>
/// 颜色类
/// <para>
/// 是一个自定义色彩类，颜色数据保存为 4 位 byte：_B、_G、_R、_A，可通过 Value 属性整体读写
/// 直接色时 _R、_G、_B 为 RGB 值
/// 索引色时 _B 为索引值，ByBlock 为 _B = 0，ByLayer 为 _G = 1、_B = 255
/// _A 按位使用效果如下
/// 0 - IsRGB / IsByAci    该颜色是否是 RGB 直接色 / 设置为索引色
/// 1 - IsTransparency     该颜色是否包含透明度
/// 3~7 - 透明度值：0 为 IsTransparencyByBlock，31 为 IsTransparencyByLayer，其余为 TransparencyPercent = val * 5
/// </para>
/// </summary>
public class StColor
{
    /// <summary>
    /// Flag byte, not an alpha channel: only bits 0, 1 and 3–7 are read, and opacity is derived
    /// from the 5-bit transparency code.
    /// </summary>
    private byte _A = 0;
    private byte _R = 0;
    private byte _G = 0;
    /// <summary>
    /// For indexed colors this holds the index; _G = 1 is what tells ByLayer (_B = 255) apart from
    /// ordinary index 255, where _G is 0.
    /// </summary>
    private byte _B = 0;

    public StColor() { }

    /// <summary>
    /// Copies the flag byte too, so the copy compares equal under EqualTo and has the same Value.
    /// </summary>
    public StColor(StColor source)
    {
        _A = source._A;
        _R = source._R;
        _G = source._G;
        _B = source._B;
    }

    #region 属性

    /// <summary>
    /// 该颜色是否是 RGB 直接色
    /// </summary>
    public bool IsRGB
    {
        get => GetBits(0, 1) == 1u;
        set => SetBits(value ? 1u : 0u, 0, 1);
    }
    /// <summary>
    /// 是否是索引色，是 RGB 直接色时返回 false
    /// </summary>
    public bool IsByAci => !IsRGB;
    /// <summary>
    /// 该颜色是否包含透明度
    /// </summary>
    public bool IsTransparency => GetBits(1, 1) == 1u;
    /// <summary>
    /// 透明度百分比
    /// </summary>
    /// <remarks>
    /// 设置时小于 0 为 ByBlock，大于 100 为 ByLayer，小于 3 为不透明，其余按 5% 取整，最大为 90
    /// </remarks>
    public short TransparencyPercent
    {
        get
        {
            // Without the transparency bit the stored code is ignored and the color reads as
            // opaque (0%).
            if (!IsTransparency) return 0;

            var val = GetBits(3, 5);
            // Code 0 with the bit set is ByBlock, reported as -1 so that the setter maps it back
            // to code 0.
            if (val == 0) return -1;

            // Code 31 is ByLayer, reported as 110, which the setter maps back to 31 because it is
            // above 100.
            if (val > 0x1eu) return 110;

            // The setter only stores codes 1–18 here, so this yields multiples of 5 from 5 to 90,
            // e.g. code 9 gives 45.
            return (short)(val * 5);
        }
        set
        {
            if (value < 0)
            {
                SetBits(1u, 1, 1);
                SetBits(0u, 3, 5);
            }
            else if (value > 100)
            {
                SetBits(1u, 1, 1);
                SetBits(0x1fu, 3, 5);
            }
            else if (value < 3)
            {
                // Below 3% rounds to opaque: the bit and code are both zeroed, so Value and
                // EqualTo match a color that never had transparency.
                SetBits(0u, 1, 1);
                SetBits(0u, 3, 5);
            }
            else
            {
                SetBits(1u, 1, 1);
                // Clamp to 90, then round to the nearest 5% step: 47 → 9.4 → code 9 (45%), 3 → 0.6
                // → code 1 (5%), 100 → 90 → code 18. Results stay in 1..18, so they never collide
                // with the ByBlock (0) or ByLayer (31) codes.
                SetBits((uint)Math.Round(Math.Min((short)90, value) / 5.0), 3, 5);
            }
        }
    }
    /// <summary>
    /// 透明度 alpha 值，255 为不透明
    /// </summary>
    public byte TransparencyAlpha
    {
        get => GetTransparencyAlpha(TransparencyPercent);
        // The round trip is lossy: alpha 200 → 22% → stored as 20% → reads back as alpha 204.
        set => TransparencyPercent = GetTransparencyPercent(value);
    }

    public bool IsTransparencyByBlock
    {
        get => IsTransparency && GetBits(3, 5) == 0u;
        // Only true has an effect; assigning false leaves the flag byte unchanged.
        set
        {
            if (value) TransparencyPercent = -1;
        }
    }

    public bool IsTransparencyByLayer
    {
        get => IsTransparency && GetBits(3, 5) == 0x1fu;
        set
        {
            if (value) TransparencyPercent = 110;
        }
    }
    /// <summary>
    /// 颜色索引值 AcColor 保持一致
    /// </summary>
    public short ColorIndex
    {
        get
        {
            // An RGB color reports StAci.NearIndex of its components, so writing that value back
            // turns it into an indexed color.
            if (IsRGB) return NearIndex(_R, _G, _B);
            if (IsByBlock) return 0;
            if (IsByLayer) return 256;

            return _B;
        }
        set
        {
            // Out-of-range values saturate: 300 becomes ByLayer and -5 becomes ByBlock, mirroring
            // the getter's 256 and 0.
            if (value > 255)
            {
                IsByLayer = true;
                return;
            }

            if (value < 1)
            {
                IsByBlock = true;
                return;
            }

            IsRGB = false;
            // _G is cleared so that index 255 is not read back as ByLayer.
            _R = 0;
            _G = 0;
            _B = (byte)value;
        }
    }

    public bool IsByBlock
    {
        get => !IsRGB && _B == 0;
        set
        {
            if (!value) return;
            IsRGB = false;
            _R = 0;
            _G = 0;
            _B = 0;
        }
    }

    public bool IsByLayer
    {
        get => !IsRGB && _B == 0xff && _G == 1;
        set
        {
            if (!value) return;
            IsRGB = false;
            _R = 0;
            _G = 1;
            _B = 0xff;
        }
    }
    /// <summary>
    /// 获取 Red 值，如果颜色不是 RGB 直接色，则从索引色表里获取
    /// </summary>
    public byte R => IsRGB ? _R : IndexRgb().R;
    /// <summary>
    /// 获取 Green 值，如果颜色不是 RGB 直接色，则从索引色表里获取
    /// </summary>
    public byte G => IsRGB ? _G : IndexRgb().G;
    /// <summary>
    /// 获取 Blue 值，如果颜色不是 RGB 直接色，则从索引色表里获取
    /// </summary>
    public byte B => IsRGB ? _B : IndexRgb().B;
    /// <summary>
    /// 系统颜色用于显示屏显示，如果颜色不是 RGB 直接色，则从索引色表里获取
    /// </summary>
    public System.Drawing.Color SystemColor
    {
        get
        {
            // ByBlock and ByLayer transparency report -1 and 110, which fall outside 0–100 and
            // render as opaque alpha 255.
            var alpha = GetTransparencyAlpha(TransparencyPercent);
            return IsRGB
                ? System.Drawing.Color.FromArgb(alpha, _R, _G, _B)
                : System.Drawing.Color.FromArgb(alpha, IndexRgb());
        }
        set
        {
            IsRGB = true;
            // Alpha 255 gives 0%, which clears the transparency bit; alphas 249–255 all round
            // below 3% and count as opaque.
            TransparencyPercent = GetTransparencyPercent(value.A);
            _R = value.R;
            _G = value.G;
            _B = value.B;
        }
    }
    /// <summary>
    /// 颜色数据整数值四字节 [b,g,r,a]
    /// </summary>
    /// <remarks>
    /// 数据格式：0x [A R G B]，A 为标志位
    /// </remarks>
    public int Value
    {
        get
        {
            // Byte order [B,G,R,A] matches GetBytes in the setter, so the round trip is exact. On
            // little-endian hardware the int reads as 0xAARRGGBB with the flag byte on top, e.g.
            // opaque direct red is 0x01FF0000.
            return BitConverter.ToInt32([_B, _G, _R, _A], 0);
        }
        set
        {
            var bytes = BitConverter.GetBytes(value);
            _A = bytes[3];
            _R = bytes[2];
            _G = bytes[1];
            _B = bytes[0];
        }
    }
    /// <summary>
    /// 直接获取或设置 ARGB
    /// </summary>
    public int ARGB
    {
        // Unlike Value, this is the display color: indexed colors are resolved through the table,
        // alpha comes from the transparency, and the flag bits are lost.
        get => SystemColor.ToArgb();
        // Writing goes through SystemColor, so the result is always a direct RGB color whose
        // transparency is derived from the alpha byte.
        set => SystemColor = System.Drawing.Color.FromArgb(value);
    }

    #endregion

    #region 方法

    /// <summary>
    /// Compares raw bytes including flags, so an RGB color and an indexed color that display the
    /// same RGB are not equal.
    /// </summary>
    public bool EqualTo(StColor c) => c is not null &&
        _A == c._A && _R == c._R && _G == c._G && _B == c._B;

    public override bool Equals(object? obj) => obj is StColor c && EqualTo(c);

    /// <summary>
    /// Uses the packed bytes, consistent with EqualTo since both cover all four bytes.
    /// </summary>
    public override int GetHashCode() => Value;

    /// <summary>
    /// 根据颜色数据整数值四字节创建颜色
    /// </summary>
    /// <remarks>
    /// 数据格式：0x [A R G B]，A 为标志位
    /// </remarks>
    public static StColor FromValue(int value) => new() { Value = value };
    /// <summary>
    /// 设置颜色类型为直接真彩 RGB + 透明度
    /// </summary>
    public void SetRGB(byte r, byte g, byte b)
    {
        // Only the RGB flag bit changes, so any existing transparency is kept.
        IsRGB = true;
        _R = r;
        _G = g;
        _B = b;
    }
    /// <summary>
    /// 包含透明度的字符串格式化颜色信息
    /// </summary>
    public override string ToString() => ToString(null);
    /// <summary>
    /// 根据设置的格式 返回颜色信息
    /// </summary>
    public string ToString(string? format)
    {
        // 根据指定格式生成字符串
        var f = (format ?? "").ToUpperInvariant();
        var extra = "";
        // Hex output applies only to RGB colors: X8 gives 0xAARRGGBB with transparency-derived
        // alpha, and X6 drops alpha. Without a leading '+' the hex string is returned alone, e.g.
        // opaque red with "X8" gives 0xFFFF0000, and with "+X6" gives "255, 0, 0 0xFF0000".
        if (IsRGB && (f.EndsWith("X8") || f.EndsWith("X6")))
        {
            extra = f.EndsWith("X8") ? "0x" + ARGB.ToString("X8") : "0x" + (ARGB & 0xffffff).ToString("X6");
            if (!f.StartsWith("+")) return extra;
        }

        // ToString() passes null and gets the compact "255,0,0"; any format string, even an empty
        // one, uses ", ".
        var s = format == null ? "," : ", ";
        var color = IsRGB ? $"{_R}{s}{_G}{s}{_B}" :
            IsByBlock ? "ByBlock" :
            IsByLayer ? "ByLayer" :
            _B.ToString(CultureInfo.InvariantCulture);
        // Appends " (ByBlock)", " (ByLayer)" or a percentage such as " (45%)".
        if (IsTransparency)
            color += IsTransparencyByBlock ? " (ByBlock)" : IsTransparencyByLayer ? " (ByLayer)" :
                " (" + TransparencyPercent.ToString(CultureInfo.InvariantCulture) + "%)";

        return extra == "" ? color : color + " " + extra;
    }
    /// <summary>
    /// 由 alpha 值计算透明度百分比
    /// </summary>
    public static short GetTransparencyPercent(byte alpha)
        => (short)Math.Round(100.0 - 100.0 * alpha / 255.0);
    /// <summary>
    /// 由透明度百分比计算 alpha 值
    /// </summary>
    /// <remarks>
    /// 0–100% 对应 alpha=(100−p)*2.55；小于 0 或大于 100 返回 255（不透明）
    /// </remarks>
    public static byte GetTransparencyAlpha(short percent)
    {
        // The -1 and 110 sentinels used for ByBlock and ByLayer land here and yield opaque.
        if (percent < 0 || percent > 100) return 255;

        // For example, 45% → 55 × 2.55 = 140.25 → 140, and 0% → 255.
        return (byte)(Math.Min(255.0, Math.Round((100 - percent) * 2.55)));
    }

    /// <summary>
    /// 从字符串获取颜色，类似 AcColor Parse()
    /// </summary>
    /// <remarks>
    /// 支持格式："ByLayer"／"ByBlock"／"0xRRGGBB"／"0xAARRGGBB"／"R,G,B"／索引数值，
    /// 后面可跟透明度 "50%"／"(50%)"／"(ByLayer)"／"(ByBlock)"
    /// </remarks>
    public static bool TryParse(string txt, out StColor? result)
    {
        result = null;
        if (string.IsNullOrWhiteSpace(txt)) return false;

        // Uppercasing makes the keywords and hex digits case-insensitive.
        txt = txt.Trim().ToUpperInvariant();

        // 透明度，将括号括起来的透明度/特殊值去掉
        short transparencyPercent = 0;
        var i = txt.LastIndexOf('(');
        // A trailing parenthesized part is taken as transparency; anything else inside the
        // parentheses fails the parse.
        if (i >= 0 && txt.EndsWith(")"))
        {
            var t = txt[(i + 1)..^1].Trim().Replace(" ", "");
            if (t == "BYBLOCK") transparencyPercent = -1;
            else if (t == "BYLAYER") transparencyPercent = 110;
            else if (t.EndsWith("%") && short.TryParse(t.TrimEnd('%'), NumberStyles.Integer,
                CultureInfo.InvariantCulture, out var p)) transparencyPercent = p;
            else return false;
            txt = txt[..i].Trim();
        }
        else if (txt.Contains('%'))
        {
            // 非括号百分比：定位百分号前的数字
            int ai = txt.IndexOf('%') - 1;
            var d = "";

            // Scans backward from just before '%', skipping spaces until the first digit, then
            // collecting digits until a non-digit.
            for (; ai > -1; ai--)
            {
                var ch = txt[ai];
                if (char.IsDigit(ch)) d = ch + d;
                else if (ch != ' ' || d != "") break;
            }

            // A bare "50%" fails because the digits reach the start of the string with no color
            // text before them, and so does a '%' with no digits before it.
            if (ai < 0 || d == "") return false; // 没找到数字
            // The result is ignored: digits that overflow short leave the percentage at 0.
            short.TryParse(d, NumberStyles.Integer, CultureInfo.InvariantCulture, out transparencyPercent);
            // Text after '%' is dropped. E.g. "1,2,3 50%": the scan stops at the space at index 5,
            // d = "50", and the color text becomes "1,2,3".
            txt = txt[..(ai + 1)].Trim();
        }

        var c = new StColor();
        var main = txt.Replace(" ", "");
        if (main.StartsWith("0X"))
        {
            var hex = main[2..];
            if (!int.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var v))
                return false;
            // Six or fewer digits mean no alpha was given, so the color is forced opaque. With
            // eight digits, alpha 0x80 gives 50% through the ARGB setter.
            if (hex.Length <= 6) v |= unchecked((int)0xFF000000); // 3字节RGB
            c.ARGB = v;
        }
        else if (main == "BYLAYER") c.IsByLayer = true;
        else if (main == "BYBLOCK") c.IsByBlock = true;
        else if (main.Contains(","))
        {
            var p = main.Split(',', StringSplitOptions.RemoveEmptyEntries);
            // With RemoveEmptyEntries, "1,,2,3" still yields three parts, and each part must fit
            // in a byte.
            if (p.Length != 3 ||
                !byte.TryParse(p[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out var r) ||
                !byte.TryParse(p[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out var g) ||
                !byte.TryParse(p[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out var b)) return false;
            c.SetRGB(r, g, b);
        }
        else
        {
            // 0 and 256 are accepted and become ByBlock and ByLayer through the ColorIndex setter.
            if (!short.TryParse(main, NumberStyles.Integer, CultureInfo.InvariantCulture, out var idx) || idx < 0 ||
                idx > 256) return false;
            c.ColorIndex = idx;
        }

        // A zero percentage, whether explicit or absent, keeps whatever transparency a hex alpha
        // set; any other value overrides it.
        if (transparencyPercent != 0) c.TransparencyPercent = transparencyPercent;
        result = c;
        return true;
    }

    private void SetBits(uint val, int pos, int num)
    {
        // E.g. pos 3 and num 5 give mask 0xF8; the shifted value is masked, so extra high bits are
        // dropped instead of spilling into other flags.
        var mask = ((1 << num) - 1) << pos;
        _A = (byte)((_A & ~mask) | (((int)val << pos) & mask));
    }

    /// <summary>
    /// '-' binds before '&lt;&lt;', which binds before '&amp;', so this is (_A &amp; (((1 &lt;&lt;
    /// num) - 1) &lt;&lt; pos)) &gt;&gt; pos.
    /// </summary>
    private uint GetBits(int pos, int num) => (_A & (1u << num) - 1u << pos) >> pos;

    /// <summary>
    /// 索引色对应的系统颜色
    /// </summary>
    private System.Drawing.Color IndexRgb()
    {
        // ByLayer stores 255 in _B, so it is looked up as 256 instead; ByBlock looks up 0.
        return Rgb(IsByLayer ? (short)256 : _B);
    }

    #endregion
}
