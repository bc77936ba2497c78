using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

#nullable disable

namespace JalraRa
{
    /// <summary>
    /// The dialog to select a color with different tabs for ACI, rgb true-color and an alpha value.
    /// </summary>
    public partial class StColorDialog : System.Windows.Forms.Form
    {
        /// <summary>
        /// Which tabs does the dialog contain and some more special parameter to allow.
        /// </summary>
        [Flags]
        public enum DialogStyleFlags
        {
            /// <summary>
            /// Default - shows tabs for ACI and Syscolor as hex
            /// </summary>
            accesAci = 0b0000_0001,
            /// <summary>
            /// Shows a tab for true-color selection as rgb values
            /// </summary>
            accesRgb = 0b0000_0010,
            /// <summary>
            /// shows a tab for the tansparency
            /// </summary>
            accesAlpha = 0b0000_0100,
            /// <summary>
            /// Shows HSL inputs on the rgb tab - not implemented
            /// </summary>
            accesHsl = 0b0000_1000,
            /// <summary>
            /// Shows the rgb tab at first - if in coming color request an RGB color. By default the colors A-index, E-index and F-index 
            /// and all color-values from a true-color inflict on a ACI that.        
            /// </summary>
            primaryIsRgb = 0b0001_0000,
            /// <summary>
            /// Show button by layer and by block in the AciPicker
            /// </summary>
            accesClrBlockLayer = 0b0010_0000,
            /// <summary>
            /// Show button by layer and by block in percentage of the AciPicker
            /// </summary>
            accesTranspBlockLayer = 0b0100_0000,
            /// <summary>
            /// Shows the window with the color in CAD a Model and paper background. Can turn on and of by calling DialogStyle with a new value
            /// </summary>
            accesViewContext = 0b1000_0000,
        }

        /// <summary>
        /// How to handle the selected data
        /// </summary>
        [Flags]
        private enum EventChangeAction
        {
            notReadFromPicker = 0b0000_0001,
            writeBoxesArgb = 0b0000_0010,
            writeBoxesHsl = 0b0000_0100,
        }

        private EventChangeAction eventChangeAction;
        private DialogStyleFlags dialogStyle = DialogStyleFlags.accesAci | DialogStyleFlags.accesRgb;
        public DialogStyleFlags DialogStyle
        {
            get => dialogStyle;

            set
            {
                // At least one of the index view or the true-colour view must stay on. If both are
                // cleared, the true-colour view is forced on.
                if (!value.HasFlag(DialogStyleFlags.accesAci) && !value.HasFlag(DialogStyleFlags.accesRgb))
                    value |= DialogStyleFlags.accesRgb; // one must be displayed 
                dialogStyle = value;
            }
        }

        /// <summary>
        /// The acutual selected object
        /// </summary>
        private object actColor;

        private readonly bool isCadColor;

        /// <summary>
        /// Color for context view in Model space
        /// </summary>
        private Color cadBackModel = System.Drawing.Color.Black;
        /// <summary>
        /// Backgrounds are always stored fully opaque, and the model background is also passed on
        /// as the checker base of the RGB and alpha pickers.
        /// </summary>
        public Color CadBackModel { get => cadBackModel; set { cadBackModel = System.Drawing.Color.FromArgb(255, value); pickerRgb.CheckerBack = cadBackModel; pickerAlpha.CheckerBack = cadBackModel; Invalidate();}}

        /// <summary>
        /// Color for context view in Paper space
        /// </summary>
        private Color cadBackPaper = System.Drawing.Color.DarkGray;
        /// <summary>
        /// Unlike CadBackModel this setter does not redraw, so the new paper colour appears on the
        /// next paint.
        /// </summary>
        public Color CadBackPaper { get => cadBackPaper; set => cadBackPaper = System.Drawing.Color.FromArgb(255, value); }

        /// <summary>
        /// The <see cref="StColor"/> or  <see cref="System.Drawing.Color"/> (used by color picker)
        /// that was chosen, or <see langword="null"/> if the user
        /// clicked on <b>Cancel</b> to exit this dialog.
        /// </summary>
        /// <returns>instance of the choosen color</returns>
        public object Color => actColor is StColor col ? new StColor(col) : actColor;

        /// <summary>
        /// The resulting color as ARGB
        /// </summary>
        private Color winColor;
        public Color TrueColor => winColor;

        private Rectangle rectViewColor = new(481, 249, 70, 40);
        private Rectangle rectViewContext = new(481, 295, 70, 100);

        /// <summary>
        /// The active picker the one mostly on the top
        /// </summary>
        private Control actPicker;

        /// <summary>
        /// Creates the dialog for a color that is not requested by CAD.
        /// </summary>
        /// <param name="color">
        /// The <see cref="StColor"/> or <see cref="System.Drawing.Color"/> object to take the initial
        /// selection from.
        /// </param>
        public StColorDialog(object color) : this(color, false)
        {
        }

        /// <summary>
        /// Creates the dialog. The selection by index color is disabled if the passed color can't display that
        /// </summary>
        /// <param name="color">
        /// The <see cref="StColor"/> or <see cref="System.Drawing.Color"/> object to take the initial
        /// selection from.
        /// </param>
        /// <param name="cadColor">
        /// simplifies chosing to an text ot rgb color. So the transparency must ended at 0 
        /// </param>
        /// <exception cref="System.ArgumentNullException">
        /// Thrown when <paramref name="color"/> is <see langword="null"/>.
        /// </exception>
        /// <exception cref="System.ArgumentException">
        /// Thrown when <paramref name="color"/> is of an unkown type.
        /// </exception>
        public StColorDialog(object color, bool cadColor)
        {
            InitializeComponent();
            StThemeForms.Apply(this);
            StThemeForms.Ok(btnOk);
            // The null check runs after InitializeComponent and theming. The form is already built
            // when the exception is thrown.
            if (color == null)
            {
                throw new ArgumentNullException(nameof(color), "A color must be passed to the constructor.");
            }
            if (color is StColor col)
            {
                // The passed StColor is copied, so the caller's object changes only if it takes
                // the result through Color.
                StColor newCol = new(col);
                // For a CAD colour the transparency is forced to 0 percent, and isCadColor is set
                // only in this branch.
                if (cadColor)
                    newCol.TransparencyPercent = 0;
                actColor = newCol;
                isCadColor = cadColor;
            }
            else if (color is Color c)
            {
                // The colour is rebuilt from its ARGB parts. This drops any known or named
                // identity, so the colour compares by value alone.
                actColor = System.Drawing.Color.FromArgb(c.A, c.R, c.G, c.B);
            }
            else
            {
                throw new ArgumentException("Unknown color type passed to the constructor.", nameof(color));
            }
            ApplyTexts();
        }

        protected override void OnLoad(EventArgs e)
        {
            StIcon.Set(this);
            // The setup runs in OnLoad, after the constructor, so a DialogStyle set by the caller
            // between the two is combined with the flags worked out from the colour.
            SetupByColor();
            base.OnLoad(e);
        }

        /// <summary>
        /// Sets up tabs, pickers and input boxes depending on the type of <see cref="actColor" />,
        /// <see cref="StColor"/> or <see cref="System.Drawing.Color"/>
        /// </summary>
        private void SetupByColor()
        {

            // For a non-CAD StColor the index and alpha views are always added. An RGB colour also
            // opens on the true-colour view.
            if (actColor is StColor aciCol && !isCadColor)
            {
                dialogStyle |= DialogStyleFlags.accesAci | DialogStyleFlags.accesAlpha;
                if (aciCol.IsRGB) dialogStyle |= DialogStyleFlags.accesRgb | DialogStyleFlags.primaryIsRgb;
                else
                {
                    dialogStyle &= ~DialogStyleFlags.primaryIsRgb;
                    if (aciCol.IsByLayer || aciCol.IsByBlock) dialogStyle |= DialogStyleFlags.accesClrBlockLayer;
                }

                if (aciCol.IsTransparencyByBlock || aciCol.IsTransparencyByLayer) dialogStyle |= DialogStyleFlags.accesTranspBlockLayer;
            }
            else
            {

                #region Parameter prepare
                if (actColor is Color color)
                {
                    // A plain Color has no palette index. Alpha is shown only if the colour is not
                    // opaque.
                    dialogStyle &= ~DialogStyleFlags.accesAci;
                    if (color.A != 255)
                        dialogStyle |= DialogStyleFlags.accesAlpha;
                }
                else if (actColor is StColor stColor)
                {
                    dialogStyle |= DialogStyleFlags.accesAci;
                    // For a CAD colour the alpha view is always removed, to match the 0 percent
                    // transparency set in the constructor.
                    dialogStyle &= ~DialogStyleFlags.accesAlpha;
                    if (stColor.IsRGB)
                    {
                        dialogStyle |= DialogStyleFlags.accesRgb | DialogStyleFlags.primaryIsRgb;
                    }
                    else
                    {
                        dialogStyle &= ~DialogStyleFlags.primaryIsRgb;
                        if (stColor.IsByLayer || stColor.IsByBlock) dialogStyle |= DialogStyleFlags.accesClrBlockLayer;
                    }
                }
                #endregion
            }

            #region order of tabs based on and visibility of controls
            if (dialogStyle.HasFlag(DialogStyleFlags.accesAci))
            {
                if (dialogStyle.HasFlag(DialogStyleFlags.accesRgb))
                {
                    if (dialogStyle.HasFlag(DialogStyleFlags.primaryIsRgb))
                    {
                        ButtonActivate(btnShowAci, false);
                        ButtonActivate(btnShowRgb);
                        pickerAci.Visible = false;
                        pickerRgb.Visible = true;
                        actPicker = pickerRgb;
                    }
                    else
                    {
                        ButtonActivate(btnShowAci);
                        ButtonActivate(btnShowRgb, false);
                        pickerAci.Visible = true;
                        pickerRgb.Visible = false;
                        actPicker = pickerAci;
                    }
                }
                else
                {
                    ButtonActivate(btnShowAci);
                    actPicker = pickerAci;
                    pickerRgb.Visible = false;
                    // The button for true-color is not needed
                    btnShowRgb.Visible = false;
                    // The single remaining button is widened across the space the hidden button
                    // used.
                    btnShowAci.Width = btnShowRgb.Right- btnShowAci.Left;
                }

                pickerAci.IncludeByLayerByBlock = dialogStyle.HasFlag(DialogStyleFlags.accesClrBlockLayer);
            }
            else
            {
                ButtonActivate(btnShowRgb);
                actPicker = pickerRgb;
                pickerAci.Visible = false;
                // The button for index-color is not needed
                btnShowAci.Visible = false;
                // Right is read before Location moves the button, so the width covers both
                // original button slots. With the designer values this gives 546 minus 0.
                btnShowRgb.Width = btnShowRgb.Right - btnShowAci.Left;
                btnShowRgb.Location = btnShowAci.Location;
            }

            if (dialogStyle.HasFlag(DialogStyleFlags.accesAlpha))
            {
                pickerRgb.AllowCheckApplyAlpha = true;
            }
            else
            {
                // Reducing dialog height by these controls 
                pickerAlpha.Visible = false;
                // When alpha is hidden, everything below the A box is moved up by one row pitch,
                // which is 81 minus 54, or 27 pixels, and the form shrinks by the height of the
                // alpha picker.
                Height -= pickerAlpha.Height;
                lblA.Visible = false;
                boxA.Visible = false;
                int diffHeight = boxA.Top - boxB.Top;
                panelARGB.Height -= diffHeight;
                panelHSL.Top -= diffHeight;
                rectViewColor.Y -= diffHeight;
                rectViewContext.Y -= diffHeight;
                checkBoxSmoothing.Top -= diffHeight;
                pickerRgb.AllowCheckApplyAlpha = false;
            }

            if (!dialogStyle.HasFlag(DialogStyleFlags.accesViewContext))
            {
                checkBoxSmoothing.Visible = false;
            }
            #endregion

            #region Read / show the color info parts
            // Surpress Event work times to decrease responding time
            if (pickerRgb.Visible) pickerRgb.ColorChanged -= pickerRgb_ColorChanged;
            if (pickerAci.Visible) pickerAci.ColorChanged -= pickerAci_ColorChanged;

            // Actual color passed to <winColor> and all supporting controls
            Func<object> colExtract = () =>
            {
                switch (actColor)
                {
                    case Color col:
                        pickerRgb.ActColor = col;
                        winColor = col;
                        // no Index color
                        if (pickerAlpha.Visible)
                            pickerAlpha.ActColor = winColor;
                        break;
                    // The StColor cases are ordered: the guarded case must come first, because the
                    // last case catches every remaining StColor, which is the CAD case.
                    case StColor stCol when !isCadColor:
                        winColor = stCol.SystemColor;
                        if (stCol.IsByAci)
                        {
                            pickerAci.ActColorIndex = stCol.ColorIndex;
                        }
                        else
                        {
                            pickerRgb.ActColor = winColor;
                        }
                        if (pickerAlpha.Visible)
                        {
                            pickerAlpha.ActColor = winColor;
                            pickerAlpha.ActPercent = stCol.TransparencyPercent;
                        }
                        break;
                    case StColor autodeskCol:
                        if (autodeskCol.IsByAci)
                        {
                            pickerAci.ActColorIndex = autodeskCol.ColorIndex;
                            winColor = pickerAci.ActColor;
                        }
                        else
                        {
                            // A CAD true colour is shown fully opaque, whatever alpha SystemColor
                            // would give.
                            winColor = System.Drawing.Color.FromArgb(255, autodeskCol.R, autodeskCol.G, autodeskCol.B);
                            pickerRgb.ActColor = winColor;
                        }
                        break;
                }
                return null;
            };
            // The lambda always returns null and is called only for what it does to the fields.
            colExtract();

            // The ReadOnly must be checked after the order of active pickers was set  
            if (actPicker == pickerAci)
            {
                SetReadOnly(panelARGB);
                SetReadOnly(panelHSL);
            }

            // Write below the info
            WriteColorARGB();
            WriteColorHSL();
            // Enable the events
            if (pickerRgb.Visible) pickerRgb.ColorChanged += pickerRgb_ColorChanged;
            if (pickerAci.Visible) pickerAci.ColorChanged += pickerAci_ColorChanged;
            #endregion
        }

        private void ApplyTexts()
        {
            Text = StLng.Get("dlgColor_title");
            btnOk.Text = StLng.Get("dlgOk");
            btnCancel.Text = StLng.Get("dlgCancel");
            btnShowAci.Text = StLng.Get("dlgColor_indexColor");
            btnShowRgb.Text = StLng.Get("dlgColor_rgbColor");
            checkBoxSmoothing.Text = StLng.Get("dlgColor_smoothing");
            pickerAci.TextButtonByBlock = StLng.Get("byblock");
            pickerAci.TextButtonByLayer = StLng.Get("bylayer");
            pickerRgb.TextCheckBoxAlpha = StLng.Get("dlgColor_boxAlpha");
            pickerAlpha.TextLabelPercentage = StLng.Get("dlgColor_percentage");
            pickerAlpha.TextLabelTransparencyAlpha = StLng.Get("dlgColor_alpha");
            pickerAlpha.TextLabelStep = StLng.Get("dlgColor_step");
        }

        /// <summary>
        /// Set/Unset ReadOnly for NumberBoxes
        /// </summary>
        /// <param name="panel"></param>
        /// <param name="isReadonly"></param>
        private static void SetReadOnly(Panel panel, bool isReadonly = true)
        {
            foreach (var ctrl in panel.Controls)
                if (ctrl is StNumberBox nb)
                    nb.ReadOnly = isReadonly;
        }

        private void WriteColorARGB()
        {
            boxR.ActValue = winColor.R;
            boxG.ActValue = winColor.G;
            boxB.ActValue = winColor.B;
            if (boxA.Visible)
            {
                boxA.ActValue = winColor.A;
                // The hex text has eight digits, in ARGB order, when alpha is shown, and six RGB
                // digits otherwise.
                textBoxRgbHex.Text = $@"#{winColor.A:X2}{winColor.R:X2}{winColor.G:X2}{winColor.B:X2}";
            }
            else
            {
                textBoxRgbHex.Text = $@"#{winColor.R:X2}{winColor.G:X2}{winColor.B:X2}";
            }
        }

        private void WriteColorHSL()
        {
            // Nothing is written while the HSL panel is hidden.
            if (!panelHSL.Visible)
                return;
            var hsl = StColorHelpers.ColorRgbToHsl(winColor);
            // Flagged so the boxes' ValueChanged does not turn the rounded HSL back into winColor.
            eventChangeAction |= EventChangeAction.writeBoxesHsl;
            boxH.ActValue = hsl[0];
            boxS.ActValue = hsl[1];
            boxL.ActValue = hsl[2];
            eventChangeAction &= ~EventChangeAction.writeBoxesHsl;
        }
        #region Events

        protected override bool ProcessCmdKey(ref System.Windows.Forms.Message msg, System.Windows.Forms.Keys keyData)
        {
            if (keyData == System.Windows.Forms.Keys.Escape)
            {
                DialogResult = System.Windows.Forms.DialogResult.Cancel;
                // Escape clears the result the same way Cancel does, so Color is null afterwards.
                actColor = null;
                this.Close();
                return true;
            }

            // Key presses aimed at the RGB or alpha picker are handed to that picker, and its
            // TryKey result decides whether the key counts as handled; such keys never reach the
            // base form handling.
            if (msg.HWnd == pickerRgb.Handle) return pickerRgb.TryKey(keyData);
            if (msg.HWnd == pickerAlpha.Handle) return pickerAlpha.TryKey(keyData);
            return base.ProcessCmdKey(ref msg, keyData);
        }

        private void pickerRgb_ColorChanged(object sender, EventArgs e)
        {
            // The notReadFromPicker flag is tested here, but no line in this class ever sets
            // that flag, so the picker colour is always read.
            if (!eventChangeAction.HasFlag(EventChangeAction.notReadFromPicker))
                winColor = pickerRgb.ActColor;
            // The ARGB and HSL boxes and the alpha picker are rewritten only when the RGB picker
            // has focus. A change made through a box sets pickerRgb.ActColor and raises this event
            // again, and the boxes must not be overwritten while the user is typing in them.
            if (ActiveControl == pickerRgb)
            {
                winColor = pickerRgb.ActColor;
                WriteColorARGB();
                WriteColorHSL();
                if (pickerAlpha.Visible) pickerAlpha.ActColor = winColor;
            }

            if (actColor is System.Drawing.Color)
            {
                actColor = pickerRgb.ActColor;
            }
            else if (actColor is StColor stCol && actPicker == pickerRgb)
            {
                Color c =pickerRgb.ActColor;
                // Only R, G and B go into the StColor; its transparency is kept separately as a
                // percent.
                stCol.SetRGB(c.R, c.G, c.B);
            }
            Invalidate();
        }

        private void pickerAci_ColorChanged(object sender, EventArgs e)
        {
            winColor = pickerAci.ActColor;
            if (pickerAlpha.Visible)
            {
                // The palette colour carries no useful alpha, so the alpha already chosen in the
                // alpha picker is put back on it before it is shown.
                winColor = System.Drawing.Color.FromArgb(pickerAlpha.ActColor.A, winColor);
                pickerAlpha.ActColor = winColor;
            }
            WriteColorARGB();
            WriteColorHSL();
            // The index is copied back into the StColor so that the returned Color follows the
            // palette choice.
            if (actColor is StColor c) c.ColorIndex = pickerAci.ActColorIndex;
            Invalidate();
        }

        private void pickerAlpha_AlphaChanged(object sender, EventArgs e)
        {
            // Alpha changes apply only to a plain System.Drawing.Color; an StColor takes its
            // transparency in percent through pickerAlpha_PercentChanged instead.
            if (actColor is not System.Drawing.Color)
                return;
            winColor = pickerAlpha.ActColor;
            if (ActiveControl == pickerAlpha) WriteColorARGB();
            pickerRgb.ActColor = winColor;
            Invalidate();
        }

        private void pickerAlpha_PercentChanged(object sender, EventArgs e)
        {
            if (actColor is not StColor col)
                return;
            winColor = pickerAlpha.ActColor;
            col.TransparencyPercent = pickerAlpha.ActPercent;
            WriteColorARGB();
            pickerRgb.ActColor = winColor;
            Invalidate();
        }

        /// <summary>
        /// Any value of RGB has changed (R, G, B)
        /// </summary>
        /// <param name="sender"><see cref="StNumberBox"/></param>
        /// <param name="e">empty</param>
        private void numBoxRGB_ValueChanged(object sender, EventArgs e)
        {
            if (sender == boxR)
                winColor = System.Drawing.Color.FromArgb(winColor.A, boxR.ActValue, winColor.G, winColor.B);
            else if (sender == boxG)
                winColor = System.Drawing.Color.FromArgb(winColor.A, winColor.R, boxG.ActValue, winColor.B);
            else if (sender == boxB)
                winColor = System.Drawing.Color.FromArgb(winColor.A, winColor.R, winColor.G, boxB.ActValue);
            else return;
            pickerRgb.ActColor = winColor;
            if (pickerAlpha.Visible) pickerAlpha.ActColor = winColor;
        }

        /// <summary>
        /// Alpha value has changed
        /// </summary>
        /// <param name="sender"><see cref="StNumberBox"/></param>
        /// <param name="e">empty</param>
        private void numBoxA_ValueChanged(object sender, EventArgs e)
        {
            if (sender != boxA)
                return;
            // Changing alpha keeps R, G and B as they are. For example, entering 128 over
            // #FF336699 gives #80336699.
            winColor = System.Drawing.Color.FromArgb(boxA.ActValue, winColor.R, winColor.G, winColor.B);
            pickerRgb.ActColor = winColor;
            if (!pickerAlpha.Visible)
                return;
            pickerAlpha.ActAlpha = winColor.A;

            // An StColor stores transparency as a percent, so the value is taken back from the
            // alpha picker after it has converted ActAlpha.
            if (actColor is StColor c)
            {
                c.TransparencyPercent = pickerAlpha.ActPercent;
            }
        }

        /// <summary>
        /// Any value of HSL has changed (Hue, Saturation, Lightness)
        /// </summary>
        /// <param name="sender"><see cref="StNumberBox"/></param>
        /// <param name="e">empty</param>
        private void numBoxHSL_ValueChanged(object sender, EventArgs e)
        {
            // Any StNumberBox is accepted here. H, S and L are always read together because the
            // conversion needs all three.
            if (sender is not StNumberBox || eventChangeAction.HasFlag(EventChangeAction.writeBoxesHsl))
                return;
            Color newCol = StColorHelpers.ColorHslToRgb(boxH.ActValue, boxS.ActValue, boxL.ActValue);
            // HSL holds no alpha, so the alpha of the current colour is put back on the converted
            // colour.
            winColor = System.Drawing.Color.FromArgb(winColor.A, newCol);
            // The HSL boxes are not rewritten here. Rounding in a round trip would move the value
            // the user is typing.
            WriteColorARGB();
            pickerRgb.ActColor = winColor;
            if (pickerAlpha.Visible) pickerAlpha.ActColor = winColor;
        }
        #endregion

        #region Buttons
        private static void ButtonActivate(System.Windows.Forms.Button btn, bool isActive = true)
        {
            if (isActive)
            {
                btn.BackColor = StTheme.SelBack;
                btn.ForeColor = StTheme.SelText;
            }
            else
            {
                btn.BackColor = StTheme.Key;
                btn.ForeColor = StTheme.Label;
            }
        }

        private void btnShowAci_Click(object sender, EventArgs e)
        {
            if (actPicker == pickerAci)
                return;
            actPicker = pickerAci;
            ButtonActivate(btnShowAci);
            ButtonActivate(btnShowRgb, false);
            pickerRgb.Visible = false;
            pickerAci.Visible = true;
            SetReadOnly(panelARGB);
            SetReadOnly(panelHSL);
            if (actColor is StColor c)
            {
                // Setting the index and then reading it back lets the picker normalise the index,
                // for ByLayer and ByBlock, before it is stored in the StColor.
                pickerAci.ActColorIndex = c.ColorIndex;
                c.ColorIndex = pickerAci.ActColorIndex; // ByLayer and ByBlock 
            }
            if (pickerAlpha.Visible)
            {
                // The current alpha is kept when the view changes to the palette, so transparency
                // survives the switch.
                winColor = System.Drawing.Color.FromArgb(winColor.A, pickerAci.ActColor);
                pickerAlpha.ActColor = winColor;
            }
            else
            {
                winColor = pickerAci.ActColor;
            }
            WriteColorARGB();
            WriteColorHSL();
            Invalidate();
        }

        private void btnShowRgb_Click(object sender, EventArgs e)
        {
            if (actPicker == pickerRgb)
                return;
            actPicker = pickerRgb;
            ButtonActivate(btnShowAci, false);
            ButtonActivate(btnShowRgb);
            pickerRgb.Visible = true;
            pickerAci.Visible = false;
            // The RGB and HSL boxes can be edited only while the true-colour picker is shown; the
            // index view makes them read-only.
            SetReadOnly(panelARGB, false);
            SetReadOnly(panelHSL, false);
            pickerRgb.ActColor = winColor;
            if (pickerAlpha.Visible) pickerAlpha.ActColor = winColor;
        }
        #endregion

        private void checkBoxSmoothing_CheckedChanged(object sender, EventArgs e)
        => Invalidate();


        /// <summary>
        /// Close if not successfull
        /// </summary>
        /// <param name="sender">null</param>
        /// <param name="e">null</param>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            // actColor is cleared before closing, so the Color property reports null after Cancel.
            actColor = null;
            DialogResult = System.Windows.Forms.DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// Close if successfull
        /// </summary>
        /// <param name="sender">null</param>
        /// <param name="e">null</param>
        private void btnOk_Click(object sender, EventArgs e)
        {
            DialogResult = System.Windows.Forms.DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Drawing a color reference in the dialog box 
        /// </summary>
        /// <param name="e">PaintEventArgs</param>
        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            // The left half of the swatch shows the colour fully opaque. The right half shows it
            // with its alpha over the checker pattern of the model background, so the two halves
            // can be compared.
            Color trueCol = System.Drawing.Color.FromArgb(255, winColor);
            Rectangle actRect = rectViewColor;
            // With the default 70 by 40 rectangle each half is 35 wide, and the right half starts
            // at X 516.
            actRect.Width /= 2;
            Rectangle otherRect = actRect;
            otherRect.X = actRect.Right;
            using (Brush brush = new System.Drawing.SolidBrush(trueCol))
            {
                g.FillRectangle(brush, actRect);
            }

            // The pattern image is drawn from its top-left corner at the size of the half
            // rectangle, so it is cropped rather than scaled.
            g.DrawImage(StColorHelpers.PatternFor(cadBackModel), otherRect.X, otherRect.Y, new Rectangle(0, 0, otherRect.Width, otherRect.Height), GraphicsUnit.Pixel);

            using (Brush brush = new System.Drawing.SolidBrush(winColor))
            {
                g.FillRectangle(brush, otherRect);
            }
            g.DrawRectangle(StThemeForms.FramePen, rectViewColor.X, rectViewColor.Y, rectViewColor.Width - 1, rectViewColor.Height - 1);

            if (!DialogStyle.HasFlag(DialogStyleFlags.accesViewContext))
                return;
            actRect = rectViewContext;
            // The context view is split into a model-space half on top and a paper-space half
            // below; with a height of 100 each half is 50.
            actRect.Height /= 2;
            otherRect = actRect;
            otherRect.Y = actRect.Bottom;
            using (Brush brush = new SolidBrush(cadBackModel))
                g.FillRectangle(brush, actRect);
            using (Brush brush = new SolidBrush(cadBackPaper))
                g.FillRectangle(brush, otherRect);
            g.DrawRectangle(StThemeForms.FramePen, rectViewContext.X, rectViewContext.Y, rectViewContext.Width - 1, rectViewContext.Height - 1);

            if (checkBoxSmoothing.Checked)
            {
                g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SystemDefault;
                g.SmoothingMode = SmoothingMode.AntiAlias;
            }
            string txtModel = StLng.Get("dlgColor_model");
            string txtPaper = StLng.Get("dlgColor_paper");
            var sizeModel = g.MeasureString(txtModel, Font);
            var sizePaper = g.MeasureString(txtPaper, Font);
            var modelPoint = new PointF(rectViewContext.X + (rectViewContext.Width - sizeModel.Width) / 2,
                rectViewContext.Top + 2);
            var paperPoint = new PointF(rectViewContext.X + (rectViewContext.Width - sizePaper.Width) / 2,
                rectViewContext.Bottom - sizePaper.Height - 3);
            using (Brush brush = new System.Drawing.SolidBrush(winColor))
            {
                g.DrawString(txtModel, Font, brush, modelPoint);
                g.DrawString(txtPaper, Font, brush, paperPoint);
            }
            // The shape size comes from the view height. With a height of 100, szShapeHeight is 42
            // and szShapeWidth is 21, so the ellipse is 21 by 42 and stays centred.
            int szShapeHeight = rectViewContext.Height - 58;
            int szShapeWidth = szShapeHeight / 2;
            Rectangle rectCircle = new Rectangle(
                rectViewContext.X + (rectViewContext.Width - szShapeWidth) / 2,
                rectViewContext.Y + (rectViewContext.Height - szShapeHeight) / 2, szShapeWidth, szShapeHeight);
            Point rotCenter = new Point(rectViewContext.X + rectViewContext.Width / 2, rectViewContext.Y + rectViewContext.Height / 2);
            // The ellipse and square are rotated 35 degrees about the centre of the view. The
            // transform must be reset before the later drawing.
            g.TranslateTransform(rotCenter.X, rotCenter.Y);
            g.RotateTransform(35);
            g.TranslateTransform(-rotCenter.X, -rotCenter.Y);
            using (var pen = new Pen(winColor, 1))
            {
                g.DrawEllipse(pen, rectCircle);
                rectCircle.Inflate(4, 4);
                g.DrawRectangle(pen, rectCircle);

            }
            g.ResetTransform();
            int szDot = 8;

            Rectangle rectDot = new Rectangle(
                rectViewContext.X + 5,
                rectViewContext.Y + (int)sizeModel.Height + 5, szDot, szDot);
            Rectangle rectDot2 = new Rectangle(
                rectViewContext.Right - szDot - 5,
                rectViewContext.Bottom - (int)sizePaper.Height - szDot - 5,
                szDot, szDot);

            using (Pen pen = new Pen(winColor, 1))
            {
                g.DrawEllipse(pen, rectDot);
                g.DrawEllipse(pen, rectDot2);
                g.DrawLine(pen, rectDot.X - 1, rectDot.Bottom + 4, rectDot.Right + 1, rectDot.Bottom + 4);
                g.DrawLine(pen, rectDot.X - 1, rectDot.Bottom + 7, rectDot.Right + 1, rectDot.Bottom + 7);
                g.DrawLine(pen, rectDot.X - 1, rectDot.Bottom + 10, rectDot.Right + 1, rectDot.Bottom + 10);

                g.DrawLine(pen, rectDot.Right + 4, rectDot.Top - 1, rectDot.Right + 4, rectDot.Bottom + 1);
                g.DrawLine(pen, rectDot.Right + 7, rectDot.Top - 1, rectDot.Right + 7, rectDot.Bottom + 1);
                g.DrawLine(pen, rectDot.Right + 10, rectDot.Top - 1, rectDot.Right + 10, rectDot.Bottom + 1);

                g.DrawLine(pen, rectDot2.X - 1, rectDot2.Top - 4, rectDot2.Right + 1, rectDot2.Top - 4);
                g.DrawLine(pen, rectDot2.X - 1, rectDot2.Top - 7, rectDot2.Right + 1, rectDot2.Top - 7);
                g.DrawLine(pen, rectDot2.X - 1, rectDot2.Top - 10, rectDot2.Right + 1, rectDot2.Top - 10);

                g.DrawLine(pen, rectDot2.X - 4, rectDot2.Top - 1, rectDot2.X - 4, rectDot2.Bottom + 1);
                g.DrawLine(pen, rectDot2.X - 7, rectDot2.Top - 1, rectDot2.X - 7, rectDot2.Bottom + 1);
                g.DrawLine(pen, rectDot2.X - 10, rectDot2.Top - 1, rectDot2.X - 10, rectDot2.Bottom + 1);
            }
        }

        // Unit-test accessors: expose the composed pickers.
        internal StColorPickerAci PickerAciForTest => pickerAci;
        internal StColorPickerRgb PickerRgbForTest => pickerRgb;
    }
}
