/*
 * Exercises StNumberBox directly, without a dialog. It calls the control's protected On* handlers
 * through reflection to simulate keys, spin-button clicks, the mouse wheel and typed text
 * committed with Enter. Box sets the range, the cycling flag and the step or list before ActValue,
 * so the initial value is already snapped and clamped.
 */
using System.Reflection;
using System.Windows.Forms;
using JalraRa;

// StNumberBox: range, cycling, step/list snapping, typed digits, events.
[Collection("WinForms")]
public class NumberBoxTests
{
    /// <summary>
    /// The On* handlers are protected, so they are reached by reflection on Control.
    /// </summary>
    internal static void Call(Control c, string method, EventArgs e)
        => typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(c, new object[] { e });

    /// <summary>
    /// Typing only fills the inner TextBox. Pressing Enter commits the text.
    /// </summary>
    internal static void Type(StNumberBox b, string text)
    {
        TextBox t = b.Controls.OfType<TextBox>().Single();
        t.Text = text;
        Call(t, "OnKeyDown", new KeyEventArgs(Keys.Enter));
    }

    static StNumberBox Box(string step, int min, int max, bool cycling, int value)
    {
        var b = new StNumberBox { MinValue = min, MaxValue = max, IsCycling = cycling };
        // A comma-separated step string becomes a List<int> of allowed values, and anything else
        // becomes a plain int step.
        b.StepOrList = step.Contains(",") ? step.Split(',').Select(int.Parse).ToList() : int.Parse(step);
        b.ActValue = value;
        return b;
    }

    [Fact]
    public void TypedValueIsTaken()
    {
        using var b = Box("1", 0, 255, false, 10);
        int changed = 0;
        b.ValueChanged += (s, e) => changed++;
        Type(b, "200");
        Assert.Equal(200, b.ActValue);
        Assert.Equal(1, changed);
    }

    [Theory]
    [InlineData("1", 0, 359, true, 359, "Up", 0)]
    [InlineData("1", 0, 359, true, 0, "Down", 359)]
    [InlineData("1", 0, 359, true, 359, "ArrowUp", 0)]
    [InlineData("1", 0, 255, false, 255, "Up", 255)]
    [InlineData("1", 0, 255, false, 10, "ArrowDown", 9)]
    [InlineData("1", 0, 255, false, 10, "Wheel+", 11)]
    [InlineData("1", 0, 255, false, 0, "Wheel-", 0)]
    [InlineData("5", 0, 100, false, 10, "Up", 15)]
    [InlineData("1,2,5,10,15,20,25,30", 1, 30, false, 5, "Up", 10)]
    [InlineData("1,2,5,10,15,20,25,30", 1, 30, true, 30, "Up", 1)]
    [InlineData("1,2,5,10,15,20,25,30", 1, 30, false, 1, "Down", 1)]
    [InlineData("1,2,5,10,15,20,25,30", 1, 20, true, 1, "Down", 20)]
    public void Moves(string step, int min, int max, bool cycling, int start, string action, int expected)
    {
        using var b = Box(step, min, max, cycling, start);
        TextBox t = b.Controls.OfType<TextBox>().Single();
        switch (action)
        {
            case "ArrowUp":
            case "ArrowDown":
                // The arrow press lands 8 px from the right edge, at y = 5 for the upper arrow and
                // y = 16 for the lower one, which assumes the box's default height.
                var at = new MouseEventArgs(MouseButtons.Left, 1, b.Width - 8, action == "ArrowUp" ? 5 : 16, 0);
                Call(b, "OnMouseDown", at);
                Call(b, "OnMouseUp", at);
                break;
            case "Wheel+":
            case "Wheel-":
                // The box is entered before the wheel event is sent. One notch is ±120.
                Call(b, "OnMouseEnter", EventArgs.Empty);
                Call(b, "OnMouseWheel", new MouseEventArgs(MouseButtons.None, 0, 5, 5, action == "Wheel+" ? 120 : -120));
                break;
            default:
                Call(t, "OnKeyDown", new KeyEventArgs((Keys)Enum.Parse(typeof(Keys), action)));
                break;
        }
        Assert.Equal(expected, b.ActValue);
        Assert.Equal(expected.ToString(), t.Text);
    }

    /// <summary>
    /// Worked snaps for the list: 7 goes to the nearer 5, and 8 to 10. An unsorted list with a
    /// duplicate still clamps 100 to 30. With min 3, 0 goes to 5, the first entry not below min.
    /// With step 5 from min 1 the allowed values are 1, 6, 11, 16, so 12 goes to 11. With max 98,
    /// 99 goes to the largest step value 95.
    /// </summary>
    [Theory]
    [InlineData("1,2,5,10,15,20,25,30", 1, 30, 7, 5)]
    [InlineData("1,2,5,10,15,20,25,30", 1, 30, 8, 10)]
    [InlineData("30,1,5,5", 1, 30, 100, 30)]
    [InlineData("1,2,5,10,15,20,25,30", 3, 30, 0, 5)]
    [InlineData("5", 0, 100, 12, 10)]
    [InlineData("5", 0, 100, 13, 15)]
    [InlineData("5", 0, 98, 99, 95)]
    [InlineData("5", 1, 100, 12, 11)]
    [InlineData("1", 0, 255, 300, 255)]
    [InlineData("1", 0, 255, -5, 0)]
    public void CodeValuesSnapAndClamp(string step, int min, int max, int value, int expected)
        => Assert.Equal(expected, Box(step, min, max, false, value).ActValue);

    /// <summary>
    /// Leading digits are taken from "42xyz". "-7" is read as a number and clamped to 0. Text with
    /// no number keeps the old value. The shown text is the value, a space and TextUnit.
    /// </summary>
    [Theory]
    [InlineData("300", 255, "255 px")]
    [InlineData("42xyz", 42, "42 px")]
    [InlineData("-7", 0, "0 px")]
    [InlineData("abc", 10, "10 px")]
    [InlineData("", 10, "10 px")]
    public void TypedTextIsClampedOrDropped(string text, int expected, string shown)
    {
        using var b = Box("1", 0, 255, false, 10);
        b.TextUnit = "px";
        Type(b, text);
        Assert.Equal(expected, b.ActValue);
        Assert.Equal(shown, b.Controls.OfType<TextBox>().Single().Text);
    }

    [Fact]
    public void CodeChangesRaiseValueChangedOnlyOnRealChange()
    {
        using var b = Box("1", 0, 256, true, 0);
        int changed = 0;
        b.ValueChanged += (s, e) => changed++;
        // Setting the current value raises nothing. Raising MinValue above the value pushes it
        // from 0 to 1 and raises one event. Lowering MaxValue to 255 leaves 1 unchanged and raises
        // nothing.
        b.ActValue = 0;
        Assert.Equal(0, changed);
        b.MinValue = 1;
        Assert.Equal((1, 1), (b.ActValue, changed));
        b.MaxValue = 255;
        Assert.Equal((1, 1), (b.ActValue, changed));
    }

    [Fact]
    public void ReadOnlyBoxTakesCodeValuesSilently()
    {
        using var b = Box("1", 0, 255, false, 10);
        // A read-only box still accepts ActValue from code, without an event, but ignores the Up
        // key and typed text.
        b.ReadOnly = true;
        int changed = 0;
        b.ValueChanged += (s, e) => changed++;
        b.ActValue = 20;
        Call(b.Controls.OfType<TextBox>().Single(), "OnKeyDown", new KeyEventArgs(Keys.Up));
        Type(b, "50");
        Assert.Equal((20, 0), (b.ActValue, changed));
    }
}
