// Stand-in for the CAD host's Teigha.Colors types: only the members JalraRa's StColorCad calls.
// The host program supplies the real assembly; this one holds the same values so the library builds and runs without it.
namespace Teigha.Colors
{
    public enum ColorMethod { ByLayer = 0xC0, ByBlock = 0xC1, ByColor = 0xC2, ByAci = 0xC3 }

    public enum TransparencyMethod { ByLayer = 0, ByBlock = 1, ByAlpha = 2 }

    // A colour given by method: ByLayer / ByBlock / an index 1..255 (ByAci) / true colour (ByColor).
    public class EntityColor
    {
        public ColorMethod ColorMethod { get; }
        public short ColorIndex { get; }
        public byte Red { get; }
        public byte Green { get; }
        public byte Blue { get; }

        public EntityColor(byte red, byte green, byte blue)
        {
            ColorMethod = ColorMethod.ByColor;
            Red = red; Green = green; Blue = blue;
        }

        public EntityColor(ColorMethod method, short index)
        {
            ColorMethod = method;
            ColorIndex = index;
        }

        public bool IsByLayer => ColorMethod == ColorMethod.ByLayer;
        public bool IsByBlock => ColorMethod == ColorMethod.ByBlock;
        public bool IsByAci => ColorMethod == ColorMethod.ByAci;
    }

    public sealed class Color : EntityColor
    {
        private Color(byte red, byte green, byte blue) : base(red, green, blue) { }
        private Color(ColorMethod method, short index) : base(method, index) { }

        public static Color FromRgb(byte red, byte green, byte blue) => new Color(red, green, blue);
        public static Color FromColorIndex(ColorMethod method, short index) => new Color(method, index);
    }

    public struct Transparency
    {
        public TransparencyMethod Method { get; }
        public byte Alpha { get; }

        public Transparency(TransparencyMethod method) { Method = method; Alpha = 255; }
        public Transparency(byte alpha) { Method = TransparencyMethod.ByAlpha; Alpha = alpha; }

        public bool IsByLayer => Method == TransparencyMethod.ByLayer;
        public bool IsByBlock => Method == TransparencyMethod.ByBlock;
    }
}
