/*
 * Draws the small preview scenes for the grip, drag, popup and cursor-button settings, plus the
 * geometry helpers behind them. Each scene method paints onto the given Graphics at scale s, reads
 * its colours, sizes and switches through DynNumber, DynColor, DynBool and CurrentGrips, and
 * returns the rectangle of the part that the selected setting name sel refers to. DrawCursor and
 * GripSquare are shared by several scenes. KpdKdsDt, KpdKds and KpTangent20 are scalar functions
 * of a segment and a parameter built from KpEval and KpK. Moments gives the area and centroid of a
 * polygon.
 */
namespace JalraRa
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Drawing2D;

    public partial class JalraRaDialog
    {
        // Gripy na elipse: běžné, pod kurzorem (vpravo), aktivní (nahoře), pár ohnisek spojený
        // čárou dynPair, čísla gripů (dynNumber*) a vektor od spodního gripu (dynVector*).
        private RectangleF SceneGrips(Graphics g, float s, string sel)
        {
            var grips = CurrentGrips();
            int gs = grips.Size;
            int fill = (int)DynNumber("dynGripFill", 25);
            float gpen = (float)DynNumber("dynGripPen", 1.6);
            PointF c = new PointF(42.5f * s, 47 * s);
            // f is the focal distance √(a² − b²); with a = 33s and b = 27s it is √360·s ≈ 18.97s.
            float a = 33 * s, b = 27 * s, f = (float)Math.Sqrt(a * a - b * b);
            using (Pen p = new Pen(Color.FromArgb(200, 200, 200), 1.5f))
                g.DrawEllipse(p, c.X - a, c.Y - b, 2 * a, 2 * b);
            // The four vertices in order left, top, right, bottom; the col array and the sel
            // checks below rely on this order.
            PointF[] at = { new PointF(c.X - a, c.Y), new PointF(c.X, c.Y - b),
                new PointF(c.X + a, c.Y), new PointF(c.X, c.Y + b) };
            PointF f1 = new PointF(c.X - f, c.Y), f2 = new PointF(c.X + f, c.Y);
            // Pár (ohniska): čárkovaná spojnice pod gripy.
            using (Pen p = new Pen(DynColor("dynPair", Color.FromArgb(190, 140, 255)), 1.2f) { DashStyle = DashStyle.Dash })
                g.DrawLine(p, f1, f2);
            // Vektor (směr tečny) od spodního gripu; barva gripu při dynVectorFromGrip.
            float k = s * 85 / 200f;
            // With dynVectorFromGrip set, the vector takes the grip colour and dynVectorColor is
            // ignored.
            Color vc = DynBool("dynVectorFromGrip", false) ? grips.Color : DynColor("dynVectorColor", Color.FromArgb(46, 127, 90));
            // The tangent at the bottom vertex of an axis-aligned ellipse is horizontal, hence the
            // direction (1, 0).
            VectorGrip(g, at[3], new PointF(1, 0), gs, vc, fill, gpen, k);
            // Length of the vector's highlight box. For s = 2 and gs = 4: k = 0.85, max(28.9, 8 +
            // 10 + 6) = 28.9, plus 5 gives 33.9.
            float vlen = Math.Max(34 * k, 2 * gs + 2 * Math.Max(3, gs + 1) + 6) + Math.Max(3, gs + 1);
            // Matches at[]: top is Hot, right is Hover, left and bottom use the normal colour, as
            // the sel checks below expect.
            Color[] col = { grips.Color, grips.Hot, grips.Hover, grips.Color };
            for (int i = 0; i < at.Length; i++) GripSquare(g, at[i].X, at[i].Y, gs, col[i], fill, gpen);
            GripSquare(g, f1.X, f1.Y, gs, grips.Color, fill, gpen);
            GripSquare(g, f2.X, f2.Y, gs, grips.Color, fill, gpen);
            // Čísla gripů s obrysem (jako písmena částí křivky): nad gripy na hlavní ose, vlevo od
            // gripů na vedlejší.
            RectangleF num = RectangleF.Empty;
            using (Font font = new Font("Segoe UI", (float)DynNumber("dynNumberSize", 12), FontStyle.Bold, GraphicsUnit.Pixel))
                for (int i = 0; i < at.Length; i++)
                {
                    SizeF sz = g.MeasureString((i + 1).ToString(), font);
                    // Even indices lie on the major axis, so their labels are centred above the
                    // grip; odd ones sit to the left of the grip, centred vertically.
                    PointF p = i % 2 == 0 ? new PointF(at[i].X - sz.Width / 2, at[i].Y - gs - sz.Height)
                        : new PointF(at[i].X - gs - sz.Width - 2, at[i].Y - sz.Height / 2);
                    Letter(g, (i + 1).ToString(), p);
                    // For dynNumber* settings only the label of grip 1 is highlighted.
                    if (i == 0) num = new RectangleF(p, sz);
                }
            RectangleF Grip(PointF p) => new RectangleF(p.X - gs, p.Y - gs, 2 * gs, 2 * gs);
            // Exact names are tested before the prefix tests, and anything unmatched falls through
            // to the box around all grips.
            if (sel == "dynGripOver") return Grip(at[2]);
            if (sel == "dynGripHot") return Grip(at[1]);
            if (sel.StartsWith("dynNumber")) return num;
            if (sel.StartsWith("dynPair")) return new RectangleF(f1.X - gs, f1.Y - gs, f2.X - f1.X + 2 * gs, 2 * gs);
            if (sel.StartsWith("dynVector")) return new RectangleF(at[3].X, at[3].Y - 2 * gs, vlen, 4 * gs);
            // Barva, velikost, výplň, pero a přepínač z CAD: všechny gripy.
            return new RectangleF(c.X - a - gs, c.Y - b - gs, 2 * a + 2 * gs, 2 * b + 2 * gs);
        }

        // Tažení gripu: původní elipsa, její duch posunutý ke kurzoru (průhlednost
        // dynGhostOpacity v %) a gumová čára (dynRubber) od původního místa ke kurzoru.
        private RectangleF SceneDrag(Graphics g, float s, string sel)
        {
            var grips = CurrentGrips();
            int gs = grips.Size;
            int fill = (int)DynNumber("dynGripFill", 25);
            float gpen = (float)DynNumber("dynGripPen", 1.6);
            float rx = 22 * s, ry = 14 * s;
            PointF from = new PointF(30 * s, 54 * s), to = new PointF(54 * s, 32 * s);
            using (Pen p = new Pen(Color.FromArgb(200, 200, 200), 1.5f))
                g.DrawEllipse(p, from.X - rx, from.Y - ry, 2 * rx, 2 * ry);
            // The percentage is clamped to 0..100 and turned into an alpha value; the default 40
            // gives 255·40/100 = 102.
            int alpha = (int)Math.Round(255 * Math.Max(0, Math.Min(100, DynNumber("dynGhostOpacity", 40))) / 100);
            using (Pen p = new Pen(Color.FromArgb(alpha, 200, 200, 200), 1.5f))
                g.DrawEllipse(p, to.X - rx, to.Y - ry, 2 * rx, 2 * ry);
            using (Pen p = new Pen(DynColor("dynRubber", Color.FromArgb(255, 214, 90)), 1.2f) { DashStyle = DashStyle.Dash })
                g.DrawLine(p, from, to);
            GripSquare(g, from.X, from.Y, gs, grips.Color, fill, gpen);
            GripSquare(g, to.X, to.Y, gs, grips.Hot, fill, gpen);
            // The cursor tip is offset past the grip's corner so it does not cover the grip.
            DrawCursor(g, to.X + gs + 2, to.Y + gs + 2);
            if (sel == "dynRubber")
                return new RectangleF(from.X, to.Y, to.X - from.X, from.Y - to.Y);
            return new RectangleF(to.X - rx, to.Y - ry, 2 * rx, 2 * ry);
        }

        // Kontextová nabídka u kurzoru: pozadí s průhledností dynPopupOpacity (%) nad křivkou,
        // rámeček, položky, položka pod kurzorem podbarvená dynPopupHot.
        private RectangleF ScenePopup(Graphics g, float s, string sel)
        {
            using (Pen p = new Pen(Color.FromArgb(200, 200, 200), 1.5f))
                g.DrawBezier(p, 4 * s, 70 * s, 30 * s, 10 * s, 55 * s, 80 * s, 82 * s, 20 * s);
            StNumberFormat fmt = StNumberFormat.FromVariables();
            // The sample items follow the current number format, so the popup changes with the
            // format settings.
            string[] items = { fmt.Format(1250, 0), fmt.Format(750, 0), fmt.Format(135, 1) };
            // 90 % becomes 0.9; the background alpha below is then (int)(255·0.9 + 0.5) = 230 for
            // an opaque dynPopupBack.
            float opacity = (float)Math.Max(0, Math.Min(100, DynNumber("dynPopupOpacity", 90))) / 100;
            Color back = DynColor("dynPopupBack", Color.FromArgb(45, 45, 48));
            RectangleF box, hot, text;
            using (Font f = new Font("Segoe UI", Math.Max(6, (float)DynNumber("dynPopupTextSize", 12)), FontStyle.Regular, GraphicsUnit.Pixel))
            {
                // Each item row is the font height plus 4 px; w becomes the widest item text.
                float w = 0, h = f.GetHeight(g) + 4;
                foreach (string it in items) w = Math.Max(w, g.MeasureString(it, f).Width);
                // Nabídka vpravo dole od místa (20, 22), ale celá v náhledu, pokud se vejde.
                box = new RectangleF(0, 0, w + 26, items.Length * h + 4);
                // The box prefers x = 20s but moves left to stay 3 px inside the 85s-wide preview,
                // and never below 2. With s = 2 and width 80: min(40, 170 − 83) = 40.
                box.X = Math.Max(2, Math.Min(20 * s, 85 * s - box.Width - 3));
                box.Y = Math.Max(2, Math.Min(22 * s, 85 * s - box.Height - 3));
                // The highlighted row is the second item (offset by one row height h).
                hot = new RectangleF(box.X + 2, box.Y + 2 + h, box.Width - 4, h);
                using (SolidBrush b = new SolidBrush(Color.FromArgb((int)(back.A * opacity + 0.5f), back))) g.FillRectangle(b, box);
                using (SolidBrush b = new SolidBrush(DynColor("dynPopupHot", Color.FromArgb(0, 122, 204)))) g.FillRectangle(b, hot);
                using (Pen p = new Pen(DynColor("dynPopupBorder", Color.Gray), 1)) g.DrawRectangle(p, box.X, box.Y, box.Width, box.Height);
                using (SolidBrush b = new SolidBrush(DynColor("dynPopupText", Color.White)))
                    for (int i = 0; i < items.Length; i++)
                        g.DrawString(items[i], f, b, box.X + 6, box.Y + 4 + i * h);
                // The text rectangle covers only the first item, used when dynPopupText or
                // dynPopupTextSize is selected.
                text = new RectangleF(box.X + 6, box.Y + 4, g.MeasureString(items[0], f).Width, h - 4);
            }
            DrawCursor(g, hot.Right - 12, hot.Y + hot.Height / 2);
            if (sel == "dynPopupHot") return hot;
            if (sel == "dynPopupText" || sel == "dynPopupTextSize") return text;
            return box;
        }

        // Tlačítka u kurzoru (ostatní dyn*): rámeček hodnoty (dynExValueBack) a tlačítka
        // potvrdit / zrušit / zpět, prostřední pod kurzorem (dynButtonHot).
        private RectangleF SceneButtons(Graphics g, float s, string sel)
        {
            // Start angle 180 with a sweep of 180 draws the upper half of the ellipse, so the grip
            // at (42.5s, 40s) lies on its top point.
            using (Pen p = new Pen(Color.FromArgb(200, 200, 200), 1.5f))
                g.DrawArc(p, 10 * s, 40 * s, 65 * s, 60 * s, 180, 180);
            PointF grip = new PointF(42.5f * s, 40 * s);
            var grips = CurrentGrips();
            GripSquare(g, grip.X, grip.Y, grips.Size, grips.Hot, (int)DynNumber("dynGripFill", 25), (float)DynNumber("dynGripPen", 1.6));
            string val = StNumberFormat.FromVariables().Format(32.5, 2);
            ValueBox(g, val, new PointF(grip.X, 25 * s), Color.Gray);
            SizeF vs;
            // The value rectangle is measured with an 11-pixel font and padded by 2 px on each
            // side.
            using (Font f = new Font("Segoe UI", 11, FontStyle.Regular, GraphicsUnit.Pixel)) vs = g.MeasureString(val, f);
            RectangleF value = new RectangleF(grip.X - vs.Width / 2 - 2, 25 * s - vs.Height / 2, vs.Width + 4, vs.Height);
            // The button size is at least 8 px. x0 centres the three buttons on the grip: total
            // width 3·bs + 2·gap, so the middle button spans grip.X ± bs/2.
            float bs = Math.Max(8, (float)DynNumber("dynButtonSize", 18)), gap = 4;
            float x0 = grip.X - 1.5f * bs - gap, y0 = 50 * s;
            Color back = DynColor("dynButtonBack", Color.FromArgb(60, 60, 64));
            Color hotBack = DynColor("dynButtonHot", Color.FromArgb(0, 122, 204));
            RectangleF[] btn = new RectangleF[3];
            using (Pen border = new Pen(DynColor("dynButtonBorder", Color.Gray), 1))
            using (Pen glyph = new Pen(DynColor("dynButtonText", Color.White), Math.Max(1.2f, bs / 10)))
                for (int i = 0; i < 3; i++)
                {
                    RectangleF r = btn[i] = new RectangleF(x0 + i * (bs + gap), y0, bs, bs);
                    using (SolidBrush b = new SolidBrush(i == 1 ? hotBack : back)) g.FillRectangle(b, r);
                    g.DrawRectangle(border, r.X, r.Y, r.Width, r.Height);
                    float u = bs / 4, cx = r.X + bs / 2, cy = r.Y + bs / 2;
                    // Glyphs by index: a check mark for confirm, a cross for cancel, and an open
                    // 300° arc for back.
                    if (i == 0) g.DrawLines(glyph, new[] { new PointF(cx - u, cy), new PointF(cx - u / 3, cy + u * 0.8f), new PointF(cx + u, cy - u) });
                    else if (i == 1) { g.DrawLine(glyph, cx - u, cy - u, cx + u, cy + u); g.DrawLine(glyph, cx - u, cy + u, cx + u, cy - u); }
                    else g.DrawArc(glyph, cx - u, cy - u, 2 * u, 2 * u, -60, 300);
                }
            DrawCursor(g, btn[1].X + bs * 0.6f, btn[1].Y + bs * 0.6f);
            if (sel == "dynExValueBack") return value;
            if (sel == "dynButtonHot") return btn[1];
            // Any other setting highlights the whole row of three buttons.
            return new RectangleF(btn[0].X, y0, btn[2].Right - btn[0].X, bs);
        }

        // Šipka kurzoru myši s hrotem v (x, y).
        private static void DrawCursor(Graphics g, float x, float y)
        {
            // A 16-px-tall arrow with its tip exactly at (x, y).
            PointF[] arrow = { new PointF(x, y), new PointF(x, y + 16), new PointF(x + 4, y + 12),
                new PointF(x + 7, y + 18), new PointF(x + 9, y + 17), new PointF(x + 6, y + 11), new PointF(x + 11, y + 11) };
            g.FillPolygon(Brushes.White, arrow);
            g.DrawPolygon(Pens.Black, arrow);
        }

        // Grip: čtverec o poloviční straně size kolem bodu, výplň jako % alfy barvy, obrys perem.
        private static void GripSquare(Graphics g, float x, float y, int size, Color c, int fill, float pen)
        {
            // size is a half side; values below 1 still draw a 2×2 square.
            float h = Math.Max(1, size);
            // fill is a percentage of the colour's own alpha. Integer arithmetic, so 255·25/100 =
            // 63.
            using (SolidBrush b = new SolidBrush(Color.FromArgb(Math.Max(0, Math.Min(255, c.A * fill / 100)), c)))
                g.FillRectangle(b, x - h, y - h, 2 * h, 2 * h);
            using (Pen p = new Pen(c, pen)) g.DrawRectangle(p, x - h, y - h, 2 * h, 2 * h);
        }

        // Modelový rámec náhledu kuželoseček: 200 jednotek na šířku, y dolů (jako obrazovka),
        // svisle na střed rect.
        private static PointF ModelToPreview(Rectangle rect, float mx, float my)
        {
            // 200 model units span the rect width. With width 400, k = 2, and model (100, 100)
            // maps to the rect's horizontal and vertical centre.
            float k = rect.Width / 200f;
            return new PointF(rect.X + mx * k, rect.Y + rect.Height / 2f + (my - 100) * k);
        }

        // Ukázková křivka klíčových bodů (jednotky modelu, /3.8 do rámce): kubický B-spline
        // převedený na Bézierovy úseky, spojitý se spojitou tečnou i křivostí. Ukazuje hřbet
        // a údolí s maximy křivosti, minimum křivosti vlevo, inflexi mezi nimi a dvě tečny 20°.
        private static readonly PointF[,] s_kpCtrl =
        {
            { new PointF(35, 604), new PointF(36, 552), new PointF(48, 468), new PointF(72, 382) },
            { new PointF(72, 382), new PointF(96, 296), new PointF(132, 208), new PointF(177, 161) },
            { new PointF(177, 161), new PointF(222, 114), new PointF(276, 108), new PointF(311, 125) },
            { new PointF(311, 125), new PointF(346, 142), new PointF(362, 182), new PointF(376, 240) },
            { new PointF(376, 240), new PointF(390, 298), new PointF(402, 374), new PointF(418, 449) },
            { new PointF(418, 449), new PointF(434, 524), new PointF(454, 598), new PointF(509, 620) },
            { new PointF(509, 620), new PointF(564, 642), new PointF(654, 612), new PointF(708, 529) },
        };

        // Body křivosti: kořeny d(dκ/ds)/dt — kde se křivost po délce mění nejrychleji.
        private static double KpdKdsDt(int s, double t)
        {
            const double h = 1e-3;
            // Central difference of KpdKds with step 1e-3; its roots are where dκ/ds is extreme.
            return (KpdKds(s, t + h) - KpdKds(s, t - h)) / (2 * h);
        }

        // Extrémy křivosti: dκ/ds (derivace křivosti podle délky oblouku).
        private static double KpdKds(int s, double t)
        {
            const double h = 1e-4;
            KpEval(s, t, out _, out _, out double dx, out double dy, out _, out _);
            double len = Math.Sqrt(dx * dx + dy * dy);
            // dκ/dt from a central difference, divided by the parametric speed |(dx, dy)| to give
            // dκ/ds. It returns 0 where the speed is nearly zero, to avoid dividing by it.
            return len > 1e-12 ? (KpK(s, t + h) - KpK(s, t - h)) / (2 * h) / len : 0;
        }

        // Tečna rovnoběžná se směrem 20°: d' × (cos 20°, −sin 20°).
        private static double KpTangent20(int s, double t)
        {
            KpEval(s, t, out _, out _, out double dx, out double dy, out _, out _);
            double ang = 20 * Math.PI / 180;
            // The cross product of the derivative with (cos 20°, −sin 20°) is zero where the
            // tangent is parallel to that direction, which rises 20° in y-down coordinates.
            return dx * -Math.Sin(ang) - dy * Math.Cos(ang);
        }

        // Plocha (vždy kladná, bez ohledu na orientaci) a těžiště uzavřeného polygonu (shoelace).
        // SceneMeasure odečítá druhý lalok sám: (lA·lx − rA·rx) / (lA − rA).
        private static void Moments(List<PointF> poly, out double area, out double cx, out double cy)
        {
            double a = 0, sx = 0, sy = 0;
            for (int i = 0; i < poly.Count; i++)
            {
                // The modulo closes the polygon by pairing the last vertex with the first.
                PointF p = poly[i], q = poly[(i + 1) % poly.Count];
                double c = (double)p.X * q.Y - (double)q.X * p.Y;
                a += c;
                sx += (p.X + q.X) * c;
                sy += (p.Y + q.Y) * c;
            }
            // a is twice the signed area. The centroid below divides by 3a, so its sign cancels
            // for either orientation. Unit square (0,0),(1,0),(1,1),(0,1): a = 2, area 1, sx = 3,
            // cx = 3/6 = 0.5.
            area = Math.Abs(a / 2);
            if (Math.Abs(a) < 1e-12)
            {
                // Degenerovaný polygon: těžiště = průměr vrcholů.
                cx = cy = 0;
                foreach (PointF p in poly) { cx += p.X; cy += p.Y; }
                // Max(1, …) keeps an empty list from dividing by zero; it then yields (0, 0).
                cx /= Math.Max(1, poly.Count);
                cy /= Math.Max(1, poly.Count);
                return;
            }
            cx = sx / (3 * a);
            cy = sy / (3 * a);
        }
    }
}
