/*
 * A Windows Forms user control for choosing the alpha (0 to 255) of a colour. It draws a 256-pixel
 * gradient strip over a checker pattern with a round grip below it, and keeps an StPercentBox in
 * step with the alpha; arrow and plus/minus keys arrive through TryKey. ActAlpha and ActPercent
 * write into each other, detaching the box's ValueChanged handler while they write so the write
 * does not come back in. The shared whoCallsChange field records where a change came from
 * (application, strip/grip/keys, or percent box) and decides whether AlphaChanged and
 * PercentChanged are raised. When IncludeByLayerByBlock is true the strip is neither painted nor
 * clickable, and two buttons are shown instead.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Drawing2D;

namespace JalraRa;
internal class StColorPickerAlpha : UserControl
{
	/// <summary>
	/// The strip is 256 pixels wide so each pixel column is one alpha value: x=158 gives 0, x=413
	/// gives 255.
	/// </summary>
	private Rectangle rectAlpha = new(158, 23, 256, 25);
	/// <summary>
	/// 'A' means over the strip, 'G' over the grip or dragging it, 'N' elsewhere; only 'G' changes
	/// what is painted.
	/// </summary>
	private char mousePositionCode = 'N';
	private Color m_checkerBack = Color.Black;

	public StColorPickerAlpha()
	{
		InitializeComponent();
		// These settings run after InitializeComponent and override its designer values (MinValue
		// 0, ActValue 0, right alignment).
		boxStep.StepOrList = new List<int> { 1, 2, 5, 10, 15, 20, 25, 30 };
		boxStep.MinValue = 1;
		boxStep.MaxValue = 30;
		boxStep.ActValue = 5;
		boxStep.TextAlignment = HorizontalAlignment.Center;
	}

	[Browsable(true)]
	[Category("Action")]
	[Description("Raised when the alpha value 0 to 255 changed")]
	public event EventHandler? AlphaChanged;

	[Browsable(true)]
	[Category("Action")]
	[Description("Raised when the transparency percent changed")]
	public event EventHandler? PercentChanged;

	[Browsable(false)]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	public bool IncludeByLayerByBlock
	{
		get => includeByLayerByBlock;
		// OnLoad applies the same visibility again, so a value set before loading still takes
		// effect.
		set
		{
			includeByLayerByBlock = value;
			btnByLayer.Visible = value;
			btnByBlock.Visible = value;
			lblAlpha.Visible = !value;
			label2.Visible = !value;
			label3.Visible = !value;
		}
	}

	[Browsable(false)]
	public Color ActColorPercent => boxPercent.BackOverColor;

	[Browsable(false)]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	public Color ActColor
	{
		get => actColor;
		set
		{
			// An equal colour returns early, which skips recomputing the gradient ends and grip
			// and skips the repaint.
			if (value == actColor) { return; }
			actColor = value;
			// Gradient endpoints share the RGB of the colour and run from fully transparent to
			// opaque.
			actColor0 = Color.FromArgb(0, actColor.R, actColor.G, actColor.B);
			actColor255 = Color.FromArgb(255, actColor.R, actColor.G, actColor.B);
			// The grip is 12 pixels wide and centred on the alpha column. For alpha 100, X =
			// 158+100-6 = 252, so its centre is 258, and Y = 48+12 = 60.
			rectGripA = new Rectangle(rectAlpha.X + actColor.A - 6, rectAlpha.Bottom + 12, 12, 12);
			boxPercent.BackOverColor = value;
			Invalidate();
		}
	}

	[Browsable(false)]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	public Int16 ActPercent
	{
		get => (short)boxPercent.ActValue;
		set
		{
			// When the percent box is the source, the passed value is not used. Alpha is read back
			// from the box and both events are raised on every call.
			if (whoCallsChange == WhoCallsChange.byBoxPercent)
			{
				ActAlpha = boxPercent.ActAlpha;
				OnAlphaChanged();
				OnPercentChanged();
			}
			else
			{
				// The handler is detached while writing, so BoxPercent_ValueChanged cannot
				// re-enter this setter.
				boxPercent.ValueChanged -= BoxPercent_ValueChanged;
				boxPercent.ActValue = value;
				boxPercent.ValueChanged += BoxPercent_ValueChanged;
				ActAlpha = boxPercent.ActAlpha;
			}
		}
	}

	[Browsable(false)]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	public byte ActAlpha
	{
		get => actColor.A;
		set
		{
			if (actColor.A == value) { return; }
			actColor = Color.FromArgb(value, actColor);
			rectGripA = new Rectangle(rectAlpha.X + actColor.A - 6, rectAlpha.Bottom + 12, 12, 12);
			// The old percent is captured before the box is rewritten, so PercentChanged fires
			// only when the percent shown actually moves.
			int oldPercent = boxPercent.ActValue;
			boxPercent.ValueChanged -= BoxPercent_ValueChanged;
			boxPercent.ActAlpha = value;
			boxPercent.ValueChanged += BoxPercent_ValueChanged;
			Invalidate();
			// Events are raised only for changes made on the gradient, the grip or the keys;
			// values set by the application stay silent, so the source is reset once raised.
			if (whoCallsChange == WhoCallsChange.byBannerAlpha)
			{
				OnAlphaChanged();
				if (oldPercent != ActPercent) { OnPercentChanged(); }
				whoCallsChange = WhoCallsChange.byApplication;
			}
		}
	}

	[Browsable(false)]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	public bool AllowStepBox
	{
		get => allowStepBox;
		set
		{
			if (allowStepBox == value) { return; }
			allowStepBox = value;
			boxStep.Visible = allowStepBox;
			lblStep.Visible = allowStepBox;
		}
	}

	public string TextLabelPercentage
	{
		set
		{
			if (!string.IsNullOrWhiteSpace(value))
			{
				lblPercentage.Text = value;
			}
		}
	}

	[Browsable(false)]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	public Color CheckerBack
	{
		get => m_checkerBack;
		set
		{
			m_checkerBack = value;
			boxPercent.CheckerBack = value;
			Invalidate();
		}
	}

	public string TextLabelTransparencyAlpha
	{
		set
		{
			if (!string.IsNullOrWhiteSpace(value))
			{
				lblAlpha.Text = value;
			}
		}
	}

	public string TextLabelStep
	{
		set
		{
			if (!string.IsNullOrWhiteSpace(value))
			{
				lblStep.Text = value;
			}
		}
	}

	public virtual void OnAlphaChanged()
	{
		AlphaChanged?.Invoke(this, EventArgs.Empty);
	}

	public virtual void OnPercentChanged()
	{
		PercentChanged?.Invoke(this, EventArgs.Empty);
	}

	private const int flagMouseOver = 1;
	private const int flagFocused = 2;
	/// <summary>
	/// True while the control holds focus; the focus bit is set in OnEnter and cleared in OnLeave.
	/// </summary>
	public bool IsOn => (state & flagFocused) == flagFocused;

	private int state;

	/// <summary>
	/// Records the source of the pending change: byApplication stays silent, byBannerAlpha raises
	/// events from ActAlpha, byBoxPercent raises them from ActPercent.
	/// </summary>
	private enum WhoCallsChange { byApplication, byBannerAlpha, byBoxPercent };
	private WhoCallsChange whoCallsChange = WhoCallsChange.byApplication;

	/// <summary>
	/// Restores the cursor hidden in OnMouseDown. The guard keeps Cursor.Show balanced against a
	/// single Cursor.Hide.
	/// </summary>
	private void EndDrag()
		{
		if (!isMouseLDown) { return; }
		Cursor.Show();
		isMouseLDown = false;
		mousePositionCode = 'N';
		Invalidate();
	}

	protected override void OnMouseEnter(EventArgs e)
	{
		base.OnMouseEnter(e);
		state |= flagMouseOver;
	}
	protected override void OnMouseLeave(EventArgs e)
	{
		base.OnMouseLeave(e);
		state &= ~flagMouseOver;
	}

	protected override void OnEnter(EventArgs e)
	{
		base.OnEnter(e);
		state |= flagFocused;
		// Clears focus from the child controls so the user control itself stays the active one.
		ActiveControl = null;
		// Entering arms event raising for strip changes; in the ByLayer/ByBlock layout the source
		// stays the application.
		if (!includeByLayerByBlock) { whoCallsChange = WhoCallsChange.byBannerAlpha; }
		Invalidate();
	}

	protected override void OnLeave(EventArgs e)
	{
		base.OnLeave(e);
		EndDrag();
		state &= ~flagFocused;
		whoCallsChange = WhoCallsChange.byApplication;
		Invalidate();
	}

	protected override void OnMouseCaptureChanged(EventArgs e)
	{   // Maus außerhalb gefangen
		base.OnMouseCaptureChanged(e);
		// Losing capture ends any drag, so the cursor is not left hidden.
		EndDrag();
	}

	protected override void OnMouseClick(MouseEventArgs e)
	{
		base.OnMouseClick(e);
		ActiveControl = null;
		// Clicks are ignored during a drag. Otherwise the click column is clamped: e.X=300 gives
		// 142, and e.X=100 gives -58, clamped to 0.
		if (isMouseLDown) { return; }
		if (!includeByLayerByBlock && rectAlpha.Contains(e.Location))
		{   // Alpha Farbverlaufsbereich wurde angeklickt
			mousePositionCode = 'A';
			int x = e.Location.X - rectAlpha.X;
			x = Math.Max(0, x);
			x = Math.Min(255, x);
			whoCallsChange = WhoCallsChange.byBannerAlpha;
			ActAlpha = (byte)x;
		}
	}


	protected override void OnMouseMove(MouseEventArgs e)
	{
		base.OnMouseMove(e);
		if (!isMouseLDown)
		{   // ohne angeklickter Maus fährt der Mauspfeil über evtl. rectGripA
			char mouseCodeBefore = mousePositionCode;
			if (rectAlpha.Contains(e.Location))
			{   // in Alpha Farbverlaufsbereich
				mousePositionCode = 'A';
			}
			else if (rectGripA.Contains(e.Location))
			{   // im Bereich des Alpha Greifers
				mousePositionCode = 'G'; // Grip
			}
			else
			{   // keiner der zwei kritischen Bereiche
				mousePositionCode = 'N';
			}
			// Repaints only when the region code changes, so entering or leaving the grip toggles
			// its highlight.
			if (mouseCodeBefore != mousePositionCode) { Invalidate(); }
			return;
		}
		// Until the pointer first leaves the column where the drag started, alpha does not
		// change; after that every move maps the pointer.
		if (e.X == mouseDownStart.X) { return; }
		// Setting X to int.MinValue means the start-column check can never match again for this
		// drag.
		mouseDownStart.X = int.MinValue;
		int xx = e.X - rectAlpha.X;
		xx = Math.Max(0, xx);
		xx = Math.Min(255, xx);
		whoCallsChange = WhoCallsChange.byBannerAlpha;
		ActAlpha = (byte)xx;
	}

	protected override void OnMouseDown(MouseEventArgs e)
	{
		base.OnMouseDown(e);
		if (e.Button != MouseButtons.Left) { return; }
		// A drag starts only on the grip; a press on the strip is handled by OnMouseClick instead.
		if (!rectGripA.Contains(e.Location)) { return; }
		if (isMouseLDown) { return; }
		mousePositionCode = 'G';
		// The cursor stays hidden for the whole drag and is shown again by EndDrag or Dispose.
		Cursor.Hide();
		isMouseLDown = true;
		mouseDownStart = e.Location;
		Invalidate();
	}

	protected override void OnMouseUp(MouseEventArgs e)
	{
		base.OnMouseUp(e);
		if (!isMouseLDown || e.Button != MouseButtons.Left) { return; }
		EndDrag();
	}

	protected override void OnLoad(EventArgs e)
	{
		base.OnLoad(e);
		btnByLayer.Visible = includeByLayerByBlock;
		btnByBlock.Visible = includeByLayerByBlock;
		lblAlpha.Visible = !includeByLayerByBlock;
		label2.Visible = !includeByLayerByBlock;
		label3.Visible = !includeByLayerByBlock;
		whoCallsChange = WhoCallsChange.byApplication;
		boxStep.Visible = allowStepBox;
		lblStep.Visible = allowStepBox;
		// PanelBox anmelden; an ActAlpha set before loading has already attached the handler
		boxPercent.ValueChanged -= BoxPercent_ValueChanged;
		boxPercent.ValueChanged += BoxPercent_ValueChanged;
		foreach (Control c in Controls)
		{
			// Visible labels get a transparent background, so the control's painted background
			// shows behind them.
			if (c is Label && c.Visible) { c.BackColor = Color.Transparent; }
		}
	}

	private void BoxPercent_ValueChanged(object? sender, EventArgs e)
	{
		// Acts only while the percent box has focus, because BoxPercent_Enter sets byBoxPercent
		// and BoxPercent_Leave resets it.
		if (whoCallsChange == WhoCallsChange.byBoxPercent)
		{
			ActPercent = (Int16)(boxPercent.ActValue);
		}
	}

	private void BoxPercent_Leave(object? sender, EventArgs e)
	{
		whoCallsChange = WhoCallsChange.byApplication;
	}

	private void BoxPercent_Enter(object? sender, EventArgs e)
	{
		whoCallsChange = WhoCallsChange.byBoxPercent;
	}

	/// <summary>
	/// Returns true when the key was handled, so a caller can consume it. Example: alpha 253 with
	/// Shift+Right gives min(255, 258) = 255.
	/// </summary>
	public bool TryKey(Keys keyData)
	{
		// The Shift modifier bit is stripped so that the switch matches the bare key, and Shift
		// makes the step 5 instead of 1.
		int keyValue = (int)keyData;
		bool shift = false;
		if ((keyData & Keys.Shift) == Keys.Shift)
		{   shift = true;
			keyValue -= (int)Keys.Shift;
		}
		switch ((Keys)keyValue)
		{
		case Keys.Right:
		case Keys.Add:
			int newValue = Math.Min(255, actColor.A + (shift ? 5 : 1));
			whoCallsChange = WhoCallsChange.byBannerAlpha;
			ActAlpha = (byte)(newValue);
			return true;
		case Keys.Left:
		case Keys.Subtract:
			newValue = Math.Max(0, actColor.A - (shift ? 5 : 1));
			whoCallsChange = WhoCallsChange.byBannerAlpha;
			ActAlpha = (byte)(newValue);
			return true;
		}
		return false;
	}

	protected override void OnPaint(PaintEventArgs e)
	{
		base.OnPaint(e);
		Graphics gr = e.Graphics;
		
		// The focus frame is drawn even in the ByLayer/ByBlock layout, which returns right after
		// it.
		if (IsOn) { gr.DrawRectangle(StThemeForms.LabelPen, 0, 0, Width - 1, Height - 1); }
		if (includeByLayerByBlock) { return; }
		// CheckBack
		gr.DrawImage(StColorHelpers.PatternFor(CheckerBack), rectAlpha.X, rectAlpha.Y, new Rectangle(0, 0, 256, 25), GraphicsUnit.Pixel);
		// Color Gradient
		using (LinearGradientBrush br = new(rectAlpha, actColor0, actColor255, LinearGradientMode.Horizontal))
			gr.FillRectangle(br, rectAlpha);
		// closing bars
		int xAlpha = rectAlpha.X + actColor.A;
		// The marker is black where the strip is light (R+G over 240, or alpha under 180). Pure
		// blue at alpha 200 gives R+G = 0 and alpha of at least 180, so it is white.
		Pen penMarker = (actColor.R + actColor.G > 240 || actColor.A < 180) ? Pens.Black : Pens.White;
		gr.DrawLine(penMarker, xAlpha, rectAlpha.Y, xAlpha, rectAlpha.Bottom - 1);
		gr.DrawRectangle(StThemeForms.FramePen, rectAlpha.X, rectAlpha.Y, rectAlpha.Width - 1, rectAlpha.Height - 1);
		gr.DrawLine(StThemeForms.ValuePen, new Point(xAlpha, rectAlpha.Bottom + 4), new Point(xAlpha, rectAlpha.Bottom + 18));
		gr.SmoothingMode = SmoothingMode.AntiAlias;
		// The grip rectangle is recomputed on each paint so that mouse hit tests match what is
		// drawn.
		rectGripA = new System.Drawing.Rectangle(xAlpha - 6, rectAlpha.Bottom + 12, 12, 12);
		gr.FillEllipse(StThemeForms.ValueBrush, rectGripA);
		if (mousePositionCode == 'G')
		{
			gr.FillEllipse(Brushes.DarkOrange, rectGripA);
			gr.DrawEllipse(StThemeForms.ValuePen, rectGripA);
		}
		gr.SmoothingMode = SmoothingMode.None;
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing)
		{
			// Disposing during a drag shows the cursor again, which balances the earlier
			// Cursor.Hide.
			if (isMouseLDown)
			{
				Cursor.Show();
				isMouseLDown = false;
			}
			components?.Dispose();
		}
		base.Dispose(disposing);
	}

	private Color actColor;
	private Color actColor0;
	private Color actColor255;

	#region Annahmercode in Position rectAlpha
	/// <summary>
	/// Grip bounds, whether the left button is held on the grip, and where that press started.
	/// </summary>
	private Rectangle rectGripA;
	private bool isMouseLDown;
	private Point mouseDownStart;
	#endregion

	#region step von Alpha und Level
	private bool allowStepBox;
	private bool includeByLayerByBlock;
	#endregion

	private IContainer components = null;
	private Label lblAlpha;
	private Label label2;
	private Label label3;
	private Label lblPercentage;
	private Label lblStep;
	private Button btnByLayer;
	private Button btnByBlock;
	private StNumberBox boxStep;
	private StPercentBox boxPercent;

	/// <summary>
	/// Designer layout with a fixed size of 450 by 80; the percent box is limited to 95 and steps
	/// by 5.
	/// </summary>
	private void InitializeComponent()
	{
		lblAlpha = new System.Windows.Forms.Label();
		label2 = new System.Windows.Forms.Label();
		label3 = new System.Windows.Forms.Label();
		lblPercentage = new System.Windows.Forms.Label();
		lblStep = new System.Windows.Forms.Label();
		boxPercent = new StPercentBox();
        boxStep = new JalraRa.StNumberBox();
        btnByLayer = new System.Windows.Forms.Button();
        btnByBlock = new System.Windows.Forms.Button();
		SuspendLayout();
        // 
        // btnByLayer
        // 
        btnByLayer.BackColor = System.Drawing.SystemColors.ButtonFace;
        btnByLayer.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
        btnByLayer.Location = new System.Drawing.Point(216, 23);
        btnByLayer.Name = "btnByLayer";
        btnByLayer.Size = new System.Drawing.Size(110, 35);
        btnByLayer.TabIndex = 3;
        btnByLayer.Tag = 32;
        btnByLayer.Text = "ByLayer";
        btnByLayer.UseVisualStyleBackColor = false;
        btnByLayer.Visible = false;
        // 
        // btnByBlock
        // 
        btnByBlock.BackColor = System.Drawing.SystemColors.ButtonFace;
        btnByBlock.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
        btnByBlock.Location = new System.Drawing.Point(332, 23);
        btnByBlock.Name = "btnByBlock";
        btnByBlock.Size = new System.Drawing.Size(110, 35);
        btnByBlock.TabIndex = 3;
        btnByBlock.Tag = 0;
        btnByBlock.Text = "ByBlock";
        btnByBlock.UseVisualStyleBackColor = false;
        btnByBlock.Visible = false;
        // 
        // lblAlpha
        // 
        lblAlpha.AutoSize = true;
        lblAlpha.Location = new System.Drawing.Point(158, 5);
        lblAlpha.Name = "lblAlpha";
        lblAlpha.Size = new System.Drawing.Size(111, 15);
        lblAlpha.TabIndex = 0;
        lblAlpha.Text = "Transparency Alpha";
        // 
        // label2
        // 
        label2.AutoSize = true;
        label2.Location = new System.Drawing.Point(417, 28);
        label2.Margin = new System.Windows.Forms.Padding(0);
        label2.Name = "label2";
        label2.Size = new System.Drawing.Size(25, 15);
        label2.TabIndex = 2;
        label2.Text = "255";
        // 
        // label3
        // 
        label3.AutoSize = true;
        label3.Location = new System.Drawing.Point(142, 28);
        label3.Margin = new System.Windows.Forms.Padding(0);
        label3.Name = "label3";
        label3.Size = new System.Drawing.Size(13, 15);
        label3.TabIndex = 2;
        label3.Text = "0";
        // 
        // lblPercentage
        // 
        lblPercentage.AutoSize = true;
        lblPercentage.Location = new System.Drawing.Point(9, 5);
        lblPercentage.Name = "lblPercentage";
        lblPercentage.Size = new System.Drawing.Size(66, 15);
        lblPercentage.TabIndex = 0;
        lblPercentage.Text = "Percentage";
        // 
        // lblStep
        // 
        lblStep.AutoSize = true;
        lblStep.Location = new System.Drawing.Point(9, 57);
        lblStep.Name = "lblStep";
        lblStep.Size = new System.Drawing.Size(30, 15);
        lblStep.TabIndex = 0;
        lblStep.Text = "Step";
        // 
        // boxPercent
        // 
        boxPercent.ActAlpha = 255;
        boxPercent.ActValue = 0;
        boxPercent.BackOverColor = System.Drawing.Color.FromArgb(255, 255, 255);
        boxPercent.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
        boxPercent.Location = new System.Drawing.Point(12, 23);
        boxPercent.MaximumSize = new System.Drawing.Size(0, 23);
        boxPercent.MaxValue = 95;
        boxPercent.MinimumSize = new System.Drawing.Size(93, 23);
        boxPercent.Name = "boxPercent";
        boxPercent.ReadOnly = false;
        boxPercent.Size = new System.Drawing.Size(93, 23);
        boxPercent.StepOrList = 5;
        boxPercent.TabIndex = 1;
        boxPercent.TabStop = false;
        boxPercent.Enter += BoxPercent_Enter;
        boxPercent.Leave += BoxPercent_Leave;
        // 
        // boxStep
        // 
        boxStep.ActValue = 0;
        boxStep.BackColor = System.Drawing.SystemColors.Window;
        boxStep.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
        boxStep.Location = new System.Drawing.Point(45, 52);
        boxStep.MaximumSize = new System.Drawing.Size(0, 23);
        boxStep.MaxValue = 30;
        boxStep.MinimumSize = new System.Drawing.Size(60, 23);
        boxStep.MinValue = 0;
        boxStep.Name = "boxStep";
        boxStep.ReadOnly = false;
        boxStep.Size = new System.Drawing.Size(60, 23);
        boxStep.StepOrList = 1;
        boxStep.TabIndex = 5;
        boxStep.TabStop = false;
        boxStep.TextAlignment = System.Windows.Forms.HorizontalAlignment.Right;
        boxStep.TextUnit = "";
        // 
        // StColorPickerAlpha
        // 
        AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
        Controls.Add(boxPercent);
        Controls.Add(boxStep);
        Controls.Add(label3);
        Controls.Add(label2);
        Controls.Add(lblStep);
        Controls.Add(lblPercentage);
        Controls.Add(lblAlpha);
        Controls.Add(btnByBlock);
        Controls.Add(btnByLayer);
        DoubleBuffered = true;
        Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
        MaximumSize = new System.Drawing.Size(450, 80);
        MinimumSize = new System.Drawing.Size(450, 80);
        Name = "StColorPickerAlpha";
        Size = new System.Drawing.Size(450, 80);
        ResumeLayout(false);
        PerformLayout();
	}
}
