using System.Collections.Generic;

public class BabelfishLanguage
{
	public string code;
	public string script;
	public string region;

	private static Dictionary<string, int> aq;

	public static BabelfishLanguage FromString(string str)
	{
		if (str == null || str.Length == 0)
			return null;
		
		BabelfishLanguage result = new BabelfishLanguage();
		// Chunks are classified by length and case, not by position, so "CA_fr" still gives code
		// fr and region CA. A later chunk of the same kind overwrites an earlier one.
		string[] chunks = str.Split('_', '-');
		for (int i = 0; i < chunks.Length; ++i)
			result.AssignChunk(chunks[i]);
		
		// Must have at least a language code.
		if (result.code == null)
			return null;
		
		return result;
	}
	
	// Automatically determines the script based off of the language code
	// and region. Only covers Chinese.
	public void DeduceScript()
	{
		if (code == null)
			return;
		// A script already set, for example from a CHT chunk, is never overridden.
		if (script != null)
			return;
		
		switch (code)
		{
		case "zh":
			// Any other region, or no region at all, gives Hans.
			if (region == "TW" || region == "HK" || region == "MO")
				script = "Hant";
			else
				script = "Hans";
			break;
		}
	}
	
	// Serializes the BabelfishLanguage to be ready to pass to the OS.
	// Returns null if there is no language code - otherwise, makes a string
	// in the form <language>[-<script>][_<region>]
	// An Android language might be fr, fr_CA, ugr_Arab, or ugr_Arab_CN
	public string Serialize()
	{
		// Make sure we have a language code.
		if (code == null)
			return null;
		
		string result = code;
		if (script != null)
			result += "-" + script;
		if (region != null)
			result += "_" + region;
		return result;
	}
	
	public override string ToString()
	{
		string result = Serialize();
		if (result == null)
			result = "Unknown";
		
		return result;
	}
	
	// Adds all possibly permutations of the existing language data to a passed
	// list.
	// For example, on an instance with code zh, script Hant and region CN:
	// zh-Hant_CN, zh-CHT_CN, zh-Hant, zh-CHT, zh_CN, zh.
	public void AddAllSerializations(List<string> result)
	{
		// Make sure we have a language code.
		if (code == null)
			return;
		
		// Variants are added from most specific to least. CHS and CHT aliases are added only for
		// Hans and Hant; other scripts get no alias.
		if (script != null && region != null)
		{
			// zh-Hant_CN
			result.Add(code + "-" + script + "_" + region);
			// zh-CHT_CN
			if (script == "Hans")
				result.Add(code + "-CHS_" + region);
			else if (script == "Hant")
				result.Add(code + "-CHT_" + region);
		}

		if (script != null)
		{
			// zh-Hant
			result.Add(code + "-" + script);
			// zh-CHT
			if (script == "Hans")
				result.Add(code + "-CHS");
			else if (script == "Hant")
				result.Add(code + "-CHT");
		}
		
		if (region != null)
		{
			// zh_CN
			result.Add(code + "_" + region);
		}
		
		// zh
		result.Add(code);
	}

	public List<string> GetAllSerializations()
	{
		List<string> result = new List<string>();
		AddAllSerializations(result);
		return result;
	}

	
	// String manipulation methods.
	private bool IsLanguage(string str)
	{
		// Empty chunks, as from "zh__CN", fail the length test and are dropped.
		return str is string &&
			(str.Length >= 2 && str.Length <= 3) &&
			str == str.ToLower() &&
			str != str.ToUpper();
	}
	
	private bool IsScript(string str)
	{
		return str is string &&
			(str.Length == 4) &&
			char.IsUpper(str, 0) &&
			char.IsLower(str, 1) &&
			char.IsLower(str, 2) &&
			char.IsLower(str, 3);
	}
	
	private bool IsRegion(string str)
	{
		return str is string &&
			(str.Length >= 2 && str.Length <= 3) &&
			str == str.ToUpper();
	}

	private void AssignChunk(string chunk)
	{
		// Language is tested first, then region, then script. Three-letter CHT and CHS pass the
		// region test, so they are caught there and turned into scripts. A chunk that matches none
		// of the three is ignored.
		if (IsLanguage(chunk))
			code = chunk;
		else if (IsRegion(chunk))
		{
			// Amending for Windows-style two-CHaracter encodings.
			if (chunk == "CHT")
				script = "Hant";
			else if (chunk == "CHS")
				script = "Hans";
			else
				region = chunk;
		}
		else if (IsScript(chunk))
			script = chunk;
	}
}
