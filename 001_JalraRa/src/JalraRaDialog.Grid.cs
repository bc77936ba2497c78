// SKELETON — replaced by the grid helper.
using System.Collections.Generic;
using System.Drawing;

namespace JalraRa
{
    public partial class JalraRaDialog
    {
        private enum RightButtonState { Normal, MouseOver, Selected }
        private static Font s_fontSymbol, s_fontSymbolBold, s_fontPreview;
        private static readonly Dictionary<int, TextureBrush> s_checkers = new Dictionary<int, TextureBrush>();
        private static readonly Dictionary<string, Image> s_previewImages = new Dictionary<string, Image>();
        private static readonly (double Value, int Decimals)[] NumberSamples = { (1234.5, 2) };
        private StVariable RowVar(int row) => null;
        private void GridView_Fill(StVariableNodeTag tag) { }
        private void GridView_RefreshRows() { }
        private void ChangeSize() { }
        private void AddRow(string label, string value, bool last) { }
    }
}
