/*
 * A settings dialog that shows variables grouped by category. A tree on the left lists the
 * categories, and selecting a node shows that node's variables in the grid on the right, or shows
 * an about text instead. Each edit records the variable's original value in ChangedValues. Closing
 * with OK writes the changed variables to the workspace, registry or drawing store; any other
 * close restores the original values. The name of the last selected node is kept in a static
 * field, so the next opening selects it again. Setup runs in order: the constructor builds the
 * tree, then OnLoad adds the about node and selects Target.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace JalraRa
{
    public partial class JalraRaDialog : Form
    {
        /// <summary>Text dialogu O aplikaci. Naplní volající. null = uzel neexistuje. \n = nový odstavec.</summary>
        public string AboutText { get; set; }
        /// <summary>
        /// Used as the tree node's Name, so Find can locate the about node and s_lastNode can
        /// remember it like any category node.
        /// </summary>
        private const string AboutNodeName = "GALLARIA_ABOUT";
        /// <summary>
        /// The about node's Tag is this plain string, while category nodes carry an
        /// StVariableNodeTag, so ShowAbout can tell the two apart by the tag alone.
        /// </summary>
        private const string AboutTag = "about";
        /// <summary>
        /// Stays null until the about node is first shown, because BuildAboutPanel creates it
        /// lazily.
        /// </summary>
        private Panel m_aboutPanel;          // zobrazuje se místo obsahu uzlu pro "about"
        private RichTextBox m_aboutBox;      // text z AboutText — převod \n→CRLF
        private Button m_aboutCopy;

        /// <summary>Přidá uzel O aplikaci, pokud je zadán AboutText. Až za načtené skupiny.</summary>
        private void AddAboutNode()
        {
            // Adds nothing when no about text was supplied. Also adds nothing when the node
            // already exists, so calling this again never creates a duplicate.
            if (AboutText == null || Find(treeViewCategories.Nodes, AboutNodeName) != null) return;
            treeViewCategories.Nodes.Add(new TreeNode(StLng.Get("dlgVars_about")) { Tag = AboutTag, Name = AboutNodeName });
            // FillTree keeps s_lastNode as this name even though the node did not exist yet, so
            // the about node is selected here as soon as it is appended as the last root node.
            if (s_lastNode == AboutNodeName) SetSelectedTreeNode(treeViewCategories.Nodes[treeViewCategories.Nodes.Count - 1]);
        }

        /// <summary>Uzel O aplikaci = místo panelu mřížky a nápovědy sám text v pravé části dialogu.</summary>
        private bool ShowAbout(TreeNode node)
        {
            // For category nodes the tag is not a string, so `as string` yields null, Equals
            // returns false, and the normal grid and help panels are shown.
            bool show = node != null && AboutTag.Equals(node.Tag as string);
            if (show && m_aboutPanel == null) BuildAboutPanel();
            // Hides the about panel when switching back to a category node; if it was never built,
            // there is nothing to hide.
            if (m_aboutPanel != null) m_aboutPanel.Visible = show;
            panelGridView.Visible = !show;
            panelHelpMain.Visible = !show;
            if (show)
            {
                // CRLF is first collapsed to LF, and then every LF becomes Environment.NewLine.
                // For example, "a\r\nb\nc" ends with the same break twice instead of an extra CR
                // where CRLF was present.
                m_aboutBox.Text = (AboutText ?? "").Replace("\r\n", "\n").Replace("\n", Environment.NewLine);
                // The caption is reset on every show because the Copy click replaces it with the
                // "copied" text.
                m_aboutCopy.Text = StLng.Get("dlgVars_copySupport");
            }
            return show;
        }

        /// <summary>Pravý panel uzlu O aplikaci — text jen ke čtení + tlačítko Copy (text do schránky) dole vpravo.</summary>
        private void BuildAboutPanel()
        {
            // The panel fills the right half of the split container. ShowAbout also hides the grid
            // and help panels while it is shown.
            m_aboutPanel = new Panel { Dock = DockStyle.Fill, Padding = new Padding(8), BackColor = StTheme.Back };
            m_aboutBox = new RichTextBox
            {
                DetectUrls = false, ReadOnly = true, ScrollBars = RichTextBoxScrollBars.Vertical,
                Dock = DockStyle.Fill, BorderStyle = BorderStyle.None,
                BackColor = StTheme.Box, ForeColor = StTheme.Value,
                Font = new Font("Segoe UI", 10f), TabStop = false
            };
            StThemeForms.DarkScroll(m_aboutBox);
            // The strip is the OK button's height plus 12 pixels, leaving a margin around the Copy
            // button at the bottom.
            var bottom = new Panel { Dock = DockStyle.Bottom, Height = btnOK.Height + 12, BackColor = StTheme.Back };
            m_aboutCopy = new Button
            {
                AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, Height = btnOK.Height,
                Padding = new Padding(10, 0, 10, 0), Anchor = AnchorStyles.Bottom | AnchorStyles.Right
            };
            StThemeForms.Ok(m_aboutCopy);
            m_aboutCopy.Click += (s, e) =>
            {
                // Clipboard failures are swallowed, and the caption then stays unchanged rather
                // than claiming the text was copied.
                try
                {
                    // Line breaks are expanded to Environment.NewLine before copying, so the
                    // pasted text has the platform's breaks.
                    Clipboard.SetText(m_aboutBox.Text.Replace("\n", Environment.NewLine));
                    m_aboutCopy.Text = StLng.Get("dlgVars_copied");
                }
                catch (Exception) { }
            };
            bottom.Controls.Add(m_aboutCopy);
            // Recomputes the button position on every resize of the strip, keeping it flush with
            // the bottom-right corner.
            bottom.Resize += (s, e) => m_aboutCopy.Location = new Point(bottom.Width - m_aboutCopy.Width, bottom.Height - m_aboutCopy.Height);
            m_aboutPanel.Controls.Add(m_aboutBox);
            m_aboutPanel.Controls.Add(bottom);
            splitMain.Panel2.Controls.Add(m_aboutPanel);
            // Puts the panel in front of the other children of the split's right panel.
            m_aboutPanel.BringToFront();
        }

        // ---------------- práce s mřížkou : tlačítko, barva ---------------------

        private StVariableNodeTag m_actNode;   // zobrazený uzel v GridView

        /// <summary>
        /// When this is null, OpenColorDialog skips the button-state reset after the color dialog
        /// closes.
        /// </summary>
        private DataGridViewCell m_btnCell;   // buňka s tlačítkem (barva, volba, bod ...)
        private Rectangle m_btnRect;          // jeho obdélník v klientských souřadnicích mřížky
        private RightButtonState m_btnState;     // stav tlačítka: normální nebo vybrané
        private Font m_fontBold;
        // typy buněk
        private const string TagChoose = "choose";   // choices → combobox
        private const string TagCombi = "combi";     // hodnota jako text + volitelný seznam
        private const string TagPoint = "point";     // x;y;z
        private const string TagColor = "color";     // buňka s barvou
        private const string TagFont = "font";       // font
        private bool m_refreshing;   // re-entrační zámek obnovy mřížky
        private object m_popupOldValue;  // hodnota proměnné před otevřením popup editace

        private DataGridViewCell m_secondClickCell;  // buňka, ve které je to druhé kliknutí (otevírat editor textu)

        // ---------------------- panel s nápovědou pod mřížkou ---------------------

        internal const double DefaultHelpFont = 8.5;
        internal const int DefaultHelpHeight = 85;
        private Font m_fontHelp;
        private Font m_fontHelpBold;
        private Font m_fontHelpItalic;
        private StVariable m_helpVar;    // proměnná zobrazená v nápovědě
        private StVariable m_previewVar; // proměnná, jejíž hodnota je v náhledu

        /// <summary>
        /// Static, so the value is shared by every instance of the dialog.
        /// </summary>
        private static string[] s_fonts;

        /// <summary>Otevře dialog výběru barvy pro proměnnou typu col / colAc / colSt a výsledek zapíše do proměnné a buňky.</summary>
        private void OpenColorDialog(StVariable v, DataGridViewCell cell, int row)
        {
            // Marks the cell button as pressed and repaints before the modal dialog opens, so the
            // grid shows the pressed state while the user picks a color.
            m_btnState = RightButtonState.Selected;
            gridView.Invalidate();
            StColorDialog dlg = null;
            try
            {
                // The dialog works on a copy of the value, or on the type's zero when the value is
                // null, so the variable itself is not touched until the result is confirmed.
                object value = StVariable.Copy(v.Value ?? StVariable.ZeroOf(v.Type));
                bool onlyIndex = StVariables.HasFlag(v, "clrOnlyIndex");
                switch (v.Type)
                {
                    case "col":
                        // For "col" a non-Color value falls back to white, and editing of the
                        // alpha channel is enabled.
                        dlg = new StColorDialog(value is Color color ? color : Color.White);
                        dlg.DialogStyle |= StColorDialog.DialogStyleFlags.accesAlpha;
                        break;
                    case "colAc":
                    case "colSt":
                        // For "colAc" and "colSt" a value that is not an StColor starts from index
                        // 7.
                        StColor stColor = value as StColor ?? new StColor { ColorIndex = 7 };
                        // With the clrOnlyIndex flag, an RGB color is replaced by its nearest
                        // index before the dialog opens, so only indexed colors are offered.
                        if (onlyIndex && stColor.IsRGB) stColor.ColorIndex = StAci.NearIndex(stColor.R, stColor.G, stColor.B);
                        dlg = new StColorDialog(stColor, v.Type == "colAc");
                        if (StVariables.HasFlag(v, "clrUseLayerBlock"))
                            dlg.DialogStyle |= StColorDialog.DialogStyleFlags.accesClrBlockLayer;
                        if (v.Type == "colSt" && StVariables.HasFlag(v, "transpUseLayerBlock"))
                            dlg.DialogStyle |= StColorDialog.DialogStyleFlags.accesTranspBlockLayer;
                        break;
                    // Other types open no dialog: the button is released and the method returns,
                    // and the finally block then disposes nothing because dlg is still null.
                    default:
                        m_btnState = RightButtonState.Normal;
                        gridView.Invalidate();
                        return;
                }
                dlg.CadBackModel = CadBackModel;
                dlg.CadBackPaper = CadBackPaper;
                dlg.DialogStyle |= StColorDialog.DialogStyleFlags.accesViewContext;
                // Places the dialog near the mouse cursor.
                Point location = StColorHelpers.GetDesktopLocationFor(dlg, Cursor.Position);
                dlg.SetDesktopLocation(location.X, location.Y);
                DialogResult result = dlg.ShowDialog(this);
                if (m_btnCell != null)
                {
                    m_btnState = RightButtonState.Normal;
                    gridView.Invalidate();
                }
                // Cancel, or a null color, leaves the variable and the cell unchanged.
                if (result != DialogResult.OK || dlg.Color == null) return;

                // The old value is kept so a rejected value can be put back, and so SetChanged can
                // record what the value was before this edit.
                object oldValue = v.Value;
                try
                {
                    // Conversion and validation come before assignment, so an invalid color never
                    // reaches the variable. SetChanged and RunActions run only when the new value
                    // was accepted.
                    object newValue = v.ToType(dlg.Color);
                    v.Validate(newValue);
                    v.Value = newValue;
                    SetChanged(v, oldValue);
                    RunActions(v);
                    ShowCellError(null);
                }
                catch (StVariableException err)
                {
                    // On a validation error the variable keeps its previous value and the
                    // localized message is shown at the cell.
                    v.Value = oldValue;
                    ShowCellError(StLng.Get(err));
                }
                // The cell is refreshed from the variable in both cases, so it shows either the
                // new value or the restored one.
                cell.Value = v.Value;
                gridView.InvalidateRow(row);
                panelHelpView.Invalidate();
            }
            catch (Exception ex)
            {
                // Any other failure, such as an error while building the dialog, releases the
                // button and shows the message at the cell.
                m_btnState = RightButtonState.Normal;
                gridView.Invalidate();
                StVariableException varEx = ex as StVariableException;
                ShowCellError(varEx != null ? StLng.Get(varEx) : ex.Message);
            }
            finally
            {
                // The null check covers the default branch and any exception thrown before the
                // dialog was created.
                dlg?.Dispose();
            }
        }

        /// <summary>
        /// Disposes the designer's component container before the base form disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Fields for the designer-created controls, filled in by InitializeComponent.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private Panel panelOkCancel;
        private Button btnCancel;
        private Button btnOK;
        private PictureBox pictureLogo;
        private Panel panelMain;
        private SplitContainer splitMain;
        private TreeView treeViewCategories;
        private Panel panelHelpMain;
        private RichTextBox rtfHelp;
        private RichTextBox rtfStatus;
        private Panel panelHelpView;
        private RichTextBox rtfMinMax;
        private Panel panelGridView;
        private DataGridView gridView;

        #region Dialog chování
        /// <summary>Název naposledy vybraného uzlu stromu — obnoví se při dalším otevření dialogu.</summary>
        private static string s_lastNode;
        /// <summary>
        /// The three stores are handed to StVariables.StoreByType on save; they are all null when
        /// the parameterless constructor is used.
        /// </summary>
        private readonly IStVariableStore m_ws;
        private readonly IStVariableStore m_reg;
        private readonly IStVariableStore m_dwg;
        #endregion

        /// <summary>Změněné hodnoty proměnných v tomto otevření dialogu: název → původní hodnota.</summary>
        internal readonly Dictionary<string, object> ChangedValues = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Creates the dialog with no stores.
        /// </summary>
        public JalraRaDialog() : this(null, null, null) { }

        /// <summary>Barva pozadí modelového prostoru. Výchozí černá.</summary>
        public Color CadBackModel { get; set; } = Color.Black;
        /// <summary>Barva pozadí výkresového prostoru. Výchozí tmavě šedá.</summary>
        public Color CadBackPaper { get; set; } = Color.DarkGray;

        /// <summary>Barvy uzlů (grips): normální, pod kurzorem, aktivní.</summary>
        public Color CadGripColor { get; set; } = Color.FromArgb(255, StAci.Rgb(150));
        public Color CadGripHover { get; set; } = Color.FromArgb(255, StAci.Rgb(11));
        public Color CadGripHot { get; set; } = Color.FromArgb(255, StAci.Rgb(12));
        /// <summary>velikost čtverce grips v pixelech</summary>
        public int CadGripSize { get; set; } = 5;

        #region search panelu

        /// <summary>
        /// Minimum number of characters in the search box, shared within the assembly as an
        /// internal constant.
        /// </summary>
        internal const int SearchMinChars = 2;
        private const int SearchMaxVisible = 8;
        private Panel m_searchBar;
        private Panel m_searchPopup;
        private Panel m_searchFrame;
        private StSearchBox m_searchBox;
        private Label m_searchIcon;
        private Label m_searchClear;
        private Label m_searchHeader;
        private ListBox m_searchList;
        private Font m_searchBold;
        private bool m_popupOpen;
        /// <summary>
        /// Hits of the current search.
        /// </summary>
        private List<SearchHit> m_hits = new List<SearchHit>();
        private string m_searchNorm = "";

        #endregion

        /// <param name="ws">úložiště pracovního prostoru</param>
        /// <param name="reg">úložiště v registru pro proměnné se save=registry</param>
        /// <param name="dwg">úložiště výkresu pro proměnné se save=dwg</param>
        public JalraRaDialog(IStVariableStore ws, IStVariableStore reg, IStVariableStore dwg)
        {
            // The stores are set first, then the designer controls are created, themed and
            // captioned. FillTree runs after all of these because it selects a node and fills the
            // grid, which needs the controls.
            m_ws = ws; m_reg = reg; m_dwg = dwg;
            InitializeComponent();
            StThemeForms.Apply(this);
            StThemeForms.Ok(btnOK);
            panelHelpView.Paint += PanelHelpView_Paint;
            ApplyDialogLook();
            ApplyTexts();
            InitButton();
            FillTree();
            InitSearch();
        }

        /// <summary>Zaznamená změnu jedné proměnné: vrátí-li se hodnota na původní, ze změněných se odstraní.
        /// oldValue = hodnota před touto změnou v dialogu.</summary>
        internal void SetChanged(StVariable v, object oldValue)
        {
            // Example: X goes from 1 to 2, so 1 is stored. Changing X to 3 keeps 1 as the
            // original, since the key exists and 3 differs from it. Changing X back to 1 matches
            // the stored original, so the entry is removed.
            object o;
            if (ChangedValues.TryGetValue(v.Name, out o))            // už změněna v dialogu — vrátí-li se zpět na originál, odstraní se ze změněných
            {
                if (StVariable.SameValue(v.Value, o)) ChangedValues.Remove(v.Name);
            }
            else if (!StVariable.SameValue(v.Value, oldValue)) ChangedValues[v.Name] = oldValue;
        }

        /// <summary>Zavření dialogu tlačítkem OK: uloží změněné proměnné do jejich úložišť.</summary>
        internal void SaveChanges()
        {
            // Only names with a recorded change are saved. The loop does not modify the
            // dictionary, which is cleared afterwards.
            foreach (string name in ChangedValues.Keys)
            {
                StVariable v;
                if (!StVariables.All.TryGetValue(name, out v)) continue;           // neznámá proměnná — neukládá se
                StVariables.StoreByType(v, m_ws, m_reg, m_dwg);
                // Lets the caller find out after closing that the drawing store was written.
                if (v.Save == "dwg") SavedDwgChanges = true;
            }
            // Cleared so that a later call neither saves nor reverts these values again.
            ChangedValues.Clear();
        }

        /// <summary>Dialog uložil změny do výkresu.</summary>
        public bool SavedDwgChanges { get; private set; }

        /// <summary>Zavření bez OK: vrátí původní hodnoty změněných proměnných.</summary>
        internal void RevertChanges()
        {
            // Restores every recorded original value, skipping names that are no longer known.
            foreach (KeyValuePair<string, object> kv in ChangedValues)
            {
                StVariable v;
                if (StVariables.All.TryGetValue(kv.Key, out v)) v.Value = kv.Value;
            }
            ChangedValues.Clear();
            // Runs once after all values are restored.
            StVariables.ApplyModes();
        }

        /// <summary>Po změně hodnoty proměnné: spuštění akcí (acts) a obnova mřížky</summary>
        internal void RunActions(StVariable v)
        {
            // RunAction reports each dependent variable it changes through the callback, so those
            // changes are also recorded and saved or reverted with the rest. The grid is refreshed
            // only when it returns true.
            if (StVariables.RunAction(v, (dep, old) => SetChanged(dep, old))) GridView_RefreshRows();
            ApplyLookIfDialogVariable(v);
        }

        #region Strom vlevo

        private void FillTree()
        {
            // BeginUpdate and EndUpdate wrap the bulk insert so the tree is redrawn only once.
            treeViewCategories.BeginUpdate();
            treeViewCategories.Nodes.Clear();
            foreach (StVariableNodeTag tag in StVariables.Categories)
                treeViewCategories.Nodes.Add(MakeNode(tag));
            treeViewCategories.EndUpdate();
            treeViewCategories.DrawMode = TreeViewDrawMode.OwnerDrawText;
            treeViewCategories.HideSelection = false;
            // The handlers are attached here and detached in OnFormClosed. FillTree is called
            // once, from the constructor.
            treeViewCategories.DrawNode += TreeCategories_DrawNode;
            treeViewCategories.AfterSelect += TreeCategories_AfterSelect;
            // With no categories nothing is selected and the grid is not filled.
            if (treeViewCategories.Nodes.Count == 0) return;
            TreeNode last = s_lastNode != null ? Find(treeViewCategories.Nodes, s_lastNode) : null;
            // SetSelectedTreeNode overwrites s_lastNode with the selected node's name, so the
            // remembered value is saved beforehand.
            string remembered = s_lastNode;
            SetSelectedTreeNode(last ?? treeViewCategories.Nodes[0]);
            // The about node is added later (AddAboutNode), so its name is kept for it.
            if (last == null && remembered == AboutNodeName) s_lastNode = remembered;
        }

        private static TreeNode MakeNode(StVariableNodeTag tag)
        {
            // The node's Name comes from the tag, so Find and SelectTarget can look nodes up by
            // the category name.
            TreeNode node = new TreeNode(StLng.Get(tag.TitleKey)) { Tag = tag, Name = tag.Name };
            foreach (StVariableNodeTag child in tag.Nodes)
                node.Nodes.Add(MakeNode(child));
            return node;
        }

        /// <summary>
        /// Searches the whole subtree and returns the first match, or null when there is none.
        /// </summary>
        private static TreeNode Find(TreeNodeCollection nodes, string name)
        {
            TreeNode[] found = nodes.Find(name, true);
            if (found.Length == 0) return null;
            return found[0];
        }

        /// <summary>Vybraný uzel tučně na světlém pozadí, ostatní standardně.</summary>
        private void TreeCategories_DrawNode(object sender, DrawTreeNodeEventArgs e)
        {
            if (e.Node == null) return;
            // Mono podklad uzlu před kreslením vyplní bíle
            using (SolidBrush back = new SolidBrush(e.Node.TreeView.BackColor)) e.Graphics.FillRectangle(back, Rectangle.Union(e.Bounds, e.Node.Bounds));
            // Only the selected node is drawn by hand; all other nodes use default drawing after
            // the background fill.
            if ((e.State & TreeNodeStates.Selected) == 0)
            {
                e.DrawDefault = true;
                return;
            }
            using (Font font = new Font(e.Node.NodeFont ?? e.Node.TreeView.Font, FontStyle.Bold))
            using (SolidBrush brush = new SolidBrush(JalraRaColors.LightLightBlue))
            {
                Rectangle rect = e.Bounds;
                // The highlight is 8 pixels wider than the text bounds, since bold text is wider
                // than the regular text the bounds were measured for.
                rect.Width += 8;
                e.Graphics.FillRectangle(brush, rect);
                TextRenderer.DrawText(e.Graphics, e.Node.Text, font, rect, StTheme.Value, TextFormatFlags.Default);
            }
        }

        private void TreeCategories_AfterSelect(object sender, TreeViewEventArgs e)
        {
            SetSelectedTreeNode(e.Node);
        }

        /// <summary>Vybere uzel; skupina se rozbalí a vybere se její první uzel s proměnnými.</summary>
        private void SetSelectedTreeNode(TreeNode node)
        {
            while (true)
            {
                // Group nodes with children are expanded and replaced by their first child,
                // repeating until a Vars node, a leaf, or a node without an StVariableNodeTag such
                // as the about node.
                StVariableNodeTag tag = node.Tag as StVariableNodeTag;
                if (tag == null || tag.Type == StVariableNodeTag.NodeType.Vars || node.Nodes.Count <= 0) break;
                if (!node.IsExpanded) node.Expand();
                node = node.Nodes[0];
            }
            // The handler is detached while SelectedNode is set, so the selection does not
            // re-enter this method through AfterSelect.
            treeViewCategories.AfterSelect -= TreeCategories_AfterSelect;
            treeViewCategories.SelectedNode = node;
            treeViewCategories.AfterSelect += TreeCategories_AfterSelect;
            s_lastNode = node.Name;
            // The about node shows the text panel only, and the grid is not filled for it.
            if (ShowAbout(node)) return;
            GridView_Fill(node.Tag as StVariableNodeTag);
        }

        /// <summary>Vybere proměnnou nebo uzel stromu podle názvu.</summary>
        public bool SelectTarget(string target)
        {
            if (string.IsNullOrWhiteSpace(target) || treeViewCategories.Nodes.Count == 0) return false;
            StVariable v;
            // A variable name is tried first; group variables are skipped and fall through to the
            // lookup by node name.
            if (StVariables.All.TryGetValue(target, out v) && !v.IsGroup)
            {
                StVariableNodeTag owner = FindOwner(StVariables.Categories, v);
                TreeNode ownerNode = owner != null ? Find(treeViewCategories.Nodes, owner.Name) : null;
                if (ownerNode != null)
                {
                    SetSelectedTreeNode(ownerNode);
                    // If the variable is not in the owner's rows, IndexOf returns -1, and
                    // SelectRow ignores it.
                    SelectRow(owner.Rows.IndexOf(v));
                    return true;
                }
            }
            // The name is then treated as a tree node name; if no node matches, false is returned
            // and nothing changes.
            TreeNode node = Find(treeViewCategories.Nodes, target);
            if (node == null) return false;
            SetSelectedTreeNode(node);
            if (m_actNode != null && gridView != null)
            {
                // Selects the first row that is not a group and is visible.
                for (int i = 0; i < m_actNode.Rows.Count && i < gridView.Rows.Count; i++)
                {
                    if (!m_actNode.Rows[i].IsGroup && gridView.Rows[i].Visible)
                    {
                        SelectRow(i);
                        break;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Depth-first search that returns the first category whose rows contain the variable.
        /// </summary>
        private static StVariableNodeTag FindOwner(IEnumerable<StVariableNodeTag> nodes, StVariable v)
        {
            foreach (StVariableNodeTag node in nodes)
            {
                if (node.Rows.Contains(v)) return node;
                StVariableNodeTag owner = FindOwner(node.Nodes, v);
                if (owner != null) return owner;
            }
            return null;
        }

        /// <summary>Vybere řádek mřížky; je-li skrytý, nejbližší viditelný.</summary>
        private void SelectRow(int row)
        {
            if (gridView == null || row < 0 || row >= gridView.Rows.Count) return;
            int found = -1;
            // Searches outward from the requested row, checking below before above at each
            // distance. Example: row 5 hidden, row 6 hidden and row 4 visible; at d=1 row 6 fails,
            // so row 4 is chosen.
            for (int d = 0; d < gridView.Rows.Count && found < 0; d++)
            {
                if (row + d < gridView.Rows.Count && gridView.Rows[row + d].Visible) found = row + d;
                else if (row - d >= 0 && gridView.Rows[row - d].Visible) found = row - d;
            }
            if (found < 0) return;
            m_actNode.RowSelected = found;
            // The focus goes to the cell in column 1 of the found row.
            gridView.CurrentCell = gridView.Rows[found].Cells[1];
            FillHelpPanel(m_actNode.Rows[found]);
            try
            {
                // Scrolls only when the row is off screen. An InvalidOperationException from the
                // grid is ignored, and the row then stays selected without scrolling.
                if (!gridView.Rows[found].Displayed) gridView.FirstDisplayedScrollingRowIndex = found;
            }
            catch (InvalidOperationException) { }
        }

        /// <summary>Proměnná nebo uzel, který se vybere po otevření dialogu.</summary>
        public string Target { get; set; }

        internal TreeView TreeForTest
        {
            get { return treeViewCategories; }
        }

        #endregion

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // Detaches the handlers that FillTree attached and releases the bold font and the
            // search resources.
            treeViewCategories.DrawNode -= TreeCategories_DrawNode;
            treeViewCategories.AfterSelect -= TreeCategories_AfterSelect;
            m_fontBold?.Dispose();
            DisposeSearch();
            base.OnFormClosed(e);
        }

        /// <summary>Obdélník okna CAD — podle něj se umístí dialog.</summary>
        public Rectangle CadWindow { get; set; }

        protected override void OnLoad(EventArgs e)
        {
            StIcon.Set(this);
            SetLogo();
            // The placement is restored from the CAD window rectangle before the form is first
            // shown.
            StDialogPlace.Restore(this, CadWindow);
            base.OnLoad(e);
            // The about node is added here rather than in the constructor, because AboutText is
            // set by the caller after construction. Target is applied last, so it overrides the
            // remembered node.
            AddAboutNode();
            if (Target != null) SelectTarget(Target);
        }

        /// <summary>Logo z prostředků, zmenšené na výšku tlačítka OK; tmavé šedé pixely se přebarví na bílé.</summary>
        private void SetLogo()
        {
            try
            {
                // When the resource is missing, the method returns and the picture box keeps
                // whatever image it already had.
                using (Stream stream = typeof(JalraRaDialog).Assembly.GetManifestResourceStream("JalraRa.GallariaLogo.png"))
                {
                    if (stream == null) return;
                    using (Image logo = Image.FromStream(stream))
                    {
                        pictureLogo.Height = btnOK.Height;
                        // Aligns the logo with the OK button, 3 pixels higher, but never above the
                        // panel's top edge.
                        pictureLogo.Top = Math.Max(0, btnOK.Top - 3);
                        int height = pictureLogo.ClientSize.Height;
                        // Keeps the aspect ratio. Example: a 400×100 logo at height 24 becomes 96
                        // wide. The width is at least 1.
                        int width = Math.Max(1, (int)Math.Round((double)height * logo.Width / logo.Height));
                        Bitmap bmp = new Bitmap(width, height);
                        using (Graphics g = Graphics.FromImage(bmp))
                        {
                            g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                            g.SmoothingMode = SmoothingMode.HighQuality;
                            g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                            g.CompositingQuality = CompositingQuality.HighQuality;
                            g.DrawImage(logo, 0, 0, width, height);
                        }
                        for (int y = 0; y < height; y++)
                        {
                            for (int x = 0; x < width; x++)
                            {
                                Color c = bmp.GetPixel(x, y);
                                if (c.A == 0) continue;
                                int max = Math.Max(c.R, Math.Max(c.G, c.B));
                                int min = Math.Min(c.R, Math.Min(c.G, c.B));
                                // Dark, nearly gray pixels (channel spread under 40 and brightest
                                // channel under 140) turn white and keep their alpha. Example:
                                // (60,60,70) has spread 10 and max 70, so it turns white;
                                // (200,40,40) is kept.
                                if (max - min < 40 && max < 140)
                                    bmp.SetPixel(x, y, Color.FromArgb(c.A, 255, 255, 255));
                            }
                        }
                        pictureLogo.Width = width;
                        pictureLogo.SizeMode = PictureBoxSizeMode.Normal;
                        // The previous image is disposed before it is replaced.
                        pictureLogo.Image?.Dispose();
                        pictureLogo.Image = bmp;
                    }
                }
            }
            catch (Exception) { }
        }

        private void ApplyTexts()
        {
            Text = StLng.Get("dlgVars_title");
            btnOK.Text = StLng.Get("dlgOk");
            btnCancel.Text = StLng.Get("dlgCancel");
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // Setting DialogResult closes the modal form, and OnFormClosing then saves the
            // changes.
            DialogResult = DialogResult.OK;
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Every close other than OK, including the window's close button, reverts the recorded
            // changes.
            if (DialogResult == DialogResult.OK) SaveChanges();
            else RevertChanges();
            // The window placement is stored for the next opening, whichever way the dialog was
            // closed.
            StDialogPlace.Save(this);
            base.OnFormClosing(e);
        }
    }
}
