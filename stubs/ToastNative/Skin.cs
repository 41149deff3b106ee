// Stand-in for Toast's native binding "Skin" (the TCM* calls that 002_Toast/src/Toast/Chameleon/ makes):
// a small managed record store doing the record work for real (records of named, typed fields,
// nested records and lists, handles mapped to managed objects, JSON text in and out, file load and
// save), plus plain stand-ins for the native feeds, resources and the Java/ObjC shell.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Toast.Chameleon
{
	public static partial class Skin
	{
		/// <summary>One value passed across the binding: a union, as the callers set one member.</summary>
		[StructLayout(LayoutKind.Explicit)]
		public struct TCMValue
		{
			[FieldOffset(0)] public bool z;
			[FieldOffset(0)] public byte b;
			[FieldOffset(0)] public short s;
			[FieldOffset(0)] public int i;
			[FieldOffset(0)] public long l;
			[FieldOffset(0)] public float f;
			[FieldOffset(0)] public double d;
			[FieldOffset(0)] public IntPtr p;
		}

		public static readonly TCMValue NULL;

		/// <summary>Text held in unmanaged memory (a NUL-terminated string at _bytes).</summary>
		public class TCMStream
		{
			public IntPtr _bytes;
		}

		public enum chameleon_type_t
		{
			CHAMELEON_TYPE_BOOLEAN = 1,
			CHAMELEON_TYPE_INTEGER = 5,
			CHAMELEON_TYPE_LONG = 6,
			CHAMELEON_TYPE_DOUBLE = 8,
			CHAMELEON_TYPE_OBJECT = 9,
			CHAMELEON_TYPE_STRING = 10,
			CHAMELEON_TYPE_RECORD = 12,
		}

		public enum chameleon_flags_t
		{
			FUNCTION_FLAG_INDEX = 0x10,
			FUNCTION_FLAG_GET_CLASS = 0x20,
			FUNCTION_FLAG_GET_FIELD = 0x40,
			FUNCTION_FLAG_GET_METHOD = 0x80,
			FUNCTION_FLAG_GET_CALLBACK = 0x100,
			OBJECT_FLAG_FREE_SHELL = 0x1000,
		}

		public enum chameleon_result_t
		{
			CHAMELEON_RESULT_OK = 0,
		}

		public static class Surface
		{
			public const int ANDROID = 2;
		}

		// Type codes of the binding (see Record.ToObject / ToValue).
		const int kBOOL = 1, kBYTE = 2, kSHORT = 4, kINT = 5, kLONG = 6, kFLOAT = 7, kDOUBLE = 8;
		const int kPOINTER = 9, kSTRING = 10, kSTRING2 = 11, kRECORD = 12, kCONST = -3, kANY = -1, kNAME = -2;
		// Special indexes when no name is given.
		const int kIDX_TEXT = -1, kIDX_ID = -2, kIDX_DEFAULT = -3, kIDX_COUNT = -4, kIDX_POSITION = -5, kIDX_APPEND = -6;

		static readonly object _lock = new object();
		static long _nextHandle = 0x10000;
		// Handles owned by callers (records, resources, feeds), and every record node by its pointer.
		static readonly Dictionary<IntPtr, object> _handles = new Dictionary<IntPtr, object>();
		static readonly Dictionary<IntPtr, WeakReference<Node>> _nodes = new Dictionary<IntPtr, WeakReference<Node>>();
		static int _pruneAt = 4096;

		internal static IntPtr NewHandle()
		{
			lock (_lock)
			{
				_nextHandle += 16;
				return new IntPtr(_nextHandle);
			}
		}

		internal static void RegisterNode(Node node)
		{
			lock (_lock)
			{
				if (_nodes.Count >= _pruneAt)
				{
					var dead = new List<IntPtr>();
					foreach (var pair in _nodes)
						if (!pair.Value.TryGetTarget(out _)) dead.Add(pair.Key);
					foreach (var key in dead) _nodes.Remove(key);
					_pruneAt = Math.Max(4096, _nodes.Count * 2);
				}
				_nodes[node.Ptr] = new WeakReference<Node>(node);
			}
		}

		static Node Resolve(IntPtr p)
		{
			if (p == IntPtr.Zero) return null;
			object obj;
			if (_handles.TryGetValue(p, out obj)) return obj as Node;
			WeakReference<Node> weak;
			Node node;
			if (_nodes.TryGetValue(p, out weak) && weak.TryGetTarget(out node)) return node;
			return null;
		}

		static IntPtr Own(Node node)
		{
			_handles[node.Ptr] = node;
			return node.Ptr;
		}

		#region Records

		/// <summary>
		/// kind 0: empty record (its pointer is also written to value.p); 10: parse the text at value.p;
		/// -3: empty record whose id is the constant value.i; 12: deep copy of the record value.p;
		/// 9: a new handle on the record value.p. Returns the handle, or zero.
		/// </summary>
		public static IntPtr TCMCreateRecord(int kind, ref TCMValue value, int translatorClass)
		{
			lock (_lock)
			{
				Node node;
				switch (kind)
				{
				case 0:
					node = new Node();
					value.p = node.Ptr;
					return Own(node);
				case kSTRING:
					node = value.p != IntPtr.Zero ? Json.Parse(Marshal.PtrToStringAnsi(value.p)) : null;
					return Own(node ?? new Node());
				case kCONST:
					node = new Node();
					node.Id = new Str(ConstName(value.i));
					return Own(node);
				case kRECORD:
					node = Resolve(value.p);
					return node != null ? Own(node.Copy()) : IntPtr.Zero;
				case kPOINTER:
					node = Resolve(value.p);
					if (node == null) return IntPtr.Zero;
					IntPtr handle = NewHandle();
					_handles[handle] = node;
					return handle;
				}
				return IntPtr.Zero;
			}
		}

		public static void TCMDeleteRecord(IntPtr record)
		{
			lock (_lock)
			{
				object obj;
				if (_handles.TryGetValue(record, out obj) && obj is Node) _handles.Remove(record);
			}
		}

		public static void TCMSwapRecord(IntPtr a, IntPtr b)
		{
			lock (_lock)
			{
				Node x = Resolve(a), y = Resolve(b);
				if (x != null && y != null) x.SwapContents(y);
			}
		}

		/// <summary>
		/// Reads a field by name, by constant (name "" and index = the constant), or by position (name
		/// null). type asks for a type (-1: as stored, -2: the field's name) and gets back the type
		/// delivered: 0 when missing, -(length + 1) for text at value.p.
		/// </summary>
		public static int TCMGetField(IntPtr record, string name, int index, ref int type, ref TCMValue value)
		{
			lock (_lock)
			{
				Node node = Resolve(record);
				if (node == null) { type = 0; return -1; }
				if (name == null && index < 0)
				{
					switch (index)
					{
					case kIDX_TEXT:
						node.Temp = new Str(Json.Write(node));
						return DeliverText(node.Temp, ref type, ref value);
					case kIDX_ID:
						return DeliverText(node.Id ?? Str.Empty, ref type, ref value);
					case kIDX_COUNT:
						type = kINT;
						value.i = node.Fields.Count;
						return 0;
					case kIDX_POSITION:
						Node target = Resolve(value.p);
						type = kINT;
						value.i = node.Fields.FindIndex(f => f.Value != null && f.Value == (object) target);
						return 0;
					}
					type = 0;
					return -1;
				}
				Field field = Find(node, name, index, true);
				if (field == null) { type = 0; return -1; }
				if (type == kNAME)
				{
					if (field.Name == null) { type = 0; value.p = IntPtr.Zero; return 0; }
					return DeliverText(field.Name, ref type, ref value);
				}
				return Deliver(node, field.Value, ref type, ref value);
			}
		}

		/// <summary>
		/// Sets a field (found as in TCMGetField; index -6 appends) and writes its position back to index.
		/// type 0 removes the field, -1 only makes sure it exists. With no name, index -2 sets the id and
		/// -3 the default record that by-name reads fall back to.
		/// </summary>
		public static int TCMSetField(IntPtr record, string name, ref int index, int type, ref TCMValue value)
		{
			lock (_lock)
			{
				Node node = Resolve(record);
				if (node == null) return -1;
				if (name == null && index == kIDX_ID)
				{
					object id = ToValue(type, value);
					node.Id = id as Str ?? (id != null ? new Str(Convert.ToString(id, System.Globalization.CultureInfo.InvariantCulture)) : null);
					return 0;
				}
				if (name == null && index == kIDX_DEFAULT)
				{
					node.Default = type == kRECORD ? Resolve(value.p) : null;
					return 0;
				}
				if (type == 0)
				{
					int at = name == null ? index : node.IndexOfName(KeyName(name, index));
					if (at >= 0 && at < node.Fields.Count) node.Fields.RemoveAt(at);
					return 0;
				}
				object v = type == kANY ? null : ToValue(type, value);
				if (name == null)
				{
					if (index == kIDX_APPEND || index < 0) index = node.Fields.Count;
					while (node.Fields.Count <= index) node.Fields.Add(new Field(null, null));
					if (type != kANY) node.Fields[index].Value = v;
					return 0;
				}
				string key = KeyName(name, index);
				index = node.IndexOfName(key);
				if (index < 0)
				{
					index = node.Fields.Count;
					node.Fields.Add(new Field(new Str(key), v));
				}
				else if (type != kANY)
					node.Fields[index].Value = v;
				return 0;
			}
		}

		/// <summary>Like TCMSetField, but always adds a new field, even when the name is already there.</summary>
		public static int TCMAddField(IntPtr record, string name, ref int index, int type, ref TCMValue value)
		{
			lock (_lock)
			{
				Node node = Resolve(record);
				if (node == null || type == 0) return -1;
				string key = name != null ? KeyName(name, index) : null;
				index = node.Fields.Count;
				node.Fields.Add(new Field(key != null ? new Str(key) : null, ToValue(type, value)));
				return 0;
			}
		}

		/// <summary>Like TCMGetField, but a record comes back as a new copy the caller owns.</summary>
		public static int TCMCopyField(IntPtr record, string name, int index, ref int type, ref TCMValue value)
		{
			lock (_lock)
			{
				Node node = Resolve(record);
				Field field = node != null ? Find(node, name, index, true) : null;
				if (field == null) { type = 0; return -1; }
				Node nested = field.Value as Node;
				if (nested == null) return Deliver(node, field.Value, ref type, ref value);
				type = kRECORD;
				value.p = Own(nested.Copy());
				return 0;
			}
		}

		/// <summary>Copies (copy true) or moves the field at index to the end of target; index gets its new place.</summary>
		public static int TCMMoveField(IntPtr record, string name, ref int index, IntPtr target, bool copy)
		{
			lock (_lock)
			{
				Node from = Resolve(record), to = Resolve(target);
				Field field = from != null ? Find(from, name, index, false) : null;
				if (field == null || to == null) { index = -1; return -1; }
				if (copy)
					field = field.Copy();
				else
					from.Fields.Remove(field);
				index = to.Fields.Count;
				to.Fields.Add(field);
				return 0;
			}
		}

		/// <summary>alias false: moves every field of from to the end of to. alias true: to also gets
		/// fields sharing from's values (nested records are the same records).</summary>
		public static void TCMMoveAllFields(IntPtr from, IntPtr to, bool alias)
		{
			lock (_lock)
			{
				Node a = Resolve(from), b = Resolve(to);
				if (a == null || b == null || a == b) return;
				foreach (Field field in a.Fields)
					b.Fields.Add(alias ? new Field(field.Name, field.Value) : field);
				if (!alias) a.Fields.Clear();
			}
		}

		/// <summary>Attribute 1 of the record itself (index -1) is non-zero when the record is a map;
		/// other attributes are values kept per field.</summary>
		public static int TCMGetAttribute(IntPtr record, int index, string name, int attribute, ref int type, ref TCMValue value)
		{
			lock (_lock)
			{
				Node node = Resolve(record);
				if (node == null) { type = 0; return -1; }
				if (index == -1 && string.IsNullOrEmpty(name))
				{
					if (attribute == 1 && node.IsMap()) { type = kBOOL; value.z = true; }
					else type = 0;
					return 0;
				}
				Field field = Find(node, string.IsNullOrEmpty(name) ? null : name, index, false);
				object v = null;
				if (field == null || field.Attributes == null || !field.Attributes.TryGetValue(attribute, out v)) { type = 0; return -1; }
				return Deliver(node, v, ref type, ref value);
			}
		}

		public static int TCMSetAttribute(IntPtr record, int index, string name, ref int attribute, int type, ref TCMValue value)
		{
			lock (_lock)
			{
				Node node = Resolve(record);
				Field field = node != null ? Find(node, string.IsNullOrEmpty(name) ? null : name, index, false) : null;
				if (field == null) return -1;
				if (field.Attributes == null) field.Attributes = new Dictionary<int, object>();
				if (type == 0) field.Attributes.Remove(attribute);
				else field.Attributes[attribute] = ToValue(type, value);
				return 0;
			}
		}

		/// <summary>Reads up to length values of a list field into data (type 7: floats); length gets the count read.</summary>
		public static int TCMGetFields(IntPtr record, string name, int index, int type, IntPtr data, ref int length)
		{
			lock (_lock)
			{
				Node node = Resolve(record);
				Field field = node != null ? Find(node, name, index, true) : null;
				Node list = field != null ? field.Value as Node : null;
				if (list == null || type != kFLOAT) { length = 0; return -1; }
				int n = Math.Min(length, list.Fields.Count);
				for (int i = 0; i < n; i++)
				{
					int t = kFLOAT;
					TCMValue v = NULL;
					Deliver(list, list.Fields[i].Value, ref t, ref v);
					Marshal.WriteInt32(data, i * 4, v.i);
				}
				length = n;
				return 0;
			}
		}

		/// <summary>Sets a field to a list of length values read from data (type 7: floats).</summary>
		public static int TCMSetFields(IntPtr record, string name, int index, int type, IntPtr data, int length)
		{
			if (type != kFLOAT) return -1;
			var list = new Node();
			list.Shape = Node.kLIST;
			for (int i = 0; i < length; i++)
				list.Fields.Add(new Field(null, BitConverter.Int32BitsToSingle(Marshal.ReadInt32(data, i * 4))));
			TCMValue v = NULL;
			v.p = list.Ptr;
			return TCMSetField(record, name, ref index, kRECORD, ref v);
		}

		#endregion

		#region Conversions

		internal static string ConstName(int value)
		{
			if (_constNames == null) MapConsts();
			string name;
			return _constNames.TryGetValue(value, out name) ? name : "#" + value;
		}

		static Dictionary<int, string> _constNames;

		/// <summary>Maps the constant keys (Toast.Chameleon.Consts) to their names.</summary>
		public static void MapConsts()
		{
			var names = new Dictionary<int, string>();
			foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type consts = assembly.GetType("Toast.Chameleon.Consts", false);
				if (consts == null || !consts.IsEnum) continue;
				foreach (object c in Enum.GetValues(consts))
					names[Convert.ToInt32(c)] = Enum.GetName(consts, c);
			}
			_constNames = names;
		}

		// "" with an index names a constant key; any other name is itself.
		static string KeyName(string name, int index)
		{
			return name.Length == 0 ? ConstName(index) : name;
		}

		const char kQUERY = '\u001F', kQUERY_INDEX = '\u001E';

		/// <summary>Turns a path of names, positions and constants into one name that the get calls follow.</summary>
		public static string QueryToString(object[] query, string separator)
		{
			var sb = new System.Text.StringBuilder();
			foreach (object part in query)
			{
				sb.Append(kQUERY);
				if (part is int) sb.Append(kQUERY_INDEX).Append((int) part);
				else sb.Append(Convert.ToString(part, System.Globalization.CultureInfo.InvariantCulture));
			}
			return sb.ToString();
		}

		static Field Find(Node node, string name, int index, bool fallback)
		{
			if (name == null)
				return index >= 0 && index < node.Fields.Count ? node.Fields[index] : null;
			if (name.Length > 0 && name[0] == kQUERY)
			{
				Field field = null;
				foreach (string part in name.Substring(1).Split(kQUERY))
				{
					if (field != null) node = field.Value as Node;
					if (node == null) return null;
					field = part.Length > 0 && part[0] == kQUERY_INDEX ? Find(node, null, int.Parse(part.Substring(1)), false) : Find(node, part, 0, true);
					if (field == null) return null;
				}
				return field;
			}
			string key = KeyName(name, index);
			for (Node n = node; n != null; n = fallback ? n.Default : null)
			{
				int at = n.IndexOfName(key);
				if (at >= 0) return n.Fields[at];
				if (n.Default == node) break;
			}
			return null;
		}

		static object ToValue(int type, TCMValue value)
		{
			switch (type)
			{
			case kBOOL: return value.z;
			case kBYTE: return value.b;
			case kSHORT: return value.s;
			case kINT: return value.i;
			case kLONG: return value.l;
			case kFLOAT: return value.f;
			case kDOUBLE: return value.d;
			case kPOINTER: return value.p;
			case kSTRING: case kSTRING2: return value.p != IntPtr.Zero ? new Str(Marshal.PtrToStringAnsi(value.p)) : Str.Empty;
			case kCONST: return new Str(ConstName(value.i));
			case kRECORD: return Resolve(value.p);
			}
			return null;
		}

		static int DeliverText(Str text, ref int type, ref TCMValue value)
		{
			int length;
			value.p = text.Mem(out length);
			type = -(length + 1);
			return 0;
		}

		/// <summary>Hands v out as the type asked for, converting between numbers, booleans and text.</summary>
		static int Deliver(Node owner, object v, ref int type, ref TCMValue value)
		{
			if (v == null) { type = 0; return 0; }
			var inv = System.Globalization.CultureInfo.InvariantCulture;
			Str text = v as Str;
			Node node = v as Node;
			int asked = type;
			if (asked == kANY)
			{
				if (text != null) return DeliverText(text, ref type, ref value);
				if (node != null) { type = kPOINTER; value.p = node.Ptr; return 0; }
				if (v is bool) asked = kBOOL;
				else if (v is byte) asked = kBYTE;
				else if (v is short) asked = kSHORT;
				else if (v is int) asked = kINT;
				else if (v is long) asked = kLONG;
				else if (v is float) asked = kFLOAT;
				else if (v is double) asked = kDOUBLE;
				else if (v is IntPtr) asked = kPOINTER;
			}
			switch (asked)
			{
			case kPOINTER:
				if (node != null) value.p = node.Ptr;
				else if (v is IntPtr) value.p = (IntPtr) v;
				else if (text != null) { int length; value.p = text.Mem(out length); }
				else break;
				type = kPOINTER;
				return 0;
			case kRECORD:
				if (node == null) break;
				value.p = node.Ptr;
				type = kRECORD;
				return 0;
			case kSTRING: case kSTRING2:
				if (text != null) return DeliverText(text, ref type, ref value);
				if (node != null) break;
				owner.Temp = new Str(v is bool ? ((bool) v ? "true" : "false") : v is double ? ((double) v).ToString("R", inv) : v is float ? ((float) v).ToString("R", inv) : Convert.ToString(v, inv));
				return DeliverText(owner.Temp, ref type, ref value);
			case kBOOL: case kBYTE: case kSHORT: case kINT: case kLONG: case kFLOAT: case kDOUBLE:
				double d;
				if (node != null) break;
				if (text != null) { if (!double.TryParse(text.S, System.Globalization.NumberStyles.Float, inv, out d)) { if (text.S == "true") d = 1; else break; } }
				else if (v is bool) d = (bool) v ? 1 : 0;
				else if (v is IntPtr) d = ((IntPtr) v).ToInt64();
				else if (v is long) { d = 0; if (asked == kLONG) { value.l = (long) v; type = kLONG; return 0; } d = (long) v; }
				else d = Convert.ToDouble(v, inv);
				switch (asked)
				{
				case kBOOL: value.z = d != 0; break;
				case kBYTE: value.b = (byte) d; break;
				case kSHORT: value.s = (short) d; break;
				case kINT: value.i = (int) d; break;
				case kLONG: value.l = (long) d; break;
				case kFLOAT: value.f = (float) d; break;
				case kDOUBLE: value.d = d; break;
				}
				type = asked;
				return 0;
			}
			type = 0;
			return -1;
		}

		#endregion

		#region Load and save

		/// <summary>
		/// Replaces the record's fields with those read from path. translatorClass 0 reads JSON text;
		/// Toast.Export.MIME_BF reads a Blowfish-CBC file (BlowFishCS's cipher), taking its settings
		/// from the record's own fields (STRING_ARRAY then key and IV in Base64, a VERIFY_* hash of the
		/// plain bytes that becomes the id in Base64, an ENCODING_*). Returns 0 when loaded.
		/// </summary>
		public static int TCMLoadRecord(IntPtr record, string path, int translatorClass)
		{
			Node node;
			lock (_lock) node = Resolve(record);
			if (node == null || !System.IO.File.Exists(path)) return -1;
			byte[] bytes = System.IO.File.ReadAllBytes(path);
			string id = null;
			if (translatorClass == Toast.Export.MIME_BF)
			{
				var strings = new List<string>();
				int verify = 0;
				lock (_lock)
				{
					for (int i = 0; i < node.Fields.Count; i++)
					{
						object v = node.Fields[i].Value;
						if (v is int && (int) v == Toast.Export.STRING_ARRAY)
							for (; i + 1 < node.Fields.Count && node.Fields[i + 1].Value is Str; i++)
								strings.Add(((Str) node.Fields[i + 1].Value).S);
						else if (v is int && ((int) v == Toast.Export.VERIFY_CRC32 || (int) v == Toast.Export.VERIFY_SHA1))
							verify = (int) v;
					}
				}
				if (strings.Count < 2) return -1;
				try
				{
					var cipher = new BlowFishCS.BlowFish(Convert.ToHexString(Convert.FromBase64String(strings[0])));
					cipher.SetSpecificIV(Convert.ToHexString(Convert.FromBase64String(strings[1])));
					bytes = cipher.Decrypt_CBC(bytes);
				}
				catch (FormatException) { return -1; }
				catch (ArgumentException) { return -1; }
				if (verify == Toast.Export.VERIFY_CRC32) id = Convert.ToBase64String(Crc32(bytes));
				else if (verify == Toast.Export.VERIFY_SHA1) id = Convert.ToBase64String(System.Security.Cryptography.SHA1.HashData(bytes));
			}
			else if (translatorClass != 0)
				return -1;
			Node loaded = Json.Parse(new System.Text.UTF8Encoding(false).GetString(bytes));
			if (loaded == null) return -1;
			lock (_lock)
			{
				node.Fields = loaded.Fields;
				node.Shape = loaded.Shape;
				if (id != null) node.Id = new Str(id);
			}
			return 0;
		}

		/// <summary>Writes the record as JSON text (translatorClass 0). Returns 0 when written.</summary>
		public static int TCMSaveRecord(IntPtr record, string path, int translatorClass)
		{
			string text;
			lock (_lock)
			{
				Node node = Resolve(record);
				if (node == null || translatorClass != 0) return -1;
				text = Json.Write(node);
			}
			System.IO.File.WriteAllText(path, text);
			return 0;
		}

		// CRC-32 (IEEE), as four bytes, most significant first.
		static byte[] Crc32(byte[] data)
		{
			uint crc = 0xFFFFFFFF;
			foreach (byte b in data)
			{
				crc ^= b;
				for (int k = 0; k < 8; k++)
					crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
			}
			crc = ~crc;
			return new byte[] { (byte) (crc >> 24), (byte) (crc >> 16), (byte) (crc >> 8), (byte) crc };
		}

		#endregion

		#region Environment

		static readonly Dictionary<int, object> _environment = new Dictionary<int, object>();
		static int _surface;
		static IntPtr _context;

		/// <summary>Keeps the platform surface and its context handle (an Android activity).</summary>
		public static void SetEnvironment(int surface, IntPtr context)
		{
			_surface = surface;
			_context = context;
		}

		/// <summary>Sets each factor that has a value (from TCMOverrideEnvironment) as a field named by it.</summary>
		public static void TCMCollectEnvironment(IntPtr record, Array factors, object unused)
		{
			lock (_lock)
			{
				Node node = Resolve(record);
				if (node == null) return;
				foreach (object factor in factors)
				{
					object v;
					int key = Convert.ToInt32(factor);
					if (!_environment.TryGetValue(key, out v)) continue;
					int at = node.IndexOfName(ConstName(key));
					if (at >= 0) node.Fields[at].Value = v;
					else node.Fields.Add(new Field(new Str(ConstName(key)), v));
				}
			}
		}

		/// <summary>Takes the record's field for factor as that factor's value from now on (none when missing).</summary>
		public static void TCMOverrideEnvironment(IntPtr record, Enum factor, object unused)
		{
			lock (_lock)
			{
				Node node = Resolve(record);
				if (node == null) return;
				int key = Convert.ToInt32(factor);
				int at = node.IndexOfName(ConstName(key));
				if (at >= 0) _environment[key] = node.Fields[at].Value is Node ? ((Node) node.Fields[at].Value).Copy() : node.Fields[at].Value;
				else _environment.Remove(key);
			}
		}

		#endregion
	}
}
