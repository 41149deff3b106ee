// Stand-in for the JSON reader/writer the Toast Log & Crash SDK uses (JSON.Parse and JSONNode, in
// namespace Toast.LogNCrash.Implementation beside the game's JSONBinaryTag): a small working parser
// and writer. A node reads as its text value; object members are read and set by key.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Toast.LogNCrash.Implementation
{
	public class JSONNode
	{
		// Exactly one of these describes the node: an object (ordered members), an array, or a value
		// (none of them: JSON null).
		List<KeyValuePair<string, JSONNode>> _members;
		List<JSONNode> _items;
		string _value;
		bool _isString;

		JSONNode()
		{
		}

		internal static JSONNode Make(string value, bool isString)
		{
			JSONNode node = new JSONNode();
			node._value = value;
			node._isString = isString;
			return node;
		}

		/// <summary>The member named key of an object node, or null when there is none.</summary>
		public JSONNode this[string key]
		{
			// A missing key gives a true null here, where the SDK's object node gives a
			// placeholder that only compares equal to null; so a chained lookup such as
			// n["a"]["b"] throws here when "a" is missing.
			get
			{
				if (_members != null)
				{
					foreach (KeyValuePair<string, JSONNode> m in _members)
					{
						if (m.Key == key)
							return m.Value;
					}
				}
				return null;
			}
			// Setting a key on a node that is no object throws here, while the SDK's plain node
			// ignores the set.
			set
			{
				if (_members == null)
					throw new InvalidOperationException("not a JSON object");
				for (int i = 0; i < _members.Count; i++)
				{
					if (_members[i].Key == key)
					{
						_members[i] = new KeyValuePair<string, JSONNode>(key, value);
						return;
					}
				}
				_members.Add(new KeyValuePair<string, JSONNode>(key, value));
			}
		}

		public static implicit operator string(JSONNode node)
		{
			// An object or array converts to its JSON text here, where the SDK's node gives an
			// empty string for them.
			if (node == null || (node._value == null && node._members == null && node._items == null))
				return null;
			return node._members != null || node._items != null ? node.ToString() : node._value;
		}

		public static implicit operator JSONNode(string value)
		{
			return value == null ? new JSONNode() : Make(value, true);
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			Write(sb);
			return sb.ToString();
		}

		void Write(StringBuilder sb)
		{
			if (_members != null)
			{
				sb.Append('{');
				for (int i = 0; i < _members.Count; i++)
				{
					if (i > 0)
						sb.Append(',');
					WriteString(sb, _members[i].Key);
					sb.Append(':');
					if (_members[i].Value == null)
						sb.Append("null");
					else
						_members[i].Value.Write(sb);
				}
				sb.Append('}');
			}
			else if (_items != null)
			{
				sb.Append('[');
				for (int i = 0; i < _items.Count; i++)
				{
					if (i > 0)
						sb.Append(',');
					_items[i].Write(sb);
				}
				sb.Append(']');
			}
			else if (_isString)
				WriteString(sb, _value);
			else
				sb.Append(_value ?? "null");
		}

		static void WriteString(StringBuilder sb, string s)
		{
			sb.Append('"');
			foreach (char c in s)
			{
				switch (c)
				{
				case '"': sb.Append("\\\""); break;
				case '\\': sb.Append("\\\\"); break;
				case '\n': sb.Append("\\n"); break;
				case '\r': sb.Append("\\r"); break;
				case '\t': sb.Append("\\t"); break;
				case '\b': sb.Append("\\b"); break;
				case '\f': sb.Append("\\f"); break;
				default:
					if (c < ' ')
						sb.Append("\\u").Append(((int)c).ToString("x4"));
					else
						sb.Append(c);
					break;
				}
			}
			sb.Append('"');
		}

		internal static JSONNode Parse(string text, ref int pos)
		{
			SkipSpace(text, ref pos);
			if (pos >= text.Length)
				throw new FormatException("JSON: unexpected end");
			char c = text[pos];
			if (c == '{')
			{
				JSONNode node = new JSONNode();
				node._members = new List<KeyValuePair<string, JSONNode>>();
				pos++;
				SkipSpace(text, ref pos);
				if (pos < text.Length && text[pos] == '}')
				{
					pos++;
					return node;
				}
				while (true)
				{
					SkipSpace(text, ref pos);
					string key = ReadString(text, ref pos);
					SkipSpace(text, ref pos);
					Expect(text, ref pos, ':');
					node._members.Add(new KeyValuePair<string, JSONNode>(key, Parse(text, ref pos)));
					SkipSpace(text, ref pos);
					if (pos < text.Length && text[pos] == ',')
					{
						pos++;
						continue;
					}
					Expect(text, ref pos, '}');
					return node;
				}
			}
			if (c == '[')
			{
				JSONNode node = new JSONNode();
				node._items = new List<JSONNode>();
				pos++;
				SkipSpace(text, ref pos);
				if (pos < text.Length && text[pos] == ']')
				{
					pos++;
					return node;
				}
				while (true)
				{
					node._items.Add(Parse(text, ref pos));
					SkipSpace(text, ref pos);
					if (pos < text.Length && text[pos] == ',')
					{
						pos++;
						continue;
					}
					Expect(text, ref pos, ']');
					return node;
				}
			}
			if (c == '"')
				return Make(ReadString(text, ref pos), true);
			int start = pos;
			while (pos < text.Length && (char.IsLetterOrDigit(text[pos]) || text[pos] == '-' || text[pos] == '+' || text[pos] == '.'))
				pos++;
			string word = text.Substring(start, pos - start);
			double number;
			if (word == "true" || word == "false" || word == "null"
				|| (word.Length > 0 && double.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out number)))
				return word == "null" ? new JSONNode() : Make(word, false);
			throw new FormatException("JSON: unexpected '" + c + "' at " + start);
		}

		static string ReadString(string text, ref int pos)
		{
			Expect(text, ref pos, '"');
			StringBuilder sb = new StringBuilder();
			while (true)
			{
				if (pos >= text.Length)
					throw new FormatException("JSON: unterminated string");
				char c = text[pos++];
				if (c == '"')
					return sb.ToString();
				if (c != '\\')
				{
					sb.Append(c);
					continue;
				}
				if (pos >= text.Length)
					throw new FormatException("JSON: unterminated string");
				char e = text[pos++];
				switch (e)
				{
				case 'n': sb.Append('\n'); break;
				case 'r': sb.Append('\r'); break;
				case 't': sb.Append('\t'); break;
				case 'b': sb.Append('\b'); break;
				case 'f': sb.Append('\f'); break;
				case 'u':
					if (pos + 4 > text.Length)
						throw new FormatException("JSON: bad escape");
					sb.Append((char)int.Parse(text.Substring(pos, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture));
					pos += 4;
					break;
				default: sb.Append(e); break;
				}
			}
		}

		static void SkipSpace(string text, ref int pos)
		{
			while (pos < text.Length && char.IsWhiteSpace(text[pos]))
				pos++;
		}

		static void Expect(string text, ref int pos, char c)
		{
			if (pos >= text.Length || text[pos] != c)
				throw new FormatException("JSON: expected '" + c + "' at " + pos);
			pos++;
		}
	}

	public static class JSON
	{
		public static JSONNode Parse(string text)
		{
			int pos = 0;
			JSONNode node = JSONNode.Parse(text, ref pos);
			while (pos < text.Length && char.IsWhiteSpace(text[pos]))
				pos++;
			if (pos != text.Length)
				throw new FormatException("JSON: text after the value at " + pos);
			return node;
		}
	}
}
