using System;
using System.Globalization;

namespace JalraRa
{
    /// <summary>
    /// How numbers are shown: decimal separator and digit grouping from the variables
    /// "decimalSeparator" and "groupSeparator" when they are defined, else from the current culture.
    /// </summary>
    public class StNumberFormat
    {
        public string DecimalSeparator { get; private set; }
        public string GroupSeparator { get; private set; }

        public static StNumberFormat FromVariables()
        {
            NumberFormatInfo nfi = CultureInfo.CurrentCulture.NumberFormat;
            return new StNumberFormat
            {
                DecimalSeparator = Text("decimalSeparator") is { Length: > 0 } d ? d : nfi.NumberDecimalSeparator,
                GroupSeparator = Text("groupSeparator") ?? nfi.NumberGroupSeparator,
            };
        }

        private static string Text(string name) =>
            StVariables.All.TryGetValue(name, out StVariable v) && v.Value is string s ? s : null;

        private NumberFormatInfo Info => new NumberFormatInfo
        {
            NumberDecimalSeparator = DecimalSeparator,
            NumberGroupSeparator = GroupSeparator,
            NegativeSign = "-",
        };

        /// <summary>The value rounded to the given count of decimals, grouped.</summary>
        public string Format(double value, int decimals) =>
            value.ToString("N" + Math.Max(0, decimals), Info);

        /// <summary>The value with all its digits (round trip), grouped.</summary>
        public string FormatExact(double value)
        {
            string r = value.ToString("R", CultureInfo.InvariantCulture);
            // Exponent forms and NaN/infinity are only given the decimal separator.
            if (r.IndexOfAny(new[] { 'E', 'N', 'I', '∞' }) >= 0) return r.Replace(".", DecimalSeparator);
            int dot = r.IndexOf('.');
            string whole = dot < 0 ? r : r.Substring(0, dot);
            string grouped = double.Parse(whole, CultureInfo.InvariantCulture).ToString("#,0", Info);
            if (whole.StartsWith("-") && !grouped.StartsWith("-")) grouped = "-" + grouped;  // -0.5
            return dot < 0 ? grouped : grouped + DecimalSeparator + r.Substring(dot + 1);
        }

        /// <summary>Typed or shown number made ready for invariant parsing: no grouping, '.' as the decimal separator.</summary>
        public static string CleanNumber(string text)
        {
            if (text == null) return null;
            StNumberFormat f = FromVariables();
            string s = text.Replace(" ", "").Replace("\u00A0", "").Replace("\u202F", "");
            if (f.GroupSeparator.Trim().Length > 0 && f.GroupSeparator != f.DecimalSeparator) s = s.Replace(f.GroupSeparator, "");
            return f.DecimalSeparator.Length > 0 ? s.Replace(f.DecimalSeparator, ".") : s;
        }
    }
}
