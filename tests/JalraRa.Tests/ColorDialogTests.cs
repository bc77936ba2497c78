/*
 * Tests StColorDialog and its alpha and percent controls through the real WinForms message loop.
 * Run shows a dialog modally, performs the test's actions from its Shown handler, presses a button
 * and rethrows whatever failed inside, so xunit reports it. The tests then read the dialog's
 * Color, or the number boxes' values after typed, wheel or mouse input, and check which
 * constructor arguments are refused. NumberBoxTests supplies the typing and the calls to protected
 * handlers.
 */
using System.Runtime.ExceptionServices;
using System.Windows.Forms;
using JalraRa;
using DColor = System.Drawing.Color;

// StColorDialog opened as JalraRaDialog.OpenColorDialog does, a choice made in its pickers, OK / Cancel.
[Collection("WinForms")]
public class ColorDialogTests
{
    static StColor Parse(string text)
    {
        Assert.True(StColor.TryParse(text, out StColor c));
        return c;
    }

    /// <summary>
    /// Searches nested controls; Single fails the test when the name is missing or repeated.
    /// </summary>
    static T Find<T>(Control root, string name) where T : Control => (T)root.Controls.Find(name, true).Single();

    static StNumberBox IndexBox(StColorDialog dlg) => dlg.PickerAciForTest.Controls.OfType<StNumberBox>().Single();

    // Shows the dialog modally; act runs once it is shown and ends by pressing a button.
    static DialogResult Run(StColorDialog dlg, Action act, string button = "btnOk")
    {
        // An exception thrown inside Shown cannot leave ShowDialog by itself, so it is captured
        // and the finally closes the dialog to let ShowDialog return.
        Exception err = null;
        dlg.Shown += (s, e) =>
        {
            try { act(); Find<Button>(dlg, button).PerformClick(); }
            catch (Exception ex) { err = ex; }
            finally { if (dlg.Visible) dlg.Close(); }
        };
        DialogResult r = dlg.ShowDialog();
        // The tests read dlg.Color after this Dispose.
        dlg.Dispose();
        // ExceptionDispatchInfo rethrows with the original stack trace instead of a new one.
        if (err != null) ExceptionDispatchInfo.Capture(err).Throw();
        return r;
    }

    [Fact]
    public void IndexTypedInPickerIsReturned()
    {
        var dlg = new StColorDialog(Parse("7"), true);
        Assert.Equal(DialogResult.OK, Run(dlg, () =>
        {
            Assert.Equal(7, IndexBox(dlg).ActValue);
            NumberBoxTests.Type(IndexBox(dlg), "30");
        }));
        Assert.Equal("30", dlg.Color.ToString());
    }

    [Fact]
    public void PaletteClickOnCadColourDropsTransparency()
    {
        var dlg = new StColorDialog(Parse("ByLayer (50%)"), true);
        Run(dlg, () =>
        {
            // ByLayer appears in the index box as 256.
            Assert.Equal(256, IndexBox(dlg).ActValue);
            // Cell of index 1, first in the base row.
            NumberBoxTests.Call(dlg.PickerAciForTest, "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, 20, 375, 0));
        });
        // The palette pick gives "1" with no "(50%)": choosing a CAD colour drops the
        // transparency.
        Assert.Equal("1", dlg.Color.ToString());
    }

    /// <summary>
    /// "999" in the blue box ends as 255, and the channels not typed into keep 10, 20 and 30.
    /// </summary>
    [Theory]
    [InlineData("boxR", "200", 200, 20, 30)]
    [InlineData("boxB", "999", 10, 20, 255)]
    public void RgbBoxesSetSystemColour(string box, string text, int r, int g, int b)
    {
        var dlg = new StColorDialog(DColor.FromArgb(10, 20, 30));
        Run(dlg, () => NumberBoxTests.Type(Find<StNumberBox>(dlg, box), text));
        Assert.Equal(DColor.FromArgb(r, g, b), dlg.Color);
    }

    [Fact]
    public void RgbBoxKeepsTransparencyOfStColor()
    {
        var dlg = new StColorDialog(Parse("10,20,30 (50%)"), false);
        Run(dlg, () => NumberBoxTests.Type(Find<StNumberBox>(dlg, "boxG"), "99"));
        // Only green changes; the 50% transparency survives the edit.
        Assert.Equal("10,99,30 (50%)", dlg.Color.ToString());
    }

    [Fact]
    public void CancelReturnsNull()
    {
        var dlg = new StColorDialog(Parse("7"), true);
        // Cancel gives a null Color even though 30 was typed.
        Assert.Equal(DialogResult.Cancel, Run(dlg, () => NumberBoxTests.Type(IndexBox(dlg), "30"), "btnCancel"));
        Assert.Null(dlg.Color);
    }

    // The alpha picker as the dialog builds it: ActAlpha set before it loads, then an edit in its percent box.
    [Fact]
    public void AlphaPicker_PercentBoxEditRaisesEachEventOnce()
    {
        using var form = new Form();
        var picker = new StColorPickerAlpha { ActColor = DColor.FromArgb(255, 10, 20, 30) };
        // ActAlpha is set before the picker is added to a form and shown, as the dialog does.
        picker.ActAlpha = 200;
        form.Controls.Add(picker);
        form.Show();
        int alpha = 0, percent = 0;
        picker.AlphaChanged += (s, e) => alpha++;
        picker.PercentChanged += (s, e) => percent++;
        StPercentBox box = picker.Controls.OfType<StPercentBox>().Single();
        NumberBoxTests.Call(box, "OnEnter", EventArgs.Empty);
        box.ActValue = 50;
        // 50% transparency gives alpha 127, and each event is raised exactly once for the single
        // edit.
        Assert.Equal((1, 1, (byte)127), (alpha, percent, picker.ActAlpha));
    }

    static StPercentBox Percent(object stepOrList, int value)
    {
        var b = new StPercentBox { StepOrList = stepOrList, ActValue = value };
        // The pointer is entered first, as it would be before any wheel or click input.
        NumberBoxTests.Call(b, "OnMouseEnter", EventArgs.Empty);
        return b;
    }

    static void Wheel(StPercentBox b, int delta) => NumberBoxTests.Call(b, "OnMouseWheel", new MouseEventArgs(MouseButtons.None, 0, 5, 5, delta));

    [Fact]
    public void PercentBox_StepOneTakesEveryValue()
    {
        // With step 1, 37 is kept as it is.
        using var b = Percent(1, 37);
        Assert.Equal(37, b.ActValue);
    }

    [Fact]
    public void PercentBox_ListMovesFrom100ToItsLargestEntry()
    {
        using var b = Percent(new List<int> { 10, 20, 30 }, 100);
        // One notch up from 100 stays at 100; one notch down goes to 30, the largest list entry.
        Wheel(b, 120);
        Assert.Equal(100, b.ActValue);
        Wheel(b, -120);
        Assert.Equal(30, b.ActValue);
    }

    [Fact]
    public void PercentBox_ReadOnlyIgnoresArrowsAndWheel()
    {
        using var b = Percent(5, 40);
        b.ReadOnly = true;
        Wheel(b, 120);
        // The click lands 8 pixels from the right edge, where the arrows are.
        NumberBoxTests.Call(b, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, b.Width - 8, 5, 0));
        Assert.Equal(40, b.ActValue);
    }

    [Theory]
    [InlineData(null, typeof(ArgumentNullException))]
    [InlineData("red", typeof(ArgumentException))]
    public void UnknownColourIsRefused(object? color, Type error)
        => Assert.Throws(error, () => new StColorDialog(color));
}
