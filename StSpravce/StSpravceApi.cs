/*
 * Declares cdecl P/Invoke entry points into a native library for activation, status, transfer,
 * renewal, update checks and a download that can be polled for progress and cancelled, plus a
 * plain data holder. Most calls take a caller-allocated byte buffer with its length, which is read
 * back as text through Text. The int results are returned unchanged to the caller.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace StSpravce;

internal static class StSpravceNative
{
    /// <summary>
    /// The library is located and loaded when the first call is made, so if it is missing, a
    /// DllNotFoundException appears then and not at startup.
    /// </summary>
    private const string Dll = "StSpravceNative.dll";

    [DllImport(Dll, EntryPoint = "stsFingerprintSources", CallingConvention = CallingConvention.Cdecl)]
    public static extern int stsFingerprintSources();

    /// <summary>
    /// CharSet.Ansi marshals the string arguments as zero-terminated strings in the system code
    /// page, so characters outside that code page may not survive.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stsActivate", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern int stsActivate(string code, string cad, string lng, string packPath, byte[] msg, int msgLen);

    [DllImport(Dll, EntryPoint = "stsStatus", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern int stsStatus(string packPath, string cad, string lng, byte[] json, int jsonLen);

    [DllImport(Dll, EntryPoint = "stsTransfer", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern int stsTransfer(string packPath, string cad, string lng, byte[] code, int codeLen,
        out long expires, byte[] msg, int msgLen);

    /// <summary>
    /// The mods array and its element count are passed separately, so count must not exceed
    /// mods.Length.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stsRenew", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern int stsRenew(string packPath, string cad, string lng, int period, int[] mods, int count,
        byte[] msg, int msgLen);

    [DllImport(Dll, EntryPoint = "stsUpdateInfo", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern int stsUpdateInfo(string packPath, string cad, string lng, string current,
        byte[] version, int versionLen, out int important, out long size, byte[] msg, int msgLen);

    [DllImport(Dll, EntryPoint = "stsDownload", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    public static extern int stsDownload(string packPath, string cad, string lng, string current, string versionsDir,
        byte[] json, int jsonLen);

    /// <summary>
    /// These calls take no arguments, so they can only act on download state kept inside the native
    /// library.
    /// </summary>
    [DllImport(Dll, EntryPoint = "stsDownloadProgress", CallingConvention = CallingConvention.Cdecl)]
    public static extern int stsDownloadProgress();

    [DllImport(Dll, EntryPoint = "stsDownloadCancel", CallingConvention = CallingConvention.Cdecl)]
    public static extern void stsDownloadCancel();

    /// <summary>
    /// Decodes up to the first zero byte, or the whole buffer if it has none. For example, bytes 4F
    /// 4B 00 FF give "OK". A null array throws from Array.IndexOf.
    /// </summary>
    public static string Text(byte[] b)
    {
        int end = Array.IndexOf(b, (byte)0);
        return Encoding.UTF8.GetString(b, 0, end < 0 ? b.Length : end);
    }
}

/// <summary>
/// Mutable holder with public fields. Langs and Installed start as an empty list and an empty
/// string, while the other string fields start as null.
/// </summary>
public sealed class StCadInfo
{
    public string Cad, Name, Key;
    public bool Registered;
    public List<string> Langs = new();
    public string Installed = "";
}
