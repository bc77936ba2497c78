/*
 * Loads the window's texts for the user's interface language and hands them out by key. Load picks
 * Czech only for a Czech UI culture, otherwise English. It reads that language's key-to-text JSON
 * map from the Lng folder beside the program, falling back to English, then to an empty map.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace StSpravce;

/// <summary>
/// Czech/English text of the Správce GALLARIA (manager) window; plus localised
/// names of the modules.
/// </summary>
internal static class StSpravceLng
{
    public static string Lng { get; private set; } = "en";

    private static Dictionary<string, string>? s_texts;

    public static void Load()
    {
        // Any culture other than Czech gets English.
        Lng = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "cs" ? "cs" : "en";
        s_texts = Read(Lng) ?? Read("en") ?? new();
    }

    /// <summary>English is the fallback.</summary>
    private static Dictionary<string, string>? Read(string lng)
    {
        try
        {
            string file = Path.Combine(AppContext.BaseDirectory, "Lng", lng, "StSpravce.json");
            return JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file));
        }
        catch (Exception)
        {
            // A missing file or bad JSON yields null, so Load moves on to the next fallback.
            return null;
        }
    }

    public static string Get(string key, params object[] args)
    {
        // An unknown key comes back as itself: Get("spr_x", 5) with no entry returns "spr_x",
        // because the format has no placeholder.
        string text = s_texts != null && s_texts.TryGetValue(key, out string? v) ? v : key;
        return args.Length == 0 ? text : string.Format(text, args);
    }

    /// <summary>Module name from the stsStatus numbering (1-5).</summary>
    public static string Module(int no) => no switch
    {
        1 => Get("spr_mod_base"),
        2 => Get("spr_mod_geom"),
        3 => Get("spr_mod_geomplus"),
        4 => Get("spr_mod_profile"),
        5 => Get("spr_mod_struct"),
        _ => "?",
    };
}
