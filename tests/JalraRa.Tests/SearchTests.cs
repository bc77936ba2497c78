using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using JalraRa;

/// <summary>Hledání v dialogu: seznam nálezů od SearchMinChars znaků, výběr Enterem a klepnutím, Escape a křížek.</summary>
public class SearchTests
{
    // Shown titles are the keys (no texts for them), so the names carry the accents.
    private const string Json = @"{""categories"":[
        {""name"":""Vzhled"",""rows"":[{""group"":""okno""},{""name"":""Šířka"",""type"":""int""},
            {""name"":""Teplotní"",""type"":""real""},{""name"":""Skrytá"",""type"":""int"",""mode"":""hidden""}]},
        {""name"":""Jiné"",""nodes"":[{""name"":""Další"",""rows"":[{""name"":""Délka"",""type"":""int""}]}]}]}";

    public SearchTests()
    {
        StVariables.Clear();
        StVariables.Load(Json, "t");
        StVariables.UpdateValues(null, null, null);
    }

    private static T Field<T>(JalraRaDialog d, string name)
        => (T)typeof(JalraRaDialog).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(d);

    private static void Raise(Control c, string method, EventArgs e)
        => typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(c, new object[] { e });

    private static void Key(TextBox box, Keys key) => Raise(box, "OnKeyDown", new KeyEventArgs(key));

    private static void Selected(JalraRaDialog d, string node, int row)
    {
        Assert.Equal(node, d.TreeForTest.SelectedNode.Name);
        Assert.Equal(row, d.GridForTest.CurrentCell.RowIndex);
    }

    [Fact]
    public void TypedPartWithoutCaseAndAccentsListsTheHitAndEnterSelectsIt()
    {
        using (var d = new JalraRaDialog())
        {
            d.Show();
            var box = Field<TextBox>(d, "m_searchBox");
            box.Text = "TEPLOTNI";
            Assert.True(Field<bool>(d, "m_popupOpen"));
            Assert.True(Field<Panel>(d, "m_searchPopup").Visible);
            Assert.Equal(new[] { "var_Teplotní_title" }, Field<ListBox>(d, "m_searchList").Items.Cast<string>());
            Key(box, Keys.Enter);
            Assert.False(Field<bool>(d, "m_popupOpen"));
            Selected(d, "Vzhled", 2);
            d.Close();
        }
    }

    [Fact]
    public void ArrowsMoveOverVisibleHitsAndClickSelects()
    {
        using (var d = new JalraRaDialog())
        {
            d.Show();
            var box = Field<TextBox>(d, "m_searchBox");
            var list = Field<ListBox>(d, "m_searchList");
            box.Text = "_T";   // every variable's title, the hidden one left out
            Assert.Equal(3, list.Items.Count);
            Key(box, Keys.Down);
            Key(box, Keys.Down);
            Key(box, Keys.Down);
            Key(box, Keys.Up);
            Assert.Equal(1, list.SelectedIndex);
            Key(box, Keys.Enter);
            Selected(d, "Vzhled", 2);
            box.Text = "délk";
            Rectangle r = list.GetItemRectangle(0);
            Raise(list, "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, r.X + 5, r.Y + 5, 0));
            Assert.False(Field<bool>(d, "m_popupOpen"));
            Selected(d, "Další", 0);
            d.Close();
        }
    }

    [Fact]
    public void ShortTextShowsNothingEscapeAndClearMarkClose()
    {
        using (var d = new JalraRaDialog())
        {
            d.Show();
            var box = Field<TextBox>(d, "m_searchBox");
            box.Text = "e";
            Assert.False(Field<bool>(d, "m_popupOpen"));
            box.Text = "xyz";
            Assert.True(Field<bool>(d, "m_popupOpen"));
            Assert.Empty(Field<ListBox>(d, "m_searchList").Items);
            Key(box, Keys.Escape);
            Assert.False(Field<bool>(d, "m_popupOpen"));
            Assert.Equal("xyz", box.Text);
            box.Text = "sirk";
            Assert.True(Field<bool>(d, "m_popupOpen"));
            Raise(Field<Label>(d, "m_searchClear"), "OnClick", EventArgs.Empty);
            Assert.Equal("", box.Text);
            Assert.False(Field<bool>(d, "m_popupOpen"));
            Assert.False(Field<Panel>(d, "m_searchPopup").Visible);
            d.Close();
        }
    }
}
