/*
 * Builds a shared, static set of variables from JSON definitions and moves their values to and
 * from pluggable stores. Load parses a document, ReadNode and ReadRow turn it into the Categories
 * tree and register each variable by name in All, and ReadConditions keeps each condition's raw
 * JSON. LinkConditions then resolves that JSON against every variable loaded so far. UpdateValues
 * fills values from the stores and ApplyModes sets the modes, while StoreByType and StoreValue
 * write values back. RunAction spreads one variable's change to the variables whose conditions
 * depend on it, and Clear empties the shared state.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace JalraRa
{
	/// <summary>store attached to var, values could not changes</summary>
	public interface IStVariableStore
	{
		/// <summary>
		/// Returning false means the store has no entry, and ReadValue then falls back to the
		/// default without deleting anything.
		/// </summary>
		bool TryRead(string name, out string value);
		void Write(string name, string value);
		void Delete(string name);
	}
	/// <summary>static data and funcs for group elements</summary>
	public static class StVariables
	{
		/// <summary>tree of vars groups in visual order</summary>
		public static List<StVariableNodeTag> Categories { get; } = new();
		/// <summary>all vars by name</summary>
		public static SortedDictionary<string, StVariable> All { get; } =
			new SortedDictionary<string, StVariable>(StringComparer.OrdinalIgnoreCase);
		/// <summary>remove all defined states</summary>
		public static void Clear()
		{
			// Only the tree and the name map are emptied, so names used by earlier loads can be
			// defined again after this.
			Categories.Clear();
			All.Clear();
		}
		/// <summary>
		/// Each flag is a single power of two, so ReadRow can OR the flags into Flag; for example,
		/// ["notEmpty","strNotCaseSens"] gives 16 | 32 = 48.
		/// </summary>
		public static readonly IReadOnlyDictionary<string, int> FlagBits =
			new Dictionary<string, int>()
			{
				{ "clrOnlyIndex", 1 },
				{ "clrOnlyRgb", 2 },
				{ "clrUseLayerBlock", 4 },
				{ "transpUseLayerBlock", 8 },
				{ "notEmpty", 16 },
				{ "strNotCaseSens", 32 },
				{ "strNotWhiteSpace", 64 },
				{ "strOnlyAsKey", 128 },
			};
		/// <summary>
		/// ReadRow uses "not" when "save" is missing. UpdateValues gives "vport" and "not"
		/// variables a default copy, and StoreByType writes nothing for them.
		/// </summary>
		public static readonly string[] Saves = new[] { "dwg", "reg", "ws", "vport", "not" };
		public static readonly string[] Modes = new[] { "readonly", "hidden" };
		public static readonly string[] Subtypes =
			new[]
			{
				"angle", "dist", "transp", "ltype",
				"layer", "layerPref", "mater", "font", "unit",
				"fname", "fpath", "folder",
				"lng",
				"vec",
			};
		public static readonly string[] Previews =
			new[]
			{
				"angle", "angles",
				"lunits", "aunits", "boxsize",
				"bitmap",
				"number", "font", "conic",
			};
		/// <summary>
		/// Any of these can be defined, but LinkConditions lets a condition depend only on the
		/// first six.
		/// </summary>
		public static readonly string[] Types = new[]
		{
			"bool", "short", "int", "long", "real", "str", "p2d", "p3d", "oId",
			"col", "colAc", "colSt",
		};
		/// <summary>check var has flags</summary>
		public static bool HasFlag(StVariable v, string flag) =>
			FlagBits.TryGetValue(flag, out var c) && (v.Flag & c) == c;
		/// <summary>fill Value from store, read failed: null value, delete from store; no finded: default copy</summary>
		public static bool ReadValue(StVariable v, IStVariableStore store)
		{
			// The stored text goes through Parse, ToType and Validate. A StVariableException or a
			// null result removes the entry from the store, so the rejected text is not read
			// again. Other exception types are not caught here.
			if (store != null && store.TryRead(v.Name, out var readstr))
			{
				try
				{
					var value = v.ToType(v.Parse(readstr));
					v.Validate(value);
					if (value != null)
					{
						v.Value = value;
						return true;
					}
				}
				catch (StVariableException) { }
				store.Delete(v.Name);
			}
			// This is reached when the store is null, has no entry, or had its entry rejected, and
			// false is returned in each of these cases.
			v.Value = StVariable.Copy(v.Default);
			return false;
		}
		/// <summary>updates vars from stored values: "ws" and "reg" vars are read only while they have no value,
		/// "dwg" vars are always read, other vars get a copy of default</summary>
		public static void UpdateValues(
			IStVariableStore ws, IStVariableStore reg, IStVariableStore dwg)
		{
			// "ws" and "reg" variables are read only while their Value is null, so a second call
			// keeps the values they already have. "dwg" variables are read again on every call.
			foreach (var v in All.Values)
				switch (v.Save)
				{
				case "ws":
					if (v.Value == null)
					{
						ReadValue(v, ws);
						break;
					}
					break;
				case "reg":
					if (v.Value == null)
					{
						ReadValue(v, reg);
						break;
					}
					break;
				case "dwg":
					ReadValue(v, dwg);
					break;
				default:
					v.Value = StVariable.Copy(v.Default);
					break;
				}
			// Modes are set last because conditions test the values that were just loaded.
			ApplyModes();
		}
		/// <summary>store single variable in store by type, nothing if null store</summary>
		/// <param name="v">vars</param>
		/// <param name="ws">store "ws"</param>
		/// <param name="reg">store "reg"</param>
		/// <param name="dwg">store "dwg"</param>
		public static void StoreByType(StVariable v,
			IStVariableStore ws, IStVariableStore reg, IStVariableStore dwg)
		{
			// Variables saved as "vport" or "not", and unknown save values, are left out.
			switch (v.Save)
			{
			case "ws": StoreValue(v, ws); break;
			case "reg": StoreValue(v, reg); break;
			case "dwg": StoreValue(v, dwg); break;
			}
		}
		/// <summary>store single variable in store, deletes it when value is null or default, nothing if null store</summary>
		public static void StoreValue(StVariable v, IStVariableStore store)
		{
			if (store == null) return;
			// The store keeps only values that differ from the default. A missing entry makes
			// ReadValue give the default back, so the result is the same.
			if (v.Value == null || StVariable.SameValue(v.Value, v.Default))
				store.Delete(v.Name);
			else
				store.Write(v.Name, v.ToStorage(v.Value));
		}
		public static void LoadFile(string file)
		{
			// Only the file name, without its folder, is passed as the source for error messages.
			Load(File.ReadAllText(file), Path.GetFileName(file));
		}
		/// <summary>
		/// json: {"categories": [
		///    {"name": "catName", "module": moduleId?, "nodes": [ category,... ]},
		///    {"name": "catName", "module": moduleId?, "rows": [ row,... ]},
		///  ...]},
		///  row := var | {"group": name, "state": "wraping" | "expanded"?},
		///  var := { 
		///     "name":string,
		///     "type":string,
		///     "subtype":string?,
		///     "mode":string?,
		///     "save":string?,
		///     "flags":[string,...]?,
		///     "default":value?,
		///     "min":value?,
		///     "max":value?,
		///     "choose": { key: value,...}?, 
		///     "combi": { key: value,...}?, 
		///     "preview":"angle" | "angles" | "lunits" | "aunits" | "boxsize" | "bitmap" | "number" | "font" | "conic"?,
		///     "condition":[{
		///        "influenceVar":string,
		///        "conditionType":string,
		///        "thisAttr":string,
		///        "influenceValues":[...],
		///        "thisValue":value},...]?}
		/// </summary>
		public static void Load(string json, string source)
		{
			JsonDocument doc;
			// Comments in the JSON are skipped, and parse errors are wrapped together with the
			// source.
			try { doc = JsonDocument.Parse(json, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip }); }
			catch (JsonException jex) { throw Err(source, "vars_defJson", jex.Message); }
			using (doc)
			{
				if (!doc.RootElement.TryGetProperty("categories", out var cats) || cats.ValueKind != JsonValueKind.Array)
					throw Err(source, "vars_defNoCategories");
				foreach (var c in cats.EnumerateArray())
				{
					// The module id is read only on top-level categories and is passed down, so
					// every nested node gets the same id.
					uint module = c.TryGetProperty("module", out var m) ? m.GetUInt32() : 0;
					// If a later category fails, the categories added before it stay in
					// Categories. Variables already read from the failing category stay in All
					// even though their category is not added.
					Categories.Add(ReadNode(c, module, source));
				}
			}
			// Linking runs over all of All, not only over this source. A condition that names a
			// variable from a file loaded later becomes active when that later Load runs.
			LinkConditions(source);
		}
		/// <summary>
		/// The outer exception carries the source, and its Detail carries the specific key and
		/// arguments. ErrIn adds the original exception one level deeper.
		/// </summary>
		private static StVariableException Err(string source, string key, params string[] args) =>
			new StVariableException("vars_errDefinition", source ?? "") { Detail = new StVariableException(key, args) };
		private static StVariableException ErrIn(string source, StVariableException inner, string key, params string[] args) =>
			new StVariableException("vars_errDefinition", source ?? "") { Detail = new StVariableException(key, args) { Detail = inner } };
		/// <summary>
		/// Missing keys and keys whose value is not a string both give null, so a numeric "name"
		/// counts as missing.
		/// </summary>
		private static string? Str(JsonElement e, string key) =>
			e.TryGetProperty(key, out var p) && p.ValueKind == JsonValueKind.String ? p.GetString() : null;
		static StVariableNodeTag ReadNode(JsonElement e, uint module, string source)
		{
			string name = Str(e, "name") ?? throw Err(source, "vars_defNodeNoName");
			var tag = new StVariableNodeTag { Name = name, ModuleId = module };
			bool hasNodes = e.TryGetProperty("nodes", out var nodes), hasRows = e.TryGetProperty("rows", out var rows);
			// A node needs exactly one of "nodes" or "rows". Having both, or neither, is an error.
			if (hasNodes == hasRows)
				throw Err(source, "vars_defNodeNodesRows", name);
			if (hasNodes)
			{
				tag.Type = StVariableNodeTag.NodeType.Cats;
				foreach (var n in nodes.EnumerateArray())
					tag.Nodes.Add(ReadNode(n, module, source));
			}
			else
			{
				tag.Type = StVariableNodeTag.NodeType.Vars;
				foreach (var row in rows.EnumerateArray())
					tag.Rows.Add(ReadRow(row, source));
			}
			return tag;
		}
		/// <summary>
		/// A misspelled key in a row raises an error instead of being ignored silently.
		/// </summary>
		private static readonly string[] RowKeys =
			new[] { "name", "type", "subtype", "mode", "save", "flags", "default", "min", "max",
					"choose", "combi", "preview", "group", "state", "condition", "noPreview" };
		static StVariable ReadRow(JsonElement e, string source)
		{
			foreach (var p in e.EnumerateObject())
				if (!RowKeys.Contains(p.Name))
					throw Err(source, "vars_defUnknownKey", p.Name);
			// A group row becomes an StVariable that holds only its name and state. It has no type
			// and is never added to All.
			string? group = Str(e, "group");
			if (group != null)
			{
				string gs = Str(e, "state") ?? "expanded";
				return new StVariable { Name = group, Group = gs switch
				{
					"wraping" => StVariable.GroupState.IsWraping,
					"expanded" => StVariable.GroupState.IsExpanded,
					_ => throw Err(source, "vars_defGroupState", group, gs),
				}};
			}
			string name = Str(e, "name") ?? throw Err(source, "vars_defRowNoName");
			// All compares names ignoring case and keeps its entries across Load calls. A name is
			// therefore unique across every file loaded since the last Clear, so "Size" and "size"
			// clash.
			if (All.ContainsKey(name))
				throw Err(source, "vars_defTwice", name);
			// A missing type gives null, which is not in Types and so is rejected.
			string type = Str(e, "type");
			if (!Types.Contains(type))
				throw Err(source, "vars_defType", name, type);
			StVariable v = new() {
				Name = name,
				Type = type,
				Subtype = Str(e, "subtype"),
				Mode = Str(e, "mode"),
				Save = Str(e, "save") ?? "not",
				Preview = Str(e, "preview"),
			};
			if (v.Subtype != null && !Subtypes.Contains(v.Subtype))
				throw Err(source, "vars_defSubtype", name, v.Subtype);
			if (v.Mode != null && !Modes.Contains(v.Mode))
				throw Err(source, "vars_defMode", name, v.Mode);
			if (!Saves.Contains(v.Save))
				throw Err(source, "vars_defSave", name, v.Save);
			if (v.Preview != null && !Previews.Contains(v.Preview))
				throw Err(source, "vars_defPreview", name, v.Preview);
			if (e.TryGetProperty("flags", out var fs))
				foreach (var f in fs.EnumerateArray())
				{
					// A JSON null gives a null string, which is looked up as "" and so raises the
					// flag error.
					string fv = f.GetString();
					if (!FlagBits.TryGetValue(fv ?? "", out int bit))
						throw Err(source, "vars_defFlag", name, fv);
					v.Flag |= bit;
				}
			// Choose and combi are set before default, max and min are converted through Parse and
			// ToType. Conversion failures of the listed framework types are wrapped, together with
			// the variable name, the same way as StVariableException.
			try
			{
				if (e.TryGetProperty("choose", out var choose))
				{
					v.SetChoose(choose.EnumerateObject().Select(p =>
						new KeyValuePair<object, string>(v.Parse(p.Name), p.Value.GetString())).ToList());

				}
				if (e.TryGetProperty("combi", out var combi))
				{
					v.SetCombi(combi.EnumerateObject().Select(p =>
						new KeyValuePair<int, string>(int.Parse(p.Name, CultureInfo.InvariantCulture), p.Value.GetString())).ToList());

				}
				// A missing default takes the zero value of the type from ZeroOf.
				object def = e.TryGetProperty("default", out var d) ? Value(v, d) : StVariable.ZeroOf(type);
				v.Default = def;
				if (e.TryGetProperty("max", out var mx))
					v.Max = Value(v, mx);
				if (e.TryGetProperty("min", out var mn))
					v.Min = Value(v, mn);
				v.Default = def;
			}
			catch (StVariableException ex) { throw ErrIn(source, ex, "vars_defValue", name); }
			catch (Exception ex) when (ex is FormatException or OverflowException or InvalidOperationException)
			{ throw Err(source, "vars_defValue", name, ex.Message); }
			// The mode from the definition is kept so that conditions can bring it back when a
			// mode condition's thisValue is false.
			v.ModeDefault = v.Mode;
			if (e.TryGetProperty("condition", out var conds))
				v.Conditions = ReadConditions(name, conds, source);
			// The variable is registered only after its whole row has been read, so a row that
			// fails is never in All.
			All[name] = v;
			return v;
		}
		private static List<StCondition> ReadConditions(string name, JsonElement e, string source)
		{
			if (e.ValueKind != JsonValueKind.Array || e.GetArrayLength() == 0)
				throw Err(source, "vars_defConditionArray", name);
			var list = new List<StCondition>();
			foreach (var c in e.EnumerateArray())
			{
				foreach (var p in c.EnumerateObject())
					if (!StCondition.Keys.Contains(p.Name))
						throw Err(source, "vars_defConditionKey", name, p.Name);
				string inf = Str(c, "influenceVar") ?? throw Err(source, "vars_defConditionNoVar", name);
				// Enum.TryParse also accepts numeric text such as "3", which gives notEqual
				// because equal is 1. IsDefined rejects numbers outside the enum, such as "42".
				if (!Enum.TryParse<StConditionType>(Str(c, "conditionType")??"", ignoreCase:false, out var tp) ||
					!Enum.IsDefined(typeof(StConditionType), tp))
					throw Err(source, "vars_defConditionType", name, inf);
				if (!c.TryGetProperty("influenceValues", out var vals) ||
					vals.ValueKind != JsonValueKind.Array || vals.GetArrayLength() == 0)
					throw Err(source, "vars_defConditionValues", name, inf);
				// The attribute is lowercased, so "Value" and "value" are the same.
				string ta = (Str(c, "thisAttr") ?? "").ToLowerInvariant();
				if (!StCondition.Attrs.Contains(ta))
					throw Err(source, "vars_defConditionAttr", name, inf);
				if (!c.TryGetProperty("thisValue", out var tv) || tv.ValueKind == JsonValueKind.Null)
					throw Err(source, "vars_defConditionThisValue", name, inf);
				// Any attribute other than "value" switches a mode and needs a JSON true or false.
				if (ta != "value" && tv.ValueKind is not (JsonValueKind.True or JsonValueKind.False))
					throw Err(source, "vars_defConditionBool", name, inf, ta);
				// The elements are cloned because Load disposes the JsonDocument, and plain
				// elements would not stay usable after that. Converting them waits for
				// LinkConditions, when the influencing variable's type is known.
				list.Add(new StCondition {
					InfluenceVar = inf,
					Type = tp,
					ThisAttr = ta,
					RawValues = vals.Clone(),
					RawThisValue = tv.Clone(),
				});
			}
			return list;
		}
		/// <summary> set InfluenceValues, ThisValue for all conditions, build ActionVars reverse links,
		/// checks values and var types; conditions with undefined var names stay inactive</summary>
		private static void LinkConditions(string source)
		{
			// The reverse links are rebuilt from nothing on each call, so running Load again does
			// not leave stale entries.
			foreach (var v in All.Values)
				v.ActionVars = null;
			foreach (var v in All.Values)
			{
				if (v.Conditions == null) continue;
				foreach (var c in v.Conditions)
				{
					// Active is worked out again on every link pass. A condition whose influencing
					// variable is undefined stays inactive, and nothing is added to its
					// ActionVars.
					c.Active = All.TryGetValue(c.InfluenceVar, out var inf);
					if (!c.Active) continue;
					// hasOneOfBit (8) and hasNotBits (9) need the influencing variable to have
					// combi. The influence values are converted with the influencing variable's
					// type, and thisValue with this variable's type. The reverse link is added
					// only when all of this succeeds.
					try
					{
						if ((int)c.Type >= (int)StConditionType.hasOneOfBit && inf.Combi == null)
							throw new StVariableException("var_errValue", "combi");
						if (inf.Type is not ("bool" or "short" or "int" or "long" or "real" or "str"))
							throw new StVariableException("var_errType", inf.Type);
						c.InfluenceValues = c.RawValues.EnumerateArray()
							.Select(x => Value(inf, x)).ToList();
						c.ThisValue = c.ThisAttr == "value" ? Value(v, c.RawThisValue) : c.RawThisValue.GetBoolean();
						if (c.ThisAttr == "value")
							v.Validate(c.ThisValue);
					}
					catch (StVariableException ex) { throw ErrIn(source, ex, "vars_defCondition", v.Name, c.InfluenceVar); }
					catch (Exception ex) when (ex is FormatException or OverflowException or InvalidOperationException)
					{ throw Err(source, "vars_defCondition", v.Name, c.InfluenceVar, ex.Message); }
					(inf.ActionVars ??= new (StringComparer.OrdinalIgnoreCase)).Add(v.Name);
				}
			}
		}
		/// <summary>applies conditions of vars affected by v after its change,
		/// returns true if any mode or value changed</summary>
		public static bool RunAction(StVariable v, Action<StVariable, object?>? onValueChanged)
		{
			// v is put in done from the start, so a chain of conditions that leads back to v does
			// not change it again.
			var done = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { v.Name };
			return RunAction(v, onValueChanged, done);
		}
		/// <summary>checks ActionVars of v to apply conditions after change, done prevent double cross-recursion
		/// returns true if any mode or value changed in entire chain of affected vars</summary>
		private static bool RunAction(StVariable v, Action<StVariable, object?>? onValueChanged, HashSet<string> done)
		{
			// A variable with no value, or with no dependants, triggers nothing.
			if (v.Value == null || v.ActionVars == null)
				return false;
			bool changed = false;
			foreach (var actvar in v.ActionVars)
			{
				if (!All.TryGetValue(actvar, out var av) || av.Conditions == null) continue;
				foreach (var c in av.Conditions)
				{
					// Only conditions that depend on v are tested, because av may have conditions
					// on other variables as well.
					if (c.Active && string.Equals(c.InfluenceVar, v.Name, StringComparison.OrdinalIgnoreCase)
						&& c.IsMet(v.Value!))
					{
						if (c.ThisAttr == "value")
						{
							// done lets each variable change value at most once per top-level
							// call, so a later condition in the chain that aims at it is skipped.
							// The recursion is depth-first: when A sets B and B sets C, C is
							// handled before A's next dependant.
							if (!StVariable.SameValue(av.Value, c.ThisValue) && done.Add(av.Name))
							{
								object? prev = av.Value;
								av.Value = StVariable.Copy(c.ThisValue);
								changed = true;
								// The callback runs after the new value is assigned and is given
								// the previous value.
								onValueChanged?.Invoke(av, prev);
								RunAction(av, onValueChanged, done);
							}
						}
						else
						{
							// When thisValue is true, the mode named by the attribute is set; when
							// false, the defined mode comes back. Mode changes do not recurse and
							// are not recorded in done.
							string m = (bool)c.ThisValue! ? c.ThisAttr : av.ModeDefault!;
							if (av.Mode != m)
							{
								av.Mode = m;
								changed = true;
							}
						}
					}
				}
			}
			return changed;
		}
		/// <summary>set all modes by values from conditions, later condition has greater priority</summary>
		public static void ApplyModes()
		{
			// Only variables that have conditions are reset, so each mode reflects just the
			// conditions that are met now. Conditions that set values are not applied here.
			foreach (var v in All.Values)
				if (v.Conditions != null)
					v.Mode = v.ModeDefault;
			// Met conditions are applied in list order, so the last one met decides the mode.
			foreach (var v in All.Values)
			{
				if (v.Conditions == null) continue;
				foreach (var c in v.Conditions)
					if (c.Active && c.ThisAttr != "value" &&
						All.TryGetValue(c.InfluenceVar, out var inf) && c.IsMet(inf.Value!))
						v.Mode = (bool)c.ThisValue! ? c.ThisAttr : v.ModeDefault;
			}
		}
		private static object Value(StVariable v, JsonElement e)
		{
			switch (e.ValueKind)
			{
			// Strings go through the variable's own Parse, and booleans go through ToType.
			case JsonValueKind.String: return v.Parse(e.GetString()!)!;
			case JsonValueKind.True: return v.ToType(true)!;
			case JsonValueKind.False: return v.ToType(false)!;
			// Whole numbers written as integers go through Int64 for integer types, so large longs
			// stay exact; 3.0 or 3e2 and real values take a double. 3.5 for an int var is passed on
			// as a double.
			case JsonValueKind.Number: return v.ToType(e.GetDouble() % 1 == 0 && v.Type != "real"
				&& e.TryGetInt64(out long l) ? (object)l : e.GetDouble())!;
			// Arrays become double arrays. A non-numeric element throws InvalidOperationException,
			// which the callers catch and wrap.
			case JsonValueKind.Array: return v.ToType(e.EnumerateArray()
				.Select(x => x.GetDouble()).ToArray())!;
			// Null, objects and any other kinds of value are rejected, and the message carries
			// their raw text.
			default: throw new StVariableException("var_errValue", e.ToString());
			}
		}
	}
}
