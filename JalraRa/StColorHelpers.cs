using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace JalraRa;

/// <summary>
/// Colour <-> HSL conversion, screen placement and pattern bitmap helpers.
/// </summary>
internal static class StColorHelpers
{
    /// <summary>
    /// HSL (hue 0–360, saturation/lightness 0–100) to a .NET Color.
    /// </summary>
    internal static Color ColorHslToRgb(int H, int S, int L)
    {
        // Bounds are inclusive at both ends, so H = 360 is accepted and lands in the last sextant,
        // giving the same colour as H = 0.
        if (H < 0 || H > 360) throw new Exception("H is out of range 0 to 360.");
        if (S < 0 || S > 100) throw new Exception("S is out of range 0 to 100.");
        if (L < 0 || L > 100) throw new Exception("L is out of range 0 to 100.");

        double s = S / 100.0;
        double l = L / 100.0;
        // Chroma peaks at L = 50 and falls to zero at L = 0 or 100, so black and white come out
        // grey-free whatever S is.
        double C = (1.0 - Math.Abs(2.0 * l - 1.0)) * s;
        double Hp = H / 60.0;
        // x is the second-largest component; it rises and falls linearly across each 60-degree
        // sextant of hue.
        double x = C * (1.0 - Math.Abs(Hp % 2.0 - 1.0));
        double r, g, b;
        if (Hp < 1) (r, g, b) = (C, x, 0);
        else if (Hp < 2) (r, g, b) = (x, C, 0);
        else if (Hp < 3) (r, g, b) = (0, C, x);
        else if (Hp < 4) (r, g, b) = (0, x, C);
        else if (Hp < 5) (r, g, b) = (x, 0, C);
        else (r, g, b) = (C, 0, x);

        // m lifts all three channels so their midpoint equals L. Example: H=0, S=100, L=50 gives
        // C=1, m=0, which yields (255, 0, 0).
        double m = l - C * 0.5;
        double ri = Math.Round((r + m) * 255.0, MidpointRounding.AwayFromZero);
        double gi = Math.Round((g + m) * 255.0, MidpointRounding.AwayFromZero);
        double bi = Math.Round((b + m) * 255.0, MidpointRounding.AwayFromZero);

        // The clamp guards against floating-point drift pushing a rounded channel just outside
        // 0..255.
        return Color.FromArgb(
            Math.Min(255, Math.Max((int)ri, 0)),
            Math.Min(255, Math.Max((int)gi, 0)),
            Math.Min(255, Math.Max((int)bi, 0)));
    }

    /// <summary>
    /// .NET Color back to HSL as [H (0–360), S, L (0–100)] ints.
    /// </summary>
    internal static int[] ColorRgbToHsl(Color color)
    {
        // GetBrightness returns HSL lightness, not HSV value, so the result round-trips with
        // ColorHslToRgb up to rounding.
        float hue = color.GetHue();                  // 0–360
        float sat = color.GetSaturation() * 100f;    // 0–100
        float lum = color.GetBrightness() * 100f;    // 0–100 (HSL lightness)
        return new int[]
        {
            (int)Math.Round(hue, MidpointRounding.AwayFromZero),
            (int)Math.Round(sat, MidpointRounding.AwayFromZero),
            (int)Math.Round(lum, MidpointRounding.AwayFromZero),
        };
    }

    /// <summary>
    /// Complementary colour (rgb + 170 mod 255) — used to draw the selection
    /// outline on the ACI color-book rectangles.
    /// </summary>
    internal static Color NegateColorRgb(Color color)
    {
        // The modulus is 255, not 256, so a channel of 85 maps to 0 and one of 255 maps to 170.
        // The output is always opaque whatever the input alpha.
        int r = (color.R + 170) % 255;
        int g = (color.G + 170) % 255;
        int b = (color.B + 170) % 255;
        return Color.FromArgb(r, g, b);
    }

    /// <summary>
    /// Keeps a window of knowable size inside its monitor's working area.
    /// </summary>
    internal static Point GetDesktopLocationFor(Form dlg, Point pnt)
    {
        // Only the bottom and right edges are pulled in. A point left of or above the working area
        // is returned unchanged.
        Rectangle screenBounds = Screen.FromPoint(pnt).WorkingArea;
        // A negative space is the overhang in pixels. Adding it shifts the window back by exactly
        // that much.
        int space = screenBounds.Bottom - (pnt.Y + dlg.Height);
        if (space < 0) pnt.Y += space;

        space = screenBounds.Right - (pnt.X + dlg.Width);
        if (space < 0) pnt.X += space;

        return pnt;
    }

    // ------------------------------------------------------------------
    // Pattern bitmaps: a checker with 8px cells plus three gradient faces,
    // each built once into a 32bppArgb bitmap and cached for the process.
    // ------------------------------------------------------------------

    private static readonly object s_lock = new object();

    /// <summary>The gray checker cell used by <see cref="PatternFor"/>.</summary>
    internal static readonly Color CheckerGray = Color.FromArgb(128, 128, 128);

    private static Bitmap? s_pattern;
    private static Bitmap? s_faceTop, s_faceLeft, s_faceFront;

    /// <summary>
    /// The plain white/light-gray checker bitmap, created once on first use.
    /// </summary>
    internal static Bitmap Pattern
    {
        get
        {
            lock (s_lock)
            {
                // (x >> 3) + (y >> 3) alternates parity every 8 pixels in each direction, which
                // gives 8x8 checker cells.
                return s_pattern ??= MakeBitmap(256, 256, (x, y) =>
                    ((x >> 3) + (y >> 3)) % 2 == 0 ? 0xFFFFFFFFu : 0xFFD3D3D3u);
            }
        }
    }

    /// <summary>
    /// A checker of an opaque copy of <paramref name="back"/> (alpha forced
    /// to 255) against <see cref="CheckerGray"/>. Built per distinct color and
    /// cached for the process lifetime.
    /// </summary>
    private static readonly Dictionary<int, Bitmap> s_patterns = new();

    internal static Bitmap PatternFor(Color back)
    {
        // Forcing alpha to 255 makes colours that differ only in alpha share one cache entry.
        uint cell = (uint)Color.FromArgb(255, back).ToArgb();
        uint gray = (uint)CheckerGray.ToArgb();
        lock (s_lock)
        {
            // The cache is never trimmed, so each distinct opaque colour keeps a 256x256 bitmap
            // for the life of the process.
            if (!s_patterns.TryGetValue((int)cell, out Bitmap? bmp))
                s_patterns[(int)cell] = bmp = MakeBitmap(256, 256, (x, y) =>
                    ((x >> 3) + (y >> 3)) % 2 == 0 ? cell : gray);
            return bmp;
        }
    }

    /// <summary>Top face: red along x, green 255, blue 255 - y.</summary>
    internal static Bitmap FaceTop
    {
        get
        {
            lock (s_lock)
            {
                return s_faceTop ??= MakeBitmap(256, 256, (x, y) => Argb(255, x, 255, 255 - y));
            }
        }
    }

    /// <summary>Left face: red 0, green 255 - y, blue 255 - x.</summary>
    internal static Bitmap FaceLeft
    {
        get
        {
            lock (s_lock)
            {
                return s_faceLeft ??= MakeBitmap(256, 256, (x, y) => Argb(255, 0, 255 - y, 255 - x));
            }
        }
    }

    /// <summary>Front face: red along x, green 255 - y, blue 0.</summary>
    internal static Bitmap FaceFront
    {
        get
        {
            lock (s_lock)
            {
                return s_faceFront ??= MakeBitmap(256, 256, (x, y) => Argb(255, x, 255 - y, 0));
            }
        }
    }

    /// <summary>
    /// Packs the components as 0xAARRGGBB.
    /// </summary>
    private static uint Argb(int a, int r, int g, int b) => (uint)((a << 24) | (r << 16) | (g << 8) | b);

    /// <summary>
    /// Copies row-major pixel data into a 32bppArgb bitmap.
    /// </summary>
    private static Bitmap MakeBitmap(int w, int h, Func<int, int, uint> pixel)
    {
        // Pixel values are packed 0xAARRGGBB. On little-endian memory that is the BGRA byte order
        // Format32bppArgb expects.
        var pixels = new int[w * h];
        for (int y = 0; y < h; y++)
            for (int x = 0; x < w; x++)
                pixels[y * w + x] = (int)pixel(x, y);

        var bmp = new Bitmap(w, h, PixelFormat.Format32bppArgb);
        BitmapData data = bmp.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
        try
        {
            // Rows are copied one at a time because Stride can exceed w * 4 through padding.
            for (int y = 0; y < h; y++)
                Marshal.Copy(pixels, y * w, data.Scan0 + y * data.Stride, w);
        }
        finally
        {
            // UnlockBits sits in finally so the bitmap is not left locked if the copy throws.
            bmp.UnlockBits(data);
        }
        return bmp;
    }

    // ------------------------------------------------------------------
    // ACI color-book images: the 24x10 standard-color grid, the 9-cell base
    // row and the 6-cell next-series row, each drawn with 1px grid lines.
    // ------------------------------------------------------------------

    private static Bitmap? s_aciMain, s_aciBase, s_aciNext;

    /// <summary>The offset added to each column's tens for palette row p.</summary>
    internal static readonly int[] AciRowOffset = { 9, 7, 5, 3, 1, 0, 2, 4, 6, 8 };

    /// <summary>The main ACI grid: 24 columns of 10 cells, 18x34px each.</summary>
    internal static Bitmap AciMain
    {
        get
        {
            lock (s_lock)
            {
                if (s_aciMain is not null) return s_aciMain;
                // Column c, row p holds color_index (c+1)*10 + AciRowOffset[p].
                var cells = new short[24 * 10];
                // Example: column 0, row 0 gives 10 + 9 = 19, and column 23, row 5 gives 240 + 0 =
                // 240. Together the columns cover 10..249.
                for (int c = 0; c < 24; c++)
                    for (int p = 0; p < 10; p++)
                        cells[p * 24 + c] = (short)((c + 1) * 10 + AciRowOffset[p]);
                return s_aciMain = MakeAciGrid(24, 10, 18, 34, cells);
            }
        }
    }

    /// <summary>The base row: ACIs 1-9 in 22x34px cells.</summary>
    internal static Bitmap AciBase
    {
        get
        {
            lock (s_lock)
            {
                return s_aciBase ??= MakeAciGrid(9, 1, 22, 34,
                    new short[] { 1, 2, 3, 4, 5, 6, 7, 8, 9 });
            }
        }
    }

    /// <summary>The next-series row: ACIs 250-255 in 22x34px cells.</summary>
    internal static Bitmap AciNext
    {
        get
        {
            lock (s_lock)
            {
                return s_aciNext ??= MakeAciGrid(6, 1, 22, 34,
                    new short[] { 250, 251, 252, 253, 254, 255 });
            }
        }
    }

    /// <summary>
    /// Draws a grid of ACI cells with gray 1px grid lines between them into a
    /// 32bppArgb bitmap.
    /// </summary>
    private static Bitmap MakeAciGrid(int cols, int rows, int cw, int ch, short[] cells)
    {
        // The extra pixel closes the right and bottom grid line. Example: 24 * 18 + 1 = 433 wide,
        // 10 * 34 + 1 = 341 tall, matching the main group rectangle.
        int w = cols * cw + 1, h = rows * ch + 1;
        return MakeBitmap(w, h, (x, y) =>
        {
            // Every x divisible by cw and every y divisible by ch is a grid line, so each cell
            // shows cw - 1 by ch - 1 coloured pixels.
            if (x % cw == 0 || y % ch == 0) return 0xFFA0A0A0; // grid color
            Color c = StAci.Rgb(cells[(y / ch) * cols + x / cw]);
            return Argb(255, c.R, c.G, c.B);
        });
    }
}
