/*
 * Drives the value-cell button editors through a shown JalraRaDialog. Each test selects a
 * variable's value cell, opens its popup by pressing the button or F4, works the popup's inner
 * grid, and checks the variable, the cell and ChangedValues. Private dialog fields such as
 * m_btnRect, m_btnCell and m_btnState are read by reflection, and mouse and key input goes through
 * the grid's protected handlers. The constructor resets every variable to a copy of its default,
 * and Dispose closes stray popups before the dialog.
 */
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using JalraRa;

/// <summary>The value button's editors, driven through the dialog's own grid and popups.</summary>
[Collection("WinForms")]
public class PopupTests : TestBase
{
    /// <summary>
    /// ptChoice offers 3 but has max 2, which the refusal test needs. The two locked rows are
    /// read-only from the start.
    /// </summary>
    private const string Defs = @"{""categories"":[{""name"":""ptCat"",""rows"":[
 {""name"":""ptChoice"",""type"":""int"",""choose"":{""1"":""ptOne"",""2"":""ptTwo"",""3"":""ptThree""},""default"":1,""max"":2},
 {""name"":""ptFlags"",""type"":""int"",""combi"":{""1"":""ptA"",""2"":""ptB"",""4"":""ptC""},""default"":1},
 {""name"":""ptPoint"",""type"":""p3d"",""default"":[1,2,3]},
 {""name"":""ptColor"",""type"":""colAc""},
 {""name"":""ptFont"",""type"":""str"",""subtype"":""font"",""default"":""-""},
 {""name"":""ptBool"",""type"":""bool""},
 {""name"":""ptLockedBool"",""type"":""bool"",""mode"":""readonly""},
 {""name"":""ptLockedChoice"",""type"":""int"",""choose"":{""1"":""ptOne"",""2"":""ptTwo""},""default"":1,""mode"":""readonly""}]}]}";
    private const BindingFlags Any = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static;

    private readonly JalraRaDialog m_dlg;
    private readonly DataGridView m_grid;

    public PopupTests()
    {
        StVariables.Load(Defs, "PopupTests");
        // Copy keeps each value separate from the shared default, so edits in one test cannot
        // change Default for the next.
        foreach (StVariable v in StVariables.All.Values) v.Value = StVariable.Copy(v.Default);
        m_dlg = new JalraRaDialog();
        m_dlg.Show();
        m_grid = m_dlg.GridForTest;
        Pump();
    }

    public override void Dispose()
    {
        foreach (Form f in Application.OpenForms.OfType<StPopup>().ToList()) f.Close();
        m_dlg.Close();
        m_dlg.Dispose();
        Pump();
        base.Dispose();
    }

    private static void Pump()
    {
        for (int i = 0; i < 5; i++) { Application.DoEvents(); Thread.Sleep(20); }
    }

    /// <summary>
    /// The declaring type is passed explicitly so that protected methods on base classes such as
    /// Control can be found.
    /// </summary>
    private static object Call(object o, Type t, string name, params object[] args) => t.GetMethod(name, Any).Invoke(o, args);
    /// <summary>
    /// Passing a Type reads a static field, and passing an object reads an instance field.
    /// </summary>
    private static object Field(object o, string name) => (o as Type ?? o.GetType()).GetField(name, Any).GetValue(o is Type ? null : o);
    private static StVariable V(string name) => StVariables.All[name];

    /// <summary>
    /// Grid rows are found by their translated title in column 0.
    /// </summary>
    private int Row(string name) => Enumerable.Range(0, m_grid.Rows.Count).First(r => (string)m_grid[0, r].Value == StLng.Get(V(name).TitleKey));

    private DataGridViewCell Select(string name)
    {
        m_grid.CurrentCell = m_grid[1, Row(name)];
        Pump();
        return m_grid.CurrentCell;
    }

    private Point ButtonCentre()
    {
        Rectangle r = (Rectangle)Field(m_dlg, "m_btnRect");
        return new Point(r.X + r.Width / 2, r.Y + r.Height / 2);
    }

    private void Mouse(string what, Point p) => Call(m_grid, typeof(Control), what, new MouseEventArgs(MouseButtons.Left, 1, p.X, p.Y, 0));
    private void Press(Point p)
    {
        // The system cursor is moved to the same point, so any code reading Cursor.Position sees
        // the press where the event says it is.
        Cursor.Position = m_grid.PointToScreen(p);
        Mouse("OnMouseDown", p);
        Mouse("OnMouseUp", p);
    }
    private void Key(Keys k) => Call(m_grid, typeof(Control), "OnKeyDown", new KeyEventArgs(k));
    /// <summary>
    /// The point lies 20 px in from the cell's left edge, beside the value button rather than on
    /// it.
    /// </summary>
    private Point CellCentre(string name) { Rectangle r = m_grid.GetCellDisplayRectangle(1, Row(name), false); return new Point(r.X + 20, r.Y + r.Height / 2); }

    /// <summary>Selects the variable's value cell and presses its button; returns the popup that opened.</summary>
    private T Open<T>(string name) where T : StPopup
    {
        Select(name);
        // The grid is repainted and pumped before m_btnRect is read for the press.
        m_grid.Invalidate();
        Pump();
        Press(ButtonCentre());
        Pump();
        return Application.OpenForms.OfType<T>().Single();
    }

    private static DataGridView Inner(StPopup p) => (DataGridView)p.Controls[0];
    private static void ClickRow(StPopup p, int row, int col) => Call(Inner(p), typeof(DataGridView), "OnCellClick", new DataGridViewCellEventArgs(col, row));

    [Fact]
    public void ChoiceFromTheButton()
    {
        // Even an unshown dialog already puts its button on the first row, ptChoice.
        using (var fresh = new JalraRaDialog())   // the first row has its button before the dialog is shown
            Assert.Equal(Row("ptChoice"), ((DataGridViewCell)Field(fresh, "m_btnCell")).RowIndex);
        DataGridViewCell cell = Select("ptChoice");
        Assert.Same(cell, Field(m_dlg, "m_btnCell"));
        m_grid.Invalidate(); Pump();
        Mouse("OnMouseMove", ButtonCentre());
        Assert.Equal("MouseOver", Field(m_dlg, "m_btnState").ToString());
        StPopupList list = Open<StPopupList>("ptChoice");
        Assert.Equal(new[] { "ptOne", "ptTwo", "ptThree" }, Inner(list).Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells["Name"].Value));
        // Picking row 1 sets 2 in both the variable and the cell. ChangedValues keeps the old
        // value 1, and the popup closes.
        ClickRow(list, 1, 1);
        Pump();
        Assert.Equal(2, V("ptChoice").Value);
        Assert.Equal(2, cell.Value);
        Assert.Equal(1, m_dlg.ChangedValues["ptChoice"]);
        Assert.Empty(Application.OpenForms.OfType<StPopup>());
    }

    [Fact]
    public void RefusedChoiceKeepsTheOldValue()
    {
        V("ptChoice").Value = 2;
        StPopupList list = Open<StPopupList>("ptChoice");
        Assert.Equal(1, Inner(list).CurrentCell.RowIndex);   // the list starts on the current value
        // 3 is refused, so the value stays 2, nothing is recorded as changed, and the max error
        // appears in rtfMinMax.
        ClickRow(list, 2, 1);   // 3 is over the maximum 2
        Pump();
        Assert.Equal(2, V("ptChoice").Value);
        Assert.Equal(2, m_grid.CurrentCell.Value);
        Assert.False(m_dlg.ChangedValues.ContainsKey("ptChoice"));
        RichTextBox err = (RichTextBox)Field(m_dlg, "rtfMinMax");
        Assert.Contains(StLng.Get(new StVariableException("var_errAboveMax", V("ptChoice").ToDisplay(2))), err.Text);
    }

    [Fact]
    public void FlagsToggleOnAndOff()
    {
        Select("ptFlags");
        Key(Keys.F4);
        Pump();
        StPopupCheck check = Application.OpenForms.OfType<StPopupCheck>().Single();
        // Column 2 toggles a flag. The value is taken only when the popup closes: 1 toggled with
        // 2, 4 and 1 gives 6.
        ClickRow(check, 1, 2);
        ClickRow(check, 2, 2);
        Assert.Equal(1, V("ptFlags").Value);   // taken when the popup ends
        ClickRow(check, 0, 2);
        check.Close();
        Pump();
        Assert.Equal(6, V("ptFlags").Value);
        Assert.True(m_dlg.ChangedValues.ContainsKey("ptFlags"));
    }

    [Fact]
    public void PointCoordinate()
    {
        StPopupPoint point = Open<StPopupPoint>("ptPoint");
        // Row 1 column 1 is the Y coordinate, taken when the popup closes.
        Inner(point)[1, 1].Value = "5.5";
        point.Close();
        Pump();
        Assert.Equal(new[] { 1, 5.5, 3 }, (double[])V("ptPoint").Value);
        Assert.True(m_dlg.ChangedValues.ContainsKey("ptPoint"));
    }

    [Fact]
    public void ColourFromTheColourDialog()
    {
        bool seen = false;
        // F4 opens the colour dialog modally and blocks. A WinForms timer still ticks inside that
        // modal loop, picks index 1 and presses OK.
        var timer = new System.Windows.Forms.Timer { Interval = 200 };
        timer.Tick += (s, e) =>
        {
            StColorDialog cd = Application.OpenForms.OfType<StColorDialog>().FirstOrDefault();
            if (cd == null) return;
            timer.Stop();
            seen = true;
            cd.PickerAciForTest.ActColorIndex = 1;
            ((IButtonControl)cd.AcceptButton).PerformClick();
        };
        Select("ptColor");
        timer.Start();
        Key(Keys.F4);   // modal until the timer presses OK
        timer.Dispose();
        Pump();
        Assert.True(seen);
        Assert.Equal(1, ((StColor)V("ptColor").Value).ColorIndex);
        Assert.True(m_dlg.ChangedValues.ContainsKey("ptColor"));
    }

    [Fact]
    public void FontFromTheInstalledFonts()
    {
        // The font list has one row per installed font, and picking row 0 replaces the "-"
        // default.
        StPopupList list = Open<StPopupList>("ptFont");
        Assert.Equal(JalraRaDialog.InstalledFonts.Length, Inner(list).Rows.Count);
        ClickRow(list, 0, 1);
        Pump();
        Assert.Equal(JalraRaDialog.InstalledFonts[0], V("ptFont").Value);
    }

    [Fact]
    public void BoolTogglesWithClickAndSpace()
    {
        // A click beside the button toggles the bool to true, and Space toggles it back. Once back
        // at its starting value, ptBool has no ChangedValues entry.
        Press(CellCentre("ptBool"));
        Pump();
        Assert.Equal(true, V("ptBool").Value);
        Select("ptBool");
        Key(Keys.Space);
        Assert.Equal(false, V("ptBool").Value);
        Assert.False(m_dlg.ChangedValues.ContainsKey("ptBool"));
    }

    [Fact]
    public void ReadOnlyOpensAndTogglesNothing()
    {
        Press(CellCentre("ptLockedBool"));
        Select("ptLockedBool");
        Key(Keys.Space);
        Assert.Equal(false, V("ptLockedBool").Value);
        Select("ptLockedChoice");
        // A read-only choice gets no button cell, so F4 opens nothing.
        Assert.Null(Field(m_dlg, "m_btnCell"));
        Key(Keys.F4);
        Pump();
        Assert.Empty(Application.OpenForms.OfType<StPopup>());
    }

    [Fact]
    public void PressOutsideClosesAndSecondClickEdits()
    {
        Open<StPopupList>("ptChoice");
        Cursor.Position = m_dlg.TreeForTest.PointToScreen(new Point(5, 5));
        // 0x201 is WM_LBUTTONDOWN, passed through the application's message filters as a real
        // press over the tree would be. The popup closes and StMouseHook's s_count is back at 0.
        var m = System.Windows.Forms.Message.Create(m_dlg.TreeForTest.Handle, 0x201, IntPtr.Zero, IntPtr.Zero);
        Application.FilterMessage(ref m);
        Pump();
        Assert.Empty(Application.OpenForms.OfType<StPopup>());
        Assert.Equal(0, Field(typeof(StMouseHook), "s_count"));
        // A press on the popup's own cell, beside the button, starts the text edit.
        Open<StPopupList>("ptChoice");
        DataGridViewCell cell = m_grid.CurrentCell;
        Point p = CellCentre("ptChoice");
        Cursor.Position = m_grid.PointToScreen(p);
        // A press on the popup's own cell is recorded in m_secondClickCell, and the following
        // press there starts the text edit.
        m = System.Windows.Forms.Message.Create(m_grid.Handle, 0x201, IntPtr.Zero, IntPtr.Zero);
        Application.FilterMessage(ref m);
        Assert.Same(cell, Field(m_dlg, "m_secondClickCell"));
        Press(p);
        Pump();
        Assert.True(m_grid.IsCurrentCellInEditMode);
    }
}
