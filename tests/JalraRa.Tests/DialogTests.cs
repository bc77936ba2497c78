/*
 * Drives the settings dialog end to end, through the definitions in Definitions and three
 * in-memory stores that stand for the ws, reg and dwg save targets. Each test calls Open, which
 * loads values from the stores into StVariables, shows the dialog modelessly and pumps messages.
 * It then edits cells through the grid's own edit cycle and checks the variables, the stores, the
 * tree and the grid. The definitions are reloaded for every test instance, and Dispose closes any
 * dialog left open.
 */
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using JalraRa;

namespace JalraRa.Tests
{
    /// <summary>The settings dialog as the host opens it: definitions, stores, Show, typed values, OK / Cancel.</summary>
    public class DialogTests : TestBase
    {
        /// <summary>
        /// A store backed by a case-insensitive dictionary, so the tests can see exactly which
        /// names were written or left untouched.
        /// </summary>
        internal sealed class MemStore : IStVariableStore
        {
            public readonly Dictionary<string, string> Map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            public bool TryRead(string name, out string value) => Map.TryGetValue(name, out value);
            public void Write(string name, string value) => Map[name] = value;
            public void Delete(string name) => Map.Remove(name);
        }

        /// <summary>
        /// Category general holds node basic with 11 grid rows: groups g1 and g2, plus nine
        /// variables. Category other has rows directly, without a node. Group g2 has state
        /// "wraping", so it starts folded. tText and tReal depend on tOn through paired
        /// hide/readonly conditions.
        /// </summary>
        private const string Definitions = @"{ ""categories"": [
            { ""name"": ""general"", ""nodes"": [
                { ""name"": ""basic"", ""rows"": [
                    { ""group"": ""g1"" },
                    { ""name"": ""tSize"", ""type"": ""int"", ""save"": ""ws"", ""default"": 10, ""min"": 1, ""max"": 100 },
                    { ""name"": ""tMode"", ""type"": ""int"", ""save"": ""reg"", ""default"": 0, ""choose"": { ""0"": ""a"", ""1"": ""b"" } },
                    { ""name"": ""tOn"", ""type"": ""bool"", ""save"": ""dwg"", ""default"": true },
                    { ""name"": ""tText"", ""type"": ""str"", ""save"": ""dwg"", ""default"": ""abc"", ""condition"": [
                        { ""influenceVar"": ""tOn"", ""conditionType"": ""equal"", ""influenceValues"": [false], ""thisAttr"": ""hidden"", ""thisValue"": true },
                        { ""influenceVar"": ""tOn"", ""conditionType"": ""equal"", ""influenceValues"": [true], ""thisAttr"": ""hidden"", ""thisValue"": false } ] },
                    { ""name"": ""tReal"", ""type"": ""real"", ""default"": 1.5, ""preview"": ""number"", ""condition"": [
                        { ""influenceVar"": ""tOn"", ""conditionType"": ""equal"", ""influenceValues"": [false], ""thisAttr"": ""readonly"", ""thisValue"": true },
                        { ""influenceVar"": ""tOn"", ""conditionType"": ""equal"", ""influenceValues"": [true], ""thisAttr"": ""readonly"", ""thisValue"": false } ] },
                    { ""group"": ""g2"", ""state"": ""wraping"" },
                    { ""name"": ""tCol"", ""type"": ""colAc"" },
                    { ""name"": ""tPt"", ""type"": ""p2d"", ""default"": [1, 2] },
                    { ""name"": ""tFont"", ""type"": ""str"", ""subtype"": ""font"", ""default"": ""Arial"" },
                    { ""name"": ""tBits"", ""type"": ""int"", ""combi"": { ""1"": ""x"", ""2"": ""y"" } } ] } ] },
            { ""name"": ""other"", ""rows"": [ { ""name"": ""oLong"", ""type"": ""long"", ""save"": ""ws"", ""default"": 31 } ] } ] }";

        private readonly MemStore m_ws = new MemStore(), m_reg = new MemStore(), m_dwg = new MemStore();
        private JalraRaDialog m_dlg;

        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts from freshly loaded
        /// definitions.
        /// </summary>
        public DialogTests() => StVariables.Load(Definitions, "test");

        public override void Dispose()
        {
            if (m_dlg != null && !m_dlg.IsDisposed) m_dlg.Dispose();
            base.Dispose();
        }

        private JalraRaDialog Open(string target = "basic", string about = null)
        {
            // Values must be read from the stores before the dialog is built, because the dialog
            // shows whatever StVariables holds at that point.
            StVariables.UpdateValues(m_ws, m_reg, m_dwg);
            m_dlg = new JalraRaDialog(m_ws, m_reg, m_dwg) { Target = target, AboutText = about };
            m_dlg.Show();
            Pump();
            return m_dlg;
        }

        /// <summary>
        /// Five rounds of DoEvents with a short sleep give handle creation, layout and queued
        /// callbacks time to run before the asserts.
        /// </summary>
        private static void Pump()
        {
            for (int i = 0; i < 5; i++) { Application.DoEvents(); Thread.Sleep(20); }
        }

        /// <summary>
        /// Grid row indexes equal indexes in the basic node's row list, group rows included, which
        /// Cell relies on.
        /// </summary>
        private int Row(string name) => StVariables.Categories[0].Nodes[0].Rows.FindIndex(v => v.Name == name);

        private DataGridViewCell Cell(string name) => m_dlg.GridForTest.Rows[Row(name)].Cells["actValue"];

        /// <summary>Typing into the value cell: edit, text, Enter.</summary>
        private void Type(string name, string text) => Type(Cell(name), text);

        /// <summary>
        /// BeginEdit(true) opens the editor with its text selected. NotifyCurrentCellDirty marks
        /// the cell changed so EndEdit commits the typed text. EndEdit has to return true even for
        /// rejected text, which the invalid-value test relies on.
        /// </summary>
        private void Type(DataGridViewCell cell, string text)
        {
            DataGridView grid = m_dlg.GridForTest;
            grid.CurrentCell = cell;
            Assert.True(grid.BeginEdit(true));
            grid.EditingControl.Text = text;
            grid.NotifyCurrentCellDirty(true);
            Assert.True(grid.EndEdit());
            Pump();
        }

        /// <summary>
        /// Walks the control tree depth-first, so the help and error RichTextBoxes can be found
        /// wherever they are nested.
        /// </summary>
        private static IEnumerable<Control> All(Control c) => c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x)));

        [Fact]
        public void Tree_FollowsDefinitions_WithAboutNodeWhenTextSet()
        {
            // The about node, named GALLARIA_ABOUT, is added after the categories only when
            // AboutText is set. On reopening without it, only the two categories remain.
            Open(about: "About\nline");
            TreeNodeCollection nodes = m_dlg.TreeForTest.Nodes;
            Assert.Equal(new[] { "general", "other", "GALLARIA_ABOUT" }, nodes.Cast<TreeNode>().Select(n => n.Name));
            Assert.Equal("basic", nodes[0].Nodes.Cast<TreeNode>().Single().Name);
            Assert.Equal("basic", m_dlg.TreeForTest.SelectedNode.Name);
            m_dlg.Close();
            Open();
            Assert.Equal(2, m_dlg.TreeForTest.Nodes.Count);
        }

        [Fact]
        public void Grid_RowsTitlesTagsAndSelection()
        {
            Open();
            DataGridView grid = m_dlg.GridForTest;
            // The 11 rows are the two group rows plus the nine variables of node basic. Row 0 is
            // group g1 and is read-only.
            Assert.Equal(11, grid.Rows.Count);
            Assert.Equal(StLng.Get("var_tSize_title"), grid.Rows[Row("tSize")].Cells[0].Value);
            Assert.True(grid.Rows[0].ReadOnly);
            // The value cell's Tag names the editor kind. Plain int, bool, str and real rows carry
            // null, while choose, colour, point, font subtype and combi rows get a tag.
            Assert.Equal(new object[] { null, "choose", null, null, null, "color", "point", "font", "combi" },
                new[] { "tSize", "tMode", "tOn", "tText", "tReal", "tCol", "tPt", "tFont", "tBits" }.Select(n => Cell(n).Tag));
            // The first variable row, not the group row, starts out current. Moving the current
            // cell is written back to the node's RowSelected, and the help box shows that
            // variable's title.
            Assert.Equal(Row("tSize"), grid.CurrentCell.RowIndex);
            grid.CurrentCell = Cell("tReal");
            Assert.Equal(Row("tReal"), StVariables.Categories[0].Nodes[0].RowSelected);
            Assert.Contains(All(m_dlg).OfType<RichTextBox>(), r => r.Text.StartsWith(StLng.Get("var_tReal_title")));
        }

        [Fact]
        public void TypedValue_ValidReachesVariable_InvalidShowsErrorAndKeepsOld()
        {
            Open();
            Type("tSize", "42");
            Assert.Equal(42, StVariables.All["tSize"].Value);
            Assert.True(m_dlg.ChangedValues.ContainsKey("tSize"));
            // 500 is above tSize's max of 100. The value stays 42, and the error text is built
            // from var_errAboveMax with the max shown in display form.
            Type("tSize", "500");
            Assert.Equal(42, StVariables.All["tSize"].Value);
            string error = StLng.Get(new StVariableException("var_errAboveMax", StVariables.All["tSize"].ToDisplay(100)));
            Assert.Contains(All(m_dlg).OfType<RichTextBox>(), r => r.Text == error);
            Type("tSize", "abc");
            Assert.Equal(42, StVariables.All["tSize"].Value);
        }

        [Fact]
        public void LookVariables_TypedValues_ResizeHelpPanelAndFont()
        {
            // Clear drops the constructor's definitions so that only the look category exists. Its
            // rows go straight into the grid as rows 0 and 1.
            StVariables.Clear();
            StVariables.Load(@"{ ""categories"": [ { ""name"": ""look"", ""rows"": [
                { ""name"": ""dlgHelpFont"", ""type"": ""real"", ""default"": 8.5 },
                { ""name"": ""dlgHelpHeight"", ""type"": ""int"", ""default"": 85 } ] } ] }", "look");
            Open("look");
            Type(m_dlg.GridForTest.Rows[0].Cells["actValue"], "12");
            Type(m_dlg.GridForTest.Rows[1].Cells["actValue"], "150");
            // Typing 150 for dlgHelpHeight sets both the help panel's height and its view width,
            // and 12 for dlgHelpFont sets the font size.
            Assert.Equal((150, 150, 12f), (m_dlg.LookForTest.Height, m_dlg.LookForTest.ViewWidth, m_dlg.LookForTest.FontSize));
        }

        [Fact]
        public void Ok_StoresOnlyChangedValues_Cancel_Reverts()
        {
            Open();
            Type("tSize", "42");
            Type("tText", "new");
            // OK then Close writes only the changed values, each to the store named by its save
            // attribute. oLong keeps its default and is not written, and reg stays empty because
            // tMode was not edited.
            m_dlg.DialogResult = DialogResult.OK;
            m_dlg.Close();
            Assert.Equal("42", m_ws.Map["tSize"]);
            Assert.Equal("new", m_dwg.Map["tText"]);
            Assert.False(m_ws.Map.ContainsKey("oLong"));
            Assert.Empty(m_reg.Map);
            Assert.True(m_dlg.SavedDwgChanges);

            // Closing without setting DialogResult cancels. tSize returns to the 42 saved before,
            // the store keeps "42", and SavedDwgChanges is false.
            Open();
            Type("tSize", "7");
            m_dlg.Close();
            Assert.Equal(42, StVariables.All["tSize"].Value);
            Assert.Equal("42", m_ws.Map["tSize"]);
            Assert.False(m_dlg.SavedDwgChanges);
        }

        [Fact]
        public void Target_And_SelectTarget()
        {
            // A variable name as target selects that variable's category node and row; oLong is
            // the only row of category other.
            Open("oLong");
            Assert.Equal("other", m_dlg.TreeForTest.SelectedNode.Name);
            Assert.Equal(0, m_dlg.GridForTest.CurrentCell.RowIndex);
            Assert.True(m_dlg.SelectTarget("tReal"));
            Assert.Equal("basic", m_dlg.TreeForTest.SelectedNode.Name);
            Assert.Equal(Row("tReal"), m_dlg.GridForTest.CurrentCell.RowIndex);
            // tFont sits in the folded group g2, so the selection lands on the g2 group row just
            // above tCol.
            Assert.True(m_dlg.SelectTarget("tFont"));     // folded group: its row
            Assert.Equal(Row("tCol") - 1, m_dlg.GridForTest.CurrentCell.RowIndex);
            // A category name selects its first node and that node's first variable row.
            Assert.True(m_dlg.SelectTarget("general"));
            Assert.Equal(Row("tSize"), m_dlg.GridForTest.CurrentCell.RowIndex);
            Assert.False(m_dlg.SelectTarget("nothing"));
        }

        [Fact]
        public void ChangedValue_ConditionsHideOneRowAndMakeAnotherReadOnly()
        {
            Open();
            DataGridView grid = m_dlg.GridForTest;
            // tText is hidden when tOn is false and shown when it is true, while tReal's cell
            // becomes read-only and editable again through its own condition pair.
            Type("tOn", "false");
            Assert.False(grid.Rows[Row("tText")].Visible);
            Assert.True(Cell("tReal").ReadOnly);
            Type("tOn", "true");
            Assert.True(grid.Rows[Row("tText")].Visible);
            Assert.False(Cell("tReal").ReadOnly);
        }

        [Fact]
        public void WrapingGroup_FoldedUntilClicked()
        {
            Open();
            DataGridView grid = m_dlg.GridForTest;
            // OnCellClick is protected, so the test invokes it through reflection to click a group
            // header.
            MethodInfo click = typeof(DataGridView).GetMethod("OnCellClick", BindingFlags.NonPublic | BindingFlags.Instance);
            int g2 = Row("tCol") - 1;
            Assert.False(grid.Rows[Row("tCol")].Visible);
            // Clicking the g2 header in column 0 unfolds all its rows. Clicking g1 then folds g1
            // (tSize is hidden) and leaves g2 open.
            click.Invoke(grid, new object[] { new DataGridViewCellEventArgs(0, g2) });
            Assert.True(grid.Rows[Row("tCol")].Visible && grid.Rows[Row("tBits")].Visible);
            click.Invoke(grid, new object[] { new DataGridViewCellEventArgs(0, 0) });
            Assert.False(grid.Rows[Row("tSize")].Visible);
            Assert.True(grid.Rows[Row("tCol")].Visible);
        }

        [Fact]
        public void DialogPlace_CentredOnCad_RestoredWhereClosed_AlwaysOnScreen()
        {
            using (Form f = new Form { Name = "placeTest", Size = new Size(400, 300) })
            {
                // With no saved place the form is centred on the given rectangle: 100 + (800 −
                // 400) / 2 = 300 and 100 + (600 − 300) / 2 = 250.
                StDialogPlace.Restore(f, new Rectangle(100, 100, 800, 600));
                Assert.Equal(new Point(300, 250), f.Location);
                f.Location = new Point(-3000, 5000);
                // An off-screen saved place is moved into a screen's working area on restore. An
                // on-screen saved place (20, 30) is restored as is, whatever rectangle is passed.
                StDialogPlace.Save(f);
                StDialogPlace.Restore(f, Rectangle.Empty);
                Assert.True(Screen.AllScreens.Any(s => s.WorkingArea.Contains(f.Bounds)));
                f.Location = new Point(20, 30);
                StDialogPlace.Save(f);
                StDialogPlace.Restore(f, new Rectangle(100, 100, 800, 600));
                Assert.Equal(new Point(20, 30), f.Location);
            }
        }
    }
}
