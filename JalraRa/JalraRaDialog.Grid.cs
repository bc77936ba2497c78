using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace JalraRa
{
    public partial class JalraRaDialog
    {
        /// <summary>Stav tlačítka vpravo v buňce hodnoty.</summary>
        private enum RightButtonState { Normal, MouseOver, Selected }

        // symboly (zaškrtnutí, šipka seznamu, tři tečky) a písmo náhledu čísel
        private static readonly Font s_fontSymbol = new Font("Segoe MDL2 Assets", 8f);
        private static readonly Font s_fontSymbolBold = new Font("Segoe MDL2 Assets", 9f, FontStyle.Bold);
        private static readonly Font s_fontPreview = new Font("Segoe UI", 9f);
        private static readonly Dictionary<int, TextureBrush> s_checkers = new Dictionary<int, TextureBrush>();
        private static readonly Dictionary<string, Image> s_previewImages = new Dictionary<string, Image>(StringComparer.OrdinalIgnoreCase);
        /// <summary>Ukázky čísel v náhledu formátu: hodnota a počet desetinných míst.</summary>
        private static readonly (double Value, int Decimals)[] NumberSamples = { (12345.678, 2), (-0.5, 3), (1000000, 0), (3.14159, 4) };

        /// <summary>Proměnná řádku mřížky (řádky odpovídají m_actNode.Rows), mimo rozsah null.</summary>
        private StVariable RowVar(int row)
            => m_actNode != null && row >= 0 && row < m_actNode.Rows.Count && row < gridView.Rows.Count ? m_actNode.Rows[row] : null;

        /// <summary>Druh buňky hodnoty pro tlačítko vpravo.</summary>
        private static string CellTag(StVariable v)
            => v.IsGroup ? null : v.Choose != null ? TagChoose : v.Combi != null ? TagCombi
            : v.Type == "p2d" || v.Type == "p3d" ? TagPoint : IsColorType(v) ? TagColor
            : v.Subtype == "font" ? TagFont : null;

        /// <summary>Naplní mřížku řádky uzlu, obnoví jeho vybraný řádek a nápovědu k němu.</summary>
        private void GridView_Fill(StVariableNodeTag tag)
        {
            m_actNode = tag;
            m_btnCell = null;
            if (m_fontBold == null) m_fontBold = new Font(gridView.Font, FontStyle.Bold);
            bool was = m_refreshing;
            m_refreshing = true;
            try
            {
                gridView.Rows.Clear();
                if (tag != null)
                {
                    foreach (StVariable v in tag.Rows)
                    {
                        int i = gridView.Rows.Add(StLng.Get(v.TitleKey), null);
                        gridView.Rows[i].Cells["actValue"].Tag = CellTag(v);
                    }
                }
                GridView_RefreshRows();
            }
            finally { m_refreshing = was; }
            m_helpVar = null;
            rtfStatus.Clear(); rtfHelp.Clear(); rtfMinMax.Clear();
            SetPreview(null);
            if (tag == null) return;
            int row = tag.RowSelected;
            if (row < 0 || row >= tag.Rows.Count)
            {
                // jinak první viditelný řádek, který není skupinou
                row = 0;
                for (int i = tag.Rows.Count - 1; i >= 0; i--)
                    if (!tag.Rows[i].IsGroup && gridView.Rows[i].Visible) row = i;
            }
            SelectRow(row);
        }

        /// <summary>Po akcích: hodnoty, režimy, viditelnost a jen-pro-čtení všech řádků uzlu (bez CellValueChanged).</summary>
        private void GridView_RefreshRows()
        {
            if (m_actNode == null) return;
            bool was = m_refreshing;
            m_refreshing = true;
            try
            {
                bool folded = false;
                for (int i = 0; i < m_actNode.Rows.Count && i < gridView.Rows.Count; i++)
                {
                    StVariable v = m_actNode.Rows[i];
                    DataGridViewRow r = gridView.Rows[i];
                    DataGridViewCell cell = r.Cells["actValue"];
                    if (v.IsGroup)
                    {
                        folded = v.Group == StVariable.GroupState.IsWraping;
                        cell.Value = folded ? "▸" : "▾";
                        r.ReadOnly = true;
                        r.Visible = true;
                        continue;
                    }
                    // rozpracovanou buňku zapíše až GridView_CellValueChanged
                    if (!(cell == gridView.CurrentCell && gridView.IsCurrentCellInEditMode)) cell.Value = v.Value;
                    cell.ReadOnly = v.Mode == "readonly";
                    bool visible = !folded && v.Mode != "hidden";
                    if (r.Visible != visible) r.Visible = visible;
                }
            }
            finally { m_refreshing = was; }
            gridView.Invalidate();
        }

        /// <summary>Výběr řádku uživatelem: zapamatuje se v uzlu a nápověda se naplní pro jeho proměnnou.</summary>
        private void GridView_CurrentCellChanged(object sender, EventArgs e)
        {
            if (m_refreshing || !m_shown || gridView.CurrentCell == null) return;
            StVariable v = RowVar(gridView.CurrentCell.RowIndex);
            if (v == null) return;
            m_actNode.RowSelected = gridView.CurrentCell.RowIndex;
            if (v != m_helpVar) FillHelpPanel(v);
        }

        /// <summary>
        /// Mono rozebírá napsaný text převodníkem typu hodnoty v buňce (int, double …) a neplatný text
        /// do GridView_CellValueChanged nepustí; s prázdnou hodnotou zůstane text a rozebere ho až proměnná.
        /// Prázdná buňka se zobrazuje hodnotou proměnné (GridView_CellFormatting).
        /// </summary>
        private void GridView_CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
        {
            DataGridViewCell cell = gridView[e.ColumnIndex, e.RowIndex];
            // A press that opened an editor or toggled a bool does not also start the text edit.
            e.Cancel = cell == m_pressedCell;
            if (e.Cancel || cell.Value == null || cell.Value is string) return;
            bool was = m_refreshing;
            m_refreshing = true;
            cell.Value = null;
            m_refreshing = was;
        }

        private bool m_shown;   // dialog zobrazen: změny aktuální buňky už jsou od uživatele

        /// <summary>Mono při vytvoření mřížky přesune aktuální buňku na první; vybraný řádek uzlu se proto obnoví až po zobrazení.</summary>
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            m_shown = true;
            if (m_actNode != null && panelGridView.Visible) SelectRow(m_actNode.RowSelected);
        }

        /// <summary>Klik na řádek skupiny ji sbalí nebo rozbalí.</summary>
        private void GridView_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            StVariable v = RowVar(e.RowIndex);
            if (v == null || !v.IsGroup) return;
            v.Group = v.Group == StVariable.GroupState.IsWraping ? StVariable.GroupState.IsExpanded : StVariable.GroupState.IsWraping;
            GridView_RefreshRows();
        }

        /// <summary>Rozvržení po změně velikosti nebo vzhledu: části panelu nápovědy jako v ApplyDialogLook.</summary>
        private void ChangeSize()
        {
            int width = panelHelpMain.ClientSize.Width;
            // náhled vpravo i skrytý, FillHelpPanel počítá s jeho Left/Right
            panelHelpView.SetBounds(width - panelHelpView.Width, 0, panelHelpView.Width, panelHelpMain.ClientSize.Height);
            rtfMinMax.Width = Math.Max(20, panelHelpView.Left - rtfMinMax.Left - 6);
            rtfHelp.Width = Math.Max(20, (m_previewVar != null ? panelHelpView.Left : width) - rtfHelp.Left - 2);
        }

        /// <summary>Řádek "popis: hodnota" ve stavovém poli nápovědy; last = bez konce řádku.</summary>
        private void AddRow(string label, string value, bool last)
        {
            rtfStatus.SelectionFont = m_fontHelpItalic;
            rtfStatus.SelectionColor = StTheme.Label;
            rtfStatus.AppendText(label + ": ");
            rtfStatus.SelectionFont = m_fontHelpBold;
            rtfStatus.SelectionColor = StTheme.Value;
            rtfStatus.AppendText(last ? value : value + "\n");
        }
    }
}
