/*
 * Edits a two- or three-component point stored in a grid cell as a double array, with one editable
 * row per component labelled x, y and z. The constructor rejects other values and works on a clone
 * of the array. Each accepted edit updates that copy and then writes a fresh clone to the cell, so
 * the cell never holds the popup's own array. Edits are applied when a value changes and again on
 * Cleaning, which also picks up text still in the editor.
 */
using System;
using System.Globalization;
using System.Windows.Forms;

namespace JalraRa
{
    internal class StPopupPoint : StPopup
    {
        private readonly double[] m_xyz;

        public StPopupPoint(DataGridViewCell cell) : base(cell)
        {
            // Null, non-array values and arrays of any other length throw, with the cell value
            // passed as text.
            if (cell.Value is not double[] v || (v.Length != 2 && v.Length != 3)) throw new StVariableException("var_errPointCount", Convert.ToString(cell.Value));
            m_xyz = (double[])v.Clone();
            popup.Columns.Add(new DataGridViewTextBoxColumn { Name = "Id", ReadOnly = true });
            popup.Columns.Add(new DataGridViewTextBoxColumn { Name = "Value", ReadOnly = false });
            popup.MultiSelect = false;
            popup.EditMode = DataGridViewEditMode.EditOnEnter;
            SetData();
            popup.CellValueChanged += Popup_CellValueChanged;
            popup.KeyDown += Popup_KeyDown;
        }
        protected override void SetData()
        {
            string[] names = { "x", "y", "z" };
            for (int i = 0; i < m_xyz.Length; i++)
            {
                var row = popup.Rows[popup.Rows.Add(1)];
                row.Cells["Id"].Value = names[i];
                // The round-trip "R" format with the invariant culture keeps full precision and
                // uses a dot as the decimal separator.
                row.Cells["Value"].Value = m_xyz[i].ToString("R", CultureInfo.InvariantCulture);
            }
            // This makes the x value the current cell, so with EditOnEnter it is the first one
            // edited.
            popup.CurrentCell = popup.Rows[0].Cells["Value"];
            base.SetData();
        }
        private static bool TryNumber(object o, out double d)
        {
            // Commas become dots before parsing, so "1,5" and " 1.5 " both give 1.5.
            return double.TryParse(Convert.ToString(o, CultureInfo.InvariantCulture)?.Trim().Replace(',', '.'),
                NumberStyles.Float, CultureInfo.InvariantCulture, out d);
        }
        private void Apply(int row, object text)
        {
            // Unparsable text leaves both the array and the cell unchanged.
            if (!TryNumber(text, out double v)) return;
            m_xyz[row] = v;
            cell.Value = (double[])m_xyz.Clone();
        }
        protected override void Cleaning(bool secondClick = false)
        {
            // Commits the editor's current text, which may not have raised CellValueChanged yet,
            // before calling the base Cleaning.
            if (popup?.CurrentCell != null && popup.CurrentCell.OwningColumn.Name == "Value") Apply(popup.CurrentCell.RowIndex, popup.CurrentCell.EditedFormattedValue);
            base.Cleaning(secondClick);
        }
        private void Popup_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Escape) return;
            e.Handled = true;
            Cleaning(false);
        }
        private void Popup_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < 0 || e.ColumnIndex != popup.Columns["Value"].Index) return;
            var c = popup.Rows[e.RowIndex].Cells[e.ColumnIndex];
            // Unsubscribing keeps the rewrites below from re-entering this handler.
            popup.CellValueChanged -= Popup_CellValueChanged;
            if (TryNumber(c.Value, out double v))
            {
                Apply(e.RowIndex, c.Value);
                // A valid entry is shown normalized, so "2,50" becomes "2.5".
                c.Value = v.ToString("R", CultureInfo.InvariantCulture);
            }
            else
            {
                // Invalid text is replaced by the last accepted value for that component.
                c.Value = m_xyz[e.RowIndex].ToString("R", CultureInfo.InvariantCulture);
            }

            popup.CellValueChanged += Popup_CellValueChanged;
        }
    }
}
