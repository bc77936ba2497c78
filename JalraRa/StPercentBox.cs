/*
 * Shows a percentage from 0 to 100 as outlined text over a checker pattern, covered by a colour
 * whose alpha falls as the value rises, and lets the user change it with two small arrow buttons
 * or the mouse wheel. The allowed values come from stepOrList, either an int step or a list of
 * ints. Every change goes through the ActValue setter, which snaps the value, derives actAlpha and
 * the overlay colour, repaints and raises ValueChanged. The state flags and mousePosition drive
 * painting, while timer1 with eventHandlerTime repeats a held arrow until StopRepeat ends it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows.Forms;
using System.Linq;
using System.ComponentModel;

namespace JalraRa;

internal class StPercentBox : UserControl
{
    /// <summary>
    /// Bit flags combined in state; the mouse and focus overrides set or clear one bit each, so
    /// both can be on at once.
    /// </summary>
    const int FlagMouseOver = 1;
    const int FlagFocused = 2;
    int state;
    private static readonly Brush brushDeactive = new SolidBrush(StTheme.Key);
    private static readonly Brush brushActive = new SolidBrush(StTheme.Hover);
    private static readonly Pen penDeactive = new(StTheme.Label, 1f);
    private static readonly Pen penActive = new(StTheme.Value, 1f);
    /// <summary>
    /// actValue is 0..100, snapped to the step or list; actAlpha is derived from it as round((100 -
    /// actValue) * 2.55).
    /// </summary>
    private int actValue;
    private int maxValue = 95;
    private byte actAlpha = 255;
    /// <summary>
    /// Holds either a boxed int step (kept in 1..50 by StepOrList) or a sorted, distinct
    /// List&lt;int&gt;; the rest of the code branches on which of the two it is.
    /// </summary>
    private object stepOrList = 5;
    /// <summary>
    /// Placeholders only; OnSizeChanged moves both arrows to the right edge, the up arrow above the
    /// down arrow.
    /// </summary>
    private Rectangle rectArrowUp = new(1, 0, 13, 10);
    private Rectangle rectArrowDown = new(0, 0, 13, 10);
    /// <summary>
    /// 'U' for over or pressing the up arrow, 'D' for the down arrow, 'N' for neither; it picks the
    /// highlighted arrow and the direction of timer ticks.
    /// </summary>
    private char mousePosition = 'N';
    private Color backOverColor = StTheme.Box;
    private readonly SolidBrush brushOver = new SolidBrush(StTheme.Box);
    private bool readOnly;
    private Color m_checkerBack = Color.Black;
    /// <summary>
    /// Auto-repeat timing in ms: the first delay, the interval during the first repeatSpeedUpAfter
    /// ms of holding, and the interval after that.
    /// </summary>
    const int repeatDelay = 300;
    const int repeatIntervalSlow = 100;
    const int repeatIntervalFast = 50;
    const int repeatSpeedUpAfter = 1000;
    /// <summary>
    /// Non-null only while an arrow press is repeating; StopRepeat uses it to unhook exactly the
    /// handler that OnMouseDown added.
    /// </summary>
    EventHandler eventHandlerTime;
    private IContainer components;
    private System.Windows.Forms.Timer timer1;

    [Browsable(true), Category("Action"), Description("Raised when the value changed")]
    public event EventHandler ValueChanged;

    public StPercentBox()
    {
        InitializeComponent();
    }
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // StopRepeat runs before components are disposed, so the timer is stopped and its
            // handler detached while timer1 is still usable.
            StopRepeat(); brushOver.Dispose(); components?.Dispose();
        }
        base.Dispose(disposing);
    }
    public virtual void OnValueChanged()
    {
        ValueChanged?.Invoke(this, EventArgs.Empty);
    }
    /// <summary>
    /// Moves to the next larger list entry, or one step up unless the value is already 100; the
    /// ActValue setter then snaps and clamps the result.
    /// </summary>
    private void AdditionValue()
    {
        if (stepOrList is List<int> list)
        {
            int ind = list.FindIndex(x => x > actValue);
            if (ind > -1) ActValue = list[ind];
        }
        else if (stepOrList is int step)
        {
            if (actValue != 100) ActValue = actValue + step;
        }
    }
    /// <summary>
    /// Mirrors AdditionValue: moves to the next smaller list entry, or one step down unless the
    /// value is already 0.
    /// </summary>
    private void SubtractionValue()
    {
        if (stepOrList is List<int> list)
        {
            int ind = list.FindLastIndex(x => x < actValue);
            if (ind > -1) ActValue = list[ind];
        }
        else if (stepOrList is int step)
        {
            if (actValue != 0) ActValue = actValue - step;
        }
    }
    /// <summary>
    /// Rounds value to the nearest multiple of the step, capped at 100. Example with step 5: 37
    /// gives izq 35, der 40, med 37, so 35; 38 gives 40. With step 30 and 95: izq 90, der capped to
    /// 100, med 95, so 90.
    /// </summary>
    private void SetValueByStep(int value)
    {
        if (stepOrList is int step)
        {
            // With step 1 every value is a multiple, so it is taken as it is.
            if (step == 1) { actValue = value; return; }
            int izq = (value / step) * step;
            if (value == izq) actValue = value;
            int der = izq + step;
            if (der > 100) der = 100;
            if (value == der) actValue = der;
            int med = (izq + der) / 2;
            // The final pick decides the result in every case, including a value that is already a
            // multiple.
            actValue = value <= med ? izq : der;
        }
    }
    /// <summary>
    /// Safe to call repeatedly: the handler is removed only once and the field cleared.
    /// </summary>
    private void StopRepeat()
    {
        timer1.Stop();
        if (eventHandlerTime != null)
        {
            timer1.Tick -= eventHandlerTime;
            eventHandlerTime = null;
        }
    }
    protected override void OnMouseEnter(System.EventArgs e)
    {
        base.OnMouseEnter(e);
        state |= FlagMouseOver; Invalidate();
    }
    protected override void OnMouseLeave(System.EventArgs e)
    {
        base.OnMouseLeave(e);
        state &= ~FlagMouseOver; Invalidate();
    }
    protected override void OnEnter(System.EventArgs e)
    {
        base.OnEnter(e);
        state |= FlagFocused; Invalidate();
    }
    protected override void OnLeave(System.EventArgs e)
    {
        base.OnLeave(e);
        // Losing focus ends any repeat, as do capture loss and hiding below, so the timer never
        // keeps stepping without a held button.
        StopRepeat(); state &= ~FlagFocused; Invalidate();
    }
    protected override void OnMouseCaptureChanged(System.EventArgs e)
    {
        base.OnMouseCaptureChanged(e);
        StopRepeat();
    }
    protected override void OnVisibleChanged(System.EventArgs e)
    {
        base.OnVisibleChanged(e);
        if (!Visible) StopRepeat();
    }
    protected override void OnMouseMove(MouseEventArgs e)
    {
        base.OnMouseMove(e);
        // While repeating, dragging off the pressed arrow ends the repeat at once; mousePosition
        // keeps its letter, so the arrow stays marked until the next move or release.
        if (eventHandlerTime != null && ((mousePosition == 'U' && !rectArrowUp.Contains(e.Location)) || (mousePosition == 'D' && !rectArrowDown.Contains(e.Location))))
        {
            StopRepeat(); return;
        }
        char pos = 'N';
        if (rectArrowUp.Contains(e.Location)) pos = 'U';
        else if (rectArrowDown.Contains(e.Location)) pos = 'D';
        if (mousePosition != pos) { mousePosition = pos; Invalidate(); }
    }
    protected override void OnMouseDown(MouseEventArgs e)
    {
        base.OnMouseDown(e);
        // A read-only box ignores presses; only the left button steps.
        if (e.Button != MouseButtons.Left || readOnly) return;
        if (rectArrowUp.Contains(e.Location))
        {
            // Clearing ActiveControl moves focus away from any child control before the value
            // steps.
            ActiveControl = null; mousePosition = 'U'; AdditionValue();
        }
        else if (rectArrowDown.Contains(e.Location))
        {
            ActiveControl = null; mousePosition = 'D'; SubtractionValue();
        }
        else { mousePosition = 'N'; return; }
        // The first step happens right away; the timer then waits repeatDelay before the first
        // repeat. Tag records when the press began, for timer1_Tick.
        StopRepeat(); eventHandlerTime = timer1_Tick;
        timer1.Tick += eventHandlerTime;
        timer1.Tag = DateTime.Now;
        timer1.Interval = repeatDelay; timer1.Start();
    }
    protected override void OnMouseUp(MouseEventArgs e)
    {
        base.OnMouseUp(e);
        // Releases that did not start on an arrow are ignored.
        if (e.Button != MouseButtons.Left || mousePosition == 'N') return;
        mousePosition = 'N'; StopRepeat();
    }
    protected override void OnMouseWheel(MouseEventArgs e)
    {
        base.OnMouseWheel(e);
        // The wheel acts only while the pointer is over the box, not whenever it has focus, and
        // never on a read-only box.
        if (readOnly || (state & FlagMouseOver) != FlagMouseOver) return;
        ActiveControl = null;
        if (e.Delta > 0) AdditionValue(); else SubtractionValue();
    }
    protected override void OnSizeChanged(EventArgs e)
    {
        base.OnSizeChanged(e);
        // Keeps both arrows at the right edge. With width 70: up arrow X = 70 - 13 - 1 = 56, Y 1,
        // bottom 11; the down arrow starts at Y 12 and ends at 22, inside the fixed height of 23.
        rectArrowUp.X = Bounds.Width - rectArrowUp.Width - 1;
        rectArrowUp.Y = 1;
        rectArrowDown.X = rectArrowUp.X;
        rectArrowDown.Y = rectArrowUp.Bottom + 1;
    }
    /// <summary>
    /// Steps in the held direction, then picks the next interval from the time since the press:
    /// ticks come every 100 ms for the first second, then every 50 ms.
    /// </summary>
    private void timer1_Tick(object sender, EventArgs e)
    {
        if (mousePosition == 'U') AdditionValue(); else SubtractionValue();
        TimeSpan ts = DateTime.Now - (DateTime)timer1.Tag;
        timer1.Interval = ts.TotalMilliseconds < repeatSpeedUpAfter ? repeatIntervalSlow : repeatIntervalFast;
    }
    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public Color CheckerBack { get => m_checkerBack; set { m_checkerBack = value; Invalidate(); } }

    protected override void OnPaint(PaintEventArgs e)
    {
        base.OnPaint(e);
        Graphics g = e.Graphics;
        // Checker background first, then the overlay with the derived alpha: at 0 % the overlay is
        // opaque and at 100 % fully transparent.
        g.DrawImage(StColorHelpers.PatternFor(CheckerBack), new Point(0, 0)); //fondul
        brushOver.Color = backOverColor;
        g.FillRectangle(brushOver, 0, 0, Width - 1, Height - 1); //mascara
        // Arrows are drawn only while the pointer is over an editable box.
        if (!readOnly && (state & FlagMouseOver) == FlagMouseOver)
        {
            Point[] arUp ={new (rectArrowUp.X + 3, rectArrowUp.Y + 5), new (rectArrowUp.X + 6, rectArrowUp.Y + 2),
            new (rectArrowUp.X + 9, rectArrowUp.Y + 5), new (rectArrowUp.X + 9, rectArrowUp.Y + 6), new (rectArrowUp.X + 6, rectArrowUp.Y + 3),
            new (rectArrowUp.X + 3, rectArrowUp.Y + 6) };
            Point[] arDown ={new (rectArrowDown.X + 3, rectArrowDown.Bottom - 6), new (rectArrowDown.X + 6, rectArrowDown.Bottom - 3),
            new (rectArrowDown.X + 9, rectArrowDown.Bottom - 6), new (rectArrowDown.X + 9, rectArrowDown.Bottom - 7), new (rectArrowDown.X + 6, rectArrowDown.Bottom - 4),
            new (rectArrowDown.X + 3, rectArrowDown.Bottom - 7) };

            // An arrow is highlighted only when the pointer is on it and the value can still move
            // that way.
            if (mousePosition == 'U' && actValue < 100)
            {
                g.FillRectangle(brushActive, rectArrowUp);
                g.DrawLines(penActive, arUp);
            }
            else
            {
                g.FillRectangle(brushDeactive, rectArrowUp);
                g.DrawLines(penDeactive, arUp);
            }
            if (mousePosition == 'D' && actValue > 0)
            {
                g.FillRectangle(brushActive, rectArrowDown);
                g.DrawLines(penActive, arDown);
            }
            else
            {
                g.FillRectangle(brushDeactive, rectArrowDown);
                g.DrawLines(penDeactive, arDown);
            }
            // Separator lines in the system window colour split the two arrows from each other and
            // from the text area.
            Pen penSystemBack = SystemPens.Window;
            g.DrawLine(penSystemBack, rectArrowUp.X, rectArrowUp.Bottom, rectArrowUp.Right, rectArrowUp.Bottom);
            g.DrawLine(penSystemBack, rectArrowUp.X - 1, rectArrowUp.Y, rectArrowUp.X - 1, rectArrowDown.Bottom);
        }
        string percent = ActValue.ToString() + " %";
        g.TextRenderingHint = TextRenderingHint.SystemDefault;
        var size = g.MeasureString(percent, Font);
        var start = new PointF((Width - size.Width) * 0.5f, (Height - size.Height) * 0.5f);
        g.SmoothingMode = SmoothingMode.AntiAlias;
        using (GraphicsPath p1 = new())
        {
            // AddString takes the em size in pixels, so points are converted: a 9 pt font at 96
            // dpi gives 12 px.
            float textSize = Font.SizeInPoints * g.DpiY / 72f;
            p1.AddString(percent, Font.FontFamily, (int)Font.Style, textSize, start, StringFormat.GenericDefault);
            // A dark 3 px outline drawn under a white fill keeps the text readable over any
            // overlay colour.
            using(Pen pn1 = new(Color.FromArgb(220, 20, 20, 20), 3){ LineJoin = LineJoin.Round}) g.DrawPath(pn1, p1);
            g.FillPath(Brushes.White, p1);
        }
        g.SmoothingMode = SmoothingMode.None;
        // The focus pen is used only for a focused, editable box.
        Pen p = !readOnly && ((state & FlagFocused) == FlagFocused) ? StThemeForms.LabelPen : StThemeForms.FramePen;
        g.DrawRectangle(p, 0, 0, Width - 1, Height - 1);
    }
    private void InitializeComponent()
    {
        components = new Container();
        timer1 = new System.Windows.Forms.Timer(components);
        SuspendLayout();
        AutoScaleMode = AutoScaleMode.None;
        DoubleBuffered = true;
        Font = new Font("Segoe UI", 9F, FontStyle.Bold, GraphicsUnit.Point, 238);
        MaximumSize = new Size(0, 23);
        MinimumSize = new Size(0, 23);
        Name = "StPercentBox";
        Size = new Size(70, 23);
        ResumeLayout(false);
    }

    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public Color BackOverColor
    {
        get => backOverColor;
        set
        {
            backOverColor = value;
            ActAlpha = backOverColor.A;
            // An alpha that snaps to the current percent changes no value, so the snapped alpha
            // is put back here.
            backOverColor = Color.FromArgb(actAlpha, backOverColor);
            Invalidate();
        }
    }

    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public int ActValue
    {
        get => actValue;
        set
        {
            int oldvalue = actValue;
            // Any value above maxValue becomes 100, not maxValue.
            if (value > maxValue) actValue = 100;
            else
            {
                if (stepOrList is int)
                {
                    SetValueByStep(value);
                }
                else if (stepOrList is List<int> list)
                {
                    // The list is kept sorted by StepOrList, which BinarySearch needs. Example
                    // with list 10, 25, 50, 75 and value 40: not found, ~i is 2, izq 25, der 50,
                    // med 37, so 50; value 5 gives the first item, 10.
                    int i = list.BinarySearch(value);
                    if (i > -1) actValue = value;
                    else
                    {
                        i = ~i;
                        if (i == list.Count) //nu se gaseste niciun element mai mare decat valoarea
                            actValue = list.Last();
                        else if (i == 0) //nu exista niciun element mai mic decat valoare
                            actValue = list.First();
                        else
                        {
                            int der = list[i];
                            int izq = list[i - 1];
                            int med = (izq + der) / 2;
                            actValue = value <= med ? izq : der;
                        }
                    }
                }
                else
                {
                    throw new Exception("A range or a list of values must be set before the current value.");
                }
            }
            // An unchanged value returns here, so actAlpha and the colour are not recomputed and
            // no event fires.
            if (oldvalue == actValue) return;
            // Example: actValue 40 gives round(60 * 2.55) = 153.
            double db = Math.Round((100 - actValue) * 2.55);
            db = Math.Min(255, db);
            actAlpha = (byte)db;
            backOverColor = Color.FromArgb(actAlpha, backOverColor);
            Invalidate();
            // A read-only box still accepts values from code but raises no ValueChanged.
            if(!readOnly) OnValueChanged();
        }
    }

    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public byte ActAlpha
    {
        get => actAlpha;
        set
        {
            // Inverse of the alpha formula, so the value then snaps as usual: alpha 128 gives
            // round(100 - 50.2) = 50.
            ActValue = (int)Math.Round(100 - 100.0 * value / 255.0);
        }
    }

    public int MaxValue
    {
        get => maxValue;
        set
        {
            // Values under 51 are refused. A stored list drops every item at or above the new
            // maximum; a maximum that would leave fewer than two items is refused and the list kept.
            if (value < 51) throw new Exception("The maximum must be more than 50 %.");
            if (stepOrList is List<int> list) //list of values
            {
                // Filtering makes a new list, so on refusal the stored list and maxValue stay as
                // they were.
                list = list.Where(x => x < value).ToList();
                if (list.Count < 2) throw new Exception("Setting the maximum cleared the list of allowed values.");
                stepOrList = list;
            }
            maxValue = value;
            // Re-assigning the current value snaps it to the new limits.
            ActValue = actValue;
        }
    }

    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public object StepOrList
    {
        get => stepOrList;
        set
        {
            if (value == null) throw new Exception("Null cannot set the step or the list of values.");
            if (value is int)
            {
                int step = (int)value;
                // Steps below 1 become 1 and steps above 50 become 50; they are not refused.
                if (step < 1) step = 1; else if (step > 50) step = 50;
                stepOrList = step;
            }
            else if (value is List<int> list)
            {
                if (list.Count < 2) throw new Exception("The list of values must have at least 2 items.");
                // Sort works in place on the caller's list; Distinct then yields a new list, and
                // the loops below drop negatives and entries at or above maxValue.
                list.Sort();
                list = list.Distinct().ToList();
                while (list.First() < 0) list.RemoveAt(0);
                while (list.Last() >= maxValue) list.RemoveAt(list.Count - 1);
                if (list.Count < 2) throw new Exception("The list of values must have at least 2 different items.");
                stepOrList = list;
            }
            else
            {
                throw new Exception("Unknown step type or list of values.");
            }
            // Re-snaps the current value to the new step or list.
            ActValue = actValue; //pot sa iasa din lista de valori
        }
    }

    /// <summary>
    /// Only stored here; the mouse, wheel, paint and ActValue code read it.
    /// </summary>
    public bool ReadOnly { get => readOnly; set => readOnly = value; }

}
