/*
 * Builds and runs the manager's action dialogs. Each public method fills a StActionWindow and
 * wires its primary button to a handler that calls a native function on a worker thread, then
 * reports the outcome through Say. Every native call is wrapped so that any exception becomes -1,
 * which Answer and the final texts treat as the server not being reached. Open either shows the
 * window modally over its owner or, when SnapshotHook is set, hands the built window to the hook
 * without showing it. Update differs from the others: it starts its server query before the dialog
 * opens, and its Install handler downloads per CAD, registers each CAD and then installs the
 * manager itself.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace StSpravce;

/// <summary>The action dialogs of the manager: update/install, renewal, transfer and uninstall.</summary>
internal static class StSpravceActions
{
    /// <summary>Set by --snimek: gets the built dialog instead of it being shown.</summary>
    public static Action<Window>? SnapshotHook;

    /// <summary>Shows the dialog over its owner and returns when it is closed.</summary>
    private static void Open(Window? owner, StActionWindow w)
    {
        // With the hook set, nothing is shown and no button can be clicked, so handlers never run;
        // only work already started, such as Update's offer query, goes on.
        if (SnapshotHook != null)
        {
            SnapshotHook(w);
            return;
        }
        // The owner may be null; ShowDialog blocks here until the window closes.
        w.Owner = owner;
        w.ShowDialog();
    }

    /// <summary>The first CAD found, as the main window takes it.</summary>
    private static string Cad(List<StCadInfo> cads) => cads.Count > 0 ? cads[0].Cad : "BCAD26";

    /// <summary>The server's own message when it sent one, else the text for the result (-1 = not reached).</summary>
    private static string Answer(int res, byte[] msg, string okKey, string failKey)
    {
        // An empty text from the buffer means the server sent nothing, so the key is chosen by
        // result: 0 gives okKey, -1 gives "spr_unreachable", any other value gives failKey.
        string m = StSpravceNative.Text(msg);
        return m.Length > 0 ? m : StSpravceLng.Get(res == 0 ? okKey : res == -1 ? "spr_unreachable" : failKey);
    }

    /// <summary>
    /// Any exception from the native call becomes -1, the same value Install passes to ShowProgress
    /// once the downloads end.
    /// </summary>
    private static int Progress()
    {
        try { return StSpravceNative.stsDownloadProgress(); }
        catch (Exception) { return -1; }
    }

    public static void Update(Window? owner)
    {
        var cads = StSpravceSystem.FindCads();
        // Offering an update rather than an install needs only one CAD that is registered or has
        // an installed version.
        string key = cads.Any(c => c.Registered || c.Installed.Length > 0) ? "spr_update" : "spr_install";
        var w = new StActionWindow(key, "spr_upd_intro");
        w.PrimaryButton.Content = StSpravceLng.Get(key);
        w.PrimaryButton.IsEnabled = false;                     // until the server offers something
        string lng = StSpravceLng.Lng;
        // Each CAD keeps its own versions: the one installed there, whether it is damaged, what the server offers for it.
        var current = cads.ToDictionary(c => c, c => StSpravceSystem.InstalledVersion(c.Cad));
        // Only CADs with an installed version are checked for damage, so VersionDamaged never gets
        // an empty version.
        var damaged = cads.Where(c => current[c].Length > 0 && StSpravceSystem.VersionDamaged(c.Cad, current[c])).ToList();
        var offers = new Dictionary<StCadInfo, string>();
        foreach (var c in cads.Where(c => current[c].Length > 0))
            w.Para(c.Name + ": " + StSpravceLng.Get(damaged.Contains(c) ? "spr_upd_damaged" : "spr_upd_current", current[c]));
        w.Say(StSpravceLng.Get("spr_checking"));
        // Offer is started without awaiting, before Open, so the query runs while the modal
        // dialog's message loop is active; its continuations come back to the UI thread and can
        // update w.
        _ = Offer();
        w.PrimaryButton.Click += Install;
        Open(owner, w);

        async Task Offer()
        {
            string pack = StSpravceSystem.FindPack();
            foreach (var c in cads)
            {
                // Fresh buffers for each CAD: the native call fills ver with the offered version
                // and msg with any server text, which Text then reads as strings.
                var ver = new byte[256];
                var msg = new byte[4 * 1024];
                int important = 0;
                long size = 0;
                int res = await Task.Run(() =>
                {
                    try { return StSpravceNative.stsUpdateInfo(pack, c.Cad, lng, current[c], ver, ver.Length, out important, out size, msg, msg.Length); }
                    catch (Exception) { return -1; }
                });
                // The first failing CAD ends the whole query with the button still disabled, so
                // Install can only run after offers holds an entry for every CAD.
                if (res != 0)
                {
                    w.Say(Answer(res, msg, "", "spr_upd_fail"), 2);
                    return;
                }
                offers[c] = StSpravceNative.Text(ver);
                // size is in bytes and is shown in MiB: 52428800 bytes gives 50.0.
                if (offers[c].Length > 0) w.Para(c.Name + ": " + StSpravceLng.Get(important != 0 ? "spr_upd_important" : "spr_upd_offer", offers[c], size / 1048576.0));
            }
            // Nothing newer for any CAD: a damaged version can still be downloaded again.
            if (!cads.Any(c => offers[c].Length > 0 || damaged.Contains(c)))
            {
                // With no CAD at all, the Any test above is false as well, so this shows the
                // no-CAD text; the button stays disabled either way.
                w.Say(StSpravceLng.Get(cads.Count == 0 ? "spr_cad_none" : "spr_upd_none"), 1);
                return;
            }
            w.Say("");
            w.PrimaryButton.IsEnabled = true;
        }

        // The button is enabled only once Offer's loop has finished, so offers[c] below has an
        // entry for every CAD.
        async void Install(object sender, RoutedEventArgs e)
        {
            // The CAD holds the loader and the modules while it runs.
            if (StSpravceSystem.CadRunning())
            {
                w.Say(StSpravceLng.Get("spr_upd_cadrunning"), 2);
                return;
            }
            bool cancelled = false;
            // The flag only picks the final message; stopping the transfer is left to
            // stsDownloadCancel.
            w.CancelRequested = () =>
            {
                cancelled = true;
                try { StSpravceNative.stsDownloadCancel(); } catch (Exception) { }
            };
            w.Busy = true;
            w.Say(StSpravceLng.Get("spr_upd_downloading"));
            var rows = new List<string>();
            string version = "";
            bool allOk = true;
            int res = 0;
            // One 16 KiB buffer serves the downloads of all CADs in turn.
            var json = new byte[16 * 1024];
            // A CAD with nothing offered and nothing damaged skips the download but is still
            // registered below.
            foreach (var c in cads)
            {
                if (offers[c].Length > 0 || damaged.Contains(c))
                {
                    // The damaged version goes aside so that it is downloaded anew; FinishAside drops it or puts it back.
                    string? aside = damaged.Contains(c) ? StSpravceSystem.MoveVersionAside(c.Cad, current[c]) : null;
                    // The pack is looked for after the move: the newest one may have been in the damaged version.
                    string pack = StSpravceSystem.FindPack(), now = StSpravceSystem.InstalledVersion(c.Cad), dir = StSpravceSystem.VersionsDir(c.Cad);
                    // The directory is created inside the task, so a failure there also becomes -1
                    // instead of an exception.
                    var download = Task.Run(() =>
                    {
                        try
                        {
                            Directory.CreateDirectory(dir);
                            return StSpravceNative.stsDownload(pack, c.Cad, lng, now, dir, json, json.Length);
                        }
                        catch (Exception) { return -1; }
                    });
                    // Progress is refreshed at least every 250 ms and as soon as the download
                    // ends; WhenAny does not throw even if the task fails.
                    while (!download.IsCompleted)
                    {
                        w.ShowProgress(Progress());
                        await Task.WhenAny(download, Task.Delay(250));
                    }
                    res = await download;
                    // FinishAside learns whether the new download succeeded before the result is
                    // checked.
                    if (aside != null) StSpravceSystem.FinishAside(aside, c.Cad, current[c], res == 0);
                    // A failed download stops the loop before this CAD is registered; rows already
                    // added for earlier CADs are kept.
                    if (res != 0) break;
                }
                // Each CAD is registered with the loader of the version now installed for it.
                string installed = StSpravceSystem.InstalledVersion(c.Cad);
                bool ok = StSpravceSystem.Register(c, StSpravceSystem.LoaderFromVersion(c.Cad, installed));
                // version ends as the installed version of the last CAD that registered
                // successfully, or stays empty if none did.
                if (ok) version = installed;
                allOk &= ok;
                rows.Add(c.Name + ": " + StSpravceLng.Get(ok ? "spr_upd_done" : "spr_upd_fail", installed));
            }
            w.ShowProgress(-1);
            w.Busy = false;
            // res is non-zero only after a break; a cancel takes precedence over the unreachable
            // and failure texts.
            if (res != 0)
            {
                rows.Add(StSpravceLng.Get(cancelled ? "spr_upd_cancelled" : res == -1 ? "spr_unreachable" : "spr_upd_fail"));
                w.Say(string.Join(Separators.Row, rows), 2);
                return;
            }
            // Reached only when every download succeeded; registration failures do not stop it.
            StSpravceSystem.InstallSelf(version);
            // After success the button stays disabled, while the failure path above leaves it
            // enabled for another try.
            w.PrimaryButton.IsEnabled = false;
            w.Say(string.Join(Separators.Row, rows), allOk ? 1 : 2);
        }
    }

    public static void Renew(Window? owner, List<StModuleState> modules)
    {
        var w = new StActionWindow("spr_renew", "spr_ren_intro");
        w.PrimaryButton.Content = StSpravceLng.Get("spr_renew");
        // Licensed modules start ticked, locked ones (state 0) not.
        var boxes = modules.Select(m => (m.No, Box: w.Check(StSpravceLng.Module(m.No), m.State > 0))).ToList();
        w.PrimaryButton.Click += async (_, _) =>
        {
            // IsChecked is a nullable bool, so only a definite tick counts.
            int[] mods = boxes.Where(b => b.Box.IsChecked == true).Select(b => b.No).ToArray();
            if (mods.Length == 0)
            {
                w.Say(StSpravceLng.Get("spr_ren_none"), 2);
                return;
            }
            // cad is the first CAD found, or the fixed name when none is found.
            string pack = StSpravceSystem.FindPack(), lng = StSpravceLng.Lng, cad = Cad(StSpravceSystem.FindCads());
            var msg = new byte[4 * 1024];
            w.Busy = true;
            w.Say(StSpravceLng.Get("spr_act_sending"));
            // One renewal period for each ticked module.
            int res = await Task.Run(() =>
            {
                try { return StSpravceNative.stsRenew(pack, cad, lng, 1, mods, mods.Length, msg, msg.Length); }
                catch (Exception) { return -1; }
            });
            w.Busy = false;
            // The button is enabled again only on failure, so a successful request cannot be sent
            // twice from this dialog.
            w.PrimaryButton.IsEnabled = res != 0;
            w.Say(Answer(res, msg, "spr_ren_done", "spr_ren_fail"), res == 0 ? 1 : 2);
        };
        Open(owner, w);
    }

    public static void Transfer(Window? owner)
    {
        var w = new StActionWindow("spr_transfer", "spr_tra_intro");
        w.PrimaryButton.Content = StSpravceLng.Get("spr_transfer");
        w.PrimaryButton.Click += async (_, _) =>
        {
            string pack = StSpravceSystem.FindPack(), lng = StSpravceLng.Lng, cad = Cad(StSpravceSystem.FindCads());
            var code = new byte[256];
            var msg = new byte[4 * 1024];
            long expires = 0;
            w.Busy = true;
            w.Say(StSpravceLng.Get("spr_act_sending"));
            int res = await Task.Run(() =>
            {
                try { return StSpravceNative.stsTransfer(pack, cad, lng, code, code.Length, out expires, msg, msg.Length); }
                catch (Exception) { return -1; }
            });
            w.Busy = false;
            w.PrimaryButton.IsEnabled = res != 0;
            if (res == 0)
            {
                // The code and its expiry are shown only when the server accepted the request.
                w.Para(StSpravceLng.Get("spr_tra_code", StSpravceNative.Text(code)));
                w.Para(StSpravceLng.Get("spr_tra_until", StSpravceWindow.Local(expires)), true);
            }
            w.Say(Answer(res, msg, "spr_tra_done", "spr_tra_fail"), res == 0 ? 1 : 2);
        };
        Open(owner, w);
    }

    public static void Uninstall(Window? owner, bool removeLicence)
    {
        var w = new StActionWindow("spr_uninstall", "spr_unin_intro");
        w.PrimaryButton.Content = StSpravceLng.Get("spr_uninstall");
        var licence = w.Check(StSpravceLng.Get("spr_unin_licence"), removeLicence);
        w.PrimaryButton.Click += (_, _) =>
        {
            // The licence choice is read at the moment of the click, not when the dialog opened.
            var failed = StSpravceSystem.Uninstall(StSpravceSystem.FindCads(), licence.IsChecked == true);
            // The main window recycles the installed program once it closes.
            StSpravceSystem.Uninstalled = true;
            string text = StSpravceLng.Get("spr_uninstalled", Separators.Row);
            // Each path that could not be removed is added on its own line.
            foreach (string p in failed) text += "\n" + StSpravceLng.Get("spr_unin_locked", p);
            w.PrimaryButton.IsEnabled = false;
            licence.IsEnabled = false;
            // Level 0 is used when any path failed, 1 when all were removed.
            w.Say(text, failed.Count == 0 ? 1 : 0);
        };
        Open(owner, w);
    }
}
