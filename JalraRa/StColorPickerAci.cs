/*
 * Shows the ACI color book as three cached bitmaps from StColorHelpers and hit-tests the mouse
 * against a static list of cell rectangles placed at the same window offsets the bitmaps are drawn
 * at. Grid clicks, the ByLayer/ByBlock buttons and the number box all end in the ActColorIndex
 * setter. That setter moves the selection, writes the box with its handler detached so it does not
 * call back in, then repaints and raises ColorChanged. Hovering a cell starts the timer, whose
 * ticks pulse the hover outline through grays. OnPaint draws the bitmaps, then the hover outline,
 * then the selection outline.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace JalraRa;

/// <summary>
/// ACI color-index picker: the 24x10 standard grid (indices 10..249),
/// the base row (ACIs 1-9) and the next-series row (ACIs 250-255), drawn
/// from <see cref="StColorHelpers.AciMain"/>/<see cref="StColorHelpers.AciBase"/>/
/// <see cref="StColorHelpers.AciNext"/> at the window offsets (9,9 / 9,358 / 9,401),
/// plus ByLayer/ByBlock buttons and a color index box.
/// </summary>
internal class StColorPickerAci : UserControl
{
    // ---- public interface -------------------------------------------------

    /// <summary>Raised when the color index changed.</summary>
    [Browsable(true), Category("Action"),
     Description("Raised when the color index changed")]
    public event EventHandler? ColorChanged;

    /// <summary>
    /// Show the buttons for ByLayer/ByBlock. If false then only Color Index is available.
    /// </summary>
    [Browsable(false),
     DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public bool IncludeByLayerByBlock
    {
        // Backed by the field rather than by button visibility, so it can be read before the
        // control is shown.
        get => includeByLayerByBlock;
        set
        {
            // Visibility is applied first so the focus and highlight calls below act on shown
            // buttons.
            includeByLayerByBlock = value;
            btnByLayer.Visible = value;
            btnByBlock.Visible = value;
            btnImaginar.Visible = value;
            if (includeByLayerByBlock)
            {
                // btnImaginar is a focus sink that the constructor moves outside the 450x450
                // control, so focus can leave the coloured buttons without landing on anything
                // visible.
                btnImaginar.Focus();
                ColorButton_Deactivate(btnByBlock);
                ColorButton_Deactivate(btnByLayer);
                // A ByLayer/ByBlock selection gets its button's highlight back.
                if (ActColorIndex == 0) ColorButton_Activate(btnByBlock);
                else if (ActColorIndex == 256) ColorButton_Activate(btnByLayer);
                // Widened so the box can show 0 for ByBlock and 256 for ByLayer.
                boxIndex.MinValue = 0;
                boxIndex.MaxValue = 256;
            }
            else
            {
                // Remapped before the box's range shrinks, which would clamp 0/256 to 1/255.
                if (ActColorIndex == 0 || ActColorIndex == 256) ActColorIndex = 7;
                boxIndex.MinValue = 1;
                boxIndex.MaxValue = 255;
            }
        }
    }

    /// <summary>
    /// Color index, 0..256 (0 = ByBlock, 256 = ByLayer). While
    /// IncludeByLayerByBlock is unset, 0/256 map to 7.
    /// </summary>
    [Browsable(false),
     DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public short ActColorIndex
    {
        // Reads -1 until something is selected, because the constructor leaves boxColorSelected
        // null.
        get => boxColorSelected?.Index ?? -1;
        set
        {
            // Clamps first, so 300 becomes 256 and -5 becomes 0; with ByLayer/ByBlock hidden those
            // two then become 7.
            value = Math.Max((short)0, value);
            value = Math.Min((short)256, value);
            if (!includeByLayerByBlock && (value == 0 || value == 256)) value = 7;

            // An unchanged value returns before the event, which also stops any loop between this
            // setter and BoxIndex_ValueChanged.
            short before = ActColorIndex;
            if (before == value) return;

            if (!includeByLayerByBlock)
            {
                // Here the value is 1..255, and the 255 cells cover exactly 1..255, so FindBox
                // finds a cell.
                boxColorSelected = FindBox(value);
            }
            else
            {
                // The previous button's highlight is removed before the new selection is applied.
                if (before == 0) ColorButton_Deactivate(btnByBlock);
                else if (before == 256) ColorButton_Deactivate(btnByLayer);

                // For 0 or 256, ColorButton_Activate sets boxColorSelected to an empty-rectangle
                // box; any other value selects a grid cell.
                Button? highlighted = value == 256 ? btnByLayer
                                    : value == 0 ? btnByBlock : null;
                if (highlighted is not null)
                    ColorButton_Activate(highlighted);
                else
                    boxColorSelected = FindBox(value);
            }

            // Detached while the box is written, or its ValueChanged would run this setter again.
            boxIndex.ValueChanged -= BoxIndex_ValueChanged;
            boxIndex.ActValue = value;
            boxIndex.ValueChanged += BoxIndex_ValueChanged;

            // Raised only after the box and the selection are both in step.
            OnColorChanged();
        }
    }

    /// <summary>The color of the active color index.</summary>
    [Browsable(false)]
    public Color ActColor => boxColorSelected?.Color ?? Color.FromArgb(0, 0, 0, 0);

    /// <summary>Text of the ByLayer button.</summary>
    public string TextButtonByLayer
    {
        // Blank or whitespace text is ignored, so the button keeps its current label.
        set { if (!string.IsNullOrWhiteSpace(value)) btnByLayer.Text = value; }
    }

    /// <summary>Text of the ByBlock button.</summary>
    public string TextButtonByBlock
    {
        set { if (!string.IsNullOrWhiteSpace(value)) btnByBlock.Text = value; }
    }

    /// <summary>
    /// Repaints, then raises ColorChanged.
    /// </summary>
    public virtual void OnColorChanged()
    {
        // Invalidate comes before the event so that handlers see the control already queued for a
        // repaint with the new outline.
        Invalidate();
        ColorChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// The control has focus — while focused it draws a frame around itself.
    /// </summary>
    public bool IsOn => (state & STATE_FOCUSED) == STATE_FOCUSED;

    /// <summary>
    /// The color index under a point inside the book, or -1 outside every cell group.
    /// </summary>
    internal short IndexAt(Point p)
    {
        // Out-of-group points give -1; points on grid lines inside a group snap to the nearest
        // cell.
        return RectTagForPoint(p)?.Index ?? -1;
    }

    // ------------------------------------------------------------------

    private const int STATE_MOUSE_ENTER = 0x1;
    /// <summary>
    /// Bit flags kept in state; focus drives the frame in OnPaint.
    /// </summary>
    private const int STATE_FOCUSED = 0x2;

    /// <summary>
    /// Shared by every instance and filled once by FillRectColors; each rectangle must match where
    /// OnPaint draws the bitmaps.
    /// </summary>
    private static readonly List<BoxColor> s_boxes = new();
    private static readonly List<Rectangle> s_groupRects = new();
    /// <summary>
    /// Current gray of the pulsing hover outline; timerPlus gives the direction of the next step.
    /// </summary>
    private Color timerRectColor = Color.White;
    private bool timerPlus = true;
    /// <summary>
    /// Hovered cell; over a button it holds an empty-rectangle box for 0 or 256.
    /// </summary>
    private BoxColor? boxColorMouseOver;
    private BoxColor? boxColorSelected;

    /// <summary>
    /// Starts true, matching the 0..256 range InitializeComponent gives boxIndex.
    /// </summary>
    private bool includeByLayerByBlock = true;
    private int state;

    private Font? fontBold;

    private IContainer? components;
    private Button btnByLayer;
    private Button btnByBlock;
    private System.Windows.Forms.Timer timer1;
    private Button btnImaginar;
    private StNumberBox boxIndex;

    public StColorPickerAci()
    {
        InitializeComponent();

        // Builds the shared cell list only if no earlier instance already did.
        FillRectColors();

        btnByBlock.Tag = 0;
        btnByLayer.Tag = 256;
        // Overrides the designer location to put the focus sink outside the visible area.
        btnImaginar.Location = new System.Drawing.Point(500, 500);
    }

    protected override void OnLoad(EventArgs e)
    {
        base.OnLoad(e);
        // The handler stays detached while visibility and range are applied, so value changes
        // raised by the box meanwhile do not reach ActColorIndex.
        boxIndex.ValueChanged -= BoxIndex_ValueChanged;
        btnByLayer.Visible = includeByLayerByBlock;
        btnByBlock.Visible = includeByLayerByBlock;
        btnImaginar.Visible = includeByLayerByBlock;
        if (includeByLayerByBlock)
        {
            boxIndex.MinValue = 0;
            boxIndex.MaxValue = 256;
        }
        else
        {
            boxIndex.MinValue = 1;
            boxIndex.MaxValue = 255;
        }

        boxIndex.ValueChanged += BoxIndex_ValueChanged;
    }

    private void BoxIndex_ValueChanged(object? sender, EventArgs e)
    {
        // The box's range bounds the value, so the short cast does not overflow.
        ActColorIndex = (short)boxIndex.ActValue;
    }

    protected override void OnMouseEnter(EventArgs e)
    {
        base.OnMouseEnter(e);
        state |= STATE_MOUSE_ENTER;
    }

    protected override void OnMouseLeave(EventArgs e)
    {
        base.OnMouseLeave(e);
        state &= ~STATE_MOUSE_ENTER;
        // Leaving the control ends the hover and its pulse.
        boxColorMouseOver = null;
        timer1.Stop();
        Invalidate();
    }

    protected override void OnEnter(EventArgs e)
    {
        base.OnEnter(e);
        state |= STATE_FOCUSED;
        Invalidate();
    }

    protected override void OnLeave(EventArgs e)
    {
        base.OnLeave(e);
        state &= ~STATE_FOCUSED;
        Invalidate();
    }

    protected override void OnMouseClick(MouseEventArgs e)
    {
        base.OnMouseClick(e);
        // A click ends any hover pulse before the selection changes.
        if (boxColorMouseOver is not null)
        {
            timer1.Stop();
            boxColorMouseOver = null;
        }

        // Focus goes to the sink so a previously focused ByLayer/ByBlock button loses it.
        if (btnImaginar.Visible) btnImaginar.Focus();

        // Clicks outside every cell group do nothing.
        BoxColor? boxColor = RectTagForPoint(e.Location);
        if (boxColor is null) return;

        ActColorIndex = boxColor.Index;
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
        base.OnMouseMove(e);
        // Moves inside the same cell change nothing.
        if (boxColorMouseOver is not null)
        {
            // Staying inside the hovered cell keeps the current pulse phase.
            if (boxColorMouseOver.Rectangle.Contains(e.Location))
                return;
            timer1.Stop();
            boxColorMouseOver = null;
            Invalidate();
        }

        boxColorMouseOver = RectTagForPoint(e.Location);

        if (boxColorMouseOver is null)
        {
            timer1.Stop();
        }
        else
        {
            // Starting from white with timerPlus true, the first tick gives 285, which exceeds 240
            // and becomes 210, counting down; the gray then bounces between 0 and 240 in steps of
            // 30.
            timerRectColor = Color.White;
            timerPlus = true;
            timer1.Start();
        }
        Invalidate();
    }

    private void control_MouseHover(object? sender, EventArgs e)
    {
        if (sender is not Button button) return;
        if (button == btnByLayer)
            boxColorMouseOver = new BoxColor(Rectangle.Empty, 256);
        else if (button == btnByBlock)
            boxColorMouseOver = new BoxColor(Rectangle.Empty, 0);
    }

    private void control_MouseClick(object? sender, MouseEventArgs e)
    {
        if (sender is not Button button) return;

        // Clicking the button that is already selected does nothing; Tag holds an int set to 0 or
        // 256.
        if (ActColorIndex == (int)button.Tag!) return;

        if (boxColorMouseOver is not null)
        {
            timer1.Stop();
            boxColorMouseOver = null;
        }

        ActColorIndex = (short)(int)button.Tag!;
    }

    private void timer1_Tick(object? sender, EventArgs e)
    {
        // R alone is read because the pulse color always has equal channels.
        int rgb = timerRectColor.R;
        rgb += timerPlus ? 30 : -30;

        if (rgb > 240)
        {
            rgb = 210;
            timerPlus = false;
        }
        else if (rgb < 0)
        {
            rgb = 30;
            timerPlus = true;
        }

        timerRectColor = Color.FromArgb(rgb, rgb, rgb);
        Invalidate();
    }

    private void ColorButton_Activate(Button button)
    {
        // The bold font is made once, reused by both buttons and disposed in Dispose.
        fontBold ??= new Font(Font, FontStyle.Bold);
        button.Font = fontBold;
        button.ForeColor = StTheme.SelText;
        button.BackColor = StTheme.SelBack;
        button.Focus();

        // An empty rectangle makes OnPaint skip the cell outline while ActColorIndex still reads 0
        // or 256 from the box.
        if ((int)button.Tag! == 0)
            boxColorSelected = new BoxColor(Rectangle.Empty, 0);
        else if ((int)button.Tag! == 256)
            boxColorSelected = new BoxColor(Rectangle.Empty, 256);
    }

    private void ColorButton_Deactivate(Button button)
    {
        button.Font = Font;
        button.ForeColor = StTheme.Label;
        button.BackColor = StTheme.Key;
        // Each deactivation moves focus to the sink, undoing the Focus call made by
        // ColorButton_Activate.
        btnImaginar.Focus();
    }

    /// <summary>
    /// Hit test shared by the mouse events: the point must lie in one of the
    /// cell groups; a point on a grid line between cells snaps to the nearest cell.
    /// </summary>
    private static BoxColor? RectTagForPoint(Point location)
    {
        // The group check first keeps points far from the book from snapping to a distant cell.
        bool inGroup = false;
        foreach (Rectangle rect in s_groupRects)
        {
            if (rect.Contains(location))
            {
                inGroup = true;
                break;
            }
        }
        if (!inGroup) return null;

        // Nearest cell by squared distance to its edges; ties keep the earlier cell. For (441,
        // 20), no cell contains it since Right is exclusive, but the last column's top cell (left
        // 423, Right 441, top 9, bottom 43) has distance 0 and wins.
        BoxColor? best = null;
        long bestDist = long.MaxValue;
        foreach (BoxColor box in s_boxes)
        {
            Rectangle r = box.Rectangle;
            if (r.Contains(location))
                return box;

            long dx = location.X < r.Left ? r.Left - location.X
                    : location.X > r.Right ? location.X - r.Right : 0;
            long dy = location.Y < r.Top ? r.Top - location.Y
                    : location.Y > r.Bottom ? location.Y - r.Bottom : 0;
            long dist = dx * dx + dy * dy;
            if (dist < bestDist)
            {
                bestDist = dist;
                best = box;
            }
        }
        return best;
    }

    private static BoxColor? FindBox(short index)
    {
        // Linear scan; 0 and 256 have no cell and return null.
        foreach (BoxColor box in s_boxes)
            if (box.Index == index)
                return box;
        return null;
    }

    private static void FillRectColors()
    {
        lock (s_boxes)
        {
            // Under the lock the lists are built once per process, however many instances exist.
            if (s_boxes.Count > 0) return;

            int left;
            int top;

            // Main 24x10 grid (18x34 cells).
            s_groupRects.Add(new Rectangle(9, 9, 433, 341));
            // Column w, row p holds w*10 + AciRowOffset[p], so column 1 reads 19, 17, 15, 13, 11,
            // 10, 12, 14, 16, 18 top to bottom and column 24 starts at 249, matching AciMain.
            left = 9;
            for (short w = 1; w < 25; w++)
            {
                short h = (short)(w * 10);
                top = 9;
                for (int p = 0; p < 10; p++)
                {
                    s_boxes.Add(new BoxColor(new Rectangle(left, top, 18, 34),
                                          (short)(h + StColorHelpers.AciRowOffset[p])));
                    top += 34;
                }
                left += 18;
            }

            // Base row ACIs 1-9 (22x34 cells).
            s_groupRects.Add(new Rectangle(9, 358, 199, 35));
            // The base row sits at y 358, where OnPaint draws AciBase.
            left = 9;
            for (short w = 1; w < 10; w++)
            {
                s_boxes.Add(new BoxColor(new Rectangle(left, 358, 22, 34), w));
                left += 22;
            }

            // Next-series row ACIs 250-255 (22x34 cells).
            s_groupRects.Add(new Rectangle(9, 401, 133, 35));
            left = 9;
            // Indices 250..255 sit at y 401, where OnPaint draws AciNext.
            for (short w = 250; w < 256; w++)
            {
                s_boxes.Add(new BoxColor(new Rectangle(left, 401, 22, 34), w));
                left += 22;
            }
        }
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        base.OnPaint(e);
        Graphics g = e.Graphics;

        if (IsOn)
            g.DrawRectangle(StThemeForms.LabelPen, 0, 0, Width - 1, Height - 1);

        // These offsets must match the rectangles in s_groupRects and s_boxes.
        g.DrawImage(StColorHelpers.AciMain, new Point(9, 9));
        g.DrawImage(StColorHelpers.AciBase, new Point(9, 358));
        g.DrawImage(StColorHelpers.AciNext, new Point(9, 401));

        // MouseOver cell outline in the pulsing timer color.
        if (boxColorMouseOver is not null)
        {
            Rectangle r = boxColorMouseOver.Rectangle;
            // Inset by one pixel so the 2px inset pen stays off the grid lines.
            r = new Rectangle(r.X + 1, r.Y + 1, r.Width - 1, r.Height - 1);
            using Pen pen = new(timerRectColor, 2) { Alignment = System.Drawing.Drawing2D.PenAlignment.Inset };
            g.DrawRectangle(pen, r);
        }

        // Selection outline: a StTheme.Value ring outside the cell, then the
        // complementary ring inside it.
        if (boxColorSelected is not null && !boxColorSelected.Rectangle.IsEmpty)
        {
            // Only cells reach here; button selections have empty rectangles. For (0, 128, 255)
            // the complement is (170, 43, 170).
            Color complementColor = StColorHelpers.NegateColorRgb(boxColorSelected.Color);

            Rectangle outerRect = boxColorSelected.Rectangle;
            // Widened by one pixel so the outset ring also covers the cell's right and bottom grid
            // lines.
            outerRect = new Rectangle(outerRect.X, outerRect.Y, outerRect.Width + 1, outerRect.Height + 1);
            using (Pen pen = new(StTheme.Value, 2) { Alignment = System.Drawing.Drawing2D.PenAlignment.Outset })
                g.DrawRectangle(pen, outerRect);

            Rectangle innerRect = boxColorSelected.Rectangle;
            innerRect = new Rectangle(innerRect.X + 1, innerRect.Y + 1, innerRect.Width - 1, innerRect.Height - 1);
            using Pen compl = new(complementColor, 2) { Alignment = System.Drawing.Drawing2D.PenAlignment.Inset };
            g.DrawRectangle(compl, innerRect);
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            components?.Dispose();
            // fontBold is owned by this control, not by components, so it is disposed here.
            fontBold?.Dispose();
        }

        base.Dispose(disposing);
    }

    /// <summary>
    /// boxIndex starts at 7 with range 0..256 and cycling on; btnImaginar's location here is
    /// replaced in the constructor.
    /// </summary>
    private void InitializeComponent()
    {
        components = new Container();
        btnByLayer = new Button();
        btnByBlock = new Button();
        timer1 = new System.Windows.Forms.Timer(components);
        btnImaginar = new Button();
        boxIndex = new StNumberBox();
        SuspendLayout();
        //
        // btnByLayer
        //
        btnByLayer.BackColor = SystemColors.ButtonFace;
        btnByLayer.FlatStyle = FlatStyle.Flat;
        btnByLayer.Location = new Point(216, 358);
        btnByLayer.Name = "btnByLayer";
        btnByLayer.Size = new Size(110, 35);
        btnByLayer.TabIndex = 3;
        btnByLayer.Tag = 256;
        btnByLayer.Text = "ByLayer";
        btnByLayer.UseVisualStyleBackColor = false;
        btnByLayer.MouseClick += control_MouseClick;
        btnByLayer.MouseHover += control_MouseHover;
        //
        // btnByBlock
        //
        btnByBlock.BackColor = SystemColors.ButtonFace;
        btnByBlock.FlatStyle = FlatStyle.Flat;
        btnByBlock.Location = new Point(332, 358);
        btnByBlock.Name = "btnByBlock";
        btnByBlock.Size = new Size(110, 35);
        btnByBlock.TabIndex = 3;
        btnByBlock.Tag = 0;
        btnByBlock.Text = "ByBlock";
        btnByBlock.UseVisualStyleBackColor = false;
        btnByBlock.MouseClick += control_MouseClick;
        btnByBlock.MouseHover += control_MouseHover;
        //
        // timer1
        //
        timer1.Tick += timer1_Tick;
        //
        // btnImaginar
        //
        btnImaginar.BackColor = SystemColors.ButtonFace;
        btnImaginar.FlatStyle = FlatStyle.Flat;
        btnImaginar.Location = new Point(353, 425);
        btnImaginar.Name = "btnImaginar";
        btnImaginar.Size = new Size(110, 35);
        btnImaginar.TabIndex = 3;
        btnImaginar.Tag = "";
        btnImaginar.Text = "odsune se";
        btnImaginar.UseVisualStyleBackColor = false;
        //
        // boxIndex
        //
        boxIndex.ActValue = 7;
        boxIndex.BackColor = SystemColors.Window;
        boxIndex.Font = new Font("Segoe UI", 9F, FontStyle.Bold, GraphicsUnit.Point, 238);
        boxIndex.Location = new Point(372, 413);
        boxIndex.MaximumSize = new Size(0, 23);
        boxIndex.MaxValue = 256;
        boxIndex.MinimumSize = new Size(70, 23);
        boxIndex.MinValue = 0;
        boxIndex.IsCycling = true;
        boxIndex.Name = "boxIndex";
        boxIndex.ReadOnly = false;
        boxIndex.Size = new Size(70, 23);
        boxIndex.StepOrList = 1;
        boxIndex.TabIndex = 3;
        boxIndex.TabStop = false;
        boxIndex.TextAlignment = HorizontalAlignment.Center;
        boxIndex.TextUnit = "";
        //
        // StColorPickerAci
        //
        AutoScaleDimensions = new SizeF(7F, 15F);
        AutoScaleMode = AutoScaleMode.Font;
        Controls.Add(btnImaginar);
        Controls.Add(btnByBlock);
        Controls.Add(btnByLayer);
        Controls.Add(boxIndex);
        DoubleBuffered = true;
        Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, 238);
        MaximumSize = new Size(450, 450);
        MinimumSize = new Size(450, 450);
        Name = "StColorPickerAci";
        Size = new Size(450, 450);
        ResumeLayout(false);
    }

    /// <summary>One color cell: its rectangle, its ACI index (clamped to 0..256) and its color.</summary>
    private sealed class BoxColor
    {
        public Rectangle Rectangle { get; }
        public short Index { get; }
        public Color Color { get; }

        public BoxColor(Rectangle rect, short index)
        {
            Rectangle = rect;
            // Clamped to 0..256 before StAci.Rgb gives the cell's colour.
            if (index < 0) index = 0;
            else if (index > 256) index = 256;
            Index = index;
            Color = StAci.Rgb(index);
        }
    }
}
