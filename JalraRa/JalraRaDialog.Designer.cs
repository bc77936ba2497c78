using System.Drawing;
using System.Windows.Forms;

namespace JalraRa
{
    public partial class JalraRaDialog
    {
        /// <summary>Ovládací prvky dialogu: strom kategorií vlevo, vpravo mřížka nad panelem nápovědy, dole OK/Storno s logem.</summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            panelOkCancel = new Panel();
            btnCancel = new Button();
            btnOK = new Button();
            pictureLogo = new PictureBox();
            panelMain = new Panel();
            splitMain = new SplitContainer();
            treeViewCategories = new TreeView();
            panelGridView = new Panel();
            gridView = new DataGridView();
            panelHelpMain = new Panel();
            rtfStatus = new RichTextBox();
            rtfHelp = new RichTextBox();
            rtfMinMax = new RichTextBox();
            panelHelpView = new Panel();
            SuspendLayout();

            // tlačítka a logo
            pictureLogo.Location = new Point(8, 9);
            pictureLogo.Size = new Size(100, 25);
            pictureLogo.TabStop = false;
            btnOK.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnOK.Location = new Point(696, 8);
            btnOK.Size = new Size(90, 27);
            btnOK.TabIndex = 1;
            btnOK.Click += btnOK_Click;
            btnCancel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Location = new Point(794, 8);
            btnCancel.Size = new Size(90, 27);
            btnCancel.TabIndex = 2;
            panelOkCancel.Dock = DockStyle.Bottom;
            panelOkCancel.Size = new Size(900, 44);   // před vložením tlačítek: Mono počítá ukotvení vpravo od velikosti rodiče
            panelOkCancel.Controls.Add(pictureLogo);
            panelOkCancel.Controls.Add(btnOK);
            panelOkCancel.Controls.Add(btnCancel);

            // strom kategorií
            treeViewCategories.Dock = DockStyle.Fill;
            treeViewCategories.TabIndex = 0;

            // mřížka: název a hodnota (sloupec "actValue")
            gridView.Dock = DockStyle.Fill;
            gridView.AllowUserToAddRows = false;
            gridView.AllowUserToDeleteRows = false;
            gridView.AllowUserToResizeRows = false;
            gridView.RowHeadersVisible = false;
            gridView.ColumnHeadersVisible = false;
            gridView.MultiSelect = false;
            gridView.SelectionMode = DataGridViewSelectionMode.CellSelect;
            gridView.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            gridView.BorderStyle = BorderStyle.None;
            gridView.CellBorderStyle = DataGridViewCellBorderStyle.None;
            gridView.Columns.Add(new DataGridViewTextBoxColumn { Name = "title", ReadOnly = true, FillWeight = 45, SortMode = DataGridViewColumnSortMode.NotSortable });
            gridView.Columns.Add(new DataGridViewTextBoxColumn { Name = "actValue", ValueType = typeof(string), FillWeight = 55, SortMode = DataGridViewColumnSortMode.NotSortable });
            gridView.TabIndex = 0;
            gridView.CellValueChanged += GridView_CellValueChanged;
            gridView.CellFormatting += GridView_CellFormatting;
            gridView.CellPainting += GridView_CellPainting;
            gridView.Paint += GridView_Paint;
            gridView.EditMode = DataGridViewEditMode.EditOnKeystrokeOrF2;
            gridView.CurrentCellChanged += GridView_CurrentCellChanged;
            gridView.CellClick += GridView_CellClick;
            gridView.CellBeginEdit += GridView_CellBeginEdit;
            gridView.Leave += (s, e) => gridView.EndEdit();
            panelGridView.Dock = DockStyle.Fill;
            panelGridView.Controls.Add(gridView);

            // panel nápovědy pod mřížkou, rozměry nastaví ApplyDialogLook
            foreach (RichTextBox rtf in new[] { rtfStatus, rtfHelp, rtfMinMax })
            {
                rtf.ReadOnly = true;
                rtf.TabStop = false;
                rtf.DetectUrls = false;
                rtf.BorderStyle = BorderStyle.None;
                rtf.ScrollBars = RichTextBoxScrollBars.None;
            }
            rtfHelp.ScrollBars = RichTextBoxScrollBars.Vertical;
            panelHelpView.Dock = DockStyle.Right;
            panelHelpMain.Dock = DockStyle.Bottom;
            panelHelpMain.Height = DefaultHelpHeight;
            panelHelpMain.Controls.Add(rtfStatus);
            panelHelpMain.Controls.Add(rtfHelp);
            panelHelpMain.Controls.Add(rtfMinMax);
            panelHelpMain.Controls.Add(panelHelpView);
            panelHelpMain.Resize += (s, e) => ChangeSize();

            splitMain.Dock = DockStyle.Fill;
            splitMain.Size = new Size(884, 548);
            splitMain.FixedPanel = FixedPanel.Panel1;
            splitMain.SplitterDistance = 240;
            splitMain.SplitterWidth = 3;
            splitMain.Panel1.Controls.Add(treeViewCategories);
            splitMain.Panel2.Controls.Add(panelGridView);
            splitMain.Panel2.Controls.Add(panelHelpMain);
            panelMain.Dock = DockStyle.Fill;
            panelMain.Padding = new Padding(8, 8, 8, 0);
            panelMain.Controls.Add(splitMain);

            AutoScaleMode = AutoScaleMode.None;
            Font = new Font("Segoe UI", 9f);
            ClientSize = new Size(900, 600);
            MinimumSize = new Size(640, 420);
            Controls.Add(panelMain);
            Controls.Add(panelOkCancel);
            CancelButton = btnCancel;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            Name = "JalraRaDialog";
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
