// Stand-in for Toast's native record store: the managed records behind Skin's record handles, and
// their JSON text form (strings are kept as written between the quotes, escapes and all, as the
// callers unescape what they read).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;

namespace Toast.Chameleon
{
	/// <summary>One record: fields in order, an id, a default record for by-name reads, and whether it is a map or a list.</summary>
	internal sealed class Node
	{
		public const int kUNKNOWN = 0, kMAP = 1, kLIST = 2;

		IntPtr _ptr;
		public List<Field> Fields = new List<Field>();
		public Str Id;
		public Node Default;
		public int Shape;
		// Text handed out for the last read that had to make it, kept until the next one.
		public Str Temp;

		/// <summary>The record's pointer, made (and made known to Skin) when first handed out.</summary>
		public IntPtr Ptr
		{
			get
			{
				if (_ptr == IntPtr.Zero)
				{
					_ptr = Skin.NewHandle();
					Skin.RegisterNode(this);
				}
				return _ptr;
			}
		}

		public bool IsMap()
		{
			if (Shape != kUNKNOWN) return Shape == kMAP;
			foreach (Field field in Fields)
				if (field.Name != null) return true;
			return false;
		}

		public int IndexOfName(string name)
		{
			for (int i = 0; i < Fields.Count; i++)
				if (Fields[i].Name != null && Fields[i].Name.S == name) return i;
			return -1;
		}

		/// <summary>A deep copy: nested records are copied too.</summary>
		public Node Copy()
		{
			var copy = new Node();
			copy.Id = Id;
			copy.Default = Default;
			copy.Shape = Shape;
			foreach (Field field in Fields)
				copy.Fields.Add(field.Copy());
			return copy;
		}

		public void SwapContents(Node other)
		{
			var fields = Fields; Fields = other.Fields; other.Fields = fields;
			var id = Id; Id = other.Id; other.Id = id;
			var def = Default; Default = other.Default; other.Default = def;
			var shape = Shape; Shape = other.Shape; other.Shape = shape;
		}
	}

	/// <summary>A field: a name (null in lists) and a value (null, bool, byte, short, int, long, float,
	/// double, IntPtr, Str or a nested Node), with optional attributes.</summary>
	internal sealed class Field
	{
		public Str Name;
		public object Value;
		public Dictionary<int, object> Attributes;

		public Field(Str name, object value)
		{
			Name = name;
			Value = value;
		}

		public Field Copy()
		{
			var copy = new Field(Name, Value is Node ? ((Node) Value).Copy() : Value);
			if (Attributes != null) copy.Attributes = new Dictionary<int, object>(Attributes);
			return copy;
		}
	}

	/// <summary>A string with its unmanaged (ANSI) copy made on first read, freed with it.</summary>
	internal sealed class Str
	{
		public static readonly Str Empty = new Str(string.Empty);

		public readonly string S;
		Unmanaged _mem;

		public Str(string s)
		{
			S = s ?? string.Empty;
		}

		public IntPtr Mem(out int length)
		{
			lock (this)
			{
				if (_mem == null) _mem = new Unmanaged(S);
				length = _mem.Length;
				return _mem.Ptr;
			}
		}

		sealed class Unmanaged
		{
			public readonly IntPtr Ptr;
			public readonly int Length;

			public Unmanaged(string s)
			{
				Ptr = Marshal.StringToHGlobalAnsi(s);
				while (Marshal.ReadByte(Ptr, Length) != 0) Length++;
			}

			~Unmanaged()
			{
				Marshal.FreeHGlobal(Ptr);
			}
		}
	}

	internal static class Json
	{
		/// <summary>Reads a JSON object or array into a new record; null when the text is not one.
		/// Numbers become doubles; strings keep their escapes.</summary>
		public static Node Parse(string text)
		{
			if (text == null) return null;
			int i = 0;
			try
			{
				Skip(text, ref i);
				if (i >= text.Length || (text[i] != '{' && text[i] != '[')) return null;
				Node node = (Node) ReadValue(text, ref i);
				Skip(text, ref i);
				return i == text.Length ? node : null;
			}
			catch (FormatException) { return null; }
			catch (IndexOutOfRangeException) { return null; }
		}

		static void Skip(string t, ref int i)
		{
			while (i < t.Length && char.IsWhiteSpace(t[i])) i++;
		}

		static void Expect(string t, ref int i, char c)
		{
			Skip(t, ref i);
			if (t[i] != c) throw new FormatException();
			i++;
		}

		static object ReadValue(string t, ref int i)
		{
			Skip(t, ref i);
			char c = t[i];
			if (c == '{' || c == '[')
			{
				var node = new Node();
				node.Shape = c == '{' ? Node.kMAP : Node.kLIST;
				char end = c == '{' ? '}' : ']';
				i++;
				Skip(t, ref i);
				if (t[i] == end) { i++; return node; }
				for (;;)
				{
					Str name = null;
					if (end == '}')
					{
						Skip(t, ref i);
						if (t[i] != '"') throw new FormatException();
						name = ReadString(t, ref i);
						Expect(t, ref i, ':');
					}
					node.Fields.Add(new Field(name, ReadValue(t, ref i)));
					Skip(t, ref i);
					if (t[i] == ',') { i++; continue; }
					Expect(t, ref i, end);
					return node;
				}
			}
			if (c == '"') return ReadString(t, ref i);
			if (Word(t, ref i, "true")) return true;
			if (Word(t, ref i, "false")) return false;
			if (Word(t, ref i, "null")) return null;
			int start = i;
			while (i < t.Length && "+-0123456789.eE".IndexOf(t[i]) >= 0) i++;
			return double.Parse(t.Substring(start, i - start), NumberStyles.Float, CultureInfo.InvariantCulture);
		}

		static bool Word(string t, ref int i, string word)
		{
			if (string.CompareOrdinal(t, i, word, 0, word.Length) != 0) return false;
			i += word.Length;
			return true;
		}

		static Str ReadString(string t, ref int i)
		{
			int start = ++i;
			while (t[i] != '"') i += t[i] == '\\' ? 2 : 1;
			return new Str(t.Substring(start, i++ - start));
		}

		public static string Write(Node node)
		{
			var sb = new StringBuilder();
			Write(sb, node, new HashSet<Node>());
			return sb.ToString();
		}

		static void Write(StringBuilder sb, Node node, HashSet<Node> open)
		{
			bool map = node.IsMap();
			if (!open.Add(node)) { sb.Append("null"); return; }
			sb.Append(map ? '{' : '[');
			for (int i = 0; i < node.Fields.Count; i++)
			{
				if (i > 0) sb.Append(',');
				Field field = node.Fields[i];
				if (map)
				{
					WriteString(sb, field.Name != null ? field.Name.S : string.Empty);
					sb.Append(':');
				}
				object v = field.Value;
				if (v == null) sb.Append("null");
				else if (v is Node) Write(sb, (Node) v, open);
				else if (v is Str) WriteString(sb, ((Str) v).S);
				else if (v is bool) sb.Append((bool) v ? "true" : "false");
				else if (v is double) sb.Append(Number((double) v));
				else if (v is float) sb.Append(Number((float) v));
				else if (v is IntPtr) sb.Append(((IntPtr) v).ToInt64());
				else sb.Append(Convert.ToString(v, CultureInfo.InvariantCulture));
			}
			sb.Append(map ? '}' : ']');
			open.Remove(node);
		}

		static string Number(double d)
		{
			return double.IsNaN(d) || double.IsInfinity(d) ? "null" : d.ToString("R", CultureInfo.InvariantCulture);
		}

		/// <summary>Escapes kept from the source stay as they are; a bare quote or control character is escaped.</summary>
		static void WriteString(StringBuilder sb, string s)
		{
			sb.Append('"');
			for (int i = 0; i < s.Length; i++)
			{
				char c = s[i];
				if (c == '\\' && i + 1 < s.Length) { sb.Append(c).Append(s[++i]); continue; }
				if (c == '\\') sb.Append("\\\\");
				else if (c == '"') sb.Append("\\\"");
				else if (c == '\n') sb.Append("\\n");
				else if (c < ' ') sb.Append("\\u").Append(((int) c).ToString("x4"));
				else sb.Append(c);
			}
			sb.Append('"');
		}
	}
}
