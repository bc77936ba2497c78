// SKELETON — replaced by the search helper.
namespace JalraRa
{
    public partial class JalraRaDialog
    {
        private sealed class StSearchBox : System.Windows.Forms.TextBox { }
        private sealed class SearchHit { }
        private void InitSearch() { }
        private void DisposeSearch() { }
    }
}
