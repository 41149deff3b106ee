/*
 * Wraps a string-to-string Dictionary so pairs can be added in a chain, since Add returns the same
 * wrapper.
 */
using System.Collections.Generic;

public class DictionaryEx {
    public Dictionary<string, string> Item = new Dictionary<string, string>();

    public DictionaryEx()
    {
    }

    public static DictionaryEx New(Dictionary<string, string> item) {
        return new DictionaryEx(){Item=item};
    }

    public DictionaryEx Add(string key, string value) {
        Item.Add(key, value);
        return this;
    }
 
}
