// Stand-in for SimpleJSON (the small JSON library bundled with the game; old API with JSONClass/JSONArray/JSONData
// plus the project's AsVector and ToJSON(int)). Written from the game's calls; parsing hands on to System.Text.Json.
// JSONBinaryTag is declared by the game itself (src/SimpleJSON/JSONBinaryTag.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using UnityEngine;

namespace SimpleJSON
{
	public static class JSON
	{
		static readonly JsonDocumentOptions Options = new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip };

		// Empty, missing or unparsable text gives null.
		public static JSONNode Parse(string aJSON)
		{
			if (string.IsNullOrWhiteSpace(aJSON))
				return null;
			try {
				using (var doc = JsonDocument.Parse(aJSON, Options))
					return Build(doc.RootElement);
			} catch (Exception) {
				// Any parse failure gives null here. SimpleJSON's own parser instead throws an
				// exception for unbalanced brackets or quotes.
				return null;
			}
		}

		static JSONNode Build(JsonElement e)
		{
			switch (e.ValueKind) {
			case JsonValueKind.Object:
				var c = new JSONClass();
				foreach (var p in e.EnumerateObject())
					c[p.Name] = Build(p.Value);
				return c;
			case JsonValueKind.Array:
				var a = new JSONArray();
				foreach (var x in e.EnumerateArray())
					a.Add(Build(x));
				return a;
			case JsonValueKind.String: return new JSONData(e.GetString());
			case JsonValueKind.Number: return new JSONData(e.GetRawText(), JSONData.Number);
			case JsonValueKind.True: return new JSONData("true", JSONData.Bool);
			case JsonValueKind.False: return new JSONData("false", JSONData.Bool);
			default: return new JSONData(null);
			}
		}
	}

	public abstract class JSONNode
	{
		static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

		// A missing key or index gives a lazy node: it equals null until something is assigned through it.
		public virtual JSONNode this[string aKey] { get { return new JSONLazy(this, aKey, 0); } set { } }
		public virtual JSONNode this[int aIndex] { get { return new JSONLazy(this, null, aIndex); } set { } }
		public virtual string Value { get { return ""; } set { SetData(value, JSONData.Text); } }
		public virtual int Count => 0;
		public virtual void Add(JSONNode aItem) { }
		public virtual JSONArray AsArray => this as JSONArray;
		public virtual JSONClass AsObject => this as JSONClass;

		internal virtual JSONNode Real => this;
		internal virtual void SetData(string text, int kind) { }
		internal abstract void Write(StringBuilder sb, int indent);
		internal static JSONNode Store(JSONNode n) => n?.Real ?? new JSONData(null);

		public int AsInt {
			get {
				// A non-integer number such as "2.7" gives 2 here by truncating its double value.
				// SimpleJSON returns 0 whenever int.TryParse fails.
				if (int.TryParse(Value, NumberStyles.Integer, Inv, out int i))
					return i;
				double d = Num();
				return d > int.MinValue && d < int.MaxValue ? (int)d : 0;
			}
			set { SetData(value.ToString(Inv), JSONData.Number); }
		}

		public float AsFloat {
			get { return float.TryParse(Value, NumberStyles.Float, Inv, out float f) ? f : 0f; }
			set { SetData(value.ToString(Inv), float.IsFinite(value) ? JSONData.Number : JSONData.Text); }
		}

		public bool AsBool {
			// Text that is not true or false counts as true here only when it parses as a non-zero
			// number. SimpleJSON returns true for any non-empty text.
			get { return bool.TryParse(Value, out bool b) ? b : Num() != 0; }
			set { SetData(value ? "true" : "false", JSONData.Bool); }
		}

		// A Vector3 is stored as the array [x, y, z].
		public Vector3 AsVector {
			get { return new Vector3(this[0].AsFloat, this[1].AsFloat, this[2].AsFloat); }
			set {
				this[0].AsFloat = value.x;
				this[1].AsFloat = value.y;
				this[2].AsFloat = value.z;
			}
		}

		double Num() => double.TryParse(Value, NumberStyles.Float, Inv, out double d) ? d : 0;

		// Compact JSON.
		public override string ToString()
		{
			var sb = new StringBuilder();
			Write(sb, -1);
			return sb.ToString();
		}

		// Indented JSON, starting at indent level prefix.
		public string ToJSON(int prefix)
		{
			var sb = new StringBuilder();
			Write(sb, prefix < 0 ? 0 : prefix);
			return sb.ToString();
		}

		internal static void NewLine(StringBuilder sb, int indent)
		{
			if (indent >= 0)
				sb.Append('\n').Append(' ', indent * 2);
		}

		internal static void WriteString(StringBuilder sb, string s)
		{
			sb.Append('"');
			foreach (char ch in s) {
				switch (ch) {
				case '"': sb.Append("\\\""); break;
				case '\\': sb.Append("\\\\"); break;
				case '\n': sb.Append("\\n"); break;
				case '\r': sb.Append("\\r"); break;
				case '\t': sb.Append("\\t"); break;
				default:
					if (ch < ' ' || ch == '\u2028' || ch == '\u2029')
						sb.Append("\\u").Append(((int)ch).ToString("x4"));
					else
						sb.Append(ch);
					break;
				}
			}
			sb.Append('"');
		}

		public static implicit operator JSONNode(string s) => s is null ? null : new JSONData(s);
		public static implicit operator string(JSONNode d) => d?.Value;

		// null, a lazy (missing) node and a JSON null are all equal to null; strings and numbers compare with the value.
		public static bool operator ==(JSONNode a, object b) => Same(a, b);
		public static bool operator !=(JSONNode a, object b) => !Same(a, b);
		public override bool Equals(object obj) => Same(this, obj);

		public override int GetHashCode()
		{
			var r = Resolve(this);
			return r is JSONData d ? d.Value.GetHashCode() : r is null ? 0 : RuntimeHelpers.GetHashCode(r);
		}

		static JSONNode Resolve(JSONNode n)
		{
			var r = n?.Real;
			return r is JSONData d && d.Value is null ? null : r;
		}

		static bool Same(JSONNode a, object b)
		{
			var x = Resolve(a);
			if (b is JSONNode n) {
				var y = Resolve(n);
				return ReferenceEquals(x, y) || x is JSONData dx && y is JSONData dy && dx.Value == dy.Value;
			}
			if (b is null)
				return x is null;
			if (!(x is JSONData d))
				return false;
			switch (b) {
			case string s: return d.Value == s;
			case bool bb: return bool.TryParse(d.Value, out bool v) && v == bb;
			case float f: return float.TryParse(d.Value, NumberStyles.Float, Inv, out float fv) && fv == f;
			case int or long or double or decimal or short or byte or sbyte or ushort or uint or ulong:
				return double.TryParse(d.Value, NumberStyles.Float, Inv, out double dv) && dv == Convert.ToDouble(b, Inv);
			default: return false;
			}
		}
	}

	// An object; keys keep their insertion order.
	public class JSONClass : JSONNode, IEnumerable<KeyValuePair<string, JSONNode>>
	{
		readonly OrderedDictionary<string, JSONNode> items = new OrderedDictionary<string, JSONNode>();

		public override JSONNode this[string aKey] {
			get { return items.TryGetValue(aKey, out JSONNode n) ? n : base[aKey]; }
			set { items[aKey] = Store(value); }
		}
		public override JSONNode this[int aIndex] {
			get { return aIndex >= 0 && aIndex < items.Count ? items.GetAt(aIndex).Value : base[aIndex]; }
		}
		public override int Count => items.Count;

		public IEnumerator<KeyValuePair<string, JSONNode>> GetEnumerator() => items.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

		internal override void Write(StringBuilder sb, int indent)
		{
			int inner = indent < 0 ? -1 : indent + 1;
			sb.Append('{');
			bool first = true;
			foreach (var kv in items) {
				if (!first)
					sb.Append(',');
				first = false;
				NewLine(sb, inner);
				WriteString(sb, kv.Key);
				sb.Append(indent < 0 ? ":" : ": ");
				kv.Value.Write(sb, inner);
			}
			if (!first)
				NewLine(sb, indent);
			sb.Append('}');
		}
	}

	// An array; setting index -1 (or any index past the end) appends.
	public class JSONArray : JSONNode, IEnumerable<JSONNode>
	{
		readonly List<JSONNode> list = new List<JSONNode>();

		public override JSONNode this[int aIndex] {
			get { return aIndex >= 0 && aIndex < list.Count ? list[aIndex] : base[aIndex]; }
			set {
				if (aIndex >= 0 && aIndex < list.Count)
					list[aIndex] = Store(value);
				else
					list.Add(Store(value));
			}
		}
		public override int Count => list.Count;
		public override void Add(JSONNode aItem) => list.Add(Store(aItem));

		public IEnumerator<JSONNode> GetEnumerator() => list.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

		internal override void Write(StringBuilder sb, int indent)
		{
			int inner = indent < 0 ? -1 : indent + 1;
			sb.Append('[');
			for (int i = 0; i < list.Count; i++) {
				if (i > 0)
					sb.Append(',');
				NewLine(sb, inner);
				list[i].Write(sb, inner);
			}
			if (list.Count > 0)
				NewLine(sb, indent);
			sb.Append(']');
		}
	}

	// A single value kept as its text: a string, a number, true/false, or null.
	public class JSONData : JSONNode
	{
		internal const int Text = 0, Number = 1, Bool = 2;
		string data;
		int kind;

		public JSONData(string aData) : this(aData, Text) { }
		internal JSONData(string aData, int aKind)
		{
			data = aData;
			kind = aKind;
		}

		public override string Value { get { return data; } }
		internal override void SetData(string text, int k)
		{
			data = text;
			kind = k;
		}

		/// <summary>
		/// Numbers and booleans are written bare here. SimpleJSON's JSONData writes every value,
		/// numbers included, as a quoted string.
		/// </summary>
		internal override void Write(StringBuilder sb, int indent)
		{
			if (data is null)
				sb.Append("null");
			else if (kind == Text)
				WriteString(sb, data);
			else
				sb.Append(data);
		}
	}

	// Stands for a missing key or index; assigning through it creates the node (and any missing parents).
	sealed class JSONLazy : JSONNode
	{
		readonly JSONNode parent;
		readonly string key;
		readonly int index;
		JSONNode target;

		internal JSONLazy(JSONNode aParent, string aKey, int aIndex)
		{
			parent = aParent;
			key = aKey;
			index = aIndex;
		}

		JSONNode Make(JSONNode n)
		{
			if (target is null) {
				if (key is null)
					parent[index] = n;
				else
					parent[key] = n;
				target = n;
			}
			return target;
		}

		internal override JSONNode Real => target;
		public override JSONNode this[string aKey] {
			get { return target is null ? base[aKey] : target[aKey]; }
			set { Make(new JSONClass())[aKey] = value; }
		}
		public override JSONNode this[int aIndex] {
			get { return target is null ? base[aIndex] : target[aIndex]; }
			set { Make(new JSONArray())[aIndex] = value; }
		}
		public override string Value { get { return target?.Value; } }
		public override int Count => target?.Count ?? 0;
		public override void Add(JSONNode aItem) => Make(new JSONArray()).Add(aItem);
		public override JSONArray AsArray => target?.AsArray;
		public override JSONClass AsObject => target?.AsObject;
		internal override void SetData(string text, int kind) => Make(new JSONData(null)).SetData(text, kind);

		internal override void Write(StringBuilder sb, int indent)
		{
			if (target is null)
				sb.Append("null");
			else
				target.Write(sb, indent);
		}
	}
}
