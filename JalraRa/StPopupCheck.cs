/*
 * Shows a checklist popup for a grid cell whose value is an integer bit mask, with one row per
 * item keyed by the bits it stands for. The constructor builds the columns and fills the rows from
 * the current mask through SetData. A click or Enter toggles a row's check box and writes the
 * updated mask straight back to the cell. Escape closes the popup through the base Cleaning.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;
// ReSharper disable ConvertIfStatementToReturnStatement

namespace JalraRa
{
    internal class StPopupCheck : StPopup
    {
        private readonly IList<KeyValuePair<int, string>> m_items;

        public StPopupCheck(DataGridViewCell cell, IList<KeyValuePair<int, string>> items) : base(cell)
        {
            m_items = items;
            popup.Columns.Add(new DataGridViewCheckBoxColumn { Name = "Check", ReadOnly = true });
            popup.Columns.Add(new DataGridViewTextBoxColumn { Name = "Id", ReadOnly = true, Visible = false });
            popup.Columns.Add(new DataGridViewTextBoxColumn { Name = "Name", ReadOnly = true });
            popup.MultiSelect = true;
            SetData();
            popup.CellClick += Popup_CellClick;
            popup.KeyDown += Popup_KeyDown;
        }
        /// <summary>
        /// A null cell value counts as mask 0. Any other value is converted with the invariant
        /// culture, so the string "5" gives 5.
        /// </summary>
        private int CellBits() { return (cell.Value != null) ? System.Convert.ToInt32(cell.Value, CultureInfo.InvariantCulture) : 0; }

        protected override void SetData()
        {
            int bits = CellBits();
            foreach (var item in m_items)
            {
                var row = popup.Rows[popup.Rows.Add()];
                row.Cells["Id"].Value = item.Key;
                row.Cells["Name"].Value = item.Value;
                // An item is checked only when all of its key bits are set. With mask 5 (binary
                // 101), key 4 is checked and key 2 is not, and a key of 0 is always checked.
                row.Cells["Check"].Value = ((bits & item.Key) == item.Key);
            }
            base.SetData();
        }
        private void Toggle(DataGridViewRow row)
        {
            bool check = !(bool)row.Cells["Check"].Value;
            row.Cells["Check"].Value = check;
            // The mask is read from the cell again on each toggle, so successive toggles build on
            // each other.
            int bits = CellBits();
            int id = (int)row.Cells["Id"].Value;
            // Checking ORs the key into the mask and unchecking clears its bits, so clearing key 4
            // from mask 5 gives 1.
            cell.Value = check ? (bits | id) : (bits & ~id);
        }
        private void Popup_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.Escape:
                    e.Handled = true;
                    Cleaning(false);
                    break;
                case Keys.Enter:
                    // With no current row, Enter is left unhandled.
                    if (popup.CurrentRow == null) return;
                    e.Handled = true;
                    popup.CurrentRow.Selected = true;
                    Toggle(popup.CurrentRow);
                    break;
            }
        }
        private void Popup_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            // Header clicks have row index -1 and are ignored.
            if (e.RowIndex < 0) return;
            Toggle(popup.Rows[e.RowIndex]);
        }
    }
}
