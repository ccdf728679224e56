// Replacement for MiniJSON (not the original): the Json.Deserialize/Serialize pair the game calls, written from its
// callers. Parsing is handed to System.Text.Json and converted to Dictionary<string,object>, List<object>, string,
// long (integers), double (reals), bool or null; the serializer is written by hand.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Json;

namespace MiniJSON
{
	public static class Json
	{
		private static readonly JsonDocumentOptions ParseOptions = new JsonDocumentOptions { AllowTrailingCommas = true };

		/// <summary>
		/// Null, empty or malformed text gives null.
		/// </summary>
		public static object Deserialize(string json)
		{
			if (string.IsNullOrEmpty(json)) {
				return null;
			}
			try {
				using (var doc = JsonDocument.Parse(json, ParseOptions)) {
					return ToValue(doc.RootElement);
				}
			} catch (Exception e) when (e is JsonException || e is ArgumentException || e is InvalidOperationException) {
				// Malformed text, or unpaired surrogates that cannot be read as a string.
				return null;
			}
		}

		private static object ToValue(JsonElement e)
		{
			switch (e.ValueKind) {
			case JsonValueKind.Object:
				var dict = new Dictionary<string, object>();
				foreach (var p in e.EnumerateObject()) {
					dict[p.Name] = ToValue(p.Value);
				}
				return dict;
			case JsonValueKind.Array:
				var list = new List<object>();
				foreach (var item in e.EnumerateArray()) {
					list.Add(ToValue(item));
				}
				return list;
			case JsonValueKind.String:
				return e.GetString();
			case JsonValueKind.Number:
				long l;
				if (e.TryGetInt64(out l)) {
					return l;
				}
				// Reals, and integers beyond long; out-of-range values become infinities.
				return double.Parse(e.GetRawText(), NumberStyles.Float, CultureInfo.InvariantCulture);
			case JsonValueKind.True:
				return true;
			case JsonValueKind.False:
				return false;
			default:
				return null;
			}
		}

		public static string Serialize(object obj)
		{
			return Serialize(obj, false);
		}

		/// <summary>
		/// pretty puts each member and element on its own line, indented by tabs.
		/// </summary>
		public static string Serialize(object obj, bool pretty)
		{
			var sb = new StringBuilder();
			Write(sb, obj, pretty ? "\n" : null);
			return sb.ToString();
		}

		// nl is null for compact output, else a newline followed by the current indentation.
		private static void Write(StringBuilder sb, object value, string nl)
		{
			string inner = nl == null ? null : nl + "\t";
			bool first = true;
			if (value == null) {
				sb.Append("null");
			} else if (value is string) {
				WriteString(sb, (string)value);
			} else if (value is bool) {
				sb.Append((bool)value ? "true" : "false");
			} else if (value is char || value is Enum) {
				WriteString(sb, value.ToString());
			} else if (value is float) {
				sb.Append(((float)value).ToString("R", CultureInfo.InvariantCulture));
			} else if (value is double) {
				sb.Append(((double)value).ToString("R", CultureInfo.InvariantCulture));
			} else if (value is sbyte || value is byte || value is short || value is ushort
				|| value is int || value is uint || value is long || value is ulong) {
				sb.Append(((IFormattable)value).ToString(null, CultureInfo.InvariantCulture));
			} else if (value is IDictionary) {
				sb.Append('{');
				foreach (DictionaryEntry entry in (IDictionary)value) {
					sb.Append(first ? "" : ",").Append(inner);
					first = false;
					WriteString(sb, entry.Key.ToString());
					sb.Append(nl == null ? ":" : ": ");
					Write(sb, entry.Value, inner);
				}
				sb.Append(first ? null : nl).Append('}');
			} else if (value is IEnumerable) {
				sb.Append('[');
				foreach (object item in (IEnumerable)value) {
					sb.Append(first ? "" : ",").Append(inner);
					first = false;
					Write(sb, item, inner);
				}
				sb.Append(first ? null : nl).Append(']');
			} else {
				WriteString(sb, value.ToString());
			}
		}

		private static void WriteString(StringBuilder sb, string s)
		{
			sb.Append('"');
			foreach (char c in s) {
				switch (c) {
				case '"': sb.Append("\\\""); break;
				case '\\': sb.Append("\\\\"); break;
				case '\b': sb.Append("\\b"); break;
				case '\f': sb.Append("\\f"); break;
				case '\n': sb.Append("\\n"); break;
				case '\r': sb.Append("\\r"); break;
				case '\t': sb.Append("\\t"); break;
				default:
					if (c < ' ') {
						sb.Append("\\u").Append(((int)c).ToString("x4"));
					} else {
						sb.Append(c);
					}
					break;
				}
			}
			sb.Append('"');
		}
	}
}
