/*
 * Applies the StTheme palette to WinForms control trees. Apply gives forms a dark caption, hands
 * each control to Paint and recurses through its children, then moves overlapping labels behind
 * other controls. Paint picks colors by control type and stops at the first type that matches.
 * DarkScroll darkens native scrollbars through SetWindowTheme and waits for HandleCreated when no
 * handle exists yet. FlatBox renders the check squares once from an offscreen CheckBox and caches
 * them, and the Paint handler for transparent check boxes draws them.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace JalraRa
{
    // Dark chrome for JalraRa's WinForms dialogs and popups.
    // Apply walks the control tree once.
    public static class StThemeForms
    {
        /// <summary>
        /// Shared static GDI objects built from StTheme colors; they live for the whole process and
        /// nothing here disposes them.
        /// </summary>
        public static readonly Pen FramePen = new Pen(StTheme.Frame);
        public static readonly Pen LabelPen = new Pen(StTheme.Label);
        public static readonly Pen ValuePen = new Pen(StTheme.Value);
        public static readonly Brush ValueBrush = new SolidBrush(StTheme.Value);

        // Paints a root and everything nested. StNumberBox and StPercentBox
        // already use these colors and are not touched.
        public static void Apply(Control root)
        {
            // The return comes before Paint and before the recursion, so the children of these two
            // boxes are left unthemed as well.
            if (root == null
                || root is StNumberBox || root is StPercentBox)
            {
                return;
            }
            var f = root as Form;
            if (f != null)
            {
                if (f.IsHandleCreated)
                {
                    StTheme.DarkTitle(f.Handle);
                }
                else
                {
                    // Without a handle there is no window for the DWM call, so it waits for
                    // HandleCreated, which also reapplies the caption each time the handle is
                    // recreated.
                    f.HandleCreated += (s, e) => StTheme.DarkTitle(f.Handle);
                }
            }
            Paint(root);
            // The walk is depth-first: a container is painted before its children, and each child
            // goes through the same skip and caption checks.
            foreach (Control c in root.Controls)
            {
                Apply(c);
            }
            // Any label overlapping another visible, non-filling control
            // goes behind it. SendToBack reorders the children, so a copy is walked.
            foreach (Control c in root.Controls.Cast<Control>().ToArray())
            {
                var l = c as Label;
                if (l == null)
                {
                    continue;
                }
                // One overlapping sibling is enough, so the loop breaks after a single SendToBack.
                // Example: a label at (10,10,80,15) and a visible TextBox with no docking at
                // (60,8,100,20) overlap, so the label goes behind the box.
                foreach (Control o in root.Controls)
                {
                    if (o != l && !(o is Label) && o.Visible
                        && o.Dock != DockStyle.Fill
                        && o.Bounds.IntersectsWith(l.Bounds))
                    {
                        l.SendToBack();
                        break;
                    }
                }
            }
        }

        // Checked/unchecked squares for flat check boxes, rendered once
        // from a themed CheckBox and cached.
        private static Bitmap s_boxOn, s_boxOff;
        internal const int FlatBoxSize = 11;

        internal static Bitmap FlatBox(bool isChecked)
        {
            // Both bitmaps are built in the same pass, so testing s_boxOn alone is enough; there
            // is no lock around this.
            if (s_boxOn == null)
            {
                using (var cb = new CheckBox
                { AutoSize = false, Size = new System.Drawing.Size(15, 15), Text = "" })
                {
                    cb.BackColor = StTheme.Back;
                    Paint(cb);
                    foreach (bool on in new bool[] { true, false })
                    {
                        cb.Checked = on;
                        using (var src = new Bitmap(cb.Width, cb.Height))
                        {
                            cb.DrawToBitmap(src,
                                new Rectangle(0, 0, cb.Width, cb.Height));
                            // Crops the 11-pixel square at the left edge, centred vertically: for
                            // the 15-pixel box the top is (15 - 11) / 2 = 2, so rows 2 to 12 are
                            // kept.
                            var small = src.Clone(
                                new Rectangle(0, (cb.Height - FlatBoxSize) / 2,
                                              FlatBoxSize, FlatBoxSize),
                                src.PixelFormat);
                            // The cropped clone is kept after the using block disposes src.
                            if (on) s_boxOn = small; else s_boxOff = small;
                        }
                    }
                }
            }
            return isChecked ? s_boxOn : s_boxOff;
        }

        // Paints the flat check square at the left edge of a transparent
        // checkbox, vertically centred.
        private static void PaintBoxOnTransparent(object sender, PaintEventArgs e)
        {
            var cb = sender as CheckBox;
            // Check boxes with button appearance draw their own face, so only normal ones get the
            // square.
            if (cb == null || cb.Appearance != Appearance.Normal)
            {
                return;
            }
            // Drawn at x = 0 and centred vertically: a 20-pixel-high check box puts the square at
            // y = (20 - 11) / 2 = 4.
            e.Graphics.DrawImageUnscaled(FlatBox(cb.Checked),
                0, (cb.Height - FlatBoxSize) / 2);
        }

        // Green accept button: paints the button, its border and the hover
        // color.
        public static void Ok(Button b)
        {
            if (b == null)
            {
                return;
            }
            // Paint sets buttons back to the Key colors, so Ok has to be called after Apply, or a
            // later Apply undoes it.
            b.BackColor = StTheme.Yes;
            b.ForeColor = Color.White;
            b.FlatAppearance.BorderColor = StTheme.Yes;
            b.FlatAppearance.MouseOverBackColor = StTheme.YesHover;
            b.FlatAppearance.MouseDownBackColor = StTheme.Yes;
        }

        private static void Paint(Control c)
        {
            // The type tests run in order and each branch returns, so a control gets the first
            // style that matches. RichTextBox is tested before TextBoxBase because it derives from
            // it.
            var b = c as Button;
            if (b != null)
            {
                b.FlatStyle = FlatStyle.Flat;
                b.UseVisualStyleBackColor = false;
                b.BackColor = StTheme.Key;
                b.ForeColor = StTheme.Label;
                b.FlatAppearance.BorderColor = StTheme.Frame;
                b.FlatAppearance.MouseOverBackColor = StTheme.Hover;
                b.FlatAppearance.MouseDownBackColor = StTheme.Box;
                return;
            }
            var cb = c as CheckBox;
            if (cb != null)
            {
                cb.FlatStyle = FlatStyle.Flat;
                cb.FlatAppearance.BorderColor = StTheme.Frame;
                cb.FlatAppearance.CheckedBackColor = StTheme.Box;
                if (cb.Appearance == Appearance.Button)
                {
                    // Toggle button.
                    cb.BackColor = StTheme.Key;
                    cb.ForeColor = StTheme.Label;
                    cb.FlatAppearance.MouseOverBackColor = StTheme.Hover;
                }
                else
                {
                    cb.ForeColor = StTheme.Value;
                    // Transparent checkboxes get the flat check painted
                    // over them.
                    if (cb.BackColor == Color.Transparent)
                    {
                        // Removing the handler before adding it keeps it from being attached twice
                        // when Apply runs again on the same tree.
                        cb.Paint -= PaintBoxOnTransparent;
                        cb.Paint += PaintBoxOnTransparent;
                    }
                }
                return;
            }
            var rb = c as RadioButton;
            if (rb != null)
            {
                rb.FlatStyle = FlatStyle.Flat;
                rb.ForeColor = StTheme.Value;
                return;
            }
            var rtb = c as RichTextBox;
            if (rtb != null)
            {
                rtb.BackColor = StTheme.Back;
                rtb.ForeColor = StTheme.Label;
                rtb.BorderStyle = BorderStyle.None;
                return;
            }
            var tb = c as TextBoxBase;
            if (tb != null)
            {
                tb.BackColor = StTheme.Box;
                tb.ForeColor = StTheme.Value;
                tb.BorderStyle = BorderStyle.None;
                return;
            }
            var cmb = c as ComboBox;
            if (cmb != null)
            {
                cmb.FlatStyle = FlatStyle.Flat;
                cmb.BackColor = StTheme.Box;
                cmb.ForeColor = StTheme.Value;
                return;
            }
            var tv = c as TreeView;
            if (tv != null)
            {
                tv.BackColor = StTheme.Box;
                tv.ForeColor = StTheme.Value;
                tv.LineColor = StTheme.Frame;
                tv.BorderStyle = BorderStyle.None;
                DarkScroll(tv);
                return;
            }
            var lb = c as ListBox;
            if (lb != null)
            {
                lb.BackColor = StTheme.Box;
                lb.ForeColor = StTheme.Value;
                lb.BorderStyle = BorderStyle.None;
                return;
            }
            var g = c as DataGridView;
            if (g != null)
            {
                Grid(g);
                return;
            }
            var l = c as Label;
            if (l != null)
            {
                l.ForeColor = StTheme.Label;
                l.BackColor = Color.Transparent;
                // Text labels are frozen at their measured text size, and
                // re-measured whenever their text or font changes.
                if (l.AutoSize && l.Image == null)
                {
                    var sz = System.Windows.Forms.TextRenderer.MeasureText(
                        l.Text, l.Font);
                    l.AutoSize = false;
                    l.Size = new Size(sz.Width, sz.Height);
                    l.TextChanged += (s, e) =>
                    {
                        var z = System.Windows.Forms.TextRenderer.MeasureText(
                            l.Text, l.Font);
                        l.AutoSize = false;
                        l.Size = new Size(z.Width, z.Height);
                    };
                    l.FontChanged += (s, e) =>
                    {
                        var z = System.Windows.Forms.TextRenderer.MeasureText(
                            l.Text, l.Font);
                        l.AutoSize = false;
                        l.Size = new Size(z.Width, z.Height);
                    };
                }
                return;
            }
            var gb = c as GroupBox;
            if (gb != null)
            {
                gb.ForeColor = StTheme.Label;
                return;
            }
            var sc = c as SplitContainer;
            if (sc != null)
            {
                sc.BackColor = StTheme.Frame;
                // The container's own back color shows in the splitter bar between the panels,
                // while both panels get the normal background.
                sc.Panel1.BackColor = sc.Panel2.BackColor = StTheme.Back;
                return;
            }
            var sb = c as ScrollBar;
            if (sb != null)
            {
                DarkScroll(sb);
                return;
            }
            if (c is PictureBox)
            {
                // Picture boxes keep their own colors.
                return;
            }
            // Fallback for every type not matched above, such as panels and the form itself.
            c.BackColor = StTheme.Back;
            c.ForeColor = StTheme.Label;
        }

        // Applies the dark Explorer theme to a control's native scrollbars,
        // now or once its handle exists.
        internal static void DarkScroll(Control c)
        {
            // With the deferred path the theme is reapplied each time the handle is recreated;
            // with the immediate path it is applied once only.
            if (c.IsHandleCreated)
            {
                DoDarkScroll();
            }
            else
            {
                c.HandleCreated += (s, e) => DoDarkScroll();
            }
            void DoDarkScroll()
            {
                // If the native call fails, the exception is swallowed and the control keeps its
                // default scrollbars.
                try { SetWindowTheme(c.Handle, "DarkMode_Explorer", null); }
                catch { }
            }
        }

        [System.Runtime.InteropServices.DllImport("uxtheme.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        private static extern int SetWindowTheme(IntPtr hwnd, string appName,
            string idList);

        public static void Grid(DataGridView g)
        {
            // Without this the header colors set below are ignored and the system header style is
            // drawn instead.
            g.EnableHeadersVisualStyles = false;
            g.BackgroundColor = StTheme.Back;
            g.GridColor = StTheme.Frame;
            g.DefaultCellStyle.BackColor = StTheme.Box;
            g.DefaultCellStyle.ForeColor = StTheme.Value;
            g.DefaultCellStyle.SelectionBackColor = StTheme.Hover;
            g.DefaultCellStyle.SelectionForeColor = StTheme.Value;
            g.ColumnHeadersDefaultCellStyle.BackColor = StTheme.Key;
            g.ColumnHeadersDefaultCellStyle.ForeColor = StTheme.Label;
            // The header selection color equals the header back color, so a selected column header
            // keeps its shade.
            g.ColumnHeadersDefaultCellStyle.SelectionBackColor = StTheme.Key;
            g.RowHeadersDefaultCellStyle.BackColor = StTheme.Key;
            g.RowHeadersDefaultCellStyle.ForeColor = StTheme.Label;
            // Only scrollbars that already exist as child controls of the grid when this runs are
            // darkened.
            foreach (Control c in g.Controls)
            {
                if (c is ScrollBar)
                {
                    DarkScroll(c);
                }
            }
        }
    }
}
