using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Linq;
using System.ComponentModel;

namespace JalraRa;

/// <summary>
/// Whole-number up/down box: the value stays in MinValue..MaxValue (wrapping at the ends on the
/// arrows and wheel when IsCycling) and snaps to the int step or the list in StepOrList.
/// Digits typed into its text part are taken on Enter or on leaving the box.
/// </summary>
internal class StNumberBox : UserControl
{
    const int FlagMouseOver = 1;
    const int FlagFocused = 2;
    int state;
    private static readonly Brush brushDeactive = new SolidBrush(StTheme.Key);
    private static readonly Brush brushActive = new SolidBrush(StTheme.Hover);
    private static readonly Brush brushBack = new SolidBrush(StTheme.Box);
    private static readonly Pen penDeactive = new(StTheme.Label, 1f);
    private static readonly Pen penActive = new(StTheme.Value, 1f);
    private int actValue;
    private int minValue;
    private int maxValue = 100;
    /// <summary>
    /// Either an int step (1 or more) or a sorted, distinct List&lt;int&gt; of allowed values.
    /// </summary>
    private object stepOrList = 1;
    private bool isCycling;
    private string textUnit = "";
    private bool readOnly;
    private Rectangle rectArrowUp = new(1, 0, 13, 10);
    private Rectangle rectArrowDown = new(0, 0, 13, 10);
    private char mousePosition = 'N';
    const int repeatDelay = 300;
    const int repeatIntervalSlow = 100;
    const int repeatIntervalFast = 50;
    const int repeatSpeedUpAfter = 1000;
    EventHandler eventHandlerTime;
    private IContainer components;
    private System.Windows.Forms.Timer timer1;
    private TextBox textBox;

    [Browsable(true), Category("Action"), Description("Raised when the value changed")]
    public event EventHandler ValueChanged;

    public StNumberBox()
    {
        InitializeComponent();
        WriteText();
    }
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            StopRepeat(); components?.Dispose();
        }
        base.Dispose(disposing);
    }
    public virtual void OnValueChanged()
    {
        ValueChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Clamps to Min..Max, then snaps to the nearest list item in range (ties go down) or to
    /// MinValue plus a whole number of steps.
    /// </summary>
    private int Fit(int value)
    {
        int v = Math.Max(minValue, Math.Min(maxValue, value));
        if (stepOrList is List<int> list)
        {
            int best = v;
            long dist = long.MaxValue;
            foreach (int item in list)
            {
                if (item < minValue || item > maxValue) continue;
                long d = Math.Abs((long)item - v);
                if (d < dist) { dist = d; best = item; }
            }
            return best;
        }
        int step = (int)stepOrList;
        if (step == 1) return v;
        int k = (int)Math.Round((v - (long)minValue) / (double)step, MidpointRounding.AwayFromZero);
        long r = minValue + (long)k * step;
        if (r > maxValue) r -= step;
        return (int)r;
    }
    /// <summary>
    /// Moves by count steps or list items; past an end it wraps round when IsCycling, otherwise
    /// it stops at the end.
    /// </summary>
    private void StepBy(int count)
    {
        if (readOnly) return;
        TakeText();
        if (stepOrList is List<int> list)
        {
            List<int> items = list.Where(i => i >= minValue && i <= maxValue).ToList();
            if (items.Count == 0) return;
            int ind = items.IndexOf(actValue);
            if (ind < 0) ind = count > 0 ? -1 : items.Count;
            ind += count;
            if (ind >= items.Count) ind = isCycling ? 0 : items.Count - 1;
            else if (ind < 0) ind = isCycling ? items.Count - 1 : 0;
            ActValue = items[ind];
        }
        else
        {
            long v = actValue + (long)count * (int)stepOrList;
            if (v > maxValue) v = isCycling ? minValue : maxValue;
            else if (v < minValue) v = isCycling ? maxValue : minValue;
            ActValue = (int)v;
        }
    }
    /// <summary>
    /// Shows the value, with the unit unless the text part is being edited.
    /// </summary>
    private void WriteText()
    {
        string s = actValue.ToString();
        if (textUnit.Length > 0 && !textBox.Focused) s += " " + textUnit;
        textBox.Text = s;
    }
    /// <summary>
    /// Takes the typed number (leading sign and digits); text that holds none is thrown away.
    /// </summary>
    private void TakeText()
    {
        string t = textBox.Text.Trim();
        int n = t.StartsWith("-") ? 1 : 0;
        while (n < t.Length && char.IsDigit(t[n])) n++;
        if (long.TryParse(t.Substring(0, n), out long v))
            ActValue = (int)Math.Max(int.MinValue, Math.Min(int.MaxValue, v));
        WriteText();
    }
    private void TextBox_KeyDown(object sender, KeyEventArgs e)
    {
        switch (e.KeyCode)
        {
            case Keys.Up: StepBy(1); break;
            case Keys.Down: StepBy(-1); break;
            case Keys.Enter: if (!readOnly) TakeText(); break;
            default: return;
        }
        e.Handled = e.SuppressKeyPress = true;
    }
    private void TextBox_KeyPress(object sender, KeyPressEventArgs e)
    {
        // Only digits, a minus when negatives are allowed, and editing keys.
        if (!char.IsDigit(e.KeyChar) && !char.IsControl(e.KeyChar) && !(e.KeyChar == '-' && minValue < 0))
            e.Handled = true;
    }
    private void TextBox_Enter(object sender, EventArgs e)
    {
        if (textUnit.Length > 0) WriteText();
    }
    private void TextBox_Leave(object sender, EventArgs e)
    {
        if (readOnly) WriteText(); else TakeText();
    }
    private void TextBox_MouseWheel(object sender, MouseEventArgs e)
    {
        Wheel(e.Delta);
        // Keeps the parent from getting the same wheel message again.
        if (e is HandledMouseEventArgs h) h.Handled = true;
    }
    private void TextBox_MouseOver(object sender, EventArgs e) => SetOver();
    private void Wheel(int delta)
    {
        if ((state & FlagMouseOver) != FlagMouseOver) return;
        StepBy(delta > 0 ? 1 : -1);
    }
    /// <summary>
    /// Hover covers the text part too, so the arrows stay shown over it.
    /// </summary>
    private void SetOver()
    {
        bool over = ClientRectangle.Contains(PointToClient(Cursor.Position));
        int old = state;
        state = over ? state | FlagMouseOver : state & ~FlagMouseOver;
        if (old != state) Invalidate();
    }
    private void StopRepeat()
    {
        timer1.Stop();
        if (eventHandlerTime != null)
        {
            timer1.Tick -= eventHandlerTime;
            eventHandlerTime = null;
        }
    }
    protected override void OnMouseEnter(EventArgs e)
    {
        base.OnMouseEnter(e);
        state |= FlagMouseOver; Invalidate();
    }
    protected override void OnMouseLeave(EventArgs e)
    {
        base.OnMouseLeave(e);
        SetOver();
    }
    protected override void OnEnter(EventArgs e)
    {
        base.OnEnter(e);
        state |= FlagFocused; Invalidate();
    }
    protected override void OnLeave(EventArgs e)
    {
        base.OnLeave(e);
        StopRepeat(); state &= ~FlagFocused; Invalidate();
    }
    protected override void OnMouseCaptureChanged(EventArgs e)
    {
        base.OnMouseCaptureChanged(e);
        StopRepeat();
    }
    protected override void OnVisibleChanged(EventArgs e)
    {
        base.OnVisibleChanged(e);
        if (!Visible) StopRepeat();
    }
    protected override void OnMouseMove(MouseEventArgs e)
    {
        base.OnMouseMove(e);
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
        if (e.Button != MouseButtons.Left || readOnly) return;
        if (rectArrowUp.Contains(e.Location)) { mousePosition = 'U'; StepBy(1); }
        else if (rectArrowDown.Contains(e.Location)) { mousePosition = 'D'; StepBy(-1); }
        else { mousePosition = 'N'; return; }
        // First repeat after 300 ms, faster after one second of holding.
        StopRepeat(); eventHandlerTime = timer1_Tick;
        timer1.Tick += eventHandlerTime;
        timer1.Tag = DateTime.Now;
        timer1.Interval = repeatDelay; timer1.Start();
    }
    protected override void OnMouseUp(MouseEventArgs e)
    {
        base.OnMouseUp(e);
        if (e.Button != MouseButtons.Left || mousePosition == 'N') return;
        mousePosition = 'N'; StopRepeat(); Invalidate();
    }
    protected override void OnMouseWheel(MouseEventArgs e)
    {
        base.OnMouseWheel(e);
        Wheel(e.Delta);
    }
    protected override void OnSizeChanged(EventArgs e)
    {
        base.OnSizeChanged(e);
        rectArrowUp.X = Width - rectArrowUp.Width - 1;
        rectArrowUp.Y = 1;
        rectArrowDown.X = rectArrowUp.X;
        rectArrowDown.Y = rectArrowUp.Bottom + 1;
        PlaceText();
    }
    protected override void OnFontChanged(EventArgs e)
    {
        base.OnFontChanged(e);
        PlaceText();
    }
    /// <summary>
    /// The text part fills the box left of the arrows, centred in height.
    /// </summary>
    private void PlaceText()
    {
        if (textBox == null) return;
        textBox.SetBounds(3, Math.Max(1, (Height - textBox.Height) / 2), Math.Max(1, rectArrowUp.X - 5), textBox.Height);
    }
    private void timer1_Tick(object sender, EventArgs e)
    {
        StepBy(mousePosition == 'U' ? 1 : -1);
        TimeSpan ts = DateTime.Now - (DateTime)timer1.Tag;
        timer1.Interval = ts.TotalMilliseconds < repeatSpeedUpAfter ? repeatIntervalSlow : repeatIntervalFast;
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        base.OnPaint(e);
        Graphics g = e.Graphics;
        g.FillRectangle(brushBack, 0, 0, Width - 1, Height - 1);
        if (!readOnly && (state & FlagMouseOver) == FlagMouseOver)
        {
            Point[] arUp ={new (rectArrowUp.X + 3, rectArrowUp.Y + 5), new (rectArrowUp.X + 6, rectArrowUp.Y + 2),
            new (rectArrowUp.X + 9, rectArrowUp.Y + 5), new (rectArrowUp.X + 9, rectArrowUp.Y + 6), new (rectArrowUp.X + 6, rectArrowUp.Y + 3),
            new (rectArrowUp.X + 3, rectArrowUp.Y + 6) };
            Point[] arDown ={new (rectArrowDown.X + 3, rectArrowDown.Bottom - 6), new (rectArrowDown.X + 6, rectArrowDown.Bottom - 3),
            new (rectArrowDown.X + 9, rectArrowDown.Bottom - 6), new (rectArrowDown.X + 9, rectArrowDown.Bottom - 7), new (rectArrowDown.X + 6, rectArrowDown.Bottom - 4),
            new (rectArrowDown.X + 3, rectArrowDown.Bottom - 7) };

            // An arrow is highlighted while hovered, unless it is at its end and does not cycle.
            bool upActive = mousePosition == 'U' && (isCycling || actValue < maxValue);
            bool downActive = mousePosition == 'D' && (isCycling || actValue > minValue);
            g.FillRectangle(upActive ? brushActive : brushDeactive, rectArrowUp);
            g.DrawLines(upActive ? penActive : penDeactive, arUp);
            g.FillRectangle(downActive ? brushActive : brushDeactive, rectArrowDown);
            g.DrawLines(downActive ? penActive : penDeactive, arDown);
        }
        Pen p = !readOnly && ((state & FlagFocused) == FlagFocused) ? StThemeForms.LabelPen : StThemeForms.FramePen;
        g.DrawRectangle(p, 0, 0, Width - 1, Height - 1);
    }
    private void InitializeComponent()
    {
        components = new Container();
        timer1 = new System.Windows.Forms.Timer(components);
        textBox = new TextBox();
        SuspendLayout();
        textBox.BorderStyle = BorderStyle.None;
        textBox.BackColor = StTheme.Box;
        textBox.ForeColor = StTheme.Value;
        textBox.Name = "textBox";
        textBox.KeyDown += TextBox_KeyDown;
        textBox.KeyPress += TextBox_KeyPress;
        textBox.Enter += TextBox_Enter;
        textBox.Leave += TextBox_Leave;
        textBox.MouseWheel += TextBox_MouseWheel;
        textBox.MouseEnter += TextBox_MouseOver;
        textBox.MouseLeave += TextBox_MouseOver;
        AutoScaleMode = AutoScaleMode.None;
        DoubleBuffered = true;
        Controls.Add(textBox);
        Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, 238);
        MaximumSize = new Size(0, 23);
        MinimumSize = new Size(0, 23);
        Name = "StNumberBox";
        Size = new Size(70, 23);
        ResumeLayout(false);
    }

    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public int ActValue
    {
        get => actValue;
        set
        {
            int v = Fit(value);
            if (v == actValue) return;
            actValue = v;
            WriteText();
            Invalidate();
            // Changes made while read-only are shown but raise no ValueChanged.
            if (!readOnly) OnValueChanged();
        }
    }

    public int MinValue
    {
        get => minValue;
        set { minValue = value; ActValue = actValue; }
    }

    public int MaxValue
    {
        get => maxValue;
        set { maxValue = value; ActValue = actValue; }
    }

    /// <summary>
    /// An int step (below 1 counts as 1) or a List&lt;int&gt; of allowed values; the caller's
    /// list is copied, sorted and made distinct.
    /// </summary>
    [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public object StepOrList
    {
        get => stepOrList;
        set
        {
            if (value is int step) stepOrList = Math.Max(1, step);
            else if (value is List<int> list) stepOrList = list.Distinct().OrderBy(i => i).ToList();
            ActValue = actValue;
        }
    }

    public bool IsCycling { get => isCycling; set { isCycling = value; Invalidate(); } }

    public string TextUnit { get => textUnit; set { textUnit = value ?? ""; WriteText(); } }

    public HorizontalAlignment TextAlignment { get => textBox.TextAlign; set => textBox.TextAlign = value; }

    public bool ReadOnly
    {
        get => readOnly;
        // The back colour is set again so a read-only text part keeps the dark look.
        set { readOnly = value; textBox.ReadOnly = value; textBox.BackColor = StTheme.Box; Invalidate(); }
    }
}
