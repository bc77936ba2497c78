using System;
#if !NETFRAMEWORK
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using WColor = System.Windows.Media.Color;
using WBrush = System.Windows.Media.SolidColorBrush;
#endif
using DColor = System.Drawing.Color;

namespace JalraRa
{
    // Shared dark color palette for the WPF and WinForms dialogs.
    public static class StTheme
    {
        // #1c2834
        public static readonly DColor Back = DColor.FromArgb(28, 40, 52);
        // #808080
        public static readonly DColor Frame = DColor.FromArgb(128, 128, 128);
        // #9fb0c0
        public static readonly DColor Label = DColor.FromArgb(159, 176, 192);
        public static readonly DColor Value = DColor.FromArgb(240, 245, 250);
        public static readonly DColor Box = DColor.FromArgb(18, 28, 38);
        public static readonly DColor Bad = DColor.FromArgb(86, 34, 40);
        public static readonly DColor Key = DColor.FromArgb(38, 52, 66);
        public static readonly DColor Hover = DColor.FromArgb(48, 72, 96);
        public static readonly DColor Yes = DColor.FromArgb(36, 140, 72);
        public static readonly DColor YesHover = DColor.FromArgb(46, 160, 88);
        public static readonly DColor No = DColor.FromArgb(196, 43, 28);
        public static readonly DColor Disabled = DColor.FromArgb(93, 107, 121);
        public static readonly DColor Error = DColor.FromArgb(240, 120, 110);
        public static readonly DColor Ok = DColor.FromArgb(110, 200, 130);
        public static readonly DColor PopupBack = DColor.FromArgb(22, 52, 42);
        public static readonly DColor PopupFrame = DColor.FromArgb(70, 140, 110);
        public static readonly DColor PopupSelect = DColor.FromArgb(40, 92, 72);
        // Active selection: same light blue as the field labels.
        public static readonly DColor SelBack = DColor.FromArgb(159, 176, 192);
        public static readonly DColor SelText = DColor.FromArgb(18, 28, 38);
        // Value changed by the user.
        public static readonly DColor Changed = DColor.FromArgb(127, 178, 255);
#if !NETFRAMEWORK

        /// <summary>
        /// Alpha is dropped, so the WPF colour is always opaque.
        /// </summary>
        public static WColor W(DColor c)
        {
            return WColor.FromRgb(c.R, c.G, c.B);
        }

        /// <summary>
        /// A frozen brush is immutable and can be shared across threads.
        /// </summary>
        public static WBrush B(DColor c)
        {
            var b = new WBrush(W(c));
            b.Freeze();
            return b;
        }

        // Theme resource dictionary, loaded once and merged into every
        // themed window.
        private static ResourceDictionary s_dict;
#endif
        public const string FontName = "Segoe UI";
        public const float FontSizePx = 13;
#if !NETFRAMEWORK

        /// <summary>
        /// Loaded lazily on first use, with no lock. All callers get the same instance.
        /// </summary>
        public static ResourceDictionary Dictionary
        {
            get
            {
                if (s_dict == null)
                {
                    s_dict = (ResourceDictionary)System.Windows.Application.LoadComponent(
                        new Uri("/JalraRa;component/StTheme.xaml",
                                UriKind.Relative));
                }
                return s_dict;
            }
        }

        // Applies the theme, font, icon and dark caption to a WPF window.
        public static void Apply(Window w)
        {
            if (w == null)
            {
                return;
            }
            // Each call adds one more merge entry, so call this once per window.
            w.Resources.MergedDictionaries.Add(Dictionary);
            w.Background = B(StTheme.Back);
            w.Foreground = B(StTheme.Value);
            w.FontFamily = new System.Windows.Media.FontFamily(FontName);
            w.FontSize = FontSizePx;
            // An icon already set is kept. If the icon can't be loaded, the window keeps the
            // default icon.
            if (w.Icon == null)
            {
                try
                {
                    var bytes = StIcon.GetBytes();
                    if (bytes != null)
                    {
                        w.Icon = System.Windows.Media.Imaging.BitmapFrame.Create(
                            new System.IO.MemoryStream(bytes));
                    }
                }
                catch { }
            }
            // WPF dialogs get the same dark caption the WinForms ones have.
            var h = new WindowInteropHelper(w).Handle;
            // The handle is zero until the window's HWND exists. SourceInitialized fires once it
            // does, before the window is first shown.
            if (h != IntPtr.Zero)
            {
                DarkTitle(h);
            }
            else
            {
                w.SourceInitialized += (s, e) =>
                    DarkTitle(new WindowInteropHelper(w).Handle);
            }
        }

#endif
        [System.Runtime.InteropServices.DllImport("dwmapi.dll")]
        private static extern int DwmSetWindowAttribute(
            IntPtr hwnd, int attr, ref int value, int size);

        public static void DarkTitle(IntPtr hwnd)
        {
            if (hwnd == IntPtr.Zero)
            {
                return;
            }
            // Failures in the dwmapi calls are swallowed, and the window keeps its default
            // caption.
            try
            {
                int on = 1;
                // 20/19: immersive dark mode (Win10 2004+ / Win11);
                // 35: caption color (Win11, harmless elsewhere).
                if (DwmSetWindowAttribute(hwnd, 20, ref on, sizeof(int)) != 0)
                {
                    DwmSetWindowAttribute(hwnd, 19, ref on, sizeof(int));
                }
                // COLORREF stores red in the low byte: (28, 40, 52) gives 0x0034281C.
                int color = Back.R | (Back.G << 8) | (Back.B << 16); // COLORREF
                DwmSetWindowAttribute(hwnd, 35, ref color, sizeof(int));
            }
            catch { }
        }
    }
}
