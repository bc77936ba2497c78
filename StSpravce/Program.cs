/*
 * Entry point. With the uninstall switch, it removes module registrations, files and manager
 * entries, schedules its own folder for the Recycle Bin and reports the result in a message box
 * without opening the window. Otherwise it runs the WPF application.
 */
using System.Windows;

namespace StSpravce
{
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            // Texts load first because both the uninstall message and the application read them.
            StSpravceLng.Load();
            if (args.Length > 0 && args[0].Equals("--odinstalovat", StringComparison.OrdinalIgnoreCase))
            {
                args = Array.Empty<string>();  // nepředat pak WPF aplikaci
                // Passing true also sends the licence pack to the Recycle Bin.
                var failed = StSpravceSystem.Uninstall(StSpravceSystem.FindCads(), true);
                StSpravceSystem.RecycleProgramAfterExit();
                // Separators.Row fills the {0} placeholder of the uninstalled text.
                string msg = string.Format(StSpravceLng.Get("spr_uninstalled"), Separators.Row) + "\n\n";
                foreach (string p in failed)
                    msg += string.Format(StSpravceLng.Get("spr_unin_locked"), p) + "\n";
                MessageBox.Show(msg, StSpravceLng.Get("spr_title"), MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            var app = new App();
            app.InitializeComponent();
            app.Run();
        }
    }

    /// <summary>Separators the texts take through their placeholders.</summary>
    internal static class Separators
    {
        /// <summary>Line break between rows of a message.</summary>
        public const string Row = "\n";
    }
}
