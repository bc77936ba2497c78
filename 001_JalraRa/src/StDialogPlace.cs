// SKELETON — replaced by the grid helper.
namespace JalraRa
{
    internal static class StDialogPlace
    {
        public static void Restore(System.Windows.Forms.Form form, System.Drawing.Rectangle cadWindow) { }
        public static void Save(System.Windows.Forms.Form form) { }
    }
}
