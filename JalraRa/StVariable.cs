/*
 * Holds one typed variable and converts its values between text, a single in-memory representation
 * and display text. The Type string picks the runtime type through ClrType, and every value
 * entering through Default, Min, Max, SetChoose or Parse goes through ToType, so comparisons and
 * key lookups see matching types. Validate checks a value against the range, the choice list or
 * the bit combinations, and the Default setter runs it against whatever bounds and lists exist at
 * that moment, so set Min, Max and choices before Default if they are to be enforced on it.
 * StVariableNodeTag builds a tree of category nodes, each holding child nodes and rows of
 * variables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Drawing;

//  変数VARIについての実装。データの型、属性情報を中核とする。

namespace JalraRa
{
  // 全変数共通の情報: 変数名、グループ状態、型、格納值。
  public class StVariable
  {
    public string Name;              // 変数名
    // グループ状態
    public enum GroupState { NotGroup, IsExpanded, IsWraping }
    public GroupState Group;
    public string Preview;           // |Preview 画像ファイル名
    /// <summary>
    /// Any name missing from the ClrType switch makes ClrType throw var_errType, so ToType, and
    /// with it the Default, Min and Max setters, fail for that variable.
    /// </summary>
    public string Type;              // bool, short, int, long, oId, real, p2d, p3d, str, col, colAc, colSt
    public string Subtype;
    public string Mode;
    public string ModeDefault;       // Mode 既定值
    public string Save;
    public int Flag;

    public List<StCondition> Conditions; // &lt;cond&gt; の条件

    public SortedSet<string> ActionVars;

    /// <summary>
    /// True for both IsExpanded and IsWraping.
    /// </summary>
    public bool IsGroup => Group != GroupState.NotGroup;

    /// <summary>
    /// For a plain variable named "size" this gives "var_size_title"; for a group of the same name
    /// it gives "grp_size_title".
    /// </summary>
    public string TitleKey => (IsGroup ? "grp_" : "var_") + Name + "_title";
    public string HelpKey => (IsGroup ? "grp_" : "var_") + Name + "_help";

    // 選択肢名（区分け）。Key は 1 個の型に強制。Count≧1 のときだけ有効。
    public SortedList<object, string> Choose { get; private set; }

    // 組み換え選択肢。Key は常に int。Count≧1のときだけ有効。
    public SortedList<int, string> Combi { get; private set; }

    // 値
    object m_default, m_min, m_max;
    /// <summary>
    /// A public field, so assigning it skips both ToType and Validate; callers must do those steps
    /// themselves.
    /// </summary>
    public object Value;

    // 指定した型名から、標準でそのclrで扱う型
    public static Type ClrType(string type) => type switch
    {
      "bool" => typeof(bool),
      "short" => typeof(short),
      "int" => typeof(int),
      "long" => typeof(int),   // long型も内部ではint型で扱う
      "real" => typeof(double),
      "str" => typeof(string),
      "p2d" or "p3d" => typeof(double[]),
      "oId" => typeof(long),
      "col" => typeof(System.Drawing.Color),  // 描画色 (alpha)
      "colAc" or "colSt" => typeof(StColor),  // 色定義
      _ => throw new StVariableException("var_errType", type ?? "")
    };

    // 型別の 0 ／ 空 ／ false ／ 白。
    public static object ZeroOf(string type) => type switch
    {
      "bool" => false,
      "short" => (short)0,
      "int" or "long" => 0,
      "real" => 0.0,
      "str" => "",
      "p2d" => new[] { 0.0, 0.0 },
      "p3d" => new[] { 0.0, 0.0, 0.0 },
      "oId" => (long)0,
      "col" => Color.White,
      "colAc" or "colSt" => new StColor { ColorIndex = 7 },   // 白
      _ => null
    };

    // 値を、この変数の型に適した型へ変換します。
    public object ToType(object v)
    {
      // Null passes through unchanged and means "unset"; Min, Max and Validate all skip null.
      if (v == null) return null;
      var ct = ClrType(Type);
      if (ct == typeof(double[]))
      {
        if (!(v is IEnumerable<double> src)) throw new StVariableException("var_errValue", Convert.ToString(v, CultureInfo.InvariantCulture));
        // ToArray builds a new array, so the stored point never shares the caller's array.
        var a = src.ToArray();
        // A 2D point given to a p3d variable is padded with z = 0, so {1, 2} becomes {1, 2, 0};
        // any other length mismatch throws below.
        if (Type == "p3d" && a.Length == 2) return new[] { a[0], a[1], 0.0 };
        if ((Type == "p2d" && a.Length != 2) || (Type == "p3d" && a.Length != 3)) throw new StVariableException("var_errPointCount", string.Join(", ", a));
        return a;
      }
      if (ct == typeof(StColor))
      {
        if (!(v is StColor s)) throw new StVariableException("var_errValue", Convert.ToString(v, CultureInfo.InvariantCulture));
        var c = new StColor(s);
        // The reset is applied to c, the new instance, not to the caller's s.
        if (Type == "colAc") c.TransparencyPercent = 0;  // colAc は透明度を持たない
        return c;
      }
      if (ct == typeof(System.Drawing.Color))
      {
        if (v is System.Drawing.Color) return v;
        // 色定義は SystemColor で描画色に変換する。
        if (v is StColor cc) return cc.SystemColor;
        throw new StVariableException("var_errValue", Convert.ToString(v, CultureInfo.InvariantCulture));
      }
      // Values already of the target type return as they are, without conversion.
      if (ct.IsInstanceOfType(v)) return v;
      // Converts across types, e.g. the string "5" to int 5. Since "long" maps to int, 300L
      // becomes int 300. An out-of-range value, e.g. 70000 for short, makes ChangeType throw, and
      // that becomes var_errValue.
      try { return Convert.ChangeType(v, ct, CultureInfo.InvariantCulture); }
      catch { throw new StVariableException("var_errValue", Convert.ToString(v, CultureInfo.InvariantCulture)); }
    }

    // 大小比較 (数値型／バイト・時間など順序値型)
    static int Compare(object a, object b) => ((IComparable)a).CompareTo(b); // ToTypeで統一済み

    // 値の同じ判定
    public static bool SameValue(object a, object b)
    {
      // Two nulls are equal; exactly one null is not.
      if (a == null || b == null) return a == b;
      // Point arrays are compared element by element, because two separate arrays with equal
      // contents would fail a plain Equals.
      if (a is double[] p && b is double[] q) return p.SequenceEqual(q);
      // Colours are compared by ARGB. Equals would tell a named colour (the default white) from the same value read back.
      if (a is Color x && b is Color y) return x.ToArgb() == y.ToArgb();
      // Boxed numbers only match when their types match (short 1 does not equal int 1), which is
      // why both values should have passed ToType.
      return a.Equals(b);
    }


    // 大小比較のできる型か。
    bool Comparable =>
       Type != "str" && Type != "p2d" && Type != "p3d" && Type != "bool"
    && Type != "col" && Type != "colAc" && Type != "colSt";

    // 値のコピー
    public static object Copy(object v) => v switch
    {
      StColor c => new StColor(c),
      double[] a => (double[])a.Clone(),
      _ => v
    };

    // 最初期値の設定/取得。
    public object Default
    {
      get => m_default;
      set
      {
        // Validate uses the bounds and lists set at this moment; setting them later does not
        // re-check the stored default.
        var v = ToType(value);
        Validate(v);
        m_default = v;
      }
    }

    // 下限値の設定/取得。
    public object Min
    {
      get => m_min;
      set
      {
        var v = ToType(value);
        // For str, points, bool and colours, any bound is stored without checks, and Validate
        // ignores it.
        if (v != null && Comparable)
        {
          // Min equal to Max is refused (>= 0), so with Max 10, setting Min 10 throws; Min equal
          // to the default is allowed.
          if (m_max != null && Compare(v, m_max) >= 0) throw new StVariableException("var_errMinOverMax");
          if (m_default != null && Compare(v, m_default) > 0) throw new StVariableException("var_errMinOverValue");
        }
        m_min = v;
      }
    }

    // 上限値の設定/取得。
    public object Max
    {
      get => m_max;
      set
      {
        var v = ToType(value);
        if (v != null && Comparable)
        {
          // Mirrors the Min setter: Max must be strictly above Min and not below the current
          // default.
          if (m_min != null && Compare(v, m_min) <= 0) throw new StVariableException("var_errMaxUnderMin");
          if (m_default != null && Compare(v, m_default) < 0) throw new StVariableException("var_errMaxUnderValue");
        }
        m_max = v;
      }
    }

    // 選択肢の列挙を入れ直す。空や null なら解除。
    public void SetChoose(IEnumerable<KeyValuePair<object, string>> items)
    {
      // Cleared first, so a null or empty input removes any previous list.
      Choose = null;
      if (items == null) return;
      var list = new SortedList<object, string>();
      // Keys go through ToType so they match validated values; keys that become equal after
      // conversion collapse to one entry, and the last label wins.
      foreach (var kv in items) list[ToType(kv.Key)] = kv.Value;
      if (list.Count > 0) Choose = list;
    }

    // 組み換え選択肢の列挙を入れ直す。空や null なら解除。
    public void SetCombi(IEnumerable<KeyValuePair<int, string>> items)
    {
      Combi = null;
      if (items == null) return;
      var list = new SortedList<int, string>();
      // A repeated key overwrites the earlier label.
      foreach (var kv in items) list[kv.Key] = kv.Value;
      if (list.Count > 0) Combi = list;
    }

    // 値が、型／最小値／最大値／選択肢／組合せに違反していないか調べます。
    public void Validate(object v)
    {
      // Null, the unset value, always passes.
      if (v == null) return;
      if (Comparable)
      {
        if (m_min != null && Compare(v, m_min) < 0) throw new StVariableException("var_errBelowMin", ToDisplay(m_min));
        if (m_max != null && Compare(v, m_max) > 0) throw new StVariableException("var_errAboveMax", ToDisplay(m_max));
      }
      // When a choice list exists, Combi is not consulted at all.
      if (Choose != null) { if (!Choose.ContainsKey(v)) throw new StVariableException("var_errNotInChoose", ToStorage(v)); }
      else if (Combi != null)
      {
        // With Combi keys 1, 2 and 4, the value 5 covers 1 + 4 = 5 and passes; 9 covers only 1,
        // because bit 8 has no key, so it throws.
        var bits = Convert.ToInt32(v, CultureInfo.InvariantCulture);
        int covered = 0;
        foreach (var kv in Combi)                  // kv.Key はビットマスク値
          if ((bits & kv.Key) == kv.Key) covered += kv.Key; // マスク値は 2 の冪乗
        if (covered != bits) throw new StVariableException("var_errBitNotInCombi", ToStorage(v));
      }
    }

    // 表示するための書き方。
    public string ToDisplay(object v)
    {
      if (v == null) return "";
      // 数値は変数に設定された数値書式で表示する。
      if (Type == "real" || Type == "short" || Type == "int")
        return StNumberFormat.FromVariables().FormatExact(Convert.ToDouble(v, CultureInfo.InvariantCulture));

      // Every other type, long included, is shown in its storage form, so a long appears as hex.
      return ToStorage(v);
    }

    // 保存用の書き方。
    public string ToStorage(object v)
    {
      if (v == null) return "";
      switch (Type)
      {
        case "long":
          {
            // 最小幅 (2/4/6/8 桁) の 16 進で書く。
            var u = (uint)Convert.ToInt32(v, CultureInfo.InvariantCulture);
            // 255 is written as 0xFF and 256 as 0x0100; -1, reinterpreted as uint, is written as
            // 0xFFFFFFFF.
            if (u <= 0xFF) return "0x" + u.ToString("X2");
            if (u <= 0xFFFF) return "0x" + u.ToString("X4");
            if (u <= 0xFFFFFF) return "0x" + u.ToString("X6");
            return "0x" + u.ToString("X8");
          }

        // The "R" format keeps enough digits for Parse to read back the same double.
        case "real": return ((double)v).ToString("R", CultureInfo.InvariantCulture);
        case "bool": return (bool)v ? "true" : "false";
        case "p2d":
        case "p3d": return string.Join(", ", ((double[])v).Select(d => d.ToString("R", CultureInfo.InvariantCulture)));
        case "col":
          var color = (System.Drawing.Color)v;
          // Same A, R, G, B order as the four-part form TryWinColor reads.
          return $"{color.A}, {color.R}, {color.G}, {color.B}";
        case "colAc":
        case "colSt": return ((StColor)v).ToString();
        default: return Convert.ToString(v, CultureInfo.InvariantCulture);
      }
    }

    // Win の色。0xAARRGGBB(16 進、6 桁以下なら 0xRRGGBB、そのとき A=0xff を想定) か "A, R, G, B" / "R,G,B"。
    public static bool TryWinColor(string s, out System.Drawing.Color c)
    {
      c = System.Drawing.Color.Empty;
      // All spaces are removed, so "0x FF" and "255, 0, 0" both parse.
      String st = (s ?? "").Trim().Replace(" ", "");
      if (st.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
      {
        String hex = st.Substring(2);
        if (!uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var w)) return false;
        // "0xFF0000" becomes 0xFFFF0000, opaque red; an eight-digit "0x00FF0000" keeps its zero
        // alpha.
        if (hex.Length <= 6) w |= 0xFF000000;  // 6 桁以下は不透明とする
        c = System.Drawing.Color.FromArgb((int)w);
        return true;
      }
      var a = st.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
      // Three parts are read as R, G, B (opaque) and four as A, R, G, B; any part outside 0–255
      // makes the byte parse fail and the method returns false.
      if (a.Length != 3 && a.Length != 4) return false;
      var n = new byte[4];
      for (int i = 0; i < a.Length; i++)
        if (!byte.TryParse(a[i], NumberStyles.Integer, CultureInfo.InvariantCulture, out n[i])) return false;
      c = a.Length == 4
          ? System.Drawing.Color.FromArgb(n[0], n[1], n[2], n[3])
          : System.Drawing.Color.FromArgb(n[0], n[1], n[2]);
      return true;
    }

    // &lt;val&gt; や直接入力文字列を値に変換 (不正ならVariableException)
    public object Parse(String s)
    {
      // Blank input yields null, the unset value, not an error.
      if (String.IsNullOrWhiteSpace(s)) return null;
      s = s.Trim();
      // Only these decimal types are cleaned; long is not, so its 0x prefix reaches the hex branch
      // intact.
      if (Type == "short" || Type == "int" || Type == "real")
        s = StNumberFormat.CleanNumber(s);
      try
      {
        switch (Type)
        {
          case "bool":
            // Beyond bool.TryParse's "true" and "false" in any case, "1" and "0" are accepted;
            // anything else breaks out to var_errParse.
            if (bool.TryParse(s, out var b)) return b;
            if (s == "1") return true;
            if (s == "0") return false;
            break;
          case "short":
            return short.Parse(s, NumberStyles.Integer, CultureInfo.InvariantCulture);
          case "int":
            return int.Parse(s, NumberStyles.Integer, CultureInfo.InvariantCulture);
          // Hex is read as uint and cast, so "0xFFFFFFFF" becomes -1, which ToStorage writes back
          // as 0xFFFFFFFF.
          case "long":
            // 必ず整数値で保存する。
            if (s.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
              return (int)uint.Parse(s.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            return int.Parse(s, NumberStyles.Integer, CultureInfo.InvariantCulture);
          case "real":
            // Any comma left after cleaning is read as a decimal point, so "1,5" gives 1.5.
            return double.Parse(s.Replace(',', '.'), System.Globalization.NumberStyles.Float, CultureInfo.InvariantCulture);
          case "str": return s;
          case "p2d":
          case "p3d":
            {
              // Parts may be split by commas or semicolons: "1;2" gives {1, 2}, and for p3d, "1,2"
              // is padded to {1, 2, 0}.
              var a = s.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries)
                       .Select(x => double.Parse(x.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture)).ToArray();
              if (Type == "p2d" && a.Length == 2) return a;
              if (Type == "p3d" && a.Length == 3) return a;
              if (Type == "p3d" && a.Length == 2) return new[] { a[0], a[1], 0.0 };
              throw new StVariableException("var_errPointCount", s);
            }
          // The text is ignored for oId.
          case "oId": return (long)0;                     // oId は常に 0
          case "col":
            if (TryWinColor(s, out var wc)) return wc;      // Win
            break;
          case "colAc":
          case "colSt":
            // The parsed colour goes through ToType, so colAc again loses its transparency.
            if (StColor.TryParse(s, out var sc))
              return ToType(sc);
            break;
        }
      }
      catch (StVariableException) { throw; }
      catch (Exception) { }
      // Reached after an unmatched bool or colour, or after a format or overflow error swallowed
      // above; StVariableException from the inner code, such as var_errPointCount, is rethrown
      // first and never reaches this line.
      throw new StVariableException("var_errParse", s);
    } // end of Parse()
  }  // end of public class StVariable


  // 変数一覧のカテゴリ階層の情報
  public class StVariableNodeTag
  {
    public String Name;        // "cat_" の後の名称部分
    public uint ModuleId;     // その変数一覧が属する、モジュール情報

    // カテゴリの種類
    public enum NodeType { Cats = 1, Vars = 2 }
    public NodeType Type;

    public List<StVariableNodeTag> Nodes = new List<StVariableNodeTag>(); // 下位の &lt;cat_*&gt; のリスト
    public List<StVariable> Rows = new List<StVariable>();       // 直接属する変数のリスト
    /// <summary>
    /// -1 means no row was selected.
    /// </summary>
    public int RowSelected = -1;  // 前回の変数編集時に選択されていた行
    /// <summary>
    /// A category named "draw" gives the key "cat_draw".
    /// </summary>
    public String TitleKey => "cat_" + Name;
  } // end of tag
}
