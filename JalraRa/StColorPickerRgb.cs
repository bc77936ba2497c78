/*
 * Draws an RGB cube whose front face is a red-by-green slice, pushed back along the diagonal by
 * the blue value. The user changes the color by clicking the slice, by dragging one of four grips,
 * or through TryKey. PaintCube rebuilds rectSlide and all grip rectangles from actColor on each
 * paint, and the mouse handlers hit-test against the rectangles left by the last paint.
 * colorChangedType names the hovered or dragged grip and isMouseLDown marks a drag: OnMouseDown
 * sets them, OnMouseMove reads them to map the pointer to a channel, and EndDrag clears them.
 * Color changes made by mouse, keys or ActColor go through OnColorChanged, which repaints and
 * raises ColorChanged.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;

using System.ComponentModel;

namespace JalraRa
{
    /// <summary>
    /// A 3D RGB color picker
    /// </summary>
    internal class StColorPickerRgb : UserControl
    {
        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public StColorPickerRgb()
        {
            // Must run before any property setter, because the AllowCheckApplyAlpha and
            // ApplyAlphaToCube setters write to checkShowAlpha, which is created here.
            InitializeComponent();
        }
        
        #endregion

        #region Component Designer generated code

        /// <summary>
        /// The minimum and maximum size are both 450x450, so the control cannot be resized; this
        /// matches PaintCube's fixed pixel geometry from pictureBegin and the 450x450 scratch
        /// bitmaps of the test helpers.
        /// </summary>
        private void InitializeComponent()
        {
            checkShowAlpha = new CheckBox();
            SuspendLayout();
            // 
            // checkShowAlpha
            // 
            checkShowAlpha.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            checkShowAlpha.AutoSize = true;
            checkShowAlpha.BackColor = Color.Transparent;
            checkShowAlpha.Location = new Point(9, 422);
            checkShowAlpha.Name = "checkShowAlpha";
            checkShowAlpha.Size = new Size(126, 19);
            checkShowAlpha.TabIndex = 0;
            checkShowAlpha.Text = "Show transparency";
            checkShowAlpha.UseVisualStyleBackColor = true;
            checkShowAlpha.CheckedChanged += new EventHandler(checkShowAlpha_CheckedChanged);
            // 
            // StColorPickerRgb
            // 
            AutoScaleMode = AutoScaleMode.None;
            Controls.Add(checkShowAlpha);
            DoubleBuffered = true;
            Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, 238);
            MaximumSize = new Size(450, 450);
            MinimumSize = new Size(450, 450);
            Name = "StColorPickerRgb";
            Size = new Size(450, 450);
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion

        /// <summary>
        /// Writes the field rather than ApplyAlphaToCube, so a Checked change made by that setter
        /// comes back here only to store the same value and repaint again, without looping.
        /// </summary>
        private void checkShowAlpha_CheckedChanged(object sender, EventArgs e)
        {
            CheckBox cb = sender as CheckBox;
            if(cb == null) return;
            applyAlphaToCube = cb.Checked;
            Invalidate();
        }

        #region Properties

        /// <summary>
        /// Gets whether the control has the focus
        /// </summary>
        public bool IsOn => (state & FlagFocused) == FlagFocused;

        /// <summary>
        /// Gets or sets the allowsCheckApplyAlpha
        /// </summary>
        [Browsable(false),
         DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool AllowCheckApplyAlpha
        {
            get => allowCheckApplyAlpha;
            set
            {
                // The guard matters at start-up: the field starts false while the check box starts
                // visible, so setting false changes nothing here and OnLoad has to apply the
                // visibility.
                if(allowCheckApplyAlpha == value)
                    return;
                allowCheckApplyAlpha = value;
                checkShowAlpha.Visible = allowCheckApplyAlpha;
            }
        } //prop.  AllowCheckApplyAlpha     

        /// <summary>
        /// Gets or Sets a value indicating if the cube should be visualized with transparent color
        /// </summary>
        [Browsable(false),
         DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool ApplyAlphaToCube
        {
            get => applyAlphaToCube;
            set
            {
                if(applyAlphaToCube == value)
                    return;
                applyAlphaToCube = value;
                // The field is set first, so the CheckedChanged handler fired by this line reads
                // and stores the same value.
                checkShowAlpha.Checked = value;
                Invalidate();
            }
        } //prop.  ApplyAlphaToCube

        /// <summary>
        /// Raised when the color changed
        /// </summary>
        [Browsable(true),
         Category("Action"),
         Description("Raised when the color changed")]
        public event EventHandler ColorChanged;

        /// <summary>
        /// Gets the picked color 
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Color ActColor
        {
            get => actColor;
            set
            {
                // Color's == also compares whether a color is a named one, so a named color and an
                // equal ARGB value count as different and still raise ColorChanged.
                if(value == actColor)
                    return;
                actColor = value;
                // Going through OnColorChanged makes a set from code repaint and notify just like
                // user input.
                OnColorChanged();
            }
        } //prop. ActColor

        #endregion

        #region Methods & Overrides

        /// <summary>
        /// Should be fired, if the picked color has changed
        /// </summary>
        public virtual void OnColorChanged()
        {
            // The repaint is skipped while hidden, but ColorChanged is raised either way, so
            // listeners are notified even for a hidden picker.
            if(Visible)
                Invalidate();

            ColorChanged?.Invoke(this, EventArgs.Empty);
        } // OnColorChanged()

        /// <summary>
        /// Undoes what OnMouseDown set up for a drag. The isMouseLDown guard keeps Cursor.Show
        /// paired with the one Cursor.Hide of that drag, because show and hide calls are counted.
        /// It also makes repeated calls from OnLeave, OnMouseUp and capture loss harmless. Clearing
        /// colorChangedType removes the grip highlight until the next mouse move hit-tests again.
        /// </summary>
        private void EndDrag()
        {
            if(isMouseLDown == false)
                return;
            Cursor.Show();
            showZoom = false;
            isMouseLDown = false;
            colorChangedType = ' ';
            Invalidate();
        } // EndDrag()

        /// <summary>
        /// Triggered when the user moves the mouse over the control
        /// </summary>
        /// <param name="e">Always <c>EventArgs.Empty</c></param>
        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);
            state |= FlagMouseOver;
        }

        /// <summary>
        /// Triggered when the user moves the mouse out of the control
        /// </summary>
        /// <param name="e">Always <c>EventArgs.Empty</c></param>
        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            state &= ~FlagMouseOver;
            // A fast exit sends no move off the grip, so its hover ends here.
            if(!isMouseLDown && colorChangedType != ' ') { colorChangedType = ' '; Invalidate(); }
        }

        protected override void OnEnter(EventArgs e)
        {
            base.OnEnter(e);
            // FlagFocused tracks keyboard focus; IsOn reads it to draw the focus frame.
            state |= FlagFocused;
            // Repaints so PaintCube draws or removes the focus frame through IsOn.
            Invalidate();
        }

        protected override void OnLeave(EventArgs e)
        {
            base.OnLeave(e);
            // Ends a running drag before focus is cleared; ColorChanged is not raised here, though
            // the drag already raised it on each move.
            EndDrag();
            state &= ~FlagFocused;
            Invalidate();
        }

        /// <inheritdoc/>
        protected override void OnMouseCaptureChanged(EventArgs e)
        {
            // Capture loss, for example when another window takes the mouse mid-drag, ends the
            // drag like a button release and raises ColorChanged once more. Once EndDrag has run,
            // this guard and the one in OnMouseUp return early, so whichever handler comes second
            // raises nothing.
            base.OnMouseCaptureChanged(e);
            if(isMouseLDown == false)
                return;
            EndDrag();
            OnColorChanged();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Applies the visibility that the property guard may have skipped: the check box is
            // created visible while allowCheckApplyAlpha starts false, so without this line it
            // would show by default.
            checkShowAlpha.Visible = allowCheckApplyAlpha;
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            // Skips the click while a drag is flagged, so a press on a grip does not also jump the
            // color to the clicked point.
            if(isMouseLDown == true)
                return;
            if(rectSlide.Contains(e.Location))
            {
                // Red is the distance from the slice's left edge and green the distance up from
                // its bottom. For example, with rectSlide at (157, 157, 255, 255), a click at
                // (227, 312) gives red 70 and green 412 - 312 = 100. Blue and alpha are kept, and
                // the clamps hold both values within 0..255.
                int red = Math.Min(255, Math.Max(0, e.X - rectSlide.X));
                int green = Math.Min(255, Math.Max(0, rectSlide.Bottom - e.Y));
                actColor = Color.FromArgb(actColor.A, red, green, actColor.B);
                OnColorChanged();
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if(e.Button != MouseButtons.Left)
                return;
            if(isMouseLDown == true)
                return;

            // The slide grip is tested first, so it wins where it overlaps a channel grip. It
            // needs no start point or start value, because a slide drag reads the absolute pointer
            // position.
            if(rectGripSlide.Contains(e.Location))
            {
                isMouseLDown = true;
                colorChangedType = 'C';
                Cursor.Hide();
                return;
            }

            // Channel grips store the channel's value at the press, and later moves add their
            // offset from mouseDownStart to it, so the channel does not jump when the press lands
            // off the grip's center.
            bool gripChoosen = false;
            if(rectGripR.Contains(e.Location))
            {
                colorChangedType = 'R';
                mouseDownValue = actColor.R;
                gripChoosen = true;
            }
            else if(rectGripG.Contains(e.Location))
            {
                colorChangedType = 'G';
                mouseDownValue = actColor.G;
                gripChoosen = true;
            }
            else if(rectGripB.Contains(e.Location))
            {
                colorChangedType = 'B';
                mouseDownValue = actColor.B;
                gripChoosen = true;
            }

            if(!gripChoosen)
                return;

            // A press outside every grip starts no drag; picking a point in the slice is left to
            // OnMouseClick.
            Cursor.Hide();
            isMouseLDown = true;
            mouseDownStart = e.Location;
            Invalidate();
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if(isMouseLDown == false || e.Button != MouseButtons.Left)
                return;
            // Only a left release ends a drag: EndDrag restores the cursor, then a last
            // ColorChanged is raised with the final color.
            EndDrag();
            OnColorChanged();
        } // OnMouseUp()

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            // Without a drag, a move only updates which grip is hovered and repaints when that
            // changes. The test order matches OnMouseDown, so the highlighted grip is the one a
            // press would pick.
            if(!isMouseLDown)
            {
                char prevType = colorChangedType;
                if(rectGripSlide.Contains(e.Location))
                {
                    colorChangedType = 'C';
                }
                else if(rectGripR.Contains(e.Location))
                {
                    colorChangedType = 'R';
                }
                else if(rectGripG.Contains(e.Location))
                {
                    colorChangedType = 'G';
                }
                else if(rectGripB.Contains(e.Location))
                {
                    colorChangedType = 'B';
                }
                else
                {
                    colorChangedType = ' ';
                }

                if(prevType != colorChangedType) Invalidate();
                return;
            }

            // The offset from the press point; the slide grip ignores it and uses the absolute
            // position instead.
            PointF move = new PointF(e.X - mouseDownStart.X, e.Y - mouseDownStart.Y);

            int diff;
            int alpha = actColor.A;
            int red = actColor.R;
            int green = actColor.G;
            int blue = actColor.B;
            if(colorChangedType == 'C')
            {
                // Same mapping as OnMouseClick, but not limited to rectSlide, so dragging past the
                // slice pins the value at 0 or 255.
                red = Math.Min(255, Math.Max(0, e.X - rectSlide.X));
                green = Math.Min(255, Math.Max(0, rectSlide.Bottom - e.Y));
            }
            else if(colorChangedType == 'B')
            {
                PointF[] pts = {move};
                using(Matrix matrix = new Matrix())
                {
                    matrix.Rotate(135);
                    matrix.TransformPoints(pts);
                }

                // The drag vector is rotated by 135 degrees so the diagonal blue axis becomes the
                // X axis, and dividing by s_invSqrt2 (1/sqrt(2)) is a second scaling step; e.g. a
                // move of (-10, -10) rotates to about (14.14, 0) and gives a diff of 20.
                diff = (int)Math.Round(pts[0].X / s_invSqrt2, 0, MidpointRounding.AwayFromZero);
                if(diff == 0)
                    return;
                // The grip then follows the pointer: PaintCube shifts the front face by -blue/2 on
                // each axis, so the example's +20 blue moves the face and its grip by (-10, -10),
                // the same as the drag. With a start value of 100, that drag gives blue 120.
                blue = Math.Min(255, Math.Max(0, mouseDownValue + diff));
            }
            else if(colorChangedType == 'R')
            {
                // The horizontal offset is truncated to whole pixels, and one pixel right adds one
                // to red. For example, start 100 moved 30 px right gives 130, clamped to 0..255. A
                // zero offset returns without raising ColorChanged.
                diff = (int)move.X;
                if(diff == 0)
                    return;
                red = Math.Min(255, Math.Max(0, mouseDownValue + diff));
            }
            else if(colorChangedType == 'G')
            {
                diff = (int)move.Y;
                if(diff == 0)
                    return;
                // The vertical offset is subtracted because screen Y grows downward, so dragging
                // up raises green, matching the grip drawn at rightBottom.Y - green.
                green = Math.Min(255, Math.Max(0, mouseDownValue - diff));
            }

            // The field is written directly, skipping ActColor's equality check, so ColorChanged
            // is raised on each move that passes the checks above, even when clamping leaves the
            // value unchanged.
            actColor = Color.FromArgb(alpha, red, green, blue);
            OnColorChanged();
        } // OnMouseMove()

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            // Shift during a slide-grip drag opens the zoom grid drawn at the end of PaintCube.
            if(colorChangedType == 'C' && isMouseLDown && e.KeyCode == Keys.ShiftKey)
            {
                showZoom = true;
                Invalidate();
            }
        } // OnKeyDown()

        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            // Releasing any key closes the zoom, not only Shift.
            if(showZoom)
            {
                showZoom = false;
                Invalidate();
            }
        } // OnKeyUp()

        /// <summary>
        /// Tries to handle a pressed key
        /// </summary>
        /// <param name="keyData">The key data to process</param>
        /// <returns>True, if the key was processed</returns>
        public bool TryKey(Keys keyData)
        {
            // Keys are refused while a grip is hovered or dragged, since colorChangedType then
            // holds a channel letter; returning false leaves the key to the caller.
            if(colorChangedType != ' ') return false;
            int keyValue = (int)keyData;
            bool sh = false;
            // The Keys.Shift bit is removed so the switch matches the bare key code, and it
            // selects the larger step.
            if((keyData & Keys.Shift) == Keys.Shift)
            {
                sh = true;
                // Only the Shift bit is cleared; other modifiers stay in keyValue, so for example
                // Ctrl+Up matches no case and returns false.
                keyValue -= (int)Keys.Shift;
            }

            int alpha = actColor.A;
            int red = actColor.R;
            int green = actColor.G;
            int blue = actColor.B;
            // Arrows move green and red by 1, or by 5 with Shift; for example, Shift+Right on red
            // 253 gives 255 after clamping. The page keys move by 20, and there Shift picks red
            // instead of green rather than a larger step. Home/Add and End/Subtract move blue.
            switch(keyValue)
            {
                case (int)Keys.Up: // Green up
                    green = Math.Min(255, green + (sh ? 5 : 1));
                    break;
                case (int)Keys.Down: // Green down
                    green = Math.Max(0, green - (sh ? 5 : 1));
                    break;
                case (int)Keys.Right: // Red up
                    red = Math.Min(255, red + (sh ? 5 : 1));
                    break;
                case (int)Keys.Left: // Red down
                    red = Math.Max(0, red - (sh ? 5 : 1));
                    break;
                case (int)Keys.PageUp: // Red/Green up
                    if(sh)
                        red = Math.Min(255, red + 20);
                    else
                        green = Math.Min(255, green + 20);
                    break;
                case (int)Keys.PageDown: // Red/Green down
                    if(sh)
                        red = Math.Max(0, red - 20);
                    else
                        green = Math.Max(0, green - 20);
                    break;
                case (int)Keys.Home: // Blue up
                case (int)Keys.Add:
                    blue = Math.Min(255, blue + (sh ? 5 : 1));
                    break;
                case (int)Keys.End: // Blue down
                case (int)Keys.Subtract:
                    blue = Math.Max(0, blue - (sh ? 5 : 1));
                    break;
                // Any other key leaves the color untouched.
                default: return false;
            }

            // Alpha is carried over unchanged from the previous color.
            actColor = Color.FromArgb(alpha, red, green, blue);
            OnColorChanged();
            return true;
        } // TryKey()

        /// <inheritdoc/>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            PaintCube(e.Graphics);
        } // OnPaint()

        /// <summary>
        /// Draws the cube for actColor and recomputes rectSlide, rectGripSlide and the three
        /// channel grip rectangles that the mouse handlers hit-test. The steps run in order: top
        /// and left faces under a clip, the front face, edge lines, the channel grips, the slide
        /// grip with its guides, and the zoom grid only while showZoom is set.
        /// </summary>
        internal void PaintCube(Graphics g)
        {
            if(IsOn)
                g.DrawRectangle(StThemeForms.LabelPen, 0, 0, Width - 1, Height - 1);

            int alpha = actColor.A;
            int red = actColor.R;
            int green = actColor.G;
            int blue = actColor.B;
            g.SmoothingMode = SmoothingMode.AntiAlias;

            // The front face sits offFaces = 127.5 - blue/2 from pictureBegin on both axes, so
            // blue 0 puts it at (157.5, 157.5) and blue 255 at (30, 30). Excluding the 510-pixel
            // square from that corner removes everything right of and below the front face, so the
            // top and left faces show only the part of the cube behind the slice.
            float cv = 127.5f;
            float shift = blue * -.5f;
            float offFaces = cv + shift;
            float x = pictureBegin.X + offFaces;
            float y = pictureBegin.Y + offFaces;
            g.SetClip(new RectangleF(x, y, 510, 510), CombineMode.Exclude);

            bool isApply = applyAlphaToCube;
            // Matrix33 scales each pixel's alpha: with alpha 128 the faces are drawn at 128/255,
            // about half opacity, and at 1 they stay opaque.
            float mx33 = isApply ? alpha / 255f : 1;
            cmFaces.Matrix33 = mx33;
            iaFaces.SetColorMatrix(cmFaces);
            // The checker is drawn under the faces only when transparency is shown and the color
            // is not fully opaque.
            Bitmap pattern = isApply && alpha < 255 ? StColorHelpers.PatternFor(CheckerBack) : null;

            // The three points are the destination's upper-left, upper-right and lower-left
            // corners, so the 256x256 source is sheared into the top face with corners (30, 30),
            // (286, 30) and (158, 158).
            destParaT[0] = new PointF(pictureBegin.X, pictureBegin.Y);
            destParaT[1] = new PointF(pictureBegin.X + 256, pictureBegin.Y);
            destParaT[2] = new PointF(pictureBegin.X + 128, pictureBegin.Y + 128);
            if(pattern != null)
                g.DrawImage(pattern, destParaT, s_sourceRec, GraphicsUnit.Pixel);
            if(isApply)
                g.DrawImage(StColorHelpers.FaceTop, destParaT, s_sourceRec, GraphicsUnit.Pixel, iaFaces);
            else 
                g.DrawImage(StColorHelpers.FaceTop, destParaT, s_sourceRec, GraphicsUnit.Pixel);

            // The same shearing gives the left face its corners (30, 30), (158, 158) and (30,
            // 286).
            PointF beginParaS = new PointF(pictureBegin.X, pictureBegin.Y);
            PointF endParaS = new PointF(pictureBegin.X + 128, pictureBegin.Y + 128);
            destParaS[0] = beginParaS;
            destParaS[1] = endParaS;
            destParaS[2] = new PointF(pictureBegin.X, beginParaS.Y + 256);
            if(pattern != null)
                g.DrawImage(pattern, destParaS, s_sourceRec, GraphicsUnit.Pixel);
            if(isApply)
                g.DrawImage(StColorHelpers.FaceLeft, destParaS, s_sourceRec, GraphicsUnit.Pixel, iaFaces);
            else
                g.DrawImage(StColorHelpers.FaceLeft, destParaS, s_sourceRec, GraphicsUnit.Pixel);

            g.DrawLine(SystemPens.ActiveBorder, beginParaS, endParaS);
            // The clip must be cleared before the front face is drawn, because that face lies
            // inside the excluded area.
            g.ResetClip();

            cmFront.Matrix33 = mx33;
            // Matrix42 is the translation term for blue, so blue/255 is added to every pixel's
            // blue, tinting the front face with the current blue.
            cmFront.Matrix42 = blue / 255f;
            iaFront.SetColorMatrix(cmFront);
            // The face corner is rounded away from zero to whole pixels: blue 0 gives 157.5 and so
            // 158, and blue 1 gives 157. rectSlide is 255 square, and the mouse handlers measure
            // green up from its Bottom.
            int xx = (int)Math.Round(x, 0, MidpointRounding.AwayFromZero);
            int yy = (int)Math.Round(y, 0, MidpointRounding.AwayFromZero);
            rectSlide = new Rectangle(xx, yy, 255, 255);
            if(pattern != null)
                g.DrawImage(pattern, rectSlide, 0, 0, 255, 255, GraphicsUnit.Pixel);
            g.DrawImage(StColorHelpers.FaceFront, rectSlide, 0, 0, 255, 255, GraphicsUnit.Pixel, iaFront);

            PointF leftTop = new PointF(x, y);
            PointF rightTop = new PointF(x + rectSlide.Width, y);
            PointF leftBottom = new PointF(x, y + rectSlide.Height);
            PointF rightBottom = new PointF(x + rectSlide.Width, y + rectSlide.Height);
            // At blue 255 these two edges coincide with the outer edges of the top and left faces,
            // and they are not drawn.
            if(blue != 255)
            {
                g.DrawLine(SystemPens.ActiveBorder, leftTop, rightTop);
                g.DrawLine(SystemPens.ActiveBorder, leftTop, leftBottom);
            }

            // The back corners are where the front face sits at blue 0, offset 127.5; dashed lines
            // join them to the current front corners to show depth.
            PointF topFace = new PointF(pictureBegin.X + cv, pictureBegin.Y + cv);
            PointF rightFace = new PointF(topFace.X + 255, topFace.Y);
            PointF leftFace = new PointF(topFace.X, topFace.Y + 255);
            PointF bottomFace = new PointF(rightFace.X, leftFace.Y);

            penDash.Color = SystemColors.ActiveBorder;
            g.DrawLine(penDash, rightFace, rightTop);
            g.DrawLine(penDash, leftFace, leftBottom);
            g.DrawLine(penDash, bottomFace, rightBottom);
            // At blue 0 the front face sits on these back corners, so these two lines would lie on
            // its own border and are left out.
            if(blue != 0)
            {
                g.DrawLine(penDash, rightFace, bottomFace);
                g.DrawLine(penDash, leftFace, bottomFace);
            }

            // The blue grip sits 12 px out along the diagonal from the front face's bottom-left
            // corner, so it travels diagonally with blue, and its 12x12 hit rectangle is centered
            // on the line end. For example, blue 0 gives a line end at (145.5, 424.5) and a
            // rectangle starting at (139.5, 418.5).
            PointF lineStart = new PointF(leftBottom.X - 3, leftBottom.Y + 3);
            PointF lineEnd = new PointF(leftBottom.X - 12, leftBottom.Y + 12);
            g.DrawLine(s_penBlueLine, lineStart, lineEnd);
            rectGripB = new RectangleF(lineEnd.X - 6, lineEnd.Y - 6, 12, 12);
            if(colorChangedType != 'B')
                g.FillEllipse(Brushes.Blue, rectGripB);
            else
            {
                g.FillEllipse(Brushes.DarkOrange, rectGripB);
                g.DrawEllipse(s_penBlueLine, rectGripB);
            }

            // The red grip hangs below the bottom edge at an X offset of red, so red 0 sits at the
            // left corner and 255 at the right.
            lineStart = new PointF(leftBottom.X + red, leftBottom.Y + 4);
            lineEnd = new PointF(lineStart.X, lineStart.Y + 14);
            g.DrawLine(Pens.Red, lineStart, lineEnd);
            rectGripR = new RectangleF(lineEnd.X - 6, lineEnd.Y - 6, 12, 12);
            if(colorChangedType != 'R')
                g.FillEllipse(Brushes.Red, rectGripR);
            else
            {
                g.FillEllipse(Brushes.DarkOrange, rectGripR);
                g.DrawEllipse(Pens.Red, rectGripR);
            }

            // The green grip sits right of the right edge, green pixels up from the bottom.
            lineStart = new PointF(rightBottom.X + 4, rightBottom.Y - green);
            lineEnd = new PointF(lineStart.X + 14, lineStart.Y);
            g.DrawLine(Pens.Green, lineStart, lineEnd);
            rectGripG = new RectangleF(lineEnd.X - 6, lineEnd.Y - 6, 12, 12);
            if(colorChangedType != 'G')
                g.FillEllipse(Brushes.Green, rectGripG);
            else
            {
                g.FillEllipse(Brushes.DarkOrange, rectGripG);
                g.DrawEllipse(Pens.Green, rectGripG);
            }

            g.SmoothingMode = SmoothingMode.None;
            // From rectSlide, as the mouse handlers map it, so the grip sits where a drag reads it.
            int cx = rectSlide.X + red;
            int cy = rectSlide.Bottom - green;
            rectGripSlide = new Rectangle(cx - 4, cy - 4, 9, 9);

            // Grip and guide are black over bright areas where red + green exceeds 240 (for
            // example 100 + 150 = 250), or where the checker shows through at alpha below 180;
            // otherwise they are white. && binds tighter than ||.
            Color color = red + green > 240 || pattern != null && alpha < 180 ? Color.Black : Color.White;
            penGrip.Color = color;
            penGrip.Width = 1;
            penGuide.Color = color;

            Rectangle rect = rectGripSlide;
            // While hovered but not dragged, the grip is drawn 2 px thick and 11x11, and the
            // enlarged rectangle is kept as the hit area, so the hover holds at its rim.
            if(colorChangedType == 'C' && !isMouseLDown)
            {
                penGrip.Width = 2;
                rect.Inflate(1, 1);
                rectGripSlide = rect;
            }
            g.DrawRectangle(penGrip, rect);
            // Dashed guides run from the grip to the right edge and to the bottom edge, where the
            // green and red grips sit; each is skipped when its channel is 0 or 255.
            if(green > 0 && green < 255)
                g.DrawLine(penGuide, new Point(cx + 5, cy), new Point((int)rightTop.X, cy));
            if(red > 0 && red < 255)
                g.DrawLine(penGuide, new Point(cx, cy + 5), new Point(cx, (int)leftBottom.Y));

            if(!showZoom)
                return;

            // The zoom box sits 30 px below and right of the grip, or, for blue below 128, 30 px
            // above and left. At blue 0 the slice spans 158..413, so a grip near its lower right
            // corner plus 30 px and the 56-pixel box would end near 499, past the 450-pixel
            // control.
            int mx = cx + 30;
            int my = cy + 30;
            if(blue < 128)
            {
                mx = cx - 30 - 56;
                my = cy - 30 - 56;
            }

            Rectangle gridBounds = new Rectangle(mx, my, 56, 56);
            // Filled with the back color so the grid covers the cube beneath it, including cells
            // left blank.
            brushZoom.Color = BackColor;
            g.FillRectangle(brushZoom, gridBounds);

            penZoom.Color = Color.FromArgb(40, color.R, color.G, color.B);
            // Cells use the color's alpha only when the checker was drawn; otherwise they are
            // opaque.
            int a = pattern == null ? 255 : alpha;
            // A 7x7 grid of 8 px cells around the current color: column i is red - 3 + i, row j is
            // green - 3 + j counted up from the bottom, and values outside 0..255 leave their cell
            // blank. The center cell, i = j = 3, starts at offset (24, 24), which the outline
            // drawn after the loop marks.
            for(int i = 0; i < 7; i++)
            {
                int r = red - 3 + i;
                if(r < 0 || r > 255)
                    continue;
                int rx = gridBounds.X + i * 8;
                for(int j = 0; j < 7; j++)
                {
                    int gr = green - 3 + j;
                    if(gr < 0 || gr > 255)
                        continue;
                    Rectangle b = new Rectangle(rx, gridBounds.Bottom - j * 8 - 8, 8, 8);
                    brushZoom.Color = Color.FromArgb(a, r, gr, blue);
                    g.FillRectangle(brushZoom, b);
                    g.DrawRectangle(penZoom, b);
                }
            }

            penZoom.Color = Color.FromArgb(255, color.R, color.G, color.B);
            g.DrawRectangle(penZoom, gridBounds.X + 24, gridBounds.Y + 24, 8, 8);
            g.DrawRectangle(StThemeForms.ValuePen, gridBounds);
        }

        /// <summary>
        /// Benchmark: repaints the cube <paramref name="frames"/> times (full
        /// 450x450 assembly + a step color change per frame), restoring the
        /// control state afterwards. Returns the worst-case paint time in ms.
        /// </summary>
        internal double MeasurePaintMs(int frames)
        {
            // PaintCube overwrites the slide and grip rectangles, so they are saved with the color
            // and restored in finally, even if painting throws. The color field is written
            // directly, so the loop neither repaints the control nor raises ColorChanged.
            Color saved = actColor;
            Rectangle savedSlide = rectSlide, savedGrip = rectGripSlide;
            RectangleF savedR = rectGripR, savedG = rectGripG, savedB = rectGripB;
            double worst = 0;
            try
            {
                using(Bitmap bmp = new Bitmap(450, 450))
                using(Graphics g = Graphics.FromImage(bmp))
                {
                    // One untimed paint comes first, so first-use costs stay out of the result.
                    PaintCube(g);
                    Stopwatch sw = new Stopwatch();
                    for(int i = 0; i < frames; i++)
                    {
                        // Each frame gets a different opaque color, stepping red by 7, green by 13
                        // and blue by 3 modulo 256; for example, frame 40 gives (24, 8, 120).
                        actColor = Color.FromArgb(255, (i * 7) % 256, (i * 13) % 256, (i * 3) % 256);
                        sw.Restart();
                        g.Clear(SystemColors.Control);
                        PaintCube(g);
                        // A synchronous flush waits for the drawing to finish, so the timed span
                        // covers the rendering.
                        g.Flush(FlushIntention.Sync);
                        sw.Stop();
                        // Only the slowest frame is kept; with frames 0 or less the result is 0.
                        worst = Math.Max(worst, sw.Elapsed.TotalMilliseconds);
                    }
                }
            }
            finally
            {
                actColor = saved;
                rectSlide = savedSlide;
                rectGripSlide = savedGrip;
                rectGripR = savedR;
                rectGripG = savedG;
                rectGripB = savedB;
            }
            return worst;
        }

        /// <summary>
        /// True if the TextCheckBoxAlpha text keeps a clear (>= 10px) horizontal
        /// gap from grip B position and color value (..100, 150) which means the
        /// text leaves visually empty space around the grip B in any case. Paints the
        /// cube for all 256 B-values to get the real grip positions. The control state
        /// (colors, rects) is restored afterwards, the text stays set.
        /// </summary>
        internal bool AlphaTextClearOfGripB(string text)
        {
            // Only blue moves grip B, so red and green stay fixed while each of the 256 blue
            // values is painted into a scratch bitmap to read the real rectangle. The text is set
            // first so PreferredSize reflects it. The area is then widened by 10 px on the left
            // and right, and the first overlap returns false.
            Color savedColor = actColor;
            RectangleF savedR = rectGripR, savedG = rectGripG, savedB = rectGripB;
            Rectangle savedSlide = rectSlide, savedSlideGrip = rectGripSlide;
            try
            {
                checkShowAlpha.Text = text;
                Rectangle area = new Rectangle(checkShowAlpha.Location, checkShowAlpha.PreferredSize);
                area.Inflate(10, 0);

                using(Bitmap bmp = new Bitmap(450, 450))
                using(Graphics g = Graphics.FromImage(bmp))
                {
                    for(int b = 0; b < 256; b++)
                    {
                        actColor = Color.FromArgb(255, 100, 150, b);
                        PaintCube(g);
                        if(rectGripB.IntersectsWith(area))
                            return false;
                    }
                    return true;
                }
            }
            finally
            {
                actColor = savedColor;
                rectSlide = savedSlide;
                rectGripSlide = savedSlideGrip;
                rectGripR = savedR;
                rectGripG = savedG;
                rectGripB = savedB;
            }
        } // AlphaTextClearOfGripB()

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">True if managed resources should be disposed</param>
        protected override void Dispose(Boolean disposing)
        {
            if(disposing)
            {
                // A drag in progress hid the cursor, so it is shown again before the control goes
                // away.
                if(isMouseLDown)
                {
                    Cursor.Show();
                    isMouseLDown = false;
                }

                iaFaces.Dispose();
                iaFront.Dispose();
                penDash.Dispose();
                penGrip.Dispose();
                penGuide.Dispose();
                penZoom.Dispose();
                brushZoom.Dispose();
                // s_penBlueLine is static and shared by all instances, so it is not disposed here.
                components?.Dispose();
            }

            base.Dispose(disposing);
        } // Dispose()

        /// <summary>
        /// Gets or sets the checker background color
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Color CheckerBack
        {
            get => m_checkerBack;
            set
            {
                // There is no equality check, so any set repaints; PaintCube fetches the checker
                // through StColorHelpers.PatternFor with this color.
                m_checkerBack = value;
                Invalidate();
            } 
        } //prop. CheckerBack

        /// <summary>
        /// Sets the alpha text
        /// </summary>
        public string TextCheckBoxAlpha
        {
            set
            {
                // Null or blank text is ignored, so the check box keeps its current label.
                if(string.IsNullOrWhiteSpace(value))
                    return;
                checkShowAlpha.Text = value;
            } 
        } //writeOnly prop. TextCheckBoxAlpha
        #endregion

        #region Fields

        /// <summary>
        /// 1/sqrt(2), about 0.7071.
        /// </summary>
        private static readonly float s_invSqrt2 = (float)(1 / Math.Sqrt(2));

        private static readonly Pen s_penBlueLine = new Pen(Color.FromArgb(100, 150, 255));
        /// <summary>
        /// The source rectangle for the sheared top and left face drawings.
        /// </summary>
        private static readonly RectangleF s_sourceRec = new RectangleF(0, 0, 256, 256);

        // FIELDS /////////////////////////////////////////////

        private IContainer components;
        private CheckBox checkShowAlpha;

        /// <summary>
        /// Gets or sets the value which color was changed with the mouse
        /// </summary>
        private int mouseDownValue = -1;

        /// <summary>
        /// Gets or sets the color of the checker's background
        /// </summary>
        Color m_checkerBack = Color.Black;

        /// <summary>
        /// Gets currently what is changed, red' green or blue?
        /// </summary>
        private char colorChangedType = ' ';

        /// <summary>
        /// Holds the bit flags FlagMouseOver and FlagFocused; IsOn tests FlagFocused.
        /// </summary>
        private int state;

        private const int FlagMouseOver = 1;
        private const int FlagFocused = 2;
        private Color actColor;

        private bool allowCheckApplyAlpha;

        private bool applyAlphaToCube;

        // As presented the picture Size is 450x450
        // The three visible cube faces have an edge length of 256
        private PointF pictureBegin = new PointF(30, 30);

        /// <summary>
        /// The color matrix to paint the pixels with non default values
        /// </summary>
        private readonly ColorMatrix cmFaces = new ColorMatrix();
        /// <summary>
        /// The matrices and attributes are reused by every paint, and PaintCube rewrites their
        /// entries before each use.
        /// </summary>
        private readonly ColorMatrix cmFront = new ColorMatrix();
        private readonly ImageAttributes iaFaces = new ImageAttributes();
        private readonly ImageAttributes iaFront = new ImageAttributes();
        private readonly Pen penDash = new Pen(SystemColors.ActiveBorder) { DashPattern = new[] { 4f, 3f } };
        private readonly Pen penGrip = new Pen(Color.White);
        private readonly Pen penGuide = new Pen(Color.White) { DashPattern = new[] { 4f, 5f } };
        private readonly Pen penZoom = new Pen(Color.White);
        private readonly SolidBrush brushZoom = new SolidBrush(Color.White);

        /// <summary>
        /// Written by PaintCube and read by the mouse handlers; they stay empty until the first
        /// paint, so no click or grip hits before then.
        /// </summary>
        private Rectangle rectSlide;
        private RectangleF rectGripR;
        private RectangleF rectGripG;
        private RectangleF rectGripB;
        private Rectangle rectGripSlide;

        /// <summary>
        /// Reused destination arrays for the three-point DrawImage calls.
        /// </summary>
        private readonly PointF[] destParaT = new PointF[3];
        private readonly PointF[] destParaS = new PointF[3];

        /// <summary>
        /// True from a grip press until EndDrag; mouseDownStart is the press point used by channel
        /// drags, and showZoom is set by Shift during a slide drag.
        /// </summary>
        private bool isMouseLDown;
        private Point mouseDownStart;
        private bool showZoom;
        #endregion
    }
}
