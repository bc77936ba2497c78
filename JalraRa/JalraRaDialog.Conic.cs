using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Windows.Forms;
using Microsoft.Win32;

namespace JalraRa
{
    public partial class JalraRaDialog : Form
    {
        private void PaintConic(Graphics g, Rectangle rect, StVariable v)
        {
            PointF P(float mx, float my) => ModelToPreview(rect, mx, my);
            // The frame is 200 model units wide.
            float k = rect.Width / 200f;                                          // px per model unit
            // When the entry has no value, its default is used, and false when neither is a bool.
            bool flag = v.Value as bool? ?? v.Default as bool? ?? false;          // show extras

            // An empty back color falls back to black.
            using (var back = new SolidBrush(CadBackModel.IsEmpty ? Color.Black : CadBackModel))
                g.FillRectangle(back, rect);
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;

            using var pen = new Pen(Color.White, 1.5f);
            switch (v.Name)
            {
                case "konExAxes": // major/minor axes
                    Ellipse(g, pen, P);
                    if (flag)
                    {
                        DashLine(g, DynColor("konColMajor", Color.Red), DashStyle.DashDot, P(15, 100), P(185, 100));
                        DashLine(g, DynColor("konColMinor", Color.Green), DashStyle.DashDot, P(100, 45), P(100, 155));
                    }
                    break;

                case "konExCenter": // C
                    Ellipse(g, pen, P);
                    if (flag) Dot(g, DynColor("konColValue", Color.Violet), P(100, 100));
                    break;

                case "konExFoci": // F1 F2
                    Ellipse(g, pen, P);
                    if (flag)
                    {
                        Dot(g, DynColor("konColValue", Color.Violet), P(44, 100));
                        Dot(g, DynColor("konColValue", Color.Violet), P(156, 100));
                    }
                    break;

                case "konExAsymptotes": // asymptotes (dashed) + branches
                    if (flag)
                    {
                        var c = DynColor("konColMajor", Color.Red);
                        DashLine(g, c, DashStyle.Dash, P(0, 180), P(200, 20));
                        DashLine(g, c, DashStyle.Dash, P(0, 20), P(200, 180));
                    }
                    Hyperbola(g, pen, P);
                    break;

                case "konExValues": // axis values
                    Ellipse(g, pen, P);
                    if (flag) SceneValues(g, P);
                    break;

                case "konPolyPartTexts": // part letters
                    PolyCurve(g, pen, P);
                    // The letters follow the current konLocalLetters setting while a different
                    // entry is being edited.
                    if (flag) PartLetters(g, P, DynBool("konLocalLetters", false));
                    break;

                case "konLocalLetters": // local part letters
                    PolyCurve(g, pen, P);
                    PartLetters(g, P, flag);
                    break;

                case "konPolyTanSel": // selected tangent
                    SceneTangents(g, pen, P, flag, k);
                    break;

                case "konMinRatioBA": // allowed b/a range snap
                    {
                        double r = DynNumber(v.Name, 0.01);
                        var c = P(100, 100);
                        // The minor semi-axis is held at 0.5 px or more, so a very small ratio
                        // still shows a flat ellipse.
                        float ax = 80f * k, ay = Math.Max(0.5f, (float)(ax * r));
                        g.DrawEllipse(pen, c.X - ax, c.Y - ay, 2 * ax, 2 * ay);
                        CenterText(g, "b/a = " + ShortNumber(r), P(100, 60), Color.White);
                    }
                    break;

                case "konParallelTol": // parallel angle tolerance
                    {
                        g.DrawLine(pen, P(185, 100), P(15, 55));
                        g.DrawLine(pen, P(185, 100), P(15, 145));
                        var c = P(185, 100);
                        float rr = 52f * k;
                        using (var tol = new Pen(DynColor("konColValue", Color.Violet), 1.5f))
                            g.DrawArc(tol, c.X - rr, c.Y - rr, 2 * rr, 2 * rr, 165.2f, 29.6f);
                        CenterText(g, "α", P(120, 100), Color.White);
                        CenterText(g, ShortNumber(DynNumber(v.Name, 0.001)) + "°", P(100, 172), Color.White);
                    }
                    break;

                case "konAttachOutside": // outside attached conic reference
                    SceneAttach(g, pen, P, flag);
                    break;

                case "konAttachCol": // overlap / centroid color choice
                    // The color entry shows the attach scene without the outside reference.
                    SceneAttach(g, pen, P, false);
                    break;

                // point info tab: the κ d' d'' arrows alone on the curve.
                case "konInfoKDec":
                case "konInfoColCircle":
                case "konInfoColNormal":
                case "konInfoMarkMm":
                case "konInfoMarkPx":
                case "konInfoHeadMm":
                case "konInfoHeadPx":
                case "konInfoColAxis":
                case "konInfoColMark":
                case "konInfoVecMm":
                case "konInfoVecPx":
                case "konInfoColTangent":
                    ScenePointInfo(g, P, v.Name);
                    break;

                // plot tab: point entity dimensions
                case "konExValDec":
                case "konExTextMm":
                case "konExDotMm":
                    SceneExEntity(g, pen, P, false);
                    break;
                case "konExTextPx":
                    SceneExEntity(g, pen, P, true);
                    break;

                // measure tab: region split into two lobes, their fill and the area centroid mark.
                // For konMsColCentroid the mark is drawn heavier.
                case "konMsColCentroid":
                case "konMsColMinus":
                case "konMsColPlus":
                case "konMsFillPct":
                    SceneMeasure(g, pen, P, v.Name);
                    break;

                // fit tab, orthogonality constraint
                case "konOrthoRatio":
                case "konOrtho":
                    // konOrthoRatio always shows the extras, and konOrtho shows them only when its
                    // own value is set.
                    SceneOrtho(g, pen, P, k, v.Name == "konOrthoRatio" || flag);
                    break;

                // fit tab, given-radius constraint
                case "konGivenR":
                    SceneGivenR(g, pen, P, k);
                    break;

                // key points of the curve
                case "konKeyDotMm":
                case "konKeyDotPx":
                case "konKeyColInflex":
                case "konKeyColExtreme":
                case "konKeyColTangent":
                case "konKeyColGiven":
                case "konKeyColExtremeMin":
                case "konKeyColCurvature":
                    SceneKeyPoints(g, P, v.Name);
                    break;
            }
        }

        // =============================================================== POINT INFO

        // Preview of the point-info settings: a curve segment with its osculating circle, the tangent
        // vector d' and either the normal vector d'' or the mark line at the point, plus the curvature
        // text for konInfoKDec. The entry being edited is drawn with a heavier pen.
        // No state is touched.
        static void ScenePointInfo(Graphics g, Func<float, float, PointF> P, string name)
        {
            // scene coordinates: 1.5 scene units per model unit, shifted down by 880/24
            PointF Q(float mdx, float mdy) => P(mdx / 1.5f, mdy / 1.5f + 880f / 24f);
            // the edited entry is drawn heavier
            float HW(string cid, float w) => cid == name ? w + 1.2f : w;
            // The width of one model unit divided by 1.5 gives the draw units per scene unit used
            // to scale radii.
            float k = (P(1, 0).X - P(0, 0).X) / 1.5f; // draw units per scene unit

            var colCurve = Color.FromArgb(232, 211, 111);
            using (var curve = new Pen(colCurve, 1.8f))
                g.DrawBezier(curve,
                    Q(30, 180), Lerp(Q(30, 180), Q(150, -55), 2f / 3f), Lerp(Q(270, 180), Q(150, -55), 2f / 3f),
                    Q(270, 180));

            // semi-transparent defaults; users set their own colors
            Color colCircle = DynColor("konInfoColCircle", Color.FromArgb(140, 90, 170, 230));
            Color colTangent = DynColor("konInfoColTangent", Color.FromArgb(140, 235, 175, 70));
            Color colNormal = DynColor("konInfoColNormal", Color.FromArgb(140, 120, 205, 120));
            Color colAxis = DynColor("konInfoColAxis", Color.FromArgb(140, 205, 120, 205));
            PointF point = Q(150, 62), center = Q(150, 117); // curve point, circle center
            // The circle center lies 55 scene units below the curve point. With this radius the
            // circle passes through the point and touches the curve there.
            float radius = 55f * k; // circle radius 55
            using (var pen = new Pen(colCircle, HW("konInfoColCircle", 1.5f)))
                g.DrawEllipse(pen, center.X - radius, center.Y - radius, 2 * radius, 2 * radius);

            bool mark = name == "konInfoColMark" || name == "konInfoMarkMm" || name == "konInfoMarkPx"; // mark line instead of normal
            float aw = HW("konInfoColAxis", 1.3f);
            if (!mark) // radius line and center cross
            {
                // GDI+ dash lengths are multiples of the pen width. Dividing by aw keeps the
                // pattern at 9, 3, 1.5 and 3 px however heavy the pen is.
                using (var axis = new Pen(colAxis, aw) { DashPattern = new Single[] { 9f / aw, 3f / aw, 1.5f / aw, 3f / aw } })
                    g.DrawLine(axis, point, center);
                using (var axis = new Pen(colAxis, aw))
                { // plus
                    g.DrawLine(axis, center.X - 6, center.Y, center.X + 6, center.Y);
                    g.DrawLine(axis, center.X, center.Y - 6, center.X, center.Y + 6);
                }
            }

            // vector length and head size, in mm (x 3.8) or px
            bool vecMm = name == "konInfoVecMm" || name == "konInfoHeadMm";
            // The mm sizes are converted at 3.8 px per mm, so the default 15 mm gives 57 px.
            // Either unit pair is chosen only when one of its own entries is being edited.
            float vlen = vecMm ? (float)DynNumber("konInfoVecMm", 15) * 3.8f : (float)DynNumber("konInfoVecPx", 90);
            float head = vecMm ? (float)DynNumber("konInfoHeadMm", 2.4) * 3.8f : (float)DynNumber("konInfoHeadPx", 15);
            // The arrows go right and up from the point. They are capped at the smaller of the
            // distances to the frame's top and right edges, less 3 px.
            vlen = Math.Min(vlen, Math.Min(point.Y - P(0, 0).Y, P(200, 0).X - point.X) - 3f); // keep the arrows inside the frame

            Arrow(g, colTangent, HW("konInfoColTangent", 1.4f), point, new PointF(point.X + vlen, point.Y), head); // d'
            if (!mark) // d''
                Arrow(g, colNormal, HW("konInfoColNormal", 1.4f), point, new PointF(point.X, point.Y - vlen), head);
            else // mark line centered on the point
            {
                // Only the konInfoMarkMm preview uses mm, at 3.8 px per mm, so the default 4 mm
                // gives 15.2 px. The line is centered on the point.
                float hmark = name == "konInfoMarkMm" ? (float)DynNumber("konInfoMarkMm", 4) * 3.8f : (float)DynNumber("konInfoMarkPx", 24);
                using (var mk = new Pen(DynColor("konInfoColMark", Color.FromArgb(140, 160, 160, 160)), HW("konInfoColMark", 1.4f)))
                    g.DrawLine(mk, point.X, point.Y - hmark / 2f, point.X, point.Y + hmark / 2f);
            }
            using (var dot = new Pen(colCurve, 1.2f)) // the point
                g.DrawEllipse(dot, point.X - 2.5f, point.Y - 2.5f, 5, 5);

            if (name == "konInfoKDec") // curvature text, shrunk to fit the text cell
            {
                // The number of decimals is clamped to 0..12 before formatting.
                int dec = Math.Max(0, Math.Min(12, (int)DynNumber(name, 6)));
                string t = "κ = " + StNumberFormat.FromVariables().Format(0.0123456789, dec);
                float cellW = Q(290, 0).X - Q(10, 0).X; // text cell width
                using (var pick = new Font("Segoe UI", 11, FontStyle.Bold, GraphicsUnit.Pixel))
                {
                    // The font is scaled so the text fits the cell, clamped to 6..11 px. For
                    // example, a 400 px wide string in a 300 px cell gets 11 · 300 / 400 = 8.25
                    // px.
                    float emSize = Math.Max(6f, Math.Min(11f, 11f * cellW / g.MeasureString(t, pick).Width));
                    using (var font = new Font("Segoe UI", emSize, FontStyle.Bold, GraphicsUnit.Pixel))
                    using (var brush = new SolidBrush(Color.White))
                    {
                        SizeF sz = g.MeasureString(t, font);
                        PointF c = Q(150, -12);
                        g.DrawString(t, font, brush, c.X - sz.Width / 2f, c.Y - sz.Height / 2f);
                    }
                }
            }
        }

        // ================================================================== PLOT

        // Plot preview: a quarter ellipse with its a and b dimensions, a dot at the center and a ring at
        // the focus. Text height and dot size come from the mm settings, or from px for konExTextPx.
        static void SceneExEntity(Graphics g, Pen curve, Func<float, float, PointF> P, bool modelPx)
        {
            const float k = 3.8f; // px per mm
            float TextMm = Math.Max(0.01f, (float)DynNumber("konExTextMm", 2.5)); // text height in mm
            // In px mode, s is chosen so that TextMm · s equals the px text height. For example,
            // 12 px / 2.5 mm = 4.8, so the 1.2 mm dot becomes 5.76 px. The 0.01 floor on TextMm
            // keeps this division finite.
            float s = modelPx ? (float)DynNumber("konExTextPx", 12) / TextMm : k;
            float TextPx = TextMm * s;
            float DotPx = (float)DynNumber("konExDotMm", 1.2) * s;
            // The number of decimals is clamped to 0..8.
            int dec = Math.Max(0, Math.Min(8, (int)DynNumber("konExValDec", 2)));
            Color red = DynColor("konColMajor", Color.Red), green = DynColor("konColMinor", Color.Green);
            var violet = DynColor("konColValue", Color.Violet);
            var fmt = StNumberFormat.FromVariables();
            PointF origin = P(26, 168); // ellipse center
            float a = P(194, 0).X - origin.X; // shown as a = 1250
            float b = origin.Y - P(0, 68).Y; // shown as b = 750
            // The arc sweeps 270° to 360°, the quarter above and to the right of the center in
            // screen coordinates.
            g.DrawArc(curve, origin.X - a, origin.Y - b, 2 * a, 2 * b, 270, 90);
            using (var font = new Font("Segoe UI", Math.Max(4f, TextPx), FontStyle.Regular, GraphicsUnit.Pixel))
            {
                DimOnAxis(g, font, TextPx, red, red, origin, new PointF(1, 0), a, P(4, 168), P(198, 168), "a = " + fmt.Format(1250, dec));
                DimOnAxis(g, font, TextPx, green, green, origin, new PointF(0, -1), b, P(26, 196), P(26, 4), "b = " + fmt.Format(750, dec));
            }
            // The ellipse spans 168 by 100 model units, so c = √(168² − 100²) ≈ 135 units, which
            // puts the focus inside the quarter arc.
            float c = (float)Math.Sqrt(a * a - b * b); // focus at (c, 0)
            using (var fill = new SolidBrush(violet))
                g.FillEllipse(fill, origin.X - DotPx / 2, origin.Y - DotPx / 2, DotPx, DotPx);
            using (var pen = new Pen(violet, 1.2f))
                g.DrawEllipse(pen, origin.X + c - DotPx / 2, origin.Y - DotPx / 2, DotPx, DotPx);
        }

        // ========================================================== KEY POINTS

        // Cubic Bezier segment s of s_kpCtrl at t: point, first and second derivative.
        static void KpEval(int s, double t, out double px, out double py, out double dx, out double dy, out double ddx, out double ddy)
        {
            PointF p0 = s_kpCtrl[s, 0], p1 = s_kpCtrl[s, 1], p2 = s_kpCtrl[s, 2], p3 = s_kpCtrl[s, 3];
            double q = 1 - t;
            px = q * q * q * p0.X + 3 * q * q * t * p1.X + 3 * q * t * t * p2.X + t * t * t * p3.X;
            py = q * q * q * p0.Y + 3 * q * q * t * p1.Y + 3 * q * t * t * p2.Y + t * t * t * p3.Y;
            // These are the first and second derivatives of the cubic Bernstein form. At t = 0 the
            // first derivative is 3(p1 − p0).
            dx = 3 * (q * q * (p1.X - p0.X) + 2 * q * t * (p2.X - p1.X) + t * t * (p3.X - p2.X));
            dy = 3 * (q * q * (p1.Y - p0.Y) + 2 * q * t * (p2.Y - p1.Y) + t * t * (p3.Y - p2.Y));
            ddx = 6 * (q * (p2.X - 2 * p1.X + p0.X) + t * (p3.X - 2 * p2.X + p1.X));
            ddy = 6 * (q * (p2.Y - 2 * p1.Y + p0.Y) + t * (p3.Y - 2 * p2.Y + p1.Y));
        }

        // Signed curvature of segment s at t (0 where the derivative vanishes).
        static double KpK(int s, double t)
        {
            KpEval(s, t, out _, out _, out double dx, out double dy, out double ddx, out double ddy);
            double len = Math.Sqrt(dx * dx + dy * dy);
            // κ = (x'y'' − y'x'') / |d'|³. The sign follows the turning direction. A near-zero
            // speed returns 0 instead of dividing by zero.
            return len > 1e-12 ? (dx * ddy - dy * ddx) / (len * len * len) : 0;
        }

        // Roots of f on [0, 1]: sign changes over 2000 steps, each refined by 40 bisections.
        static List<double> KpRoots(Func<double, double> f)
        {
            var roots = new List<double>();
            double t0 = 0, f0 = f(0);
            for (int i = 1; i <= 2000; i++)
            {
                double t1 = i / 2000.0, f1 = f(t1);
                // f0 == 0 catches a root that falls exactly on a grid point. That point is taken
                // as the left end of the next interval, so it is reported once. A root exactly at
                // t = 1 is never a left end and is not reported.
                if (f0 == 0 || f0 * f1 < 0)
                {
                    double lo = t0, hi = t1, flo = f0;
                    // Forty halvings of a 1/2000 step leave an interval of about 4.5e-16, which is
                    // at the limit of double precision.
                    for (int n = 0; n < 40; n++)
                    {
                        double mid = 0.5 * (lo + hi), fm = f(mid);
                        // The interval keeps the half whose ends differ in sign. When fm is 0, hi
                        // moves onto it, so the bracket still holds the root.
                        if (flo * fm <= 0) hi = mid;
                        else { lo = mid; flo = fm; }
                    }
                    roots.Add(0.5 * (lo + hi));
                }
                t0 = t1;
                f0 = f1;
            }
            return roots;
        }

        // Key points preview: the demo curve with its inflection points, given-curvature points,
        // curvature points, curvature extremes (max / min) and points whose tangent is parallel
        // to a 20° direction, each in its own color.
        void SceneKeyPoints(Graphics g, Func<float, float, PointF> P, string name)
        {
            // control points are scaled by 3.8
            PointF Mdl(double mx, double my) => P((float)(mx / 3.8), (float)(my / 3.8));
            int nseg = s_kpCtrl.GetLength(0);
            using (var line = new Pen(Color.FromArgb(150, 150, 150), 1.6f)) // the curve
                for (int s = 0; s < nseg; s++)
                    g.DrawBezier(line,
                        Mdl(s_kpCtrl[s, 0].X, s_kpCtrl[s, 0].Y), Mdl(s_kpCtrl[s, 1].X, s_kpCtrl[s, 1].Y),
                        Mdl(s_kpCtrl[s, 2].X, s_kpCtrl[s, 2].Y), Mdl(s_kpCtrl[s, 3].X, s_kpCtrl[s, 3].Y));

            // Only the konKeyDotMm preview uses the mm size. It is converted at 3.8 px per mm, so
            // 1 mm gives 3.8 px.
            float dot = name == "konKeyDotMm" ? (float)DynNumber("konKeyDotMm", 1) * 3.8f : (float)DynNumber("konKeyDotPx", 7); // key dot diameter
            double kMax = 0;
            for (int s = 0; s < nseg; s++)
                for (int i = 0; i <= 400; i++)
                    kMax = Math.Max(kMax, Math.Abs(KpK(s, i / 400.0)));

            PointF KpPt(int seg, double t)
            {
                KpEval(seg, t, out double px, out double py, out _, out _, out _, out _);
                return Mdl(px, py);
            }
            void Dot(PointF p, string var, Color def)
            {
                using (var br = new SolidBrush(DynColor(var, def)))
                    g.FillEllipse(br, p.X - dot / 2, p.Y - dot / 2, dot, dot);
            }

            var colInflex = Color.FromArgb(255, 93, 202, 165);
            var colGiven = Color.FromArgb(255, 55, 138, 221);
            var colExtreme = Color.FromArgb(255, 226, 75, 74);
            var colTangent = Color.FromArgb(255, 239, 159, 39);
            var colCurvature = Color.FromArgb(255, 170, 210, 60);
            var colExtremeMin = Color.FromArgb(255, 216, 70, 200);

            for (int s = 0; s < nseg; s++)
            {
                // inflection points
                foreach (double t in KpRoots(u => KpK(s, u)))
                    Dot(KpPt(s, t), "konKeyColInflex", colInflex);

                // given-curvature points
                foreach (var t in KpRoots(u => KpK(s, u) - 0.0002))
                    Dot(KpPt(s, t), "konKeyColGiven", colGiven);

                // curvature points
                foreach (var t in KpRoots(u => KpdKdsDt(s, u)))
                    Dot(KpPt(s, t), "konKeyColCurvature", colCurvature);

                // curvature extremes, max or min by the neighbouring value
                foreach (double t in KpRoots(u => KpdKds(s, u)))
                    if (t > 0.01 && t < 0.99 && Math.Abs(KpK(s, t)) > 1e-9)
                        Dot(KpPt(s, t), Math.Abs(KpK(s, t)) > Math.Abs(KpK(s, t - 0.005)) ? "konKeyColExtreme" : "konKeyColExtremeMin",
                            Math.Abs(KpK(s, t)) > Math.Abs(KpK(s, t - 0.005)) ? colExtreme : colExtremeMin);

                // tangents parallel to the 20° direction
                double ang = 20 * Math.PI / 180;
                double vx = Math.Cos(ang), vy = -Math.Sin(ang);
                using (var pen = new Pen(DynColor("konKeyColTangent", colTangent), 1f) { DashPattern = new Single[] { 3, 2 } })
                    foreach (double t in KpRoots(u => KpTangent20(s, u)))
                    {
                        KpEval(s, t, out double x, out double y, out _, out _, out _, out _);
                        g.DrawLine(pen, Mdl(x - vx * 16, y - vy * 16), Mdl(x + vx * 16, y + vy * 16));
                        Dot(Mdl(x, y), "konKeyColTangent", colTangent);
                    }
            }
            // KpRoots never reports t = 1, and a sign change at a joint can occur with no root
            // inside either segment. The joints are therefore checked separately.
            for (int s = 0; s + 1 < nseg; s++) // curvature changing sign between segments is an inflection too
                if (KpK(s, 1) * KpK(s + 1, 0) < 0)
                    Dot(Mdl(s_kpCtrl[s, 3].X, s_kpCtrl[s, 3].Y), "konKeyColInflex", colInflex);
        }

        // ====================================================== SECTORS & MEASURE

        // Dimension along an axis: dash-dot axis line from 'from' to 'to', the value line from c over
        // len with an arrow head when there is room, both broken around the text, which is centered
        // at len / 2 and rotated along the axis.
        static void DimOnAxis(Graphics g, Font f, float h, Color axis, Color value,
            PointF c, PointF u, float len, PointF from, PointF to, string text)
        {
            PointF At(float cw) => new PointF(c.X + u.X * cw, c.Y + u.Y * cw);
            SizeF sz = g.MeasureString(text, f);
            // The measured width includes padding on both sides. Trimming 0.3 em brings the gap
            // closer to the visible glyphs.
            float textLen = sz.Width - f.Size * 0.3f;
            float half = len / 2, gap = textLen / 2 + 2f;
            float w = h, hw = 0.35f * h;
            // An arrow head is drawn only when the run after the text gap leaves room for its
            // length w plus 2 px. Otherwise the value line runs to len without a head.
            bool whole = len - (half + gap) >= w + 2f;
            // Projecting from and to onto u turns them into distances along the axis from c, so
            // callers can pass points that lie slightly off the axis.
            float start = (from.X - c.X) * u.X + (from.Y - c.Y) * u.Y;
            float end = (to.X - c.X) * u.X + (to.Y - c.Y) * u.Y;
            using (var axisPen = new Pen(axis, 1.2f) { DashPattern = new Single[] { 8, 3, 1.5f, 3 } })
            {   // axis line, broken around the text
                g.DrawLine(axisPen, At(start), At(half - gap));
                g.DrawLine(axisPen, At(half + gap), At(end));
            }
            using (var dimPen = new Pen(value, 1.3f))
            {
                g.DrawLine(dimPen, c, At(half - gap));
                g.DrawLine(dimPen, At(half + gap), At(whole ? len - w : len));
            }
            if (whole)
            {
                PointF tip = At(len), baseC = At(len - w);
                // (−u.Y, u.X) is perpendicular to the axis. The base corners sit hw to either side
                // of it, which makes the head about 0.7·h wide.
                var head = new[] { tip, new PointF(baseC.X - u.Y * hw, baseC.Y + u.X * hw), new PointF(baseC.X + u.Y * hw, baseC.Y - u.X * hw) };
                using (var br = new SolidBrush(value)) g.FillPolygon(br, head);
            }
            PointF mid = At(half);
            // The translate and rotate apply only to the label. Restore returns the caller's
            // transform.
            var gs = g.Save();
            g.TranslateTransform(mid.X, mid.Y);
            g.RotateTransform((float)(Math.Atan2(u.Y, u.X) * 180 / Math.PI));
            using (var br = new SolidBrush(value)) g.DrawString(text, f, br, -sz.Width / 2, -sz.Height / 2);
            g.Restore(gs);
        }

        // Measure preview: a cubic curve split at its first crossing of the base line into two closed
        // lobes (plus / minus fill), the boundary, the dashed base line and the area centroid mark.
        // The edited color gets an outline, or a heavier centroid mark.
        static void SceneMeasure(Graphics g, Pen curve, Func<float, float, PointF> P, string name)
        {
            PointF P0 = new PointF(20, 120), P1 = new PointF(50, -25), P2 = new PointF(150, 200), P3 = new PointF(180, 120);
            var poly = new List<PointF>();
            for (int i = 0; i <= 240; i++) { float u = i / 240f, q = 1 - u; poly.Add(new PointF(q * q * q * P0.X + 3 * q * q * u * P1.X + 3 * q * u * u * P2.X + u * u * u * P3.X, q * q * q * P0.Y + 3 * q * q * u * P1.Y + 3 * q * u * u * P2.Y + u * u * u * P3.Y)); }
            // first crossing of the base line y = 120 splits the curve into two lobes
            int i0 = 1; while (i0 < 240 && !(poly[i0].Y < 120 && poly[i0 + 1].Y >= 120)) i0++;
            // By the loop condition, poly[i0].Y < 120 ≤ poly[i0 + 1].Y, so the denominator is
            // positive and w0 lies in [0, 1).
            float w0 = (120 - poly[i0].Y) / (poly[i0 + 1].Y - poly[i0].Y);
            PointF X = Lerp(poly[i0], poly[i0 + 1], w0);
            // The left lobe is the samples 0..i0 plus the crossing X. FillPolygon and Moments
            // close it back to the start point.
            var left = new List<PointF>(poly.GetRange(0, i0 + 1)) { X };     // first lobe, closed
            var right = new List<PointF> { X };                               // second lobe, closed
            // A count of 240 − i0 takes indices i0 + 1 through 240, the last sample. The right
            // lobe therefore runs from X to the curve's end point.
            right.AddRange(poly.GetRange(i0 + 1, 240 - i0));
            Moments(left, out double lA, out double lx, out double ly);
            Moments(right, out double rA, out double rx, out double ry);
            // The two lobes lie on opposite sides of the base line, so the right lobe enters with
            // negative weight. The centroid is the area-weighted difference (lA·lx − rA·rx) / (lA
            // − rA), which holds only while the two areas differ.
            PointF C = new PointF((float)((lA * lx - rA * rx) / (lA - rA)),      // area centroid
                                  (float)((lA * ly - rA * ry) / (lA - rA)));

            // Only the konMsFillPct preview applies the percentage. It is clamped to 0..100 and
            // scales each lobe color's alpha. The other entries draw the colors at their own
            // alpha.
            float fill = name == "konMsFillPct" ? Math.Max(0f, Math.Min(100f, (float)DynNumber("konMsFillPct", 40))) / 100f : 1f;
            PointF[] Map(List<PointF> lp)
            {
                var pts = new PointF[lp.Count];
                for (int i = 0; i < lp.Count; i++) pts[i] = P(lp[i].X, lp[i].Y);
                return pts;
            }
            void Lobe(List<PointF> poly, string var, Color def)
            {
                Color c = DynColor(var, def);
                var pts = Map(poly);
                // For example, an alpha of 100 at 40 % gives 40, rounded to the nearest integer.
                // At 0 % the fill is skipped.
                int fa = (int)(c.A * fill + 0.5f);
                if (fa > 0)
                    using (var br = new SolidBrush(Color.FromArgb(fa, c))) g.FillPolygon(br, pts);   // fill
                // The outline uses the chosen color at full opacity, so an edited color stays
                // visible even when its fill is faint.
                if (var == name) using (var pen = new Pen(Color.FromArgb(255, c), 1.5f)) g.DrawPolygon(pen, pts);
            }
            Lobe(left, "konMsColPlus", Color.FromArgb(60, 29, 158, 117));    // teal tint = plus
            Lobe(right, "konMsColMinus", Color.FromArgb(100, 239, 159, 39));  // amber tint = minus
            g.DrawLines(curve, Map(poly));                                    // the boundary line
            using (var pen = new Pen(curve.Color, 1f) { DashPattern = new Single[] { 4, 3 } })
                g.DrawLine(pen, P(P0.X, P0.Y), P(P3.X, P3.Y));                // dashed base line
            var cMark = DynColor("konMsColCentroid", Color.FromArgb(220, 83, 74, 183));
            PointF p0 = P(C.X, C.Y);
            float rr = 6f;
            using (var pen = new Pen(cMark, name == "konMsColCentroid" ? 2.6f : 1.4f))
            {
                g.DrawEllipse(pen, p0.X - rr, p0.Y - rr, 2 * rr, 2 * rr);                      // the centroid mark
                g.DrawLine(pen, p0.X - rr - 3, p0.Y, p0.X + rr + 3, p0.Y);
                g.DrawLine(pen, p0.X, p0.Y - rr - 3, p0.X, p0.Y + rr + 3);
            }
        }
    }
}
