/*
 * Draws the small preview scenes for conic settings: an ellipse or circle with its axes, a
 * given-radius figure, an attachment handle, sample ellipse, hyperbola and compound curves, axis
 * value boxes and tangent vectors. Each scene gets a Graphics, a function P that maps scene
 * coordinates to drawing positions and, where needed, a scale k. Sizes, colors and switches come
 * from named variables through DynNumber, DynColor and DynBool, with the literal at each call used
 * as the fallback. Rotated drawing is wrapped in g.Save and g.Restore so the transform does not
 * carry over into later drawing.
 */
namespace JalraRa
{
    using System;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Windows.Forms;

    public partial class JalraRaDialog
    {
        /// <summary>
        /// Draws a figure whose larger radius is 70*k, rotated by konOrthoAngle, with a dash-dot
        /// axis line and colored lines for both radii; the ratio label appears only when ortho is
        /// true.
        /// </summary>
        private static void SceneOrtho(Graphics g, Pen curve, Func<float, float, PointF> P, float k, bool ortho)
        {
            // When ortho is false the ratio is fixed at 1, so both radii are 70*k and a circle is
            // drawn; otherwise konOrthoRatio is clamped to 0.01..100.
            double ratio = ortho ? Math.Max(0.01, Math.Min(100, DynNumber("konOrthoRatio", 0.5))) : 1;
            float angle = (float)DynNumber("konOrthoAngle", 0);
            float major = 70 * k, minor = (float)(major * ratio);
            // Ratios above 1 would make the vertical radius exceed 70*k, so the roles swap: with
            // k=1 and ratio 2, minor becomes 70 and major becomes 35, where ratio 0.5 gives major
            // 70 and minor 35.
            if (ratio > 1)
            {
                minor = major;
                major = (float)(minor / ratio);
            }
            // The 0.5 floor stops a degenerate ellipse at extreme ratios: with k=0.5 and ratio
            // 0.01, minor would be 0.35 and becomes 0.5.
            major = Math.Max(0.5f, major);
            minor = Math.Max(0.5f, minor);
            PointF c = P(100, 92);
            GraphicsState state = g.Save();
            g.TranslateTransform(c.X, c.Y);
            // GDI+ rotates clockwise for positive angles on a y-down surface, so the angle is
            // negated to turn the figure counterclockwise on screen.
            g.RotateTransform(-angle);
            Color majorColor = DynColor("konColMajor", Color.Red);
            Color minorColor = DynColor("konColMinor", Color.Green);
            // The axis line spans ±88*k, so it reaches past the largest radius of 70*k on both
            // sides.
            DashLine(g, majorColor, DashStyle.DashDot, new PointF(-88 * k, 0), new PointF(88 * k, 0));
            g.DrawEllipse(curve, -major, -minor, 2 * major, 2 * minor);
            using (Pen p = new Pen(majorColor, 2)) g.DrawLine(p, 0, 0, major, 0);
            using (Pen p = new Pen(minorColor, 2)) g.DrawLine(p, 0, 0, 0, -minor);
            // Restoring here keeps the label below upright and unshifted.
            g.Restore(state);
            if (ortho) CenterText(g, "b/a = " + ShortNumber(ratio), P(100, 182), Color.White);
        }

        /// <summary>
        /// Uses the same radius sizing as SceneOrtho but reads konOrtho itself, applies the angle
        /// only in ortho mode and draws one radius line plus a center dot in konColValue.
        /// </summary>
        private static void SceneGivenR(Graphics g, Pen curve, Func<float, float, PointF> P, float k)
        {
            bool ortho = DynBool("konOrtho", false);
            double ratio = ortho ? Math.Max(0.01, Math.Min(100, DynNumber("konOrthoRatio", 0.5))) : 1;
            float angle = ortho ? (float)DynNumber("konOrthoAngle", 0) : 0;
            float major = 70 * k, minor = (float)(major * ratio);
            if (ratio > 1)
            {
                minor = major;
                major = (float)(minor / ratio);
            }

            major = Math.Max(0.5f, major);
            minor = Math.Max(0.5f, minor);
            PointF c = P(100, 92);
            Color valueColor = DynColor("konColValue", Color.Violet);
            GraphicsState state = g.Save();
            g.TranslateTransform(c.X, c.Y);
            g.RotateTransform(-angle);
            g.DrawEllipse(curve, -major, -minor, 2 * major, 2 * minor);
            using (Pen p = new Pen(valueColor, 2)) g.DrawLine(p, 0, 0, major, 0);
            using (SolidBrush b = new SolidBrush(valueColor)) g.FillEllipse(b, -2.5f, -2.5f, 5, 5);
            g.Restore(state);
            // In ortho mode the konGivenR value is labeled as a; otherwise it is labeled as R.
            CenterText(g, (ortho ? "a = " : "R = ") + ShortNumber(DynNumber("konGivenR", 10)), P(100, 182), Color.White);
        }

        // Linia + grot strzałki w kolorze.
        private static void Arrow(Graphics g, Color c, float width, PointF a, PointF b, float h = 9)
        {
            // The direction is normalized so that the head length h and half-width w are in
            // drawing units whatever the segment length; a zero-length segment has no direction
            // and draws nothing.
            float dx = b.X - a.X, dy = b.Y - a.Y, len = (float)Math.Sqrt(dx * dx + dy * dy);
            if (len < 1e-6f) return;
            dx /= len;
            dy /= len;
            // Na krótkim dystansie grot nie jest dłuższy niż cała linia.
            h = Math.Min(h, len);
            // The head is 0.78*h wide. For a=(0,0), b=(20,0), h=9 the shaft stops at (11,0) and
            // the head is the triangle (20,0), (11,3.51), (11,-3.51).
            float w = h * 0.39f;
            // The shaft ends at the head's base so a wide pen does not stick out past the sharp
            // tip.
            using (Pen p = new Pen(c, width)) g.DrawLine(p, a.X, a.Y, b.X - dx * h, b.Y - dy * h);
            PointF[] tip = { b,
                new PointF(b.X - dx * h - dy * w, b.Y - dy * h + dx * w),
                new PointF(b.X - dx * h + dy * w, b.Y - dy * h - dx * w) };
            using (SolidBrush br = new SolidBrush(c)) g.FillPolygon(br, tip);
        }

        // Scena dowiązania: linia, łuk oraz uchwyty (kwadrat i trójkąt).
        private void SceneAttach(Graphics g, Pen curve, Func<float, float, PointF> P, bool outside)
        {
            // c is both the arc's lower end height and the spot where the triangle handle sits,
            // and v holds the square handle.
            PointF c = P(160, 170), v = P(35, 45);
            // When outside is true the solid line stops at x 100 and a faint dashed extension
            // continues to 192, so the attachment point at 160 lies on the extension, not on the
            // drawn line.
            PointF ext = outside ? P(100, 170) : c;
            using (Pen p = new Pen(Color.FromArgb(170, 170, 170), 1.5f))
                g.DrawLine(p, P(10, 170), ext);
            if (outside)
                DashLine(g, Color.FromArgb(120, 170, 170, 170), DashStyle.Dash, ext, P(192, 170));
            PointF mid = P(160, 45);
            // The arc belongs to a circle centered at mid whose bottom lies at c's height; GDI+
            // angles run clockwise from +x, so 90..180 is the quarter from that bottom point to
            // the circle's leftmost point.
            float r = c.Y - mid.Y;
            g.DrawArc(curve, mid.X - r, mid.Y - r, 2 * r, 2 * r, 90, 90);
            var grips = CurrentGrips();
            int gs = grips.Size;
            Color gc = grips.Color;
            int fill = (int)DynNumber("dynGripFill", 25);
            float pen = (float)DynNumber("dynGripPen", 1.6);
            GripSquare(g, v.X, v.Y, gs, gc, fill, pen);
            GripTriangle(g, c, gs, DynColor("konAttachCol", Color.FromArgb(192, 96, 240)), fill, pen);
        }

        // Grip dowiązania (konAttach): trójkąt.
        private static void GripTriangle(Graphics g, PointF at, int size, Color c, int fill, float pen)
        {
            // The size has a floor of 3, giving h of at least 4.5. The points lie at distance h
            // from at, with 0.866 approximating cos 30°, so the triangle is equilateral, points up
            // and is centered on at.
            float h = Math.Max(3, size) * 1.5f;
            PointF[] tri = { new PointF(at.X, at.Y - h),
                new PointF(at.X + h * 0.866f, at.Y + h * 0.5f),
                new PointF(at.X - h * 0.866f, at.Y + h * 0.5f) };
            // Fill alpha is the color's alpha scaled by fill percent and clamped to 0..255: alpha
            // 255 and fill 25 give 63 through integer division.
            using (SolidBrush b = new SolidBrush(Color.FromArgb(Math.Max(0, Math.Min(255, c.A * fill / 100)), c))) g.FillPolygon(b, tri);
            using (Pen p = new Pen(c, pen)) g.DrawPolygon(p, tri);
        }

        // Elipsa: wyśrodkowana, szersza niż wysoka.
        private static void Ellipse(Graphics g, Pen p, Func<float, float, PointF> P)
        {
            // The bounding box spans 30..170 by 58..142, so the center is (100,100) and the
            // semi-axes are 70 and 42, the same values that SceneValues prints.
            PointF a = P(30, 58), b = P(170, 142);
            g.DrawEllipse(p, a.X, a.Y, b.X - a.X, b.Y - a.Y);
        }

        // Hiperbola: jedna gałąź pełna, druga przygaszona.
        private static void Hyperbola(Graphics g, Pen p, Func<float, float, PointF> P)
        {
            // Seventeen samples of t from -1.7 to 1.7 in steps of 0.2125 trace x=25·cosh t,
            // y=20·sinh t. The vertex is at scene (125,100), and at t=±1.7 the branch reaches
            // about x 170.7 with y offset ±52.9.
            PointF[] left = new PointF[17], right = new PointF[17];
            for (int i = 0; i <= 16; i++)
            {
                double t = -1.7 + 3.4 * i / 16;
                float X = (float)(25 * Math.Cosh(t)), Y = (float)(20 * Math.Sinh(t));
                left[i] = P(100 + X, 100 - Y);
                right[i] = P(100 - X, 100 - Y);
            }
            // The array named left holds the branch at scene x ≥ 125 and is drawn at full
            // strength; the mirrored branch at x ≤ 75 is drawn with alpha 90 in the same color and
            // width.
            g.DrawLines(p, left);
            using (Pen pale = new Pen(Color.FromArgb(90, p.Color), p.Width)) g.DrawLines(pale, right);
        }

        // Krzywa złożona: odcinek + łuk + krzywa Béziera.
        private static void PolyCurve(Graphics g, Pen p, Func<float, float, PointF> P)
        {
            // The segment ends at (60,90), the left end of the half circle's diameter, and the
            // Bézier starts at (120,90), the right end. A start of 180 with a sweep of 180 draws
            // the upper half.
            g.DrawLine(p, P(15, 145), P(60, 90));
            PointF o = P(90, 90), k = P(120, 120);
            float r = k.X - o.X;
            g.DrawArc(p, o.X - r, o.Y - r, 2 * r, 2 * r, 180, 180);
            g.DrawBezier(p, P(120, 90), P(120, 126.7f), P(141.7f, 146.7f), P(185, 150));
        }

        // Litery typów części krzywej: linia, okrąg, parabola.
        private static void PartLetters(Graphics g, Func<float, float, PointF> P, bool local)
        {
            // local chooses the StLng.Get lookup; otherwise StLng.GetEn is used. The three
            // positions sit beside the segment, the arc and the Bézier that PolyCurve draws.
            string T(string key) => local ? StLng.Get(key) : StLng.GetEn(key);
            Letter(g, T("con_lbl_type_letter_line"), P(26, 104));
            Letter(g, T("con_lbl_type_letter_circle"), P(84, 44));
            Letter(g, T("con_lbl_type_letter_parabola"), P(142, 118));
        }

        // Litera z obwódką.
        private static void Letter(Graphics g, string text, PointF at)
        {
            // The text becomes a path so it can be stroked and filled. The 3-wide round-joined
            // halo goes first and the fill second, so the fill covers the halo's inner half and
            // leaves an outline around each letter.
            using (Font f = new Font("Segoe UI", (float)DynNumber("dynNumberSize", 12), FontStyle.Bold, GraphicsUnit.Pixel))
            using (GraphicsPath path = new GraphicsPath())
            {
                path.AddString(text, f.FontFamily, (int)f.Style, f.Size, at, StringFormat.GenericDefault);
                using (Pen halo = new Pen(DynColor("dynNumberHalo", Color.Black), 3)
                    { LineJoin = LineJoin.Round })
                    g.DrawPath(halo, path);
                using (SolidBrush b = new SolidBrush(DynColor("dynNumber", Color.Orange)))
                    g.FillPath(b, path);
            }
        }

        // Wartości osi elipsy w ramkach w kolorach osi.
        private static void SceneValues(Graphics g, Func<float, float, PointF> P)
        {
            // The dashed lines run from the ellipse center out to the right and up, over the 70
            // and 42 semi-axes of the Ellipse scene. Each value is formatted to two decimals and
            // boxed in its axis color.
            Color cMajor = DynColor("konColMajor", Color.Red);
            Color cMinor = DynColor("konColMinor", Color.Green);
            DashLine(g, cMajor, DashStyle.Dash, P(100, 100), P(170, 100));
            DashLine(g, cMinor, DashStyle.Dash, P(100, 100), P(100, 58));
            StNumberFormat fmt = StNumberFormat.FromVariables();
            ValueBox(g, fmt.Format(70, 2), P(135, 113), cMajor);
            ValueBox(g, fmt.Format(42, 2), P(124, 79), cMinor);
        }

        // Tło dynExValueBack, ramka w kolorze linii danej osi.
        private static void ValueBox(Graphics g, string text, PointF center, Color edge)
        {
            using (Font f = new Font("Segoe UI", 11, FontStyle.Regular, GraphicsUnit.Pixel))
            {
                SizeF size = g.MeasureString(text, f);
                // The box is 2 units wider than the text on each side, and the text is drawn 2 in
                // from the box's left edge.
                RectangleF r = new RectangleF(center.X - size.Width / 2 - 2,
                    center.Y - size.Height / 2, size.Width + 4, size.Height);
                using (SolidBrush b = new SolidBrush(DynColor("dynExValueBack", Color.DimGray))) g.FillRectangle(b, r);
                using (Pen pen = new Pen(edge, 1)) g.DrawRectangle(pen, r.X, r.Y, r.Width, r.Height);
                using (SolidBrush t = new SolidBrush(Color.White)) g.DrawString(text, f, t, r.X + 2, r.Y);
            }
        }

        // Pięć punktów na krzywej z wektorami stycznych.
        private void SceneTangents(Graphics g, Pen curve, Func<float, float, PointF> P, bool onlySelected, float k)
        {
            // Tangent directions come straight from the curve's control points, so the drawn
            // vectors match the curve exactly.
            PointF[] at = { P(14, 130), P(56, 100), P(98, 100), P(140, 100), P(186, 70) };
            // Punkty kontrolne odcinków — ich kierunek = styczna.
            PointF[] tan = { P(34, 70), P(78, 130), P(118, 70), P(162, 130) };
            // Each cubic places its inner controls 2/3 of the way toward one shared point tan[i],
            // which is the exact cubic form of a quadratic Bézier with control tan[i]. The tangent
            // at at[i] therefore points toward tan[i], and the tangent at at[i+1] points away from
            // it.
            for (int i = 0; i < 4; i++)
                g.DrawBezier(curve, at[i], Lerp(at[i], tan[i], 2f / 3f), Lerp(at[i + 1], tan[i], 2f / 3f), at[i + 1]);
            var grips = CurrentGrips();
            int gs = grips.Size;
            Color gc = grips.Color, hot = grips.Hot;
            int fill = (int)DynNumber("dynGripFill", 25);
            float pen = (float)DynNumber("dynGripPen", 1.6);
            Color vc = DynBool("dynVectorFromGrip", false) ? gc : DynColor("dynVectorColor", Color.FromArgb(46, 127, 90));
            for (int i = 0; i < at.Length; i++)
            {
                // With onlySelected, only indices 1..3 keep vectors and the two end points are
                // skipped.
                if (onlySelected && Math.Abs(i - 2) > 1) continue;
                // Interior points use the outgoing direction, and the incoming one is the same
                // because the points lie midway between neighboring controls: at[1]=(56,100) gives
                // (22,30) from tan[0]=(34,70) and also toward tan[1]=(78,130). The last point uses
                // the end tangent at[4]-tan[3].
                PointF dir = i < 4 ? Sub(tan[i], at[i]) : Sub(at[4], tan[3]);
                VectorGrip(g, at[i], dir, gs, vc, fill, pen, k);
            }
            // Squares are drawn after the vectors so they sit on top, and the middle point uses
            // the hot color.
            for (int i = 0; i < at.Length; i++)
                GripSquare(g, at[i].X, at[i].Y, gs, i == 2 ? hot : gc, fill, pen);
        }

        // Wektor od gripa zakończony kółkiem.
        private static void VectorGrip(Graphics g, PointF at, PointF dir, int size, Color c, int fill, float pen, float k)
        {
            float norm = (float)Math.Sqrt(dir.X * dir.X + dir.Y * dir.Y);
            if (norm < 1e-6f) return;
            float dx = dir.X / norm, dy = dir.Y / norm;
            // The circle radius is at least 3. The vector length is at least 34*k and at least
            // long enough to clear the square and the circle: size 5 gives r 6 and a minimum of
            // 28.
            float r = Math.Max(3, size + 1);
            float full = Math.Max(34 * k, 2 * size + 2 * r + 6);
            PointF head = new PointF(at.X + dx * full, at.Y + dy * full);
            // Początek linii odsunięty poza kwadrat gripa.
            float gap = Math.Max(1, size) / Math.Max(Math.Abs(dx), Math.Abs(dy)) + 1;
            using (SolidBrush b = new SolidBrush(Color.FromArgb(Math.Max(0, Math.Min(255, c.A * fill / 100)), c)))
                g.FillEllipse(b, head.X - r, head.Y - r, 2 * r, 2 * r);
            using (Pen p = new Pen(c, pen))
            {
                // The line stops at the circle's edge, r before its center, so it does not cross
                // the ring.
                g.DrawLine(p, at.X + dx * gap, at.Y + dy * gap, head.X - dx * r, head.Y - dy * r);
                g.DrawEllipse(p, head.X - r, head.Y - r, 2 * r, 2 * r);
            }
        }

        /// <summary>
        /// t=0 gives a and t=1 gives b; values in between lie on the segment.
        /// </summary>
        private static PointF Lerp(PointF a, PointF b, float t)
            => new PointF(a.X + (b.X - a.X) * t, a.Y + (b.Y - a.Y) * t);

        private static PointF Sub(PointF a, PointF b) => new PointF(a.X - b.X, a.Y - b.Y);

        private static void DashLine(Graphics g, Color c, DashStyle style, PointF a, PointF b)
        {
            using (Pen p = new Pen(c, 1.5f) { DashStyle = style }) g.DrawLine(p, a, b);
        }

        private static void Dot(Graphics g, Color c, PointF at)
        {
            using (SolidBrush b = new SolidBrush(c)) g.FillEllipse(b, at.X - 3.5f, at.Y - 3.5f, 7, 7);
        }

        private static void CenterText(Graphics g, string text, PointF center, Color c)
        {
            using (Font f = new Font("Segoe UI", 11, FontStyle.Regular, GraphicsUnit.Pixel))
            using (SolidBrush b = new SolidBrush(c))
            {
                SizeF size = g.MeasureString(text, f);
                g.DrawString(text, f, b, center.X - size.Width / 2, center.Y - size.Height / 2);
            }
        }

        // Liczba bez końcowych zer (6, 4.5 — nie 6.000000, 4.500000).
        private static string ShortNumber(double x)
        {
            // The number is formatted to 6 decimals and then trimmed: "4.500000" becomes "4.5",
            // and "6.000000" becomes "6." and then "6".
            string text = StNumberFormat.FromVariables().Format(x, 6);
            // Any character other than digits, separators, minus or spaces means the trailing
            // characters are not plain decimal zeros, so the text is returned unchanged.
            foreach (char ch in text)
                if (!char.IsDigit(ch) && ch != ',' && ch != '.' && ch != '-' && ch != ' ' && ch != '\u00A0')
                    return text;
            // Without a separator every zero is an integer digit, so "100" must not be trimmed.
            if (text.IndexOf(',') < 0 && text.IndexOf('.') < 0) return text;
            return text.TrimEnd('0').TrimEnd(',', '.');
        }
    }
}
