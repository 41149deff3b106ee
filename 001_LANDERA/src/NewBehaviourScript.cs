/*
 * Parses game data records, either from Resources text assets or from a file under streaming
 * assets, and writes each one out as indented JSON-like text in the app's persistent data folder.
 * Each parsed Record is turned by RecordToHashtable and RecordToList into nested Hashtable and
 * ArrayList trees. HashtableToStream and ListToStream then print those trees. OnGUI drives it: the
 * Start button runs LoadFile, Reload loads scene 0, and a label shows the size of _buffer. Start
 * sets up the Skin environment once, using the current Android activity.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using System.Collections.Generic;
using Toast.Chameleon;
using System;
using System.Text;
using static Toast.Chameleon.Shell;
using Debug = UnityEngine.Debug;
using Toast;

public class NewBehaviourScript : MonoBehaviour {
	/// <summary>
	/// Grows by 4096 bytes per Load iteration and is read only for the OnGUI label, so the label
	/// shows 0 until Load has run.
	/// </summary>
	private byte[] _buffer = new byte[0];

	/// <summary>
	/// Appends up to 5000 blocks, 5000 × 4096 = 20,480,000 bytes, of random bytes in 0x20..0x7F,
	/// since Range's int max is exclusive.
	/// </summary>
	private IEnumerator Load() {
		var last = Time.realtimeSinceStartup;
		var count = 5000;
		while (count-- > 0) {
			var bytes = new byte[4096];
			for (var i = 0; i < bytes.Length; i++)
				bytes[i] = (byte) UnityEngine.Random.Range(0x20, 0x80);
			var l = _buffer.Length;
			// Array.Resize allocates a new array and copies every existing byte, so each block
			// costs more than the last and leaves the previous array as garbage.
			Array.Resize(ref _buffer, l + bytes.Length);
			bytes.CopyTo(_buffer, l);
			// Yields once more than 1/60 s has passed since the last yield, so the work is spread
			// over frames instead of blocking one.
			if (Time.realtimeSinceStartup - last > (1f/60f)) {
				last = Time.realtimeSinceStartup;
				GC.Collect(GC.MaxGeneration, GCCollectionMode.Optimized);
				yield return null;
				GC.GetTotalMemory(true);
			}
		}
		GC.Collect(GC.MaxGeneration, GCCollectionMode.Optimized);
	}

	private static Expression azs;
	void Start() {
		Skin.MapConsts();
		// Gets the current activity from UnityPlayer through Java reflection and passes it, cast
		// to IntPtr, to Skin.SetEnvironment with the argument 2 as given.
		Shell.Java(java => {
			Skin.SetEnvironment(2, (IntPtr) java.Class("com.unity3d.player.UnityPlayer").Field("currentActivity").Get());
		});
	}

	private IEnumerator LoadResource() {
		var files = new [] {
			"get_addstate",
			"get_battlesettings",
			"get_bosspassive",
			"get_bread",
			"get_chapter",
			"get_character_stat",
			"get_character_visual",
			"get_characterclass",
			"get_charweapon_binder",
			"get_cutscene_bgm",
			"get_cutscene_viewer_main",
			"get_cutscene_viewer_sub",
			"get_cutscene",
			"get_dailyreward_newbie",
			"get_dailyreward_return",
			"get_dailyreward",
			"get_dialogueevent",
			"get_dialogues",
			"get_episodereward",
			"get_gacha",
			"get_guardian_data",
			"get_guardian_upgrade",
			"get_hero_bookroom_main",
			"get_hero_bookroom_sub",
			"get_hero_bookunlock",
			"get_hero_sell_cost",
			"get_hero_trainingpoint",
			"get_hero_upgrade_cost",
			"get_level_props",
			"get_library",
			"get_minesaleevent",
			"get_novice_support_reward",
			"get_npccharacter",
			"get_oven",
			"get_package",
			"get_passive",
			"get_pattern",
			"get_pointdrop",
			"get_portraitdata",
			"get_projectile",
			"get_pvp_itemlist",
			"get_pvp_roundreward",
			"get_pvp_smashreward_daily",
			"get_pvp_smashreward_rating",
			"get_pvp_weekreward",
			"get_questevent",
			"get_retentionreward",
			"get_sister",
			"get_skill",
			"get_sound",
			"get_stage",
			"get_textlocale_de_de_0",
			"get_textlocale_de_de_1",
			"get_textlocale_de_de_2",
			"get_textlocale_en_us_0",
			"get_textlocale_en_us_1",
			"get_textlocale_en_us_2",
			"get_textlocale_es_es_0",
			"get_textlocale_es_es_1",
			"get_textlocale_es_es_2",
			"get_textlocale_fr_fr_0",
			"get_textlocale_fr_fr_1",
			"get_textlocale_fr_fr_2",
			"get_textlocale_it_it_0",
			"get_textlocale_it_it_1",
			"get_textlocale_it_it_2",
			"get_textlocale_ja_jp_0",
			"get_textlocale_ja_jp_1",
			"get_textlocale_ja_jp_2",
			"get_textlocale_ko_kr_0",
			"get_textlocale_ko_kr_1",
			"get_textlocale_ko_kr_2",
			"get_textlocale_pt_br_0",
			"get_textlocale_pt_br_1",
			"get_textlocale_pt_br_2",
			"get_textlocale_ru_ru_0",
			"get_textlocale_ru_ru_1",
			"get_textlocale_ru_ru_2",
			"get_textlocale_th_th_0",
			"get_textlocale_th_th_1",
			"get_textlocale_th_th_2",
			"get_textlocale_zh_cn_0",
			"get_textlocale_zh_cn_1",
			"get_textlocale_zh_cn_2",
			"get_textlocale_zh_tw_0",
			"get_textlocale_zh_tw_1",
			"get_textlocale_zh_tw_2",
			"get_tip_new",
			"get_visualeffect",
			"get_wave",
			"get_weapon_convert_cost",
			"get_weapon_convert_exclusive_option",
			"get_weapon_convert_list",
			"get_weapon_dismantle_props",
			"get_weapon_gradeup_cost",
			"get_weapon_sell_cost",
			"get_weapon",
			"get_weaponcategory",
			"get_worldrules",
			"sha1.json"
		};
		foreach (var file in files) {
			Console.WriteLine("LoadResource,file=" + file);
			// If no resource has this name, asset is null and asset.text throws, ending the
			// coroutine at this file.
			var asset = Resources.Load<TextAsset>(file);
			Console.WriteLine("LoadResource,asset=" + asset);
			var time = Time.realtimeSinceStartup;
			// Both timings count from before the Record is built, so the "tabled" figure includes
			// parsing plus conversion.
			using (var record = new Record(asset.text)) {
				Console.WriteLine("LoadResource,loaded," + ((Time.realtimeSinceStartup - time) * 1000) + "ms");
				var table = RecordToHashtable(record);
			Console.WriteLine("LoadResource,tabled," + ((Time.realtimeSinceStartup - time) * 1000) + "ms");
				string path = Application.persistentDataPath;
				// FileMode.Create overwrites any earlier dump with the same name.
				using (FileStream f = new FileStream(Path.Combine(path, file) + ".txt", FileMode.Create)) {
					using (StreamWriter writer = new StreamWriter(f)) {
						HashtableToStream(table, writer, string.Empty);
					}
				}
				Debug.Log("LoadResource,done," + file);
			}
			// Unloads the asset only after the record is disposed, then waits a frame before the
			// next file.
			Resources.UnloadAsset(asset);
			yield return null;
		}
	}

	private IEnumerator LoadFile() {
		var key = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
		var iv = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
		var files = new [] { "get_addstate.bf" };
		foreach (var file in files) {
			using (var record = new Record()) {
				var key64 = Convert.ToBase64String(key);
				var iv64 = Convert.ToBase64String(iv);
				// Builds a header of integers and two Base64 strings, 8 bytes giving 12 characters
				// each, before Load is given the file path and 5.
				record.AddInt32(5);
				record.AddString(key64);
				record.AddString(iv64);
				record.AddInt32(6);
				record.AddInt32(1);
				var time = Time.realtimeSinceStartup;
				record.Load(Path.Combine(Application.streamingAssetsPath, file), 5);
				Console.WriteLine("LoadFile,loaded," + ((Time.realtimeSinceStartup - time) * 1000) + "ms");
				var table = RecordToHashtable(record);
				Console.WriteLine("LoadFile,tabled," + ((Time.realtimeSinceStartup - time) * 1000) + "ms");
				string path = Application.persistentDataPath;
				using (FileStream f = new FileStream(Path.Combine(path, file) + ".txt", FileMode.Create)) {
					using (StreamWriter writer = new StreamWriter(f)) {
						// The first output line is the record id, Base64-decoded and printed as
						// lowercase hex, ahead of the table.
						writer.WriteLine(BytesToString(Convert.FromBase64String(record.GetId())));
						HashtableToStream(table, writer, string.Empty);
					}
				}
				Debug.Log("LoadFile,done," + file);
			}
			yield return null;
		}
	    
	}

	/// <summary>
	/// Walks fields by index and uses each name as the key. Nested records become Hashtables when
	/// IsMap is true and ArrayLists otherwise. Doubles are narrowed to float and strings are
	/// unescaped. Hashtable.Add throws on a duplicate or null name.
	/// </summary>
	private static Hashtable RecordToHashtable(Record r) {
		var t = new Hashtable();
		for (int i = 0, l = r.Count; i < l; i++) {
			object k = r.GetName(i);
			var o = r.GetField(i);
			if (o is Record) {
				if (((Record)o).IsMap()) {
					t.Add(k, RecordToHashtable((Record)o));
				} else {
					t.Add(k, RecordToList((Record)o));
				}
			} else if (o is double) {
				t.Add(k, (float)(double)o);
			} else if (o is string) {
				t.Add(k, UnescapeBackslashes((string)o));
			} else {
				t.Add(k, o);
			}
		}
		return t;
	}

	/// <summary>
	/// Follows the same conversion rules as RecordToHashtable but drops field names and keeps field
	/// order.
	/// </summary>
	private static ArrayList RecordToList(Record r) {
		var t = new ArrayList();
		for (int i = 0, l = r.Count; i < l; i++) {
			var o = r.GetField(i);
			if (o is Record) {
				if (((Record)o).IsMap()) {
					t.Add(RecordToHashtable((Record)o));
				} else {
					t.Add(RecordToList((Record)o));
				}
			} else if (o is double) {
				t.Add((float)(double)o);
			} else if (o is string) {
				t.Add(UnescapeBackslashes((string)o));
			} else {
				t.Add(o);
			}
		}
		return t;
	}

	/// <summary>
	/// Hashtable enumeration does not follow insertion order, so keys may print in a different
	/// order than in the record. For {"a":1} at indent "" the output is "{\n  \"a\":1\n}", and the
	/// closing brace gets no newline because the caller's loop adds it.
	/// </summary>
	private static void HashtableToStream(Hashtable table, StreamWriter writer, string indent = "") {
		var close = indent;
		indent = indent + "  ";
		writer.Write(close + "{\n");
		var i = 0;
		foreach (DictionaryEntry e in table) {
			if (e.Value is Hashtable) {
				// The key goes on its own line, and the nested call opens its brace at this same
				// indent with its contents two spaces deeper.
				writer.Write(indent + '"' + e.Key + "\":\n");
				HashtableToStream((Hashtable)e.Value, writer, indent);
			} else if (e.Value is ArrayList) {
				writer.Write(indent + '"' + e.Key + "\":\n");
				ListToStream((ArrayList)e.Value, writer, indent);
			} else if (e.Value is string) {
				// Strings are printed as UnescapeBackslashes left them, so a decoded newline
				// appears as a real line break.
				writer.Write(indent + '"' + e.Key + "\":\"" + e.Value + '"');
			} else if (e.Value != null) {
				// Other values use ToString, so floats follow the current culture and booleans
				// print as True or False.
				writer.Write(indent + '"' + e.Key + "\":" + e.Value);
			} else {
				writer.Write(indent + '"' + e.Key + "\":null");
			}
			// Comparing the incremented counter to Count puts a comma after every entry but the
			// last.
			if (++i < table.Count) {
				writer.Write(',');
			}
			writer.Write('\n');
		}
		writer.Write(close + '}');
	}

	private static void ListToStream(ArrayList list, StreamWriter writer, string indent = "") {
		var close = indent;
		indent = indent + "  ";
		writer.Write(close + "[\n");
		var i = 0;
		foreach (var o in list) {
			if (o is Hashtable) {
				HashtableToStream((Hashtable)o, writer, indent);
			} else if (o is ArrayList) {
				ListToStream((ArrayList)o, writer, indent);
			} else if (o is string) {
				writer.Write(indent + '"' + o + '"');
			} else if (o != null) {
				writer.Write(indent + o);
			} else {
				writer.Write(indent + "null");
			}
			if (++i < list.Count) {
				writer.Write(',');
			}
			writer.Write('\n');
		}
		writer.Write(close + ']');
	}

	/// <summary>
	/// Any character that is not a hex digit counts as 0, so 'g' gives 0.
	/// </summary>
	private static int HexToNumber(char c) {
		if (c >= '0' && c <= '9') {
			return c - '0';
		} else if (c >= 'a' && c <= 'f') {
			return c - 'a' + 10;
		} else if (c >= 'A' && c <= 'F') {
			return c - 'A' + 10;
		} else {
			return 0;
		}
	}

	private static string UnescapeBackslashes(string s) {
		var t = new char[s.Length];
		var p = 0;
		int i = 0;
		for (; i < s.Length; i++) {
			char c = s[i];
			if (c != '\\') {
				t[p++] = c;
				continue;
			}
			c = s[++i];
			switch (c) {
			case 'n':
				t[p++] = '\n';
				break;
			case 'u': {
					var n = HexToNumber(s[++i]);
					n = (n << 4) | HexToNumber(s[++i]);
					n = (n << 4) | HexToNumber(s[++i]);
					n = (n << 4) | HexToNumber(s[++i]);
					t[p++] = (char) n;
					break;
				}
			// Any other escaped character is kept as itself, so \" gives a quote, \\ gives a
			// backslash and \t gives 't'.
			default:
				t[p++] = c;
				break;
			}
		}
		// p equals i only when no escape was consumed, and in that case the original string is
		// returned without a copy.
		return p < i ? new string(t, 0, p) : s;
	}

	private static string BytesToString(byte[] bytes) {
		var sb = new StringBuilder();
		for (var i = 0; i < bytes.Length; i++)
			sb.Append(bytes[i].ToString("x2"));
		return sb.ToString();
	}

	void OnGUI() {
		if (GUI.Button (new Rect (0, 0, 100, 100), "Start"))
			StartCoroutine(LoadFile());
		if (GUI.Button (new Rect (0, 100, 100, 100), "Reload"))
			Application.LoadLevel(0);
		GUI.Label (new Rect (0, 200, 200, 100), _buffer.Length + " bytes loaded");
	}

	private IEnumerator LoadTest() {
		using (var record = new Record("{\"escape\":\"\\uac00\\uac01\\uac02\\uac03\\uac04\"}")) {
			var table = RecordToHashtable(record);
			string path = Application.temporaryCachePath;
			using (FileStream f = new FileStream(Path.Combine(path, "test.json") + ".txt", FileMode.Create)) {
				using (StreamWriter writer = new StreamWriter(f)) {
					HashtableToStream(table, writer, string.Empty);
				}
			}
		}
		yield break;
	}
}
