using System;
using System.Windows.Forms;

namespace JalraRa;

/// <summary>
/// Reports mouse presses in the application's own windows. A message filter rather than a system
/// hook, so it works on Windows and under Mono alike. Start and Stop are counted: the filter stays
/// while any caller still needs it.
/// </summary>
internal static class StMouseHook
{
    public static event EventHandler MouseAction;
    private static Filter s_filter;
    private static int s_count;

    public static void Start()
    {
        if (s_count++ == 0) Application.AddMessageFilter(s_filter = new Filter());
    }
    public static void Stop()
    {
        // An unmatched Stop is ignored, so the count never goes below zero.
        if (s_count == 0 || --s_count > 0) return;
        Application.RemoveMessageFilter(s_filter);
        s_filter = null;
    }

    private sealed class Filter : IMessageFilter
    {
        public bool PreFilterMessage(ref Message m)
        {
            // WM_LBUTTONDOWN, WM_RBUTTONDOWN, WM_MBUTTONDOWN and their non-client twins
            // (WM_NCLBUTTONDOWN ...); the message is never eaten.
            if (m.Msg is 0x201 or 0x204 or 0x207 or 0xA1 or 0xA4 or 0xA7) MouseAction?.Invoke(null, EventArgs.Empty);
            return false;
        }
    }
}
