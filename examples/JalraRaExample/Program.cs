using System.Drawing;
using System.Windows.Forms;
using JalraRa;

namespace JalraRaExample
{
    /// <summary>
    /// Plays the CAD host: loads the definitions, opens the three stores, shows the settings dialog
    /// and prints what the stores hold after it closes.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            string file = args.Length > 0 ? args[0] : Path.Combine(dir, "Sample.json");
            try
            {
                StVariables.LoadFile(file);
            }
            catch (StVariableException ex)
            {
                Console.Error.WriteLine(StLng.Get(ex));
                return 1;
            }
            catch (IOException ex)
            {
                Console.Error.WriteLine(ex.Message);
                return 1;
            }

            // ws: the workspace file; reg: the user's registry; dwg: a JSON file standing in for the drawing.
            var ws = new StStoreFile(Path.Combine(dir, "workspace.json"));
            var reg = new StStoreRegistry(StStoreRegistry.DefaultKeyPath("Example", 1));
            var dwg = new StStoreFile(Path.Combine(dir, "drawing.json"));
            StVariables.UpdateValues(ws, reg, dwg);

            Application.EnableVisualStyles();
            using (var dlg = new JalraRaDialog(ws, reg, dwg))
            {
                dlg.AboutText = StLng.Get("example_about");
                dlg.CadBackModel = Color.FromArgb(33, 40, 48);
                dlg.CadBackPaper = Color.FromArgb(250, 250, 250);
                dlg.CadGripColor = Color.FromArgb(0, 90, 255);
                dlg.CadGripHover = Color.FromArgb(255, 130, 110);
                dlg.CadGripHot = Color.FromArgb(255, 0, 0);
                dlg.CadGripSize = 5;
                bool ok = dlg.ShowDialog() == DialogResult.OK;
                Console.WriteLine("OK pressed: " + ok);
                Console.WriteLine("SavedDwgChanges: " + dlg.SavedDwgChanges);
            }

            Print("ws", ws.Path, ws);
            Print("reg", @"HKEY_CURRENT_USER\" + reg.KeyPath, reg);
            Print("dwg", dwg.Path, dwg);
            return 0;
        }

        /// <summary>The values the store holds for the variables saved in it.</summary>
        private static void Print(string save, string where, IStVariableStore store)
        {
            Console.WriteLine(save + " (" + where + "):");
            int count = 0;
            foreach (StVariable v in StVariables.All.Values)
            {
                if (v.Save != save || !store.TryRead(v.Name, out string value)) continue;
                Console.WriteLine("  " + v.Name + " = " + value);
                count++;
            }
            if (count == 0) Console.WriteLine("  (nothing)");
        }
    }
}
