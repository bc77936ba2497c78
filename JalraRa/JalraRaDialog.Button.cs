using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace JalraRa
{
    public partial class JalraRaDialog
    {
        /// <summary>Připojí tlačítko v buňce hodnoty a editory (popup, barva, bool) k mřížce.</summary>
        private void InitButton()
        {
            gridView.CurrentCellChanged += (s, e) => SetBtnCell();
            gridView.MouseMove += GridView_MouseMove;
            gridView.MouseLeave += (s, e) => SetBtnState(RightButtonState.Normal);
            gridView.MouseDown += GridView_MouseDown;
            gridView.KeyDown += GridView_KeyDown;
        }

        /// <summary>Tlačítko má aktuální buňka hodnoty s editorem (tag), jen u proměnné, kterou lze měnit.</summary>
        private void SetBtnCell()
        {
            DataGridViewCell cell = gridView.CurrentCell;
            StVariable v = cell == null || cell.OwningColumn.Name != "actValue" ? null : RowVar(cell.RowIndex);
            DataGridViewCell btn = v != null && v.Mode != "readonly" && cell.Tag is string ? cell : null;
            if (btn == m_btnCell) return;
            m_btnCell = btn;
            m_btnState = RightButtonState.Normal;
            gridView.Invalidate();
        }

        private void SetBtnState(RightButtonState state)
        {
            // While an editor is open the button stays Selected.
            if (m_btnCell == null || m_btnState == state || m_btnState == RightButtonState.Selected) return;
            m_btnState = state;
            gridView.Invalidate(m_btnRect);
        }

        private void GridView_MouseMove(object sender, MouseEventArgs e)
        {
            SetBtnState(m_btnRect.Contains(e.Location) ? RightButtonState.MouseOver : RightButtonState.Normal);
        }

        private DataGridViewCell m_pressedCell;   // buňka, jejíž stisk či mezerník otevřel editor nebo přepnul bool (do další klávesy či stisku)

        private void GridView_MouseDown(object sender, MouseEventArgs e)
        {
            m_pressedCell = null;
            if (e.Button != MouseButtons.Left) return;
            DataGridView.HitTestInfo hit = gridView.HitTest(e.X, e.Y);
            DataGridViewCell cell = hit.Type == DataGridViewHitTestType.Cell ? gridView[hit.ColumnIndex, hit.RowIndex] : null;
            bool onButton = m_btnCell != null && m_btnRect.Contains(e.Location);
            // The press that closed a popup on its own cell: on the button it only closes, elsewhere
            // in the cell it starts the text edit.
            if (m_secondClickCell != null)
            {
                bool same = m_secondClickCell == cell;
                m_secondClickCell = null;
                if (same)
                {
                    if (onButton) m_pressedCell = cell;
                    else BeginInvoke(new Action(() => { if (gridView.CurrentCell == cell) gridView.BeginEdit(true); }));
                    return;
                }
            }
            // A press anywhere on the button's cell opens its editor, as on a drop-down list.
            if (cell != null && cell == m_btnCell) { m_pressedCell = cell; OpenEditor(); }
            else if (cell != null && cell.OwningColumn.Name == "actValue" && ToggleBool(cell)) m_pressedCell = cell;
        }

        private void GridView_KeyDown(object sender, KeyEventArgs e)
        {
            m_pressedCell = null;
            // F4 and Alt+Down open the editor as they drop down a combo box; Space toggles a bool.
            if (e.KeyCode == Keys.F4 || (e.Alt && e.KeyCode == Keys.Down))
            {
                if (m_btnCell == null) return;
                OpenEditor();
            }
            else if (e.KeyCode == Keys.Space && !e.Alt && !e.Control && gridView.CurrentCell?.OwningColumn.Name == "actValue")
            {
                if (!ToggleBool(gridView.CurrentCell)) return;
                m_pressedCell = gridView.CurrentCell;
            }
            else return;
            e.Handled = true;
            e.SuppressKeyPress = true;
        }

        private bool ToggleBool(DataGridViewCell cell)
        {
            StVariable v = RowVar(cell.RowIndex);
            if (v == null || v.Type != "bool" || v.Mode == "readonly") return false;
            TakeValue(v, cell, !(v.Value is bool b && b), v.Value);
            return true;
        }

        /// <summary>Otevře editor podle tagu buňky s tlačítkem: seznam voleb, příznaky, bod, barvu nebo písmo.</summary>
        private void OpenEditor()
        {
            DataGridViewCell cell = m_btnCell;
            StVariable v = RowVar(cell.RowIndex);
            if (v == null) return;
            gridView.EndEdit();
            m_secondClickCell = null;
            // The typed-value handler stays detached while an editor writes into the cell; the
            // value is taken once, when the editor ends.
            gridView.CellValueChanged -= GridView_CellValueChanged;
            // A cancelled text edit may have left the cell empty; the editors start from the value.
            cell.Value = v.Value;
            if ((string)cell.Tag == TagColor)
            {
                OpenColorDialog(v, cell, cell.RowIndex);
                gridView.CellValueChanged += GridView_CellValueChanged;
                return;
            }
            m_popupOldValue = v.Value;
            StPopup popup;
            try
            {
                switch ((string)cell.Tag)
                {
                    case TagChoose:
                        popup = new StPopupList(cell, v.Choose.Select(kv => new KeyValuePair<object, string>(kv.Key, StLng.Get(kv.Value))).ToList());
                        break;
                    case TagCombi:
                        popup = new StPopupCheck(cell, v.Combi.Select(kv => new KeyValuePair<int, string>(kv.Key, StLng.Get(kv.Value))).ToList());
                        break;
                    case TagPoint:
                        popup = new StPopupPoint(cell);
                        break;
                    default:
                        popup = new StPopupList(cell, InstalledFonts.Select(f => new KeyValuePair<object, string>(f, f)).ToList());
                        break;
                }
            }
            catch (StVariableException ex)
            {
                gridView.CellValueChanged += GridView_CellValueChanged;
                ShowCellError(StLng.Get(ex));
                return;
            }
            m_btnState = RightButtonState.Selected;
            gridView.Invalidate();
            popup.Ended += (p, secondClick) =>
            {
                m_btnState = RightButtonState.Normal;
                TakeValue(v, cell, cell.Value, m_popupOldValue);
                if (secondClick) m_secondClickCell = cell;
                gridView.Focus();
            };
        }

        /// <summary>Hodnotu z editoru převezme jako napsanou: převod, kontrola, nastavení, změna, akce;
        /// odmítnutou hodnotu ukáže jako chybu a nechá původní.</summary>
        private void TakeValue(StVariable v, DataGridViewCell cell, object value, object oldValue)
        {
            try
            {
                object val = v.ToType(value) ?? throw new StVariableException("var_errParse", "");
                v.Validate(val);
                v.Value = val;
                SetChanged(v, oldValue);
                RunActions(v);
                ShowCellError(null);
            }
            catch (StVariableException ex)
            {
                v.Value = oldValue;
                ShowCellError(StLng.Get(ex));
            }
            gridView.CellValueChanged -= GridView_CellValueChanged;
            cell.Value = v.Value;
            gridView.CellValueChanged += GridView_CellValueChanged;
            gridView.InvalidateRow(cell.RowIndex);
            panelHelpView.Invalidate();
            SetBtnCell();
        }
    }
}
