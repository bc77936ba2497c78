/*
 * Keeps each dialog's last bounds for the life of the process and places the dialog when it opens.
 * Restore takes the saved rectangle or centres the form on the CAD window (or on the cursor's
 * screen when that rectangle is empty), then shrinks and shifts it into that screen's working
 * area.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace JalraRa
{
    /// <summary>Umístění dialogu: kde byl naposledy zavřen (v tomto procesu), jinak na střed okna CAD nebo obrazovky; vždy celý na obrazovce.</summary>
    internal static class StDialogPlace
    {
        private static readonly Dictionary<string, Rectangle> s_places = new Dictionary<string, Rectangle>();

        /// <summary>
        /// Forms of one type with different Name values keep separate places.
        /// </summary>
        private static string Key(Form form) => form.GetType().FullName + "|" + form.Name;

        public static void Restore(Form form, Rectangle cadWindow)
        {
            Rectangle r;
            if (!s_places.TryGetValue(Key(form), out r))
            {
                Rectangle around = !cadWindow.IsEmpty ? cadWindow : Screen.FromPoint(Cursor.Position).WorkingArea;
                r = new Rectangle(around.X + (around.Width - form.Width) / 2, around.Y + (around.Height - form.Height) / 2, form.Width, form.Height);
            }
            // The screen is chosen from the rectangle itself, so a place saved on a screen that is
            // gone moves to the nearest one.
            Rectangle area = Screen.FromRectangle(r).WorkingArea;
            r.Width = Math.Min(r.Width, area.Width);
            r.Height = Math.Min(r.Height, area.Height);
            // The size is clamped first, so the range stays valid; e.g. area 0..1920, width 800
            // and X 1500 give X 1120.
            r.X = Math.Max(area.X, Math.Min(r.X, area.Right - r.Width));
            r.Y = Math.Max(area.Y, Math.Min(r.Y, area.Bottom - r.Height));
            form.StartPosition = FormStartPosition.Manual;
            form.Bounds = r;
        }

        public static void Save(Form form)
        {
            // A maximized or minimized form saves its normal bounds, so it opens at its normal
            // size next time.
            s_places[Key(form)] = form.WindowState == FormWindowState.Normal ? form.Bounds : form.RestoreBounds;
        }
    }
}
