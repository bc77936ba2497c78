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

        /// <summary>The value with all its digits (round trip), not grouped, so that Parse reads it back.</summary>
        public string FormatExact(double value) =>
            value.ToString("R", CultureInfo.InvariantCulture).Replace(".", DecimalSeparator);

        /// <summary>Typed or shown number made ready for invariant parsing: no spaces, '.' as the decimal separator.</summary>
        public static string CleanNumber(string text)
        {
            if (text == null) return null;
            string s = text.Replace(" ", "").Replace("\u00A0", "").Replace("\u202F", "");
            string d = FromVariables().DecimalSeparator;
            return d.Length > 0 ? s.Replace(d, ".") : s;
        }
    }
}
