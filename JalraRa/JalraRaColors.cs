/*
 * Exposes four read-only color aliases, each copied once at type initialization from a StTheme
 * hover, frame or popup color.
 */
using System.Drawing;

namespace JalraRa
{
    internal static class JalraRaColors
    {
        public static readonly Color LightLightBlue = StTheme.Hover;
        public static readonly Color LightBlue = StTheme.Frame;
        public static readonly Color LightLightGreen = StTheme.PopupBack;
        public static readonly Color LightGreen = StTheme.PopupFrame;
    }
}
