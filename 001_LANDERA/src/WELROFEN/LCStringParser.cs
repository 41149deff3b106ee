/*
 * Converts loosely typed values, such as decoded JSON or table cells, into strings and bools. It
 * leaves the target untouched when the source is null or empty. It also turns lists of hashtables
 * into tab-separated text with a header row.
 */
using System.Collections;
using System.Collections.Generic;

namespace WELROFEN {
public class LCStringParser {

	//==============================
	//  Implementation
	//==============================

	public static bool ParseTableListToCSV(List<Hashtable> csvTableList, out string csvText)
	{
		List<string> emptySortOrderList = null;
		return ParseTableListToCSV(csvTableList, out csvText, emptySortOrderList);
	}

	/// <summary>
	/// Columns come from sortOrderList when given, otherwise from the first table's keys in
	/// Hashtable order. A key missing from a row leaves an empty cell. For example, rows {a:1,b:2}
	/// and {a:3} with order [a,b] give a\tb\n1\t2\n3\t. With no order list, a null or empty table
	/// list returns false.
	/// </summary>
	public static bool ParseTableListToCSV(List<Hashtable> csvTableList, out string csvText, List<string> sortOrderList)
	{
		csvText = string.Empty;

		List<string> finalSortOrderList = new List<string>();
		int columnCount = 0;
		if(sortOrderList != null)
		{
			foreach(string orderKey in sortOrderList)
			{
				finalSortOrderList.Add(orderKey);

				if(columnCount >= 1) csvText += "\t";
				csvText += orderKey;
				columnCount ++;
			}
		}
		else
		{
			if(csvTableList == null || csvTableList.Count <= 0) return false;

			Hashtable firstHash = csvTableList[0];
			foreach(string orderKey in firstHash.Keys)
			{
				finalSortOrderList.Add(orderKey);

				if(columnCount >= 1) csvText += "\t";
				csvText += orderKey;
				columnCount ++;
			}
		}

		foreach(Hashtable hash in csvTableList)
		{
			csvText += "\n";
			columnCount = 0;
			foreach(string orderKey in finalSortOrderList)
			{
				if(columnCount >= 1) csvText += "\t";
				if(hash[orderKey] != null)
				{
					csvText += hash[orderKey].ToString();
				}
				columnCount ++;
			}
		}

		return true;
	}

	public static bool ParseToString(ref string outValue, object inValue)
	{
		if(inValue != null && !string.IsNullOrEmpty(inValue.ToString()))
		{
			outValue = inValue.ToString();
			return true;
		}

		return false;
	}

	public static bool ParseToBool(ref bool outValue, object inValue)
	{
		if(inValue != null && !string.IsNullOrEmpty(inValue.ToString()))
		{
			// True when the first character, lowercased, is t. So "True" and "t" give true, while
			// "1" and "false" give false.
			outValue = (inValue.ToString().ToLower()[0] == 't');
			return true;
		}

		return false;
	}

	public static bool IsCompareString(object inValue, string checkString)
	{
		string buffer = string.Empty;
		return IsCompareString(inValue, checkString, ref buffer);
	}

	public static bool IsCompareString(object inValue, string checkString, ref string outValue)
	{
		if(inValue != null && !string.IsNullOrEmpty(inValue.ToString()))
		{
			outValue = inValue.ToString();
			// string.Compare here is culture-sensitive and case-sensitive.
			return (string.Compare(outValue, checkString) == 0);
		}

		return false;
	}

	public static string ParseEncryptSpecialCharacters(string text)
	{
		// Escapes tabs and newlines as backslash sequences so the text fits in one tab-separated
		// cell; empty input returns null.
		if(string.IsNullOrEmpty(text)) return null;

		text = text.Replace("\t", "\\t");
		text = text.Replace("\n", "\\n");

		return text;
	}

	public static string ParseDecryptSpecialCharacters(string text)
	{
		if(string.IsNullOrEmpty(text)) return null;

		text = text.Replace("\\t", "\t");
		text = text.Replace("\\n", "\n");

		return text;
	}
}
}
