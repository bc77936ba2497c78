// SKELETON — replaced by the previews helper.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace JalraRa
{
    public partial class JalraRaDialog
    {
        private RectangleF SceneGrips(Graphics g, float s, string name) => RectangleF.Empty;
        private RectangleF SceneDrag(Graphics g, float s, string name) => RectangleF.Empty;
        private RectangleF ScenePopup(Graphics g, float s, string name) => RectangleF.Empty;
        private RectangleF SceneButtons(Graphics g, float s, string name) => RectangleF.Empty;
        private static void GripSquare(Graphics g, float x, float y, int size, Color c, int fill, float pen) { }
        private static PointF Ei(Rectangle rect, float mx, float my) => PointF.Empty;
        private static readonly PointF[,] s_kpCtrl = new PointF[1, 4];
        private static double KpdK(int s, double t) => 0;
        private static double KpdK2(int s, double t) => 0;
        private static double KpdK3(int s, double t) => 0;
        private static void Moments(List<PointF> poly, out double area, out double cx, out double cy) { area = cx = cy = 0; }
    }
}
