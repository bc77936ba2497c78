/*
 * Shows a DataGridView as a drop-down next to a cell of another grid. The borderless, topmost form
 * covers the whole screen of that cell and is painted with its transparency key, so only the grid
 * shows. Derived classes fill the grid and then call SetData, which sizes the grid, places it
 * under or above the cell, shows the form and starts listening to StMouseHook. Any hook event with
 * the pointer outside the grid ends the popup through Cleaning, which raises Ended once and closes
 * and disposes the form.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace JalraRa;

internal class StPopup : Form
{
    protected DataGridView popup;
    private static readonly Color BackGreen = JalraRaColors.LightLightGreen;
    private static readonly Color SelectGreen = StTheme.PopupSelect;
    private static readonly Color GridGreen = JalraRaColors.LightGreen;
    /// <summary>
    /// The cell the popup belongs to; its screen rectangle places the grid and tells a click on the
    /// cell from other outside clicks.
    /// </summary>
    protected readonly DataGridViewCell cell;
    internal const int MaxRows = 20;
    protected Rectangle rectPopupScreen, rectCellScreen;
    private bool m_ended;
    public event Action<StPopup, bool> Ended;

    public StPopup(DataGridViewCell cell)
    {
        this.cell = cell;
        // Fuchsia is used both as the back colour and as the transparency key, so the form's area
        // outside the grid is see-through.
        BackColor = Color.Fuchsia;
        TransparencyKey = Color.Fuchsia;
        Font = cell.DataGridView.Font;
        FormBorderStyle = FormBorderStyle.None;
        TopMost = true; ShowInTaskbar = false;
        StartPosition = FormStartPosition.Manual;
        popup = new DataGridView();
        Controls.Add(popup);
        popup.Font = Font;
        popup.DefaultCellStyle.BackColor = BackGreen;
        popup.DefaultCellStyle.SelectionBackColor = SelectGreen;
        popup.GridColor = GridGreen;
        popup.DefaultCellStyle.ForeColor = popup.DefaultCellStyle.SelectionForeColor = StTheme.Value;
        popup.BorderStyle = BorderStyle.FixedSingle;
        popup.ShowCellToolTips = false;
        popup.ColumnHeadersVisible = false;
        popup.RowHeadersVisible = false;
        popup.AllowUserToAddRows = false;
        popup.AllowUserToDeleteRows = false;
        popup.AllowUserToResizeRows = false;
        popup.AllowUserToResizeColumns = false;
        popup.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
    }
    protected virtual void SetData()
    {
        // Kept before the form is shown so the selection can be restored afterwards.
        DataGridViewCell current = popup.CurrentCell;
        rectCellScreen = cell.DataGridView.GetCellDisplayRectangle(cell.ColumnIndex, cell.RowIndex, true);
        rectCellScreen.Location = cell.DataGridView.PointToScreen(rectCellScreen.Location);
        Rectangle scr = Screen.FromRectangle(rectCellScreen).Bounds;
        Location = scr.Location;
        Size = scr.Size;
        // A large temporary size so the measuring below is not limited by the grid's default size.
        popup.Size = new Size(1000, 1000);
        int[] arColumnWidths = new int[popup.Columns.Count];
        using (Graphics g = popup.CreateGraphics())
        {
            foreach (DataGridViewRow row in popup.Rows)
                for (int i = 0; i < popup.Columns.Count; i++)
                {
                    DataGridViewColumn col = popup.Columns[i];
                    if (!col.Visible) continue;
                    // Id and check-box columns are marked -1 and later get a fixed width of one
                    // row height; hidden columns stay 0 and add nothing.
                    if (col.Name == "Id" || col is DataGridViewCheckBoxColumn)
                    {
                        arColumnWidths[i] = -1;
                        continue;
                    }
                    float w2 = g.MeasureString(Convert.ToString(row.Cells[i].Value, CultureInfo.CurrentCulture) ?? "", popup.Font).Width;
                    if (w2 > arColumnWidths[i]) arColumnWidths[i] = (int)Math.Ceiling(w2);
                }
        }
        int w = 0;
        for (int i = 0; i < arColumnWidths.Length; i++)
        {
            int wi = arColumnWidths[i];
            if (wi == 0) continue;
            DataGridViewColumn col = popup.Columns[i];
            if (wi < 1)
            {
                wi = popup.RowTemplate.Height;
                col.Width = wi;
                col.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
            }
            else
            {
                col.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            }
            w += wi;
        }
        // Eight extra pixels of padding; more than MaxRows rows caps the height and adds room for
        // a vertical scroll bar.
        w += 8;
        int h = popup.Rows.Count;
        if (h > MaxRows)
        {
            h = MaxRows;
            w += SystemInformation.VerticalScrollBarWidth;
            popup.ScrollBars = ScrollBars.Vertical;
        }
        // The grid is never narrower than the cell.
        if (w < rectCellScreen.Width) w = rectCellScreen.Width + 1;
        popup.Size = new Size(w + 1, h * popup.RowTemplate.Height + 3);
        rectPopupScreen = popup.Bounds;
        rectPopupScreen.Location = new Point(rectCellScreen.X - 1, rectCellScreen.Bottom - 1);
        // Without room below, the grid flips above the cell. Example: cell at Y 900 with height 20
        // and a grid 243 high gives Y 919 and bottom 1162; on a screen ending at 1080, Y becomes
        // 919 - 263 = 656, ending just above the cell.
        if (rectPopupScreen.Bottom > scr.Bottom) rectPopupScreen.Y -= (rectCellScreen.Height + rectPopupScreen.Height);
        if (rectPopupScreen.Top < scr.Top) rectPopupScreen.Y = scr.Top;
        if (rectPopupScreen.Right > scr.Right) rectPopupScreen.X = scr.Right - rectPopupScreen.Width;
        else if (rectPopupScreen.Left < scr.Left) rectPopupScreen.X = scr.Left;
        Point pt = rectPopupScreen.Location;
        // Mono draws no transparency key, so there the form shrinks to the grid alone.
        if (Type.GetType("Mono.Runtime") != null) Bounds = rectPopupScreen;
        // The grid lives inside the form, so screen coordinates become client coordinates by
        // subtracting the form's location.
        pt.X -= Location.X; pt.Y -= Location.Y;
        popup.Location = pt;
        Show(cell.DataGridView.FindForm());
        // Mono moves the current cell to the first row when the grid gets its handle.
        if (current != null) popup.CurrentCell = current;
        if (popup.Rows.Count > MaxRows && popup.CurrentCell != null)
            popup.FirstDisplayedScrollingRowIndex = Math.Max(0, popup.CurrentCell.RowIndex - (MaxRows / 2));
        StMouseHook.MouseAction += Popup_MouseEvent;
        StMouseHook.Start();
    }
    protected virtual void Cleaning(bool secondClick = false)
    {
        // m_ended makes the ending run once, whether it starts here or in OnFormClosed.
        if (m_ended)
            return;
        m_ended = true;
        StMouseHook.MouseAction -= Popup_MouseEvent;
        StMouseHook.Stop();
        try
        { Ended?.Invoke(this, secondClick); }
        finally
        {
            if (IsHandleCreated)
            {
                // Closing is posted to the message queue, so the form goes away after the current
                // handler returns.
                BeginInvoke(new Action(() =>
                {
                    Close();
                    Dispose();
                }));
            }
            else
            {
                Dispose();
            }
        }
    }
    protected override void OnFormClosed(FormClosedEventArgs e)
    {
        // Covers a form closed some other way: the hook is released and Ended still fires, with
        // any error from a handler ignored.
        if (!m_ended)
        {
            m_ended = true;
            StMouseHook.MouseAction -= Popup_MouseEvent;
            StMouseHook.Stop();
            try
            {Ended?.Invoke(this, false);}
            catch(Exception){}
        }
        base.OnFormClosed(e);
    }
    private void Popup_MouseEvent(object _, EventArgs __)
    {
        Point pt = Cursor.Position;
        // Outside the grid the popup ends; secondClick is true when the pointer is on the owning
        // cell.
        if (rectPopupScreen.Contains(pt))
        { return; }
        Cleaning(rectCellScreen.Contains(pt));
    }
}
