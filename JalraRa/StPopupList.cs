/*
 * A single-choice drop-down list for a grid cell: each item shows its text and keeps its key in a
 * hidden Id column. The row whose key matches the cell's value starts selected. Clicking a row or
 * moving with the navigation keys writes that row's key into the cell, and clicking, Enter or
 * Escape ends the popup.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace JalraRa;

internal class StPopupList : StPopup
{
    /// <summary>
    /// Row index before an Up or Down key press; KeyUp compares against it to detect a press at the
    /// first or last row.
    /// </summary>
    private int m_rowLast;
    private readonly IList<KeyValuePair<object, string>> m_items;
    public StPopupList(DataGridViewCell cell, IList<KeyValuePair<object, string>> items) : base(cell)
    {
        m_items = items;
        popup.Columns.Add(new DataGridViewTextBoxColumn() { Name = "Id", ReadOnly = true, Visible = false });
        popup.Columns.Add(new DataGridViewTextBoxColumn() { Name = "Name", ReadOnly = true });
        popup.MultiSelect = false;
        popup.CellClick += Popup_CellClick;
        popup.KeyDown += Popup_KeyDown;
        popup.KeyUp += Popup_KeyUp;
        SetData();
    }
    protected override void SetData()
    {
        foreach (var pair in m_items)
        {
            DataGridViewRow row = popup.Rows[popup.Rows.Add(1)];
            row.Cells["Id"].Value = pair.Key;
            row.Cells["Name"].Value = pair.Value;
            // StVariable.SameValue decides which key matches the cell's current value; the match
            // becomes the current row.
            if (StVariable.SameValue(pair.Key, cell.Value))
                popup.CurrentCell = row.Cells["Name"];
        }
        if (popup.CurrentCell != null) popup.CurrentCell.Selected = true;
        // Rows are added before the base sizing, which measures their text.
        base.SetData();
    }
    private void Popup_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.KeyCode == Keys.Escape || e.KeyCode == Keys.Enter)
        {
            // Escape closes like Enter; a key already written during navigation stays in the cell.
            e.Handled = true; Cleaning();
        }
        else if (popup.CurrentCell != null)
            if (e.KeyCode == Keys.Down || e.KeyCode == Keys.Up) m_rowLast = popup.CurrentCell.RowIndex;
    }
    private void Popup_KeyUp(object sender, KeyEventArgs e)
    {
        if (popup == null || popup.CurrentCell == null) return;
        // When Down left the row unchanged, the current row was the last one, so selection wraps
        // to the first; Up wraps to the last the same way.
        if (e.KeyCode == Keys.Down && popup.CurrentCell.RowIndex == m_rowLast)
            popup.CurrentCell = popup.Rows[0].Cells["Name"];
        else if (e.KeyCode == Keys.Up && popup.CurrentCell.RowIndex == m_rowLast)
            popup.CurrentCell = popup.Rows[popup.Rows.Count - 1].Cells["Name"];
        else if (e.KeyCode != Keys.Down && e.KeyCode != Keys.Up
                && e.KeyCode != Keys.PageDown && e.KeyCode != Keys.PageUp
                && e.KeyCode != Keys.Home && e.KeyCode != Keys.End)
            return;
        // Every navigation key writes the selected key to the cell at once; other keys return
        // above.
        cell.Value = popup.CurrentCell.OwningRow.Cells["Id"].Value;
    }
    private void Popup_CellClick(object sender, DataGridViewCellEventArgs e)
    {
        // Clicks on header rows are ignored.
        if (e.RowIndex < 0) return;
        cell.Value = popup.Rows[e.RowIndex].Cells["Id"].Value;
        Cleaning();
    }
}
