/*
 * Reads dyn* settings and paints the preview for one selected variable. DynVar looks names up in
 * StVariables.All, and DynColor, DynNumber and DynBool take the variable's Value, then its
 * Default, then the caller's fallback. PaintDynamic fills the background and picks a scene by name
 * prefix. Each scene returns the rectangle of the element the selected variable affects, and
 * PaintDynamic frames it with a dashed line. CurrentGrips picks between CAD grip settings and dyn
 * grip variables, and both SceneDimension and SceneLock draw padlocks through DrawLock.
 */
namespace JalraRa
{
    using System;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Windows.Forms;

    public partial class JalraRaDialog
    {
        // Zmienne dyn* — brak zmiennej lub koloru → wartość domyślna.
        private static StVariable DynVar(string name)
            => StVariables.All.TryGetValue(name, out StVariable v) ? v : null;

        /// <summary>
        /// A missing variable, or a Color.Empty result from ColorOf, yields def.
        /// </summary>
        private static Color DynColor(string name, Color def)
        {
            StVariable v = DynVar(name);
            if (v == null) return def;
            Color c = ColorOf(v, v.Value ?? v.Default);
            return c.IsEmpty ? def : c;
        }

        private static double DynNumber(string name, double def)
        {
            StVariable v = DynVar(name);
            object o = v?.Value ?? v?.Default;
            return o == null ? def : Convert.ToDouble(o);
        }

        /// <summary>
        /// Only a boxed bool counts; a missing variable or a value of any other type, including the
        /// text "true", yields def.
        /// </summary>
        private static bool DynBool(string name, bool def)
        {
            StVariable v = DynVar(name);
            return (v?.Value ?? v?.Default) is bool b ? b : def;
        }

        // Podgląd zmiennej dyn*: scena wg prefiksu nazwy, zaznaczony element w kropkowanej ramce.
        private void PaintDynamic(Graphics g, Rectangle rect, StVariable v)
        {
            // An empty CAD background color falls back to black.
            using (SolidBrush bg = new SolidBrush(CadBackModel.IsEmpty ? Color.Black : CadBackModel))
                g.FillRectangle(bg, rect);
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
            // Scenes are laid out in an 85-unit-wide space scaled by s, so a 170-pixel-wide
            // rectangle gives s = 2.
            float s = rect.Width / 85f;
            RectangleF sel = RectangleF.Empty;
            string name = v.Name;
            // Test order matters: names such as dynDimLockedText start with dynDim and reach
            // SceneDimension, not SceneLock.
            if (name.StartsWith("dynDim")) sel = SceneDimension(g, s, name);
            else if (name.StartsWith("dynLock")) sel = SceneLock(g, s, name);
            else if (name.StartsWith("dynGrip") || name.StartsWith("dynNumber")
                || name.StartsWith("dynPair") || name.StartsWith("dynVector"))
                sel = SceneGrips(g, s, name);
            else if (name == "dynRubber" || name == "dynGhostOpacity")
                sel = SceneDrag(g, s, name);
            else if (name.StartsWith("dynPopup")) sel = ScenePopup(g, s, name);
            // Pozostałe zmienne: scena przycisków.
            else sel = SceneButtons(g, s, name);
            // An empty rectangle means no frame; otherwise the frame sits 3 units outside the
            // returned area on every side.
            if (!sel.IsEmpty)
            {
                using (Pen p = new Pen(StTheme.Label) { DashStyle = DashStyle.Dash })
                    g.DrawRectangle(p, sel.X - 3, sel.Y - 3, sel.Width + 6, sel.Height + 6);
            }
        }

        // Gripy z CAD (dynGripFromCad) albo z własnych zmiennych dynGrip*.
        private (int Size, Color Color, Color Hover, Color Hot) CurrentGrips()
        {
            // dynGripFromCad defaults to true, so the CAD grip settings are used unless the
            // variable says otherwise; each dyn color also falls back to its CAD counterpart.
            if (DynBool("dynGripFromCad", true))
                return (CadGripSize, CadGripColor, CadGripHover, CadGripHot);
            return ((int)DynNumber("dynGripSize", 5),
                DynColor("dynGripColor", CadGripColor),
                DynColor("dynGripOver", CadGripHover),
                DynColor("dynGripHot", CadGripHot));
        }

        // Wymiar dynamiczny: linie pomocnicze, linia wymiarowa z kropkami i tekst;
        // zwraca obszar zaznaczonego elementu.
        private RectangleF SceneDimension(Graphics g, float s, string sel)
        {
            // txtHot previews the hover state; dimHot colors both line and text with the selected
            // variable itself. For example, selecting dynDimPick draws both in dynDimPick's color,
            // defaulting to violet.
            bool txtHot = sel == "dynDimLineHot" || sel == "dynDimTextHot" || sel == "dynDimDotOver";
            bool dimHot = sel == "dynDimPick" || sel == "dynDimPickHot";
            bool locked = sel == "dynDimLockedText";
            Color line = dimHot ? DynColor(sel, Color.Violet)
                : DynColor(txtHot ? "dynDimLineHot" : "dynDimLine", Color.LightBlue);
            // The dot uses dynDimDotHot only when that variable is selected, and uses
            // dynDimDotOver whenever a hover-state variable is selected.
            Color dot = DynColor(sel == "dynDimDotHot" ? "dynDimDotHot"
                : txtHot ? "dynDimDotOver" : "dynDimDot", Color.Orange);
            Color text = locked ? DynColor("dynDimLockedText", Color.Gray)
                : dimHot ? DynColor(sel, Color.Violet)
                : DynColor(txtHot ? "dynDimTextHot" : "dynDimText", Color.White);
            float dsz = (float)DynNumber("dynDimDotSize", 5);
            float tsz = (float)DynNumber("dynDimTextSize", 12);
            float gap = (float)DynNumber("dynDimTextGap", 13);
            float ext = (float)DynNumber("dynDimExtend", 6);
            // With s = 2 the grips sit at x 24 and 146 on y 140, the dimension line runs at y 92
            // and the text centers on x 85.
            float xl = 12 * s, xr = 73 * s, yline = 70 * s, yc = 46 * s;
            float xm = (xl + xr) / 2;
            var grips = CurrentGrips();
            int gs = grips.Size;
            int fill = (int)DynNumber("dynGripFill", 25);
            float gpen = (float)DynNumber("dynGripPen", 1.6);
            GripSquare(g, xl, yline, gs, grips.Color, fill, gpen);
            GripSquare(g, xr, yline, gs, grips.Color, fill, gpen);
            using (Pen p = new Pen(line, 1))
            {
                // Extension lines start one unit above the grip square and overshoot the dimension
                // line by ext.
                g.DrawLine(p, xl, yline - gs - 1, xl, yc - ext);
                g.DrawLine(p, xr, yline - gs - 1, xr, yc - ext);
                g.DrawLine(p, xl, yc, xr, yc);
            }
            using (SolidBrush b = new SolidBrush(dot))
            {
                g.FillEllipse(b, xl - dsz, yc - dsz, 2 * dsz, 2 * dsz);
                g.FillEllipse(b, xr - dsz, yc - dsz, 2 * dsz, 2 * dsz);
            }
            RectangleF textRect;
            using (Font f = new Font("Segoe UI", Math.Max(6, tsz), FontStyle.Regular, GraphicsUnit.Pixel))
            {
                string center = StNumberFormat.FromVariables().Format(1250, 0);
                SizeF size = g.MeasureString(center, f);
                // The sample text 1250 is centered horizontally and raised gap units above the
                // dimension line.
                textRect = new RectangleF(xm - size.Width / 2, yc - gap - size.Height / 2,
                    size.Width, size.Height);
                using (SolidBrush b = new SolidBrush(text)) g.DrawString(center, f, b, textRect.Location);
            }
            if (locked)
                DrawLock(g, textRect.Right + 2, textRect.Top + textRect.Height / 2, 1,
                    DynColor("dynLock", Color.Orange), DynColor("dynLockHalo", Color.Black));
            // Each case frames the part the variable controls; for example, dynDimExtend frames a
            // 4-wide strip covering the overshoot. Any other name, including the text colors and
            // size, frames the text.
            switch (sel)
            {
                case "dynDimLine": case "dynDimPick": case "dynDimLineHot": case "dynDimPickHot":
                    return new RectangleF(xl, yc - 2, xr - xl, 4);
                case "dynDimDotOver": case "dynDimDotSize": case "dynDimDot": case "dynDimDotHot":
                    return new RectangleF(xl - dsz, yc - dsz, xr - xl + 2 * dsz, 2 * dsz);
                case "dynDimExtend":
                    return new RectangleF(xl - 2, yc - ext, 4, ext);
                case "dynDimTextGap":
                    return new RectangleF(xm - 2, yc - gap, 4, gap);
                default:
                    return textRect;
            }
        }

        // Kłódka za, nad lub pod zablokowanym tekstem (dynLockPlace 0/1/2).
        private static RectangleF SceneLock(Graphics g, float s, string sel)
        {
            float k = (float)DynNumber("dynLockSize", 1);
            int place = (int)DynNumber("dynLockPlace", 0);
            Color c = DynColor(sel == "dynLockHot" ? "dynLockHot" : "dynLock", Color.Orange);
            Color halo = DynColor("dynLockHalo", Color.Black);
            RectangleF text;
            using (Font f = new Font("Segoe UI", (float)DynNumber("dynDimTextSize", 12),
                FontStyle.Regular, GraphicsUnit.Pixel))
            {
                string center = StNumberFormat.FromVariables().Format(1250, 0);
                SizeF size = g.MeasureString(center, f);
                // With place 0 the text shifts left by 6*k so the text and the lock beside it stay
                // near the scene center at 42*s.
                text = new RectangleF(42 * s - size.Width / 2 - (place == 0 ? 6 * k : 0),
                    42 * s - size.Height / 2, size.Width, size.Height);
                using (SolidBrush b = new SolidBrush(DynColor("dynDimLockedText", Color.Gray)))
                    g.DrawString(center, f, b, text.Location);
            }
            // For places 1 and 2 the 8*k-wide lock body is centered on the text by starting 4*k
            // left of the middle.
            float x = place == 0 ? text.Right + 2 : text.Left + text.Width / 2 - 4 * k;
            float yMid = place == 2 ? text.Bottom + 2
                : place == 1 ? text.Top - 10 * k : text.Top + text.Height / 2 - 5 * k;
            // DrawLock centers a 10*k-tall lock on its y argument, so adding 5*k makes yMid its
            // top. With place 1 the lock spans text.Top-10*k to text.Top, and with place 2 it
            // starts 2 below the text.
            RectangleF box = DrawLock(g, x, yMid + 5 * k, k, c, halo);
            // Only dynLockPlace frames text and lock together, since it moves one relative to the
            // other.
            return sel == "dynLockPlace" ? RectangleF.Union(text, box) : box;
        }

        // Kłódka: kabłąk (łuk) + korpus, wypełnienie w kolorze kłódki, obwódka halo.
        private static RectangleF DrawLock(Graphics g, float x, float yMid, float k, Color c, Color halo)
        {
            // The body is shifted down by 2*k so that, with the shackle rising 4*k above it, the
            // whole lock spans yMid-5*k to yMid+5*k.
            float w = 8 * k, h = 6 * k;
            float bodyY = yMid - h / 2 + 2 * k;
            RectangleF body = new RectangleF(x, bodyY, w, h);
            // The shackle rectangle is inset 1.5*k on each side, and only its upper half is drawn
            // (180° to 360°), forming the bow above the body.
            RectangleF shackle = new RectangleF(x + 1.5f * k, bodyY - 4 * k, w - 3 * k, 8 * k);
            // The wide halo is drawn first and the colored arc and filled body go over it, so the
            // halo shows only as an outline.
            using (Pen p = new Pen(halo, 3))
            {
                g.DrawArc(p, shackle, 180, 180);
                g.DrawRectangle(p, body.X, body.Y, body.Width, body.Height);
            }
            using (Pen p = new Pen(c, 1.4f)) g.DrawArc(p, shackle, 180, 180);
            using (SolidBrush b = new SolidBrush(c)) g.FillRectangle(b, body);
            // The union spans the 8*k by 10*k extent, which callers use for placement frames.
            return RectangleF.Union(body, shackle);
        }
    }
}
