/*
 * Commits edits from the grid's value column, formats and paints its cells, fills the help panel
 * below the grid and draws a preview for the variable shown there. An edit goes through
 * GridView_CellValueChanged, which parses and validates the text, stores the value, records the
 * change, runs actions and refreshes the error text and the preview. GridView_CellFormatting turns
 * stored values into display text. GridView_CellPainting draws colour swatches and check symbols
 * and records the side button rectangle (m_btnRect) that GridView_Paint draws afterwards.
 * FillHelpPanel remembers the variable in m_helpVar, so ShowCellError and ApplyDialogLook can
 * rebuild the panel, and picks the preview that PanelHelpView_Paint dispatches on. Checker
 * brushes, preview images and installed font names are cached in static fields for the life of the
 * process.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;

namespace JalraRa
{
	/// <summary>Tabulka proměnných. Slouží pro uživatelské nastavení i jako debugovací dialog.</summary>
	public partial class JalraRaDialog : Form
	{
		/// <summary>
		/// Commits one edit of the actValue column. On success it stores the value; on a parse or
		/// validation error it puts the old value back and shows the message in the help panel.
		/// </summary>
		private void GridView_CellValueChanged(object sender, DataGridViewCellEventArgs e)
		{
			// While m_refreshing is set, changes to the cell are not treated as edits.
			if (m_refreshing) { return; }
			// The header row (-1) and every column other than actValue are ignored.
			if (e.RowIndex < 0 ||
				e.ColumnIndex != gridView.Columns["actValue"].Index) { return; }
			StVariable v = RowVar(e.RowIndex);
			DataGridViewCell cell = gridView.Rows[e.RowIndex].Cells["actValue"];
			if (v == null || v.IsGroup || cell.ReadOnly) { return; }
			// Kept both to roll back on error and so SetChanged can compare with the previous
			// value.
			object oldVal = v.Value;
			// The write-back below sets cell.Value, which would raise this event again. The
			// handler is detached here and attached again after both the success path and the
			// StVariableException path.
			gridView.CellValueChanged -= GridView_CellValueChanged;
			try
			{
				// For a null cell value, displayed is null, so paren becomes -1 and nothing is
				// cut.
				string displayed = cell.Value as string ?? Convert.ToString(cell.Value);
				int paren = displayed?.IndexOf(" (", StringComparison.Ordinal) ?? -1;
				// CellFormatting shows a long as its storage text followed by " (value)". The text
				// is cut back before parsing, so "abc (12)" is parsed as "abc". paren > 0 keeps
				// text that starts with " (" from being cut to nothing.
				if (v.Type == "long" && paren > 0) { displayed = displayed.Substring(0, paren); }
				// A null result from parsing and conversion goes down the same error path as a
				// failed Validate.
				object val = v.ToType(v.Parse(displayed));
				if (val == null) { throw new StVariableException("var_errParse", new string[] { "" }); }
				v.Validate(val);
				// The value is set before SetChanged and RunActions, so both see the new value.
				v.Value = val;
				SetChanged(v, oldVal);
				RunActions(v);
				ShowCellError(null);
				panelHelpView.Invalidate(); // aktuální podoba = náhled vpravo nápovědy
			}
			catch (StVariableException ex)
			{
				v.Value = oldVal;    // nechat co odpovídá úložné hodnotě, teď už beze změny
				ShowCellError(StLng.Get(ex)); // druhý postranní panel červená chyba v hodnotě
			}
			cell.Value = v.Value; // ToDisplay
			gridView.CellValueChanged += GridView_CellValueChanged;
		}

		// v postranním panelu pod výsledkem akce červená chyba v současné hodnotě
		private void ShowCellError(string message)
		{
			// A null message refills the panel for the variable shown, so a successful edit
			// replaces an earlier error with its min/max.
			if (message == null) { if (m_helpVar != null) FillHelpPanel(m_helpVar); return; }
			// An error forces the min/max box visible and replaces its contents, even for a
			// variable that has no limits.
			rtfMinMax.Visible = true;
			rtfMinMax.Clear();
			rtfMinMax.SelectionFont = m_fontHelpBold;
			rtfMinMax.SelectionColor = StTheme.Error;
			rtfMinMax.AppendText(message);
		}

		#region Tloušťkování a podoby buněk

		/// <summary>
		/// Group rows are bold in every column. For other rows, read-only grey wins over the
		/// changed-value colour. Only the actValue column gets value text: choice titles, long
		/// values with their number, blank text for bools and colour descriptions.
		/// </summary>
		private void GridView_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
		{
			StVariable v = RowVar(e.RowIndex);
			if (v == null) { return; }
			if (v.IsGroup)
			{
				e.CellStyle.Font = m_fontBold;
				return;
			}
			if (e.ColumnIndex == 0)
			{
				e.CellStyle.SelectionBackColor = e.CellStyle.BackColor; // název vybrán jen šedě
			}
			if (v.Mode == "readonly")
			{
				e.CellStyle.ForeColor = StTheme.Disabled;
			}
			else if (ChangedValues.ContainsKey(v.Name))
			{
				e.CellStyle.ForeColor = StTheme.Changed;
				e.CellStyle.SelectionForeColor = StTheme.Changed;
			}
			if (e.ColumnIndex != gridView.Columns["actValue"].Index) { return; }
			// The grid can pass a null value; the variable's own value is used instead.
			object val = e.Value ?? v.Value;
			if (v.Choose != null)
			{
				// If the text cannot be converted, the raw value is used as the lookup key. A key
				// that is not in Choose shows its storage text rather than a title.
				object key = val;
				try { key = v.ToType(val); } catch (StVariableException) { } // neplatný text jen řetězec
				e.Value = key != null && v.Choose.TryGetValue(key, out string title)
					? StLng.Get(title) : v.ToStorage(val);
				e.FormattingApplied = true;
				return;
			}
			switch (v.Type)
			{
				case "long":
					try
					{
						// Example: a converted value of 31 is shown as ToStorage(31) + " (31)".
						object lv = v.ToType(val);
						e.Value = v.ToStorage(lv)
							+ " (" + Convert.ToString(lv) + ")";
					}
					catch (StVariableException) { e.Value = Convert.ToString(val); }
					e.FormattingApplied = true;
					return;
				case "bool":
					// The text stays blank because GridView_CellPainting draws a check symbol in
					// its place.
					e.Value = "";
					e.FormattingApplied = true;
					return;
				case "col" or "colAc" or "colSt":
					e.Value = ColorText(v, val);
					// Left padding equal to the row height leaves room for the swatch, which
					// CellPainting draws at X+1 with a width of the height minus 4.
					e.CellStyle.Padding = new Padding(gridView.RowTemplate.Height, 0, 0, 0);
					e.FormattingApplied = true;
					return;
			}
			// String values pass through unchanged. FormattingApplied stays false, so the grid
			// applies its own formatting to them.
			if (val is not string)
			{
				e.Value = v.ToDisplay(val);
				e.FormattingApplied = true;
			}
		}

		/// <summary>
		/// Adjusts cell borders so a group reads as one block. For colour and bool cells it paints
		/// the whole cell itself and sets Handled. For the cell that owns the side button it
		/// records where GridView_Paint must draw that button.
		/// </summary>
		private void GridView_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
		{
			if (e.RowIndex < 0) { return; }
			StVariable v = RowVar(e.RowIndex);
			if (v == null) { return; }
			bool selected = (e.State & DataGridViewElementStates.Selected) != 0;
			// A row ends its group when it is the last row of m_actNode or when the next row is a
			// group header.
			bool lastOfGroup = e.RowIndex == m_actNode.Rows.Count - 1 || RowVar(e.RowIndex + 1).IsGroup;
			// Group rows only change their vertical borders and return without Handled, so the
			// grid's default painting uses the modified border style.
			if (v.IsGroup)
			{
				if (e.ColumnIndex == 0)
				{
					e.AdvancedBorderStyle.Right = DataGridViewAdvancedCellBorderStyle.Single;
				}
				else if (e.ColumnIndex == 1)
				{
					e.AdvancedBorderStyle.Left = DataGridViewAdvancedCellBorderStyle.Single;
					e.AdvancedBorderStyle.Right = DataGridViewAdvancedCellBorderStyle.Single;
				}
				else
				{
					e.AdvancedBorderStyle.Left = DataGridViewAdvancedCellBorderStyle.Single;
				}
				return;
			}
			// The name column gets a bottom line between rows of one group, but not under the last
			// row of the group.
			if (e.ColumnIndex == 0 && !lastOfGroup)
			{
				e.AdvancedBorderStyle.Bottom = DataGridViewAdvancedCellBorderStyle.Single;
			}
			if (e.ColumnIndex != gridView.Columns["actValue"].Index) { return; }
			DataGridViewCell cell = gridView[e.ColumnIndex, e.RowIndex];
			if (m_btnCell == cell)
			{
				// The button is a square of the cell height minus 4, placed 3 px from the right
				// edge. For a 22 px cell this gives 18×18 at Right−21. Because it is recomputed on
				// every paint, it follows scrolling and resizing.
				int size = e.CellBounds.Height - 4;
				m_btnRect = new Rectangle(e.CellBounds.Right - size - 3, e.CellBounds.Y + 1, size, size);
			}
			if (v.Type == "col" || v.Type == "colAc" || v.Type == "colSt")
			{
				e.PaintBackground(e.CellBounds, selected);
				e.PaintContent(e.CellBounds);
				Rectangle r = e.CellBounds;
				r.X += 1; r.Y += 1; r.Height -= 4; r.Width = r.Height;
				// A value still in the cell takes precedence over the stored value. Translucent
				// colours are laid on a checker built from CadBackModel.
				PaintColor(e.Graphics, r, ColorOf(v, cell.Value ?? v.Value), CadBackModel);
				e.Handled = true;
				return;
			}
			if (v.Type != "bool") { return; }
			// zaškrtávátko kreslené symbolem
			e.PaintBackground(e.CellBounds, selected);
			e.PaintContent(e.CellBounds);
			Rectangle box = e.CellBounds;
			box.X += 2; box.Y += 2; box.Height -= 4; box.Width = box.Height;
			// The checked state is read from the variable, not from the cell value.
			bool chk = v.Value is bool b && b;
			TextRenderer.DrawText(e.Graphics, chk ? "\uE10B" : "\uE10A", s_fontSymbolBold, box,
				selected ? e.CellStyle.SelectionForeColor : e.CellStyle.ForeColor,
				TextFormatFlags.NoPadding | TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
			e.Handled = true;
		}

		/// <summary>
		/// Runs after the grid has painted, so the button is drawn on top of the value cell at the
		/// rectangle set during cell painting. The fill depends on m_btnState: Selected, MouseOver
		/// or otherwise; only the Normal state uses the Frame border colour.
		/// </summary>
		private void GridView_Paint(object sender, PaintEventArgs e)
		{
			if (m_btnCell == null) { return; }
			using (SolidBrush bg = new SolidBrush(m_btnState == RightButtonState.Selected ? StTheme.Box
				: m_btnState == RightButtonState.MouseOver ? StTheme.Hover : StTheme.Key))
			{
				e.Graphics.FillRectangle(bg, m_btnRect);
			}
			using (Pen pen = new Pen(m_btnState == RightButtonState.Normal ? StTheme.Frame : StTheme.Label))
			{
				e.Graphics.DrawRectangle(pen, m_btnRect);
			}
			Rectangle tr = m_btnRect;
			tr.X += 1; tr.Y += 1;
			// Cells tagged TagChoose or TagCombi get a glyph that changes when the button is
			// selected. Every other cell gets one fixed glyph in the bold symbol font.
			bool choose = (string)m_btnCell.Tag == TagChoose || (string)m_btnCell.Tag == TagCombi;
			string sym = !choose ? "\uE712"
				: m_btnState == RightButtonState.Selected ? "\uE650" : "\uE64F";
			TextRenderer.DrawText(e.Graphics, sym, choose ? s_fontSymbol : s_fontSymbolBold, tr,
				StTheme.Label, TextFormatFlags.NoPadding | TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
		}

		#endregion

		#region Pravý podokénko (nápověda vlastní typ)

		/// <summary>
		/// Three boxes are filled: status on the left, help text, and min/max below it. Their sizes
		/// change with whether min/max and a preview are shown.
		/// </summary>
		private void FillHelpPanel(StVariable v)
		{
			// Remembered so ShowCellError(null) and ApplyDialogLook can rebuild the panel for the
			// same variable.
			m_helpVar = v;
			rtfStatus.Clear();
			rtfHelp.Clear();
			rtfMinMax.Clear();
			if (v.IsGroup)
			{
				rtfStatus.SelectionFont = m_fontHelpItalic;
				rtfStatus.AppendText(StLng.Get("dlgVars_group"));
				FillRtfHelp(v);
				rtfMinMax.Visible = false;
				// For a group, the help text takes the space of the hidden min/max box and of the
				// hidden preview.
				rtfHelp.Height = rtfMinMax.Bottom - rtfHelp.Top;
				panelHelpView.Visible = false;
				rtfHelp.Width = panelHelpView.Right - rtfHelp.Left - 2;
				SetPreview(null);
				return;
			}
			bool hasMinMax = v.Min != null || v.Max != null;
			bool hasPreview = HasPreview(v);
			rtfMinMax.Visible = hasMinMax;
			// Without limits, the help box reaches down to where the min/max box ends; without a
			// preview, it reaches the right edge of the preview area.
			rtfHelp.Height = (hasMinMax ? rtfMinMax.Top : rtfMinMax.Bottom) - rtfHelp.Top;
			panelHelpView.Visible = hasPreview;
			rtfHelp.Width = (hasPreview ? panelHelpView.Left : panelHelpView.Right) - rtfHelp.Left - 2;
			AddRow(StLng.Get("dlgVars_varType"), StLng.Get("attr_type_" + v.Type), false);
			AddRow(StLng.Get("dlgVars_varSubtype"),
				v.Subtype == null ? "—" : StLng.Get("attr_subtype_" + v.Subtype), false);
			AddRow(StLng.Get("dlgVars_varSave"), StLng.Get("attr_save_" + v.Save), true);
			FillRtfHelp(v);
			if (hasMinMax)
			{
				// Italic labels and bold values. The comma appears only when both limits exist, so
				// Min 1 and Max 10 give "<min label> 1, <max label> 10".
				if (v.Min != null)
				{
					rtfMinMax.SelectionFont = m_fontHelpItalic;
					rtfMinMax.AppendText(StLng.Get("dlgVars_varMin") + " ");
					rtfMinMax.SelectionFont = m_fontHelpBold;
					rtfMinMax.AppendText(v.ToDisplay(v.Min));
					if (v.Max != null)
					{
						rtfMinMax.SelectionFont = m_fontHelpItalic;
						rtfMinMax.AppendText(", ");
					}
				}
				if (v.Max != null)
				{
					rtfMinMax.SelectionFont = m_fontHelpItalic;
					rtfMinMax.AppendText(StLng.Get("dlgVars_varMax") + " ");
					rtfMinMax.SelectionFont = m_fontHelpBold;
					rtfMinMax.AppendText(v.ToDisplay(v.Max));
				}
			}
			SetPreview(v);
		}
		/// <summary>
		/// The title is always written in bold. The help text is added only when it is non-blank
		/// and differs from the key itself, since a lookup that returns its key is treated as
		/// having no text.
		/// </summary>
		private void FillRtfHelp(StVariable v)
		{
			rtfHelp.SelectionFont = m_fontHelpBold;
			rtfHelp.AppendText(StLng.Get(v.TitleKey) + "\n");
			string help = StLng.Get(v.HelpKey);
			if (string.IsNullOrWhiteSpace(help) || help == v.HelpKey) { return; }
			rtfHelp.SelectionFont = m_fontHelp;
			rtfHelp.AppendText(help);
		}
		#endregion

		#region Vzhled dialogu

		/// <summary>
		/// A Color becomes "ARGB " plus its storage form. An StColor becomes by-block, by-layer, an
		/// RGB triple or an index. Any other value is converted with Convert.ToString.
		/// </summary>
		internal static string ColorText(StVariable v, object val)
		{
			if (val is Color c)
			{
				return "ARGB " + v.ToStorage(c);
			}
			if (!(val is StColor sc)) { return Convert.ToString(val); }
				//dle hodnoty barvy
			string s = sc.IsByBlock ? StLng.Get("byblock")
					: sc.IsByLayer ? StLng.Get("bylayer")
					: sc.IsRGB ? "RGB " + sc.R + ", " + sc.G + ", " + sc.B
					: StLng.Get("clr_index") + " " + sc.ColorIndex;
			// Only colSt adds transparency. For example, RGB 255, 0, 0 at 50 % gives "RGB 255, 0,
			// 0 (50 %)".
			if (v.Type == "colSt" && sc.IsTransparency)
			{
				s += sc.IsTransparencyByBlock ? " (" + StLng.Get("byblock") + ")"
					: sc.IsTransparencyByLayer ? " (" + StLng.Get("bylayer") + ")"
					: " (" + sc.TransparencyPercent + " %)";
			}
			return s;
		}

		/// <summary>
		/// colAc forces alpha to 255, so its swatch is always opaque. Other types keep the alpha of
		/// SystemColor, so a translucent colSt is drawn over a checker. Values that are not colours
		/// return Color.Empty, which PaintColor skips.
		/// </summary>
		internal static Color ColorOf(StVariable v, object val)
		{
			if (val is Color c) { return c; }
			if (val is StColor sc)
			{
				return v.Type == "colAc"
					? Color.FromArgb(255, sc.SystemColor)
					: sc.SystemColor;
			}
			return Color.Empty;
		}

		/// <summary>
		/// The brush is cached per background ARGB. It is a 16×16 tile of 8 px squares: (x/8 + y/8)
		/// even gives the opaque background, otherwise CheckerGray. For example, pixel (3,10) gives
		/// 0+1=1, so it is grey. Cached brushes stay alive and callers do not dispose them.
		/// </summary>
		internal static TextureBrush Checker(Color back)
		{
			int key = back.ToArgb();
			if (s_checkers.TryGetValue(key, out TextureBrush br)) { return br; }
			using (Bitmap bmp = new Bitmap(16, 16))
			{
				for (int y = 0; y < 16; y++)
				{
					for (int x = 0; x < 16; x++)
					{
						bmp.SetPixel(x, y, ((x / 8 + y / 8) % 2 == 0) ? Color.FromArgb(255, back) : StColorHelpers.CheckerGray);
					}
				}
				br = new TextureBrush(bmp);
			}
			s_checkers[key] = br;
			return br;
		}

		internal static void PaintColor(Graphics g, Rectangle rec, Color c, Color back, bool frame = true)
		{
			if (c.IsEmpty) { return; }
			if (c.A < 255)
			{
				TextureBrush tb = Checker(back);
				// The cached brush is shared, so its transform is reset before translating.
				// Otherwise offsets from earlier swatches would add up, and the checker would not
				// start at the swatch corner.
				tb.ResetTransform();
				tb.TranslateTransform(rec.X, rec.Y);
				g.FillRectangle(tb, rec);
			}
			using (SolidBrush sb = new SolidBrush(c))
			{
				g.FillRectangle(sb, rec);
			}
			if (frame) { g.DrawRectangle(StThemeForms.FramePen, rec); }
		}
		#endregion

		/// <summary>Pro testy: vnitřní mřížka dialogu.</summary>
		internal DataGridView GridForTest => gridView;

		private static double HelpFontValue
		{
			get
			{
				// Only a double between 7 and 16 is used; anything else falls back to
				// DefaultHelpFont.
				return StVariables.All.TryGetValue("dlgHelpFont", out StVariable v) && v.Value is double d && d >= 7 && d <= 16
					? d : DefaultHelpFont;
			}
		}

		private static int HelpHeightValue
		{
			get
			{
				// Only an int from DefaultHelpHeight to 300 is used; anything else falls back to
				// DefaultHelpHeight.
				return StVariables.All.TryGetValue("dlgHelpHeight", out StVariable v) && v.Value is int i && i >= DefaultHelpHeight && i <= 300
					? i : DefaultHelpHeight;
			}
		}

		/// <summary>Použije velikost písma a výšku panelu nápovědy podle proměnných dlgHelpFont a dlgHelpHeight.</summary>
		internal void ApplyDialogLook()
		{
			// Rebuilds the three help fonts at the chosen size and lays out the panel. The panel
			// height equals the preview width, the status box gets a scaled width, and the min/max
			// box is one text line tall at the bottom. The help box fills the space above it.
			float helpFont = (float)HelpFontValue;
			int helpHeight = HelpHeightValue;
			// Old fonts are disposed before being replaced. FillHelpPanel at the end redraws the
			// help text with the new ones.
			// The boxes are emptied first, so no text keeps a font that is disposed here.
			rtfStatus.Clear(); rtfHelp.Clear(); rtfMinMax.Clear();
			m_fontHelp?.Dispose();
			m_fontHelpBold?.Dispose();
			m_fontHelpItalic?.Dispose();
			m_fontHelp = new Font("Segoe UI", helpFont, FontStyle.Regular, GraphicsUnit.Point);
			m_fontHelpBold = new Font("Segoe UI", helpFont, FontStyle.Bold, GraphicsUnit.Point);
			m_fontHelpItalic = new Font("Segoe UI", helpFont, FontStyle.Italic, GraphicsUnit.Point);
			panelHelpMain.SuspendLayout();
			panelHelpMain.Height = helpHeight;
			// The preview area is as wide as the panel is high.
			panelHelpView.Width = helpHeight;
			float scale = helpFont / (float)DefaultHelpFont;
			// The status width grows with the font but never shrinks below 165. A font 1.5 times
			// the default gives Math.Round(247.5) = 248.
			rtfStatus.SetBounds(5, 3, (int)Math.Round(165 * Math.Max(1, scale)), helpHeight - 6);
			int left = rtfStatus.Right + 6;
			// One line of the new regular font, plus one pixel. The box sits 3 px above the bottom
			// and is at least 20 px wide.
			int minMaxHeight = (int)Math.Ceiling(m_fontHelp.GetHeight()) + 1;
			rtfMinMax.SetBounds(left, helpHeight - minMaxHeight - 3,
				Math.Max(20, panelHelpView.Left - left - 6), minMaxHeight);
			rtfHelp.SetBounds(left, 3, rtfMinMax.Width, rtfMinMax.Top - 6 - 3);
			panelHelpMain.ResumeLayout(true);
			ChangeSize();
			if (m_helpVar != null) { FillHelpPanel(m_helpVar); }
			panelHelpView.Invalidate();
		}	

		/// <summary>Pro testy: aktuální rozměry panelu nápovědy, náhledu a velikost písma nápovědy.</summary>
		internal (int Height, int ViewWidth, float FontSize, Rectangle HelpBounds, Rectangle MinMaxBounds, Rectangle StatusBounds) LookForTest
			=> (panelHelpMain.Height, panelHelpView.Width, m_fontHelp.SizeInPoints,
				rtfHelp.Bounds, rtfMinMax.Bounds, rtfStatus.Bounds);

		/// <summary>Po změně proměnné vzhledu dialogu vzhled znovu použije.</summary>
		private void ApplyLookIfDialogVariable(StVariable v)
		{
			// Only the two dialog-look variables trigger a relayout.
			if (v == null) { return; }
			if (v.Name == "dlgHelpFont" || v.Name == "dlgHelpHeight") { ApplyDialogLook(); }
		}

		/// <summary>
		/// If the assembly directory is null, the path falls back to a relative "Preview".
		/// </summary>
		internal static string PreviewFolder => Path.Combine(
			Path.GetDirectoryName(typeof(JalraRaDialog).Assembly.Location) ?? "", "Preview");

		private void SetPreview(StVariable v)
		{
			// Variables without a preview clear it. Invalidate makes PanelHelpView_Paint redraw.
			m_previewVar = v != null && HasPreview(v) ? v : null;
			panelHelpView.Invalidate();
		}

		internal static bool IsColorType(StVariable v) => v.Type == "col" || v.Type == "colAc" || v.Type == "colSt";
		internal static bool IsDynamic(StVariable v) => v.Name != null && v.Name.StartsWith("dyn", StringComparison.Ordinal);
		/// <summary>
		/// A preview exists for an explicit Preview attribute, for the three colour types, or for
		/// names starting with "dyn".
		/// </summary>
		internal static bool HasPreview(StVariable v) => v.Preview != null || IsColorType(v) || IsDynamic(v);

		/// <summary>
		/// Dynamic variables are checked first. Colour types come next, unless their preview is
		/// "conic", and then the Preview value is used. An unknown Preview leaves only the frame.
		/// Exceptions from the drawers are caught, so the frame is still drawn.
		/// </summary>
		private void PanelHelpView_Paint(object sender, PaintEventArgs e)
		{
			StVariable v = m_previewVar;
			if (v == null) { return; }
			Rectangle rect = new Rectangle(0, 0, panelHelpView.Width - 1, panelHelpView.Height - 1);
			Graphics g = e.Graphics;
			g.Clear(StTheme.Box);
			try
			{
				if (IsDynamic(v)) { PaintDynamic(g, rect, v); g.DrawRectangle(StThemeForms.FramePen, rect); return; }
				if (IsColorType(v) && v.Preview != "conic") { PaintColorPreview(g, rect, ColorOf(v, v.Value)); return; }
				switch (v.Preview)
				{
					case "bitmap": PaintBitmap(g, rect, v); break;
					case "boxsize": PaintBoxSize(g, rect, v); break;
					case "angle": PaintAngle(g, rect, v); break;
					case "number": PaintNumber(g, rect); break;
					case "font": PaintFont(g, rect, v); break;
					case "conic": PaintConic(g, rect, v); break;
				}
			}
			catch (Exception) { }
			g.DrawRectangle(StThemeForms.FramePen, rect);
		}

		internal void PaintColorPreview(Graphics g, Rectangle rect, Color c)
		{
			if (c.IsEmpty) { return; }
			// With no CAD backgrounds known, the model background is black and paper uses the
			// model colour.
			Color model = CadBackModel.IsEmpty ? Color.Black : CadBackModel;
			Color paper = CadBackPaper.IsEmpty ? model : CadBackPaper;
			if (model.ToArgb() == paper.ToArgb())
			{
				PaintColor(g, rect, c, model);
				return;
			}
			// The split is rounded to a multiple of 8, so the 8 px checker squares meet the
			// divider evenly. For a width of 99: (49+4)/8*8 = 48.
			int half = Math.Max(8, (rect.Width / 2 + 4) / 8 * 8);
			Rectangle left = new Rectangle(rect.X, rect.Y, half, rect.Height);
			Rectangle right = new Rectangle(rect.X + half, rect.Y, rect.Width - half, rect.Height);
			PaintColor(g, left, c, model, false);
			PaintColor(g, right, c, paper, false);
			g.DrawLine(StThemeForms.LabelPen, right.X, rect.Y, right.X, rect.Bottom);
			g.DrawRectangle(StThemeForms.FramePen, rect);
		}
		private static void PaintBitmap(Graphics g, Rectangle rect, StVariable v)
		{
			Image bmp = PreviewImage(v.Name);
			if (bmp == null) { return; }
			// Fits the image with a 2 px margin while keeping its aspect ratio. A 200×100 image in
			// a 100×60 rectangle gives min(0.48, 0.56) = 0.48, so it is drawn at 96×48, offset (2,
			// 6).
			double scale = Math.Min((rect.Width - 4.0) / bmp.Width, (rect.Height - 4.0) / bmp.Height);
			int w = (int)Math.Round(bmp.Width * scale), h = (int)Math.Round(bmp.Height * scale);
			g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
			g.DrawImage(bmp, rect.X + (rect.Width - w) / 2, rect.Y + (rect.Height - h) / 2, w, h);
		}
		/// <summary>
		/// The result is cached per name, including null for a missing or unreadable file, so the
		/// disk is checked only once. The bytes are read into memory and copied into a new Bitmap,
		/// so neither the file nor the stream has to stay open.
		/// </summary>
		internal static Image PreviewImage(string name)
		{
			// nahrán do paměti jen jednou, další kreslení z paměti
			if (s_previewImages.TryGetValue(name, out Image im)) { return im; }
			string path = Path.Combine(PreviewFolder, name + ".png");
			try
			{
				if (File.Exists(path))
				{
					using (MemoryStream ms = new MemoryStream(File.ReadAllBytes(path)))
					using (Image src = Image.FromStream(ms))
					{
						im = new Bitmap(src);
					}
				}
			}
			catch (Exception) { im = null; }
			s_previewImages[name] = im;
			return im;
		}

		private static void PaintBoxSize(Graphics g, Rectangle rect, StVariable v)
		{
			// A null value becomes 0 and is then clamped to at least 1. The upper limit is the
			// width minus 6, so a value of 200 in an 80 px preview draws a 74 px square around the
			// dashed cross.
			int size = v.Value == null ? 0 : Convert.ToInt32(v.Value);
			size = Math.Max(1, Math.Min(size, rect.Width - 6));
			int cx = rect.Width / 2, cy = rect.Height / 2;
			using (Pen dash = new Pen(Color.LightGray) { DashStyle = System.Drawing.Drawing2D.DashStyle.Dash })
			{
				g.DrawLine(dash, 3, cy, rect.Width - 3, cy);
				g.DrawLine(dash, cx, 3, cx, rect.Height - 3);
			}
			g.DrawRectangle(StThemeForms.ValuePen, cx - size / 2, cy - size / 2, size, size);
		}

		private static void PaintNumber(Graphics g, Rectangle rect)
		{
			StNumberFormat f = StNumberFormat.FromVariables();
			g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
			// The height minus 6 px is split evenly among the samples. Each sample is formatted
			// with the current number-format variables.
			int rowH = (rect.Height - 6) / NumberSamples.Length;
			for (int i = 0; i < NumberSamples.Length; i++)
			{
				(double value, int decimals) = NumberSamples[i];
				Rectangle cell = new Rectangle(rect.X + 1, rect.Y + 3 + i * rowH, rect.Width - 2, rowH);
				TextRenderer.DrawText(g, f.Format(value, decimals), s_fontPreview, cell, StTheme.Value,
					TextFormatFlags.NoPrefix | TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
			}
		}

		private static void PaintFont(Graphics g, Rectangle rect, StVariable v)
		{
			string name = v.Value as string;
			// A blank or uninstalled font name shows a red "?" instead of the sample text.
			bool installed = IsInstalledFont(name);
			g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
			TextFormatFlags flags = TextFormatFlags.NoPrefix | TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter;
			if (!installed)
			{
				using (Font chybi = new Font("Segoe UI", 26, FontStyle.Bold, GraphicsUnit.Pixel))
				{
					TextRenderer.DrawText(g, "?", chybi, rect, Color.Red, flags);
				}
				return;
			}
			using (Font big = new Font(name, 24, FontStyle.Regular, GraphicsUnit.Pixel))
			{
				TextRenderer.DrawText(g, "AaBb", big, new Rectangle(rect.X, rect.Y + 6, rect.Width, rect.Height / 2), StTheme.Value, flags);
			}
			using (Font small = new Font(name, 15, FontStyle.Regular, GraphicsUnit.Pixel))
			{
				TextRenderer.DrawText(g, StNumberFormat.FromVariables().Format(12.5, 1) + " A1", small,
					new Rectangle(rect.X, rect.Y + rect.Height / 2, rect.Width, rect.Height / 2 - 6), StTheme.Value, flags);
			}
		}

		/// <summary>Seřazené názvy nainstalovaných rodin písem, načtené jednou.</summary>
		internal static string[] InstalledFonts
		{
			// Filled on the first call, sorted by current culture ignoring case, and reused
			// afterwards.
			get
			{
				if (s_fonts != null) { return s_fonts; }
				using (System.Drawing.Text.InstalledFontCollection fonts = new System.Drawing.Text.InstalledFontCollection())
				{
					s_fonts = fonts.Families.Select(f => f.Name).OrderBy(n => n, System.StringComparer.CurrentCultureIgnoreCase).ToArray();
				}
				return s_fonts;
			}
		}
		internal static bool IsInstalledFont(string name)
		{
			// Matching ignores case ordinally, so the exact case of the stored name does not
			// matter.
			return !string.IsNullOrWhiteSpace(name) && InstalledFonts.Any(f => string.Equals(f, name, StringComparison.OrdinalIgnoreCase));
		}

		private static void PaintAngle(Graphics g, Rectangle rect, StVariable v)
		{
			double deg = v.Value == null ? 0 : Convert.ToDouble(v.Value);
			g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
			float cx = rect.Width / 2f, cy = rect.Height / 2f;
			float len = rect.Width / 2f - 8;
			float arc = len * 0.45f;
			// Negated because screen Y grows downward, so positive angles turn counter-clockwise.
			// For 90°, the line ends at (cx, cy − len), straight up.
			double rad = -deg * Math.PI / 180.0;
			g.DrawLine(Pens.Gray, cx, cy, cx + len, cy);
			using (Pen p = new Pen(StTheme.Value, 1.6f))
			{
				g.DrawLine(p, cx, cy, cx + (float)(len * Math.Cos(rad)), cy + (float)(len * Math.Sin(rad)));
				// The arc starts at the grey reference line pointing right and sweeps −deg. It is
				// skipped for near-zero angles.
				if (Math.Abs(deg) > 0.01)
				{
					g.DrawArc(p, cx - arc, cy - arc, 2 * arc, 2 * arc, 0, (float)-deg);
				}
			}
			g.FillEllipse(StThemeForms.ValueBrush, cx - 2, cy - 2, 4, 4);
		}
	}
}
