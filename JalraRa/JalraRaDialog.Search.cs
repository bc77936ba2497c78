using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Text;
using System.Windows.Forms;

namespace JalraRa
{
    public partial class JalraRaDialog
    {
        /// <summary>Pole hledání: Enter a Escape (je-li co mazat) si nechá pro sebe.</summary>
        private sealed class StSearchBox : TextBox
        {
            // Escape in an empty box is left to the dialog, so it still cancels it.
            protected override bool IsInputKey(Keys keyData)
                => keyData == Keys.Escape ? TextLength > 0 : keyData == Keys.Enter || base.IsInputKey(keyData);
        }

        /// <summary>Nalezená proměnná nebo kategorie: název pro SelectTarget, zobrazený titulek, shoda v něm
        /// (Start, Length ve znacích titulku) a titulek kategorie, do které patří.</summary>
        private sealed class SearchHit
        {
            public string Target, Title, Place;
            public int Start, Length;
        }

        /// <summary>Lišta hledání nad stromem kategorií a seznam nálezů, který se otevírá pod ní.</summary>
        private void InitSearch()
        {
            m_searchBold = new Font(Font, FontStyle.Bold);
            m_searchBox = new StSearchBox
            {
                Dock = DockStyle.Fill, BorderStyle = BorderStyle.None, BackColor = StTheme.Box, ForeColor = StTheme.Value
            };
            m_searchIcon = new Label { Dock = DockStyle.Left, Width = 24, BackColor = StTheme.Box };
            m_searchIcon.Paint += SearchIcon_Paint;
            m_searchClear = new Label
            {
                Dock = DockStyle.Right, Width = 22, Text = "×", TextAlign = ContentAlignment.MiddleCenter,
                BackColor = StTheme.Box, ForeColor = StTheme.Label, Cursor = Cursors.Hand, Visible = false
            };
            m_searchClear.Click += (s, e) => { m_searchBox.Clear(); m_searchBox.Focus(); };
            // The bar's lower 6 px are a gap above the tree; the framed box is the rest.
            m_searchBar = new Panel
            {
                Dock = DockStyle.Top, Height = m_searchBox.Height + 16, Padding = new Padding(1, 5, 1, 11),
                BackColor = StTheme.Back, TabIndex = 1
            };
            m_searchBar.Paint += (s, e) =>
            {
                Rectangle r = new Rectangle(0, 0, m_searchBar.Width - 1, m_searchBar.Height - 7);
                using (SolidBrush box = new SolidBrush(StTheme.Box)) e.Graphics.FillRectangle(box, r);
                e.Graphics.DrawRectangle(m_searchBox.Focused ? StThemeForms.LabelPen : StThemeForms.FramePen, r);
            };
            m_searchBar.Resize += (s, e) => { if (m_popupOpen) SearchPlace(); };
            m_searchBar.Controls.Add(m_searchBox);
            m_searchBar.Controls.Add(m_searchIcon);
            m_searchBar.Controls.Add(m_searchClear);
            splitMain.Panel1.Controls.Add(m_searchBar);

            m_searchHeader = new Label
            {
                Dock = DockStyle.Top, Height = Font.Height + 6, Padding = new Padding(5, 0, 0, 0),
                TextAlign = ContentAlignment.MiddleLeft, BackColor = StTheme.PopupBack, ForeColor = StTheme.Label
            };
            m_searchList = new ListBox
            {
                Dock = DockStyle.Fill, BorderStyle = BorderStyle.None, DrawMode = DrawMode.OwnerDrawFixed,
                ItemHeight = Font.Height + 6, IntegralHeight = false, TabStop = false,
                BackColor = StTheme.PopupBack, ForeColor = StTheme.Value
            };
            StThemeForms.DarkScroll(m_searchList);
            m_searchList.DrawItem += SearchList_DrawItem;
            // The row under the mouse is the selected one, as with the keys.
            m_searchList.MouseMove += (s, e) =>
            {
                int i = m_searchList.IndexFromPoint(e.Location);
                if (i >= 0 && i != m_searchList.SelectedIndex) m_searchList.SelectedIndex = i;
            };
            m_searchList.MouseClick += (s, e) => SearchChoose(m_searchList.IndexFromPoint(e.Location));
            m_searchFrame = new Panel { Dock = DockStyle.Fill, BackColor = StTheme.PopupBack };
            m_searchFrame.Controls.Add(m_searchList);
            m_searchFrame.Controls.Add(m_searchHeader);
            m_searchPopup = new Panel { Visible = false, Padding = new Padding(1), BackColor = StTheme.PopupFrame };
            m_searchPopup.Controls.Add(m_searchFrame);
            Controls.Add(m_searchPopup);

            m_searchBox.TextChanged += (s, e) => SearchUpdate();
            m_searchBox.KeyDown += SearchBox_KeyDown;
            m_searchBox.GotFocus += (s, e) => m_searchBar.Invalidate();
            m_searchBox.LostFocus += (s, e) => m_searchBar.Invalidate();
            // Focus leaving for anything but a click into the list closes the list.
            m_searchBox.Leave += (s, e) =>
            {
                if (!m_searchPopup.ClientRectangle.Contains(m_searchPopup.PointToClient(Cursor.Position))) SearchClose();
            };
        }

        private void DisposeSearch()
        {
            SearchClose();
            m_searchBold?.Dispose();
            m_searchBold = null;
        }

        /// <summary>Lupa: kroužek s rukojetí vpravo dole.</summary>
        private void SearchIcon_Paint(object sender, PaintEventArgs e)
        {
            int x = 8, y = (m_searchIcon.Height - 12) / 2;
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            using (Pen pen = new Pen(StTheme.Label, 1.6f))
            {
                e.Graphics.DrawEllipse(pen, x, y, 8, 8);
                e.Graphics.DrawLine(pen, x + 7, y + 7, x + 11, y + 11);
            }
        }

        private void SearchBox_KeyDown(object sender, KeyEventArgs e)
        {
            int n = m_searchList.Items.Count;
            switch (e.KeyCode)
            {
                case Keys.Down:
                case Keys.Up:
                    // A closed list opens again; an open one moves its selection, stopping at the ends.
                    if (!m_popupOpen) SearchUpdate();
                    else if (n > 0)
                        m_searchList.SelectedIndex = Math.Max(0, Math.Min(n - 1, m_searchList.SelectedIndex + (e.KeyCode == Keys.Down ? 1 : -1)));
                    break;
                case Keys.Enter:
                    if (m_popupOpen) SearchChoose(m_searchList.SelectedIndex);
                    else SearchUpdate();
                    break;
                case Keys.Escape:
                    if (m_popupOpen) SearchClose();
                    else m_searchBox.Clear();
                    break;
                default:
                    return;
            }
            e.Handled = e.SuppressKeyPress = true;
        }

        /// <summary>Po změně textu: od SearchMinChars znaků otevře seznam nálezů, jinak ho zavře.</summary>
        private void SearchUpdate()
        {
            m_searchClear.Visible = m_searchBox.TextLength > 0;
            m_searchNorm = SearchNormalize(m_searchBox.Text.Trim(), null);
            if (m_searchNorm.Length < SearchMinChars)
            {
                SearchClose();
                return;
            }
            m_hits.Clear();
            SearchCollect(StVariables.Categories, "");
            m_searchList.BeginUpdate();
            m_searchList.Items.Clear();
            foreach (SearchHit hit in m_hits) m_searchList.Items.Add(hit.Title);
            m_searchList.EndUpdate();
            m_searchHeader.Text = m_hits.Count > 0
                ? string.Format(StLng.Get("dlgVars_searchHits"), m_hits.Count) : StLng.Get("dlgVars_searchNone");
            SearchPlace();
            m_searchPopup.Visible = m_popupOpen = true;
            m_searchPopup.BringToFront();
            // Selected only once the list has its size: Mono fails on an item of a list with no height.
            if (m_hits.Count > 0) m_searchList.SelectedIndex = 0;
        }

        /// <summary>Kategorie a jejich viditelné proměnné v pořadí stromu; place = titulek nadřazené kategorie.</summary>
        private void SearchCollect(List<StVariableNodeTag> nodes, string place)
        {
            foreach (StVariableNodeTag tag in nodes)
            {
                string title = StLng.Get(tag.TitleKey);
                SearchAdd(tag.Name, title, place);
                foreach (StVariable v in tag.Rows)
                    if (!v.IsGroup && v.Mode != "hidden") SearchAdd(v.Name, StLng.Get(v.TitleKey), title);
                SearchCollect(tag.Nodes, title);
            }
        }

        private void SearchAdd(string target, string title, string place)
        {
            List<int> map = new List<int>();
            int at = SearchNormalize(title, map).IndexOf(m_searchNorm, StringComparison.Ordinal);
            if (at < 0) return;
            // The match is mapped back to the title's own characters, e.g. "teplo" in "Teplota" → 0, 5.
            int end = map[at + m_searchNorm.Length - 1] + 1;
            m_hits.Add(new SearchHit { Target = target, Title = title, Place = place, Start = map[at], Length = end - map[at] });
        }

        /// <summary>Text bez diakritiky malými písmeny; map (není-li null) dostane ke každému znaku výsledku index znaku textu.</summary>
        private static string SearchNormalize(string text, List<int> map)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < text.Length; i++)
            {
                // Each character is decomposed alone (a lone surrogate can't be), so every kept
                // character knows where it came from.
                string d = char.IsSurrogate(text[i]) ? text[i].ToString() : text[i].ToString().Normalize(NormalizationForm.FormD);
                foreach (char c in d)
                {
                    if (CharUnicodeInfo.GetUnicodeCategory(c) == UnicodeCategory.NonSpacingMark) continue;
                    sb.Append(char.ToLowerInvariant(c));
                    map?.Add(i);
                }
            }
            return sb.ToString();
        }

        /// <summary>Seznam pod lištou: nejvýš SearchMaxVisible řádků, šířka podle nejdelšího nálezu, vždy uvnitř dialogu.</summary>
        private void SearchPlace()
        {
            Point at = PointToClient(m_searchBar.Parent.PointToScreen(new Point(m_searchBar.Left, m_searchBar.Bottom - 7)));
            int width = m_searchBar.Width;
            foreach (SearchHit hit in m_hits)
                width = Math.Max(width, TextRenderer.MeasureText(hit.Title, m_searchBold).Width + TextRenderer.MeasureText(hit.Place, Font).Width + 40);
            if (m_hits.Count > SearchMaxVisible) width += SystemInformation.VerticalScrollBarWidth;
            width = Math.Min(width, ClientSize.Width - at.X - 8);
            m_searchPopup.SetBounds(at.X, at.Y, width,
                m_searchHeader.Height + Math.Min(m_hits.Count, SearchMaxVisible) * m_searchList.ItemHeight + 2);
        }

        private void SearchClose()
        {
            if (m_searchPopup != null) m_searchPopup.Visible = false;
            m_popupOpen = false;
        }

        /// <summary>Vybere nález ve stromu a mřížce a zavře seznam.</summary>
        private void SearchChoose(int index)
        {
            if (index < 0 || index >= m_hits.Count) return;
            // Closed after the tree has unfolded: Mono moves the rows below an unfolding node by
            // copying pixels, and would copy the list's border with them.
            SelectTarget(m_hits[index].Target);
            SearchClose();
            gridView.Focus();
        }

        /// <summary>Nález: titulek se shodou tučně, vpravo šedě kategorie, ve které je.</summary>
        private void SearchList_DrawItem(object sender, DrawItemEventArgs e)
        {
            if (e.Index < 0 || e.Index >= m_hits.Count) return;
            SearchHit hit = m_hits[e.Index];
            bool selected = (e.State & DrawItemState.Selected) != 0;
            using (SolidBrush back = new SolidBrush(selected ? StTheme.PopupSelect : StTheme.PopupBack))
                e.Graphics.FillRectangle(back, e.Bounds);
            const TextFormatFlags flags = TextFormatFlags.NoPadding | TextFormatFlags.VerticalCenter
                | TextFormatFlags.SingleLine | TextFormatFlags.NoPrefix;
            Rectangle r = new Rectangle(e.Bounds.X + 6, e.Bounds.Y, e.Bounds.Width - 12, e.Bounds.Height);
            string[] parts = { hit.Title.Substring(0, hit.Start), hit.Title.Substring(hit.Start, hit.Length), hit.Title.Substring(hit.Start + hit.Length) };
            for (int i = 0; i < parts.Length; i++)
            {
                Font font = i == 1 ? m_searchBold : Font;
                TextRenderer.DrawText(e.Graphics, parts[i], font, r, StTheme.Value, flags);
                // Measured with a bar after it, so a trailing space counts too (Mono leaves it out).
                int w = TextRenderer.MeasureText(e.Graphics, parts[i] + "|", font, r.Size, flags).Width
                    - TextRenderer.MeasureText(e.Graphics, "|", font, r.Size, flags).Width;
                r.X += w;
                r.Width -= w;
            }
            TextRenderer.DrawText(e.Graphics, hit.Place, Font, r, StTheme.Label, flags | TextFormatFlags.Right | TextFormatFlags.EndEllipsis);
        }
    }
}
