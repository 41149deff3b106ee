/*
 * Holds one process-wide table of system fields, which LogNCrashManager adds to every sent report
 * as extra JSON properties. The table is a static Hashtable that the Instance getter creates on
 * first use. The methods use the table directly, so Instance must be read before any of them runs.
 */
using System.Collections;

namespace Toast.LogNCrash.Implementation
{
    public class LogNCrashSystemField
    {
        public LogNCrashSystemField() { }

        private static readonly LogNCrashSystemField instance = new LogNCrashSystemField();

        public static LogNCrashSystemField Instance
        {
            get
            {
                if (tbCustomField == null)
                    tbCustomField = new Hashtable();

                return instance;
            }
        }

        public string _getFieldValue(string key)
        {
            if (!tbCustomField.ContainsKey(key))
                return string.Empty;

            return tbCustomField[key].ToString();
        }

        public string _getCustomFieldResult()
        {
            string result = string.Empty;

            // A table holding logType=CRASH yields ,"logType":"CRASH", and an empty table yields
            // an empty string. Keys are inserted unescaped, and a null value becomes an empty
            // string through the concatenation.
            foreach (string key in tbCustomField.Keys)
            {
                // Values are escaped as JSON strings and keys come out in hashtable order, which is
                // not the insertion order.
                result += ",\"" + key + "\":\"" + System.Web.HttpUtility.JavaScriptStringEncode("" + tbCustomField[key]) + "\"";
            }

            return result;
        }

        public int _getFieldCount()
        {
            return tbCustomField.Count;
        }

        /// <summary>
        /// A second add with the same key replaces the value instead of throwing.
        /// </summary>
        public void _addField(string key, string value)
        {
            if (!tbCustomField.ContainsKey(key))
                tbCustomField.Add(key, value);
            else
                tbCustomField[key] = value;
        }

        public void _removeField(string key)
        {
            // Removing a key that is not present does nothing.
            tbCustomField.Remove(key);
        }

        public void _removeAll()
        {
            // Keys are copied first, because removing entries while enumerating the table's own
            // key collection would invalidate the enumerator.
            foreach (string key in new ArrayList(tbCustomField.Keys))
            {
                tbCustomField.Remove(key);
            }

            tbCustomField.Clear();
        }

        public static Hashtable tbCustomField;
    }
}
