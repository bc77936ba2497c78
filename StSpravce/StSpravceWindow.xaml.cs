/*
 * Main window of the manager. It lists the CAD installations with the add-on's state in each,
 * shows the licence status from the native stsStatus call, sends activation codes and starts the
 * update, renew, transfer and uninstall dialogs. The constructor localises the labels and fills
 * the CAD list. It then either renders a png snapshot and shuts down, or on Loaded runs the first
 * status query or the uninstall. FillCads fills _cads, which the Cad property reads. ShowStatus
 * fills _modules, which Renew receives later. Every action and a successful activation end by
 * re-reading both lists.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using JalraRa;

namespace StSpravce;

public partial class StSpravceWindow : Window
{
    /// <summary>
    /// Replaced as a whole by each FillCads call.
    /// </summary>
    private List<StCadInfo> _cads = new();
    private readonly List<StModuleState> _modules = new(); // module states of the last stsStatus, for renewal
    /// <summary>
    /// True while RefreshStatus runs, so a second refresh returns at once instead of querying
    /// twice.
    /// </summary>
    private bool _busy;

    public StSpravceWindow()
    {
        // Texts must be loaded before any Get call below; before Load, Get would return the bare
        // keys.
        StSpravceLng.Load();
        InitializeComponent();
        Title = StSpravceLng.Get("spr_title");
        StTheme.Apply(this);

        TitleText.Text = StSpravceLng.Get("spr_title");
        SubtitleText.Text = StSpravceLng.Get("spr_subtitle");
        LicenceBox.Header = StSpravceLng.Get("spr_licence");
        CadBox.Header = StSpravceLng.Get("spr_cad");
        ActivationBox.Header = StSpravceLng.Get("spr_activation");
        ActionsBox.Header = StSpravceLng.Get("spr_actions");
        RefreshButton.Content = StSpravceLng.Get("spr_refresh");
        ActivationHint.Text = StSpravceLng.Get("spr_activation_hint");
        ActivateButton.Content = StSpravceLng.Get("spr_activate");
        CloseButton.Content = StSpravceLng.Get("spr_close");
        // The manager's version fills the {0} placeholder of the version text.
        VersionText.Text = StSpravceLng.Get("spr_version", StSpravceSystem.SpravceVersion);
        RenewButton.Content = StSpravceLng.Get("spr_renew");
        TransferButton.Content = StSpravceLng.Get("spr_transfer");
        UninstallButton.Content = StSpravceLng.Get("spr_uninstall");

        // Filled before the arguments are handled, so snapshots and MigrateLoader see the CADs
        // found.
        FillCads();

        string[] args = Environment.GetCommandLineArgs();
        // args[0] is the program path, so three entries mean one file argument. With four, args[2]
        // is the file and args[3] the action, the reverse of SnapshotAction's parameter order.
        if (args.Length == 3 && args[1] == "--snimek")
        {
            Snapshot(args[2]);
            // Returning here skips the Loaded and Closed hooks; both snapshot paths shut the
            // application down themselves.
            return;
        }
        if (args.Length == 4 && args[1] == "--snimek")
        {
            SnapshotAction(args[3], args[2]);
            return;
        }
        bool uninstall = args.Skip(1).Contains("--odinstalovat");

        // Only when MigrateLoader returns entries is the CAD list read again.
        if (!uninstall && StSpravceSystem.MigrateLoader(_cads).Count > 0)
        {
            FillCads();
        }

        // Work that needs the window shown waits for Loaded: either the uninstall dialog with this
        // window as owner, or the first status query.
        Loaded += async (_, _) =>
        {
            if (uninstall)
            {
                Actions_Uninstall(null!, null!);
                return;
            }
            await RefreshStatus();
        };
        Closed += (_, _) =>
        {
            // Runs only after an uninstall marked StSpravceSystem as uninstalled; otherwise
            // closing does nothing extra.
            if (StSpravceSystem.Uninstalled)
            {
                StSpravceSystem.RecycleProgramAfterExit();
            }
        };
    }

    /// <summary>Render the window to a png and quit.</summary>
    private void Snapshot(string file)
    {
        // Result code 2 shows the no-pack status without a native query, so the snapshot needs no
        // licence.
        ShowStatus(2, "");
        Render(this, file);
        Application.Current.Shutdown();
    }

    /// <summary>Open an action dialog (update/renew/transfer/uninstall), render it to a png and quit.</summary>
    private void SnapshotAction(string action, string file)
    {
        // The dialogs get a null owner and hand themselves to the hook, which renders them to the
        // file. Both sample modules are in state 1, the active state in ShowStatus.
        StSpravceActions.SnapshotHook = w => Render(w, file);
        var modules = new List<StModuleState>
        {
            new() { No = 1, State = 1, To = 1_827_360_000 },
            new() { No = 2, State = 1, To = 1_827_360_000 },
        };
        // An unknown action opens nothing, and the application still shuts down.
        if (action == "update") StSpravceActions.Update(null);
        else if (action == "renew") StSpravceActions.Renew(null, modules);
        else if (action == "transfer") StSpravceActions.Transfer(null);
        else if (action == "uninstall") StSpravceActions.Uninstall(null, false);
        Application.Current.Shutdown();
    }

    /// <summary>Draw the window off-screen and save it as a png.</summary>
    private static void Render(Window win, string file)
    {
        // The content is taken out of the window and hosted in a Border, so it can be laid out and
        // rendered without the window being shown.
        var content = (FrameworkElement)win.Content;
        win.Content = null;
        var frame = new Border { Background = win.Background, Width = win.Width, Child = content };
        // The text look StTheme.Apply gave the window is inherited by the content through the frame.
        foreach (var p in new[] { TextElement.ForegroundProperty, TextElement.FontFamilyProperty, TextElement.FontSizeProperty }) frame.SetValue(p, win.GetValue(p));
        // Without the application resources, styles and brushes would not resolve in the detached
        // tree.
        frame.Resources.MergedDictionaries.Add(Application.Current.Resources); // styles
        frame.Measure(new Size(win.Width, double.PositiveInfinity));           // ScrollViewer's height would be 0, else
        frame.Arrange(new Rect(frame.DesiredSize));
        frame.UpdateLayout();
        // At 96 DPI, one pixel equals one layout unit, so the bitmap matches the measured size.
        var bmp = new System.Windows.Media.Imaging.RenderTargetBitmap((int)frame.ActualWidth, (int)frame.ActualHeight, 96, 96, PixelFormats.Pbgra32);
        bmp.Render(frame);
        var png = new System.Windows.Media.Imaging.PngBitmapEncoder();
        png.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(bmp));
        using var fs = File.Create(file);
        png.Save(fs);
    }

    /// <summary>CAD installations found, with the state of the add-on in each.</summary>
    private void FillCads()
    {
        _cads = StSpravceSystem.FindCads();
        var rows = new List<StRow>();
        foreach (var c in _cads)
        {
            // An installation counts as installed only when it reports a version and its loader
            // file exists. Otherwise the row says registered or merely found.
            bool inst = c.Installed.Length > 0 && File.Exists(StSpravceSystem.LoaderPath(c.Cad));
            string state = inst ? StSpravceLng.Get("spr_cad_installed_ver", c.Installed)
                : c.Registered ? StSpravceLng.Get("spr_cad_installed")
                : StSpravceLng.Get("spr_cad_found");
            rows.Add(new StRow
            {
                Name = c.Name,
                State = state,
                Cad = c,
                AutoLoad = c.Registered,
                AutoText = StSpravceLng.Get("spr_cad_autoload"),
                AutoVisible = inst ? Visibility.Visible : Visibility.Collapsed,
            });
        }
        // The placeholder row has no Cad and keeps AutoVisible collapsed, so it gets no checkbox.
        if (rows.Count == 0)
        {
            rows.Add(new StRow { Name = StSpravceLng.Get("spr_cad_none"), State = "" });
        }
        CadList.ItemsSource = rows;
        bool any = rows.Any(r => r.AutoVisible == Visibility.Visible);
        AutoHint.Text = StSpravceLng.Get("spr_cad_autoload_hint");
        AutoHint.Visibility = any ? Visibility.Visible : Visibility.Collapsed;
        // "Install" until there is something to update.
        bool anyInstalled = _cads.Any(c => c.Registered || c.Installed.Length > 0);
        UpdateButton.Content = StSpravceLng.Get(anyInstalled ? "spr_update" : "spr_install");
        UpdateButton.IsEnabled = _cads.Count > 0;      // no CAD, nothing to manage
        // Uninstall also stays available when only the SpravcePack file exists.
        UninstallButton.IsEnabled = anyInstalled || File.Exists(StSpravceSystem.SpravcePack);
    }

    private void AutoLoad_Click(object sender, RoutedEventArgs e)
    {
        // The checkbox Tag carries the row's StCadInfo; a click without one is ignored.
        if ((sender as CheckBox)?.Tag is not StCadInfo cad)
        {
            return;
        }
        bool on = ((CheckBox)sender).IsChecked == true;
        if (!StSpravceSystem.SetAutoLoad(cad, on))
        {
            MessageBox.Show(this, StSpravceLng.Get("spr_cad_autoload_fail"), Title, MessageBoxButton.OK, MessageBoxImage.Warning);
        }
        // The list is re-read after success or failure, so the checkbox shows the real
        // registration rather than the click.
        FillCads();
    }

    /// <summary>The first CAD found, falling back on a default one when there is none.</summary>
    private string Cad => _cads.Count > 0 ? _cads[0].Cad : "BCAD26";

    /// <summary>Licence dates are UTC; show them as dates, not times.</summary>
    private static string Day(long t) => DateTimeOffset.FromUnixTimeSeconds(t)
        .UtcDateTime.ToString("d", CultureInfo.CurrentCulture);

    /// <summary>Moment to the user, in his own clock and zone.</summary>
    internal static string Local(long t) => DateTimeOffset.FromUnixTimeSeconds(t)
        .LocalDateTime.ToString("g", CultureInfo.CurrentCulture);

    /// <summary>
    /// Queries the licence status off the UI thread and hands the result code and the JSON written
    /// into the buffer to ShowStatus. The status area is cleared first.
    /// </summary>
    private async Task RefreshStatus()
    {
        if (_busy)
        {
            return;
        }
        _busy = true;
        RefreshButton.IsEnabled = false;
        StatusText.Text = StSpravceLng.Get("spr_checking");
        StatusText.Foreground = (Brush)FindResource("StLabel");
        ModuleList.ItemsSource = null;
        OfflineText.Text = "";
        ServerText.Text = "";

        string pack = StSpravceSystem.FindPack();
        string lng = StSpravceLng.Lng;
        string cad = Cad;
        // The native call writes its JSON into this 16 KB buffer; StSpravceNative.Text turns it
        // into a string.
        var buf = new byte[16 * 1024];
        int res = await Task.Run(() =>
        {
            // An exception from the native call counts as code 4, which ShowStatus shows as
            // offline.
            try { return StSpravceNative.stsStatus(pack, cad, lng, buf, buf.Length); }
            catch (Exception) { return 4; }
        });
        ShowStatus(res, StSpravceNative.Text(buf));

        RefreshButton.IsEnabled = true;
        _busy = false;
    }

    private void ShowStatus(int res, string json)
    {
        var ok = (Brush)FindResource("StOk");
        var err = (Brush)FindResource("StError");
        var value = (Brush)FindResource("StValue");
        // Indexed by result code: 2 no pack, 3 bad pack, 4 offline, 5 unknown. Codes 0 and 1 carry
        // JSON and need no message.
        string?[] msgs = { null, null, "spr_st_nopack", "spr_st_badpack", "spr_st_offline", "spr_st_unknown" };

        _modules.Clear();
        bool known = res < 2; // 0 and 1 carry a status, the rest are failures
        RenewButton.IsEnabled = known;      // nothing to renew without a status...
        TransferButton.IsEnabled = res == 0; // ...and transfer only while the server answers
        UpdateButton.Style = (Style)FindResource(typeof(Button)); // default style, may turn OK-coloured below

        if (res >= 2)
        {
            // Codes above 5 fall back to the offline text.
            StatusText.Text = StSpravceLng.Get(res < msgs.Length ? msgs[res]! : "spr_st_offline");
            // A missing pack (2) is shown in the normal value colour; the other failures use the
            // error colour.
            StatusText.Foreground = res == 2 ? value : err;
            return;
        }

        try
        {
            using var doc = JsonDocument.Parse(json);
            JsonElement root = doc.RootElement;
            // Code 0 is a live server answer and code 1 a saved status. Both show the server time
            // in local time, but a saved status is shown in the error colour.
            StatusText.Text = StSpravceLng.Get(res == 0 ? "spr_st_online" : "spr_st_saved", Local(root.GetProperty("server").GetInt64()));
            StatusText.Foreground = res == 0 ? value : err;

            var rows = new List<StRow>();
            foreach (var m in root.GetProperty("modules").EnumerateArray())
            {
                int no = m.GetProperty("no").GetInt32();
                int state = m.GetProperty("state").GetInt32();
                long to = m.GetProperty("to").GetInt64();
                _modules.Add(new StModuleState { No = no, State = state, To = to });
                string until = to > 0 ? Day(to - 1) : ""; // last valid day
                // States: 1 active, 2 warning, 3 grace; any other value shows as locked, without a
                // date.
                string text = state switch
                {
                    3 => StSpravceLng.Get("spr_mod_grace", until),
                    2 => StSpravceLng.Get("spr_mod_warn", until),
                    1 => StSpravceLng.Get("spr_mod_active", until),
                    _ => StSpravceLng.Get("spr_mod_locked"),
                };
                // The OK brush applies to every state up to 2; grace (3) is drawn in the error
                // colour.
                rows.Add(new StRow { Name = StSpravceLng.Module(no), State = text, Brush = state <= 2 ? ok : err });
            }
            ModuleList.ItemsSource = rows;

            // An offline value of 0 leaves the offline line empty.
            long off = root.GetProperty("offline").GetInt64();
            if (off > 0) OfflineText.Text = StSpravceLng.Get("spr_offline_until", Local(off));
            int newVer = root.GetProperty("newVersion").GetInt32();
            string newName = root.GetProperty("newVersionName").GetString() ?? "";
            string serverMsg = root.GetProperty("msgText").GetString() ?? "";
            // A new version replaces the server's message. A value of 2 selects the
            // important-update text, and the update button takes the OK style.
            if (newVer > 0)
            {
                serverMsg = StSpravceLng.Get(newVer == 2 ? "spr_new_important" : "spr_new_version", newName);
                UpdateButton.Style = (Style)FindResource("StSprOkButton"); // OK colour instead of the default
            }
            ServerText.Text = serverMsg ?? "";
        }
        catch (Exception)
        {
            StatusText.Text = StSpravceLng.Get("spr_st_offline");
            StatusText.Foreground = err;
        }
    }

    private async void Refresh_Click(object sender, RoutedEventArgs e) => await RefreshStatus();

    /// <summary>
    /// Keeps only the letters and digits of the typed code, in upper case: "ab-12 cd" becomes
    /// "AB12CD".
    /// </summary>
    private async void Activate_Click(object sender, RoutedEventArgs e)
    {
        var sb = new System.Text.StringBuilder();
        foreach (char c in CodeBox.Text)
        {
            if (char.IsLetterOrDigit(c))
            {
                sb.Append(char.ToUpperInvariant(c));
            }
        }
        string code = sb.ToString();
        var ok = (Brush)FindResource("StOk");
        var err = (Brush)FindResource("StError");
        var label = (Brush)FindResource("StLabel");
        if (code.Length == 0)
        {
            ActivationText.Text = StSpravceLng.Get("spr_act_empty");
            ActivationText.Foreground = err;
            return;
        }

        // Both controls stay disabled while the request and any waiting run, so the code can't be
        // edited or sent twice.
        ActivateButton.IsEnabled = false;
        CodeBox.IsEnabled = false;
        ActivationText.Text = StSpravceLng.Get("spr_act_sending");
        ActivationText.Foreground = label;

        string pack = StSpravceSystem.SpravcePack;
        string lng = StSpravceLng.Lng;
        string cad = Cad;
        // A failure to create the folder is ignored, and activation goes ahead.
        try { Directory.CreateDirectory(Path.GetDirectoryName(pack)!); } catch (Exception) { }

        // Ask again every 10 seconds while the activation is pending, at most 60 times.
        int state = -1;
        string msg = "";
        // Sixty tries, ten seconds apart, wait about ten minutes at most.
        for (int attempt = 0; attempt < 60; attempt++)
        {
            var buf = new byte[4 * 1024];
            // Each try gets a fresh buffer for the native message. Result 1 means pending and
            // loops; any other result ends the wait.
            state = await Task.Run(() =>
            {
                try { return StSpravceNative.stsActivate(code, cad, lng, pack, buf, buf.Length); }
                catch (Exception) { return -1; }
            });
            msg = StSpravceNative.Text(buf);
            if (state != 1) // pending
            {
                break;
            }
            ActivationText.Text = StSpravceLng.Get("spr_act_waiting");
            await Task.Delay(10_000);
        }

        if (state == 0)
        {
            ActivationText.Text = StSpravceLng.Get("spr_act_done");
            ActivationText.Foreground = ok;
            CodeBox.Text = "";
        }
        else
        {
            // Known failure codes: -1 no server or an exception, -2 not saved, 5 the VM case. Any
            // other code shows the native message, or the no-server text when that message is
            // empty.
            ActivationText.Text = state == -1 ? StSpravceLng.Get("spr_act_noserver")
                : state == -2 ? StSpravceLng.Get("spr_act_nosave")
                : state == 5 ? StSpravceLng.Get("spr_act_vm")
                : string.IsNullOrEmpty(msg) ? StSpravceLng.Get("spr_act_noserver") : msg;
            ActivationText.Foreground = err;
        }

        ActivateButton.IsEnabled = true;
        CodeBox.IsEnabled = true;
        // After a successful activation, the CAD list and the status are read again, so the new
        // licence shows.
        if (state == 0)
        {
            FillCads();
            await RefreshStatus();
        }
    }

    /// <summary>Update, renewal, transfer or uninstall done; redraw the lists and the status.</summary>
    private async Task AfterAction()
    {
        FillCads();
        await RefreshStatus();
    }

    /// <summary>
    /// Each handler runs its action call to completion, then redraws through AfterAction; _modules
    /// passes Renew the module states from the last status.
    /// </summary>
    private async void Actions_Update(object sender, RoutedEventArgs e) { StSpravceActions.Update(this); await AfterAction(); }
    private async void Actions_Renew(object sender, RoutedEventArgs e) { StSpravceActions.Renew(this, _modules); await AfterAction(); }
    private async void Actions_Transfer(object sender, RoutedEventArgs e) { StSpravceActions.Transfer(this); await AfterAction(); }

    private async void Actions_Uninstall(object sender, RoutedEventArgs e)
    {
        StSpravceActions.Uninstall(this, false);
        await AfterAction();
    }

    private void Close_Click(object sender, RoutedEventArgs e) => Close();

    /// <summary>
    /// Row data for both CadList and ModuleList. CAD rows use Cad and the AutoLoad, AutoText and
    /// AutoVisible fields; module rows use Name, State and Brush.
    /// </summary>
    public sealed class StRow
    {
        public string Name { get; set; } = "";
        public string State { get; set; } = "";
        public Brush? Brush { get; set; }
        public StCadInfo? Cad { get; set; }
        public bool AutoLoad { get; set; }
        public string AutoText { get; set; } = "";
        public Visibility AutoVisible { get; set; } = Visibility.Collapsed;
    }
}
