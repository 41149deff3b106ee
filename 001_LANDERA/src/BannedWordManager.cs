/*
 * Loads banned characters and banned words from text files in the Unity data path's Resources
 * folder, then masks them with asterisks. Init reads filter_path.txt. That file names one file of
 * hex code point ranges and, under bracketed headers, word files for each language region. Each
 * word file fills per-region lists, one for substring matches and one for whole-token matches.
 * Filter lowercases a copy of the input, stars banned characters, replaces substring words and
 * then whole tokens, and finally restores the original capitals. Tables and working buffers are
 * static and shared, so Filter relies on Init having loaded them, and every call reuses the same
 * builder.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Text.RegularExpressions;

public class BannedWordManager
{
    /// <summary>
    /// Created lazily on first access to Inst; the private constructor keeps this the only
    /// instance.
    /// </summary>
    private static BannedWordManager _inst;
    public static BannedWordManager Inst
    {
        get
        {
            if (_inst == null)
            {
                _inst = new BannedWordManager();
            }
            return _inst;
        }
    }

    private BannedWordManager() { }

    /// <summary>
    /// Keyed by the first code point of a range, with the inclusive last code point as the value; a
    /// single code point is stored with both equal.
    /// </summary>
    private static Dictionary<int, int> BannedUnicodeList = new Dictionary<int, int>();

    /// <summary>
    /// Region to word list, ordered so that a word containing an existing entry is placed before
    /// that entry.
    /// </summary>
    private static Dictionary<string, List<BannedWordNode>> LangRegion_BannedWordList = new Dictionary<string, List<BannedWordNode>>();
    /// <summary>
    /// Region to words that match only as complete tokens between the separators in splitKey.
    /// </summary>
    private static Dictionary<string, List<BannedWordNode>> LangRegion_BannedWordAloneList = new Dictionary<string, List<BannedWordNode>>();

    /// <summary>
    /// Scratch state rewritten by each Filter call; caseIndexList holds the input positions of
    /// capital letters.
    /// </summary>
    private static StringBuilder censoredText = new StringBuilder();
    private static List<int> caseIndexList = new List<int>();
    private static int textLength;
    private static char tempC;

    private static char[] splitKey = { ' ', ',', '.', '!', '?', '。', '\'', '\"' };

    private static List<BannedWordNode> wordListBuffer;

    public void Init()
    {
        ReadPathFile(true);
    }
    private void ReadFile()
    {
    }

    /// <summary>
    /// Expected layout: the first line is ignored, the second is a reload switch, the third is
    /// ignored, and the fourth names the code point file; after that come section headers and file
    /// names.
    /// </summary>
    private void ReadPathFile(bool firstLoad)
    {
        string path = string.Format("{0}/Resources", UnityEngine.Application.dataPath);
        string fullPath = string.Format("{0}/filter_path.txt", path);
        
        if (!File.Exists(fullPath))
        {
            UnityEngine.Debug.LogWarning("FileNotExists " + fullPath);
            return;
        }

        StreamReader sr;
        try
        {
            sr = new StreamReader(fullPath);
        }
        catch (FileNotFoundException e)
        {
            UnityEngine.Debug.LogError(e.Message);
            return;
        }

        sr.ReadLine();
        string region;
        // The first load ignores the switch line; a reload continues only if that line parses as
        // true, and bool.TryParse accepts any letter case.
        if (firstLoad)
        {
            sr.ReadLine();
        }
        else
        {
            bool bValue = false;
            if (!bool.TryParse(sr.ReadLine(), out bValue) || !bValue)
            {
                sr.Close();
                return;
            }
        }
        sr.ReadLine();
        //Ignore foreige characters
        region = sr.ReadLine();
        fullPath = string.Format("{0}/{1}.txt", path, region);
        ReadUnicodeFile(fullPath);
        Dictionary<string, List<string>> path_FilterList = new Dictionary<string, List<string>>();
        Dictionary<string, List<string>> path_FilterListAlone = new Dictionary<string, List<string>>();
        List<string> regionList;
        string currentRegion = string.Empty;
        bool isFliterAlone = false;
        while ((region = sr.ReadLine()) != null)
        {
            if (string.IsNullOrEmpty(region))
            {

            }
            else if (region.StartsWith("<"))
            {
                // Drops the first and last characters, so "<filter_files:EN>" becomes
                // "filter_files:EN" and sets the region to "en".
                region = region.Substring(1, region.Length - 2);
                string[] strs = region.Split(':');
                if (strs.Length == 2)
                {
                    currentRegion = strs[1].ToLower();
                    if (strs[0].Equals("filter_files"))
                    {
                        isFliterAlone = false;
                    }
                    else if (strs[0].Equals("filter_alone_files"))
                    {
                        isFliterAlone = true;
                    }
                }
                else
                {
                    // A header without exactly one colon clears the region, and the file lines
                    // after it are skipped until the next valid header. A header with an unknown
                    // kind keeps the previous alone flag.
                    currentRegion = string.Empty;
                }
            }
            else
            {
                if (string.IsNullOrEmpty(currentRegion))
                {
                    continue;
                }
                // Each entry is a file name without extension, resolved inside the same Resources
                // folder.
                fullPath = string.Format("{0}/{1}.txt", path, region);
                if (isFliterAlone)
                {
                    // Keying by path means a file listed under several regions is read once and
                    // loaded into each of them.
                    if (!path_FilterListAlone.TryGetValue(fullPath, out regionList))
                    {
                        regionList = new List<string>();
                        path_FilterListAlone.Add(fullPath, regionList);
                    }
                    if (!regionList.Contains(currentRegion))
                    {
                        regionList.Add(currentRegion);
                    }
                }
                else
                {
                    if (!path_FilterList.TryGetValue(fullPath, out regionList))
                    {
                        regionList = new List<string>();
                        path_FilterList.Add(fullPath, regionList);
                    }
                    if (!regionList.Contains(currentRegion))
                    {
                        regionList.Add(currentRegion);//Maybe a word in multi region
                    }
                }
            }            
        }
        sr.Close();
        foreach (KeyValuePair<string, List<string>> kvp in path_FilterList)
        {
            ReadFilterFile(kvp.Key, kvp.Value, false);
        }
        foreach (KeyValuePair<string, List<string>> kvp in path_FilterListAlone)
        {
            ReadFilterFile(kvp.Key, kvp.Value, true);
        }
    }

    /// <summary>
    /// Each line holds "start~end" or a single code point, both in hex; lines that fail to parse
    /// are ignored.
    /// </summary>
    private void ReadUnicodeFile(string filePath)
    {
        if (!File.Exists(filePath))
        {
            UnityEngine.Debug.LogWarning("FileNotExists " + filePath);
            return;
        }
        StreamReader sr;
        try
        {
            sr = new StreamReader(filePath);
        }
        catch (FileNotFoundException e)
        {
            Console.WriteLine(e.Message);
            return;
        }
        string unicode;
        string[] strs;
        int rangeStart = 0;
        int rangeEnd = 0;
        while ((unicode = sr.ReadLine()) != null)
        {
            strs = unicode.Split('~');
            if (strs.Length == 2)
            {
                if (int.TryParse(strs[0], System.Globalization.NumberStyles.AllowHexSpecifier, System.Globalization.CultureInfo.InvariantCulture, out rangeStart)
                    && int.TryParse(strs[1], System.Globalization.NumberStyles.AllowHexSpecifier, System.Globalization.CultureInfo.InvariantCulture, out rangeEnd)
                    && !BannedUnicodeList.ContainsKey(rangeStart))
                {
                    BannedUnicodeList.Add(rangeStart, rangeEnd);
                }
            }
            else if (strs.Length == 1)
            {
                if (int.TryParse(strs[0], System.Globalization.NumberStyles.AllowHexSpecifier, System.Globalization.CultureInfo.InvariantCulture, out rangeStart) && !BannedUnicodeList.ContainsKey(rangeStart))
                {
                    BannedUnicodeList.Add(rangeStart, rangeStart);
                }
            }
        }
        sr.Close();
    }

    

    private void ReadFilterFile(string filePath, List<string> regionList, bool isAlone)
    {
        if (!File.Exists(filePath))
        {
            UnityEngine.Debug.LogWarning("FileNotExists " + filePath);
            return;
        }
        StreamReader sr;
        try
        {
            sr = new StreamReader(filePath);
        }
        catch (FileNotFoundException e)
        {
            UnityEngine.Debug.LogWarning(e.Message);
            return;
        }
        UnityEngine.Debug.LogWarning(filePath);
        string word;
        int index = 0;
        // Chooses between the substring list and the whole-token list, based on the section the
        // file was listed under.
        Dictionary<string, List<BannedWordNode>> reference = isAlone ? LangRegion_BannedWordAloneList : LangRegion_BannedWordList;
        while ((word = sr.ReadLine()) != null)
        {
            word = word.ToLower();

            if (string.IsNullOrEmpty(word))
            {
                continue;
            }
            List<BannedWordNode> workingList;

            // One node object is shared by every region this file feeds.
            BannedWordNode node = new BannedWordNode(word);
            foreach (string region in regionList)
            {
                
                if (!reference.TryGetValue(region, out workingList))
                {
                    workingList = new List<BannedWordNode>();
                    reference.Add(region, workingList);
                }
                 
                // Example: with a list of ["bad"], reading "badword" finds "bad" at index 1 and
                // inserts at 0, giving ["badword", "bad"]. Reading "bad" again matches exactly and
                // is skipped. Reading "cat" matches nothing, so index ends at the list count and
                // the word is appended. Only the first containing entry is checked.
                index = 0;
                foreach (var inReferenceWord in workingList)
                {                    
                    index++;
                    if (word.Contains(inReferenceWord.text))
                    {
                        if (!word.Equals(inReferenceWord.text))
                        {
                            // The loop breaks right after this insert, so enumeration never
                            // continues over the changed list.
                            workingList.Insert(index - 1, node);
                        }
                        index = -1;
                        break;
                    }
                }
                if (index >= 0)   //Insert at end
                {
                    workingList.Insert(index, node);
                }
            }
        }
        sr.Close();
    }

    /// <summary>
    /// Returns an empty string for null or empty text. Without a region, text comes back untouched,
    /// with banned characters left as they are.
    /// </summary>
    public static string Filter(string text, string langRegion = null)
    {
        if (string.IsNullOrEmpty(text))
        {
            return string.Empty;
        }
        if (string.IsNullOrEmpty(langRegion))
        {
            return text;
        }
        
        censoredText.Length = 0;
        textLength = text.Length;

        

        for (int i = 0; i < textLength; i++)
        {
            bool jump = false;
            tempC = text[i];
            // Linear scan of every range for each character; any match replaces the character with
            // one '*'.
            foreach (KeyValuePair<int, int> unicodeRange in BannedUnicodeList)
            {
                if (unicodeRange.Key <= tempC && tempC <= unicodeRange.Value)
                {
                    censoredText.Append('*');
                    jump = true;
                    break;
                }
            }
            if (!jump)
            {
                // Positions are recorded so that matching runs on lowercase text, which is how the
                // word files are stored.
                if (char.IsUpper(tempC))
                {
                    caseIndexList.Add(i);
                    tempC = char.ToLower(tempC);
                }
                censoredText.Append(tempC);
            }
        }
    
        if (LangRegion_BannedWordList.TryGetValue(langRegion.ToLower(), out wordListBuffer))
        {
            // Because the list puts longer containing words first, a word like "badword" is masked
            // before a shorter "bad" inside it.
            foreach (BannedWordNode node in wordListBuffer)
            {
                censoredText.Replace(node.text, node.starString);
            }
        }
        if (LangRegion_BannedWordAloneList.TryGetValue(langRegion.ToLower(), out wordListBuffer))
        {
            string source = censoredText.ToString();
            string[] strs = source.Split(splitKey, StringSplitOptions.RemoveEmptyEntries);
            int pos = 0;
            for (int j = 0; j < strs.Length; j++)
            {
                // Searching from pos finds each token in order. For "hi, bad dog", tokens are
                // "hi", "bad" and "dog", and "bad" is found at 4.
                pos = source.IndexOf(strs[j], pos, StringComparison.Ordinal);
                foreach (var node in wordListBuffer)
                {
                    if (node.text.Equals(strs[j]))
                    {
                        // Limiting Replace to the token's span keeps the same letters elsewhere in
                        // the text, such as inside longer words, unmasked.
                        censoredText.Replace(node.text, node.starString, pos, node.text.Length);
                        break;
                    }
                }
                // Moving past the token keeps a repeated token from matching the earlier
                // occurrence.
                pos += strs[j].Length;
            }
        }
        // Indices refer to the original input; they line up with the builder only while each
        // replacement keeps the text length. Starred positions stay as '*'.
        foreach (int index in caseIndexList)
        {
            tempC = censoredText[index];
            if (tempC != '*')
            {
                censoredText[index] = char.ToUpper(tempC);
            }
        }
        
        // Clearing the shared buffers here leaves them empty for the next call.
        wordListBuffer = null;
        caseIndexList.Clear();
        return censoredText.ToString();
    }
    
    private static Dictionary<int, string> starStringTable = new Dictionary<int, string>();
    /// <summary>
    /// Has the MatchEvaluator shape: it returns as many asterisks as the whole match has
    /// characters.
    /// </summary>
    private static string StarCensoredMatch(Match m)
    {
        string word = m.Captures[0].Value;
        return new String('*', word.Length);
    }

    /// <summary>
    /// Turns a wildcard word into a regex. '*' becomes a lazy ".*?" and '?' becomes any single
    /// character. A leading wildcard is replaced with "(^\b)*?", and the result is wrapped in word
    /// boundaries, so "bad*" becomes "\bbad.*?\b".
    /// </summary>
    private static string ToRegexPattern(string wildcardSearch)
    {
        string searchPattern = Regex.Escape(wildcardSearch);
        searchPattern = searchPattern.Replace("\\*", ".*?");
        searchPattern = searchPattern.Replace("\\?", ".");
        if (searchPattern.StartsWith(".*?"))
        {
            searchPattern = searchPattern.Substring(3);
            searchPattern = "(^\\b)*?" + searchPattern;
        }
        searchPattern = "\\b" + searchPattern + "\\b";
        return searchPattern;
    }
}
