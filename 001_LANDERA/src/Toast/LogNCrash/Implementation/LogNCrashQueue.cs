/*
 * Keeps reports made while offline in a text file under the persistent data path and replays them
 * later through LogNCrashManager. Enqueue appends one JSON object per line. Dequeue reads every
 * line and resends those from a PlayerPrefs offset onward. It stores the offset after each line,
 * so an interrupted replay resumes where it stopped, and it deletes the file once all lines have
 * been sent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using UnityEngine;

namespace Toast.LogNCrash.Implementation
{
    public class LogNCrashQueue : MonoBehaviour
    {
        private static LogNCrashQueue instance = null;
        private static readonly string UNITY_GAME_OBJECT_NAME = "LogNCrashQueue";

        public static LogNCrashQueue Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = FindObjectOfType(typeof(LogNCrashQueue)) as LogNCrashQueue;

                    if (!instance)
                    {
                        var obj = new GameObject { name = UNITY_GAME_OBJECT_NAME };
                        instance = obj.AddComponent(typeof(LogNCrashQueue)) as LogNCrashQueue;
                        DontDestroyOnLoad(instance);
                    }
                }

                return instance;
            }
        }

        public void Enqueue(string type, string condition, string stacktrace = null)
        {
            Debug.Log(Application.persistentDataPath);
            Debug.Log("Type : " + type);
            Debug.Log("condition : " + condition);
            Debug.Log("stacktrace : " + stacktrace);

            // FileMode.Append creates the file when it is missing and writes at its end.
            FileStream fs = new FileStream(Path.Combine(Application.persistentDataPath, fileName), FileMode.Append, FileAccess.Write);

            StreamWriter sw = new StreamWriter(fs);

            // Trace newlines become <br> here and Dequeue turns them back. JavaScriptStringEncode
            // also escapes newlines in condition, so each record stays on one line, and it turns a
            // null trace into an empty string.
            if (stacktrace != null)
                stacktrace = stacktrace.Replace("\n", "<br>");

            string msg = "{\"type\":\"" + type + "\"," + 
                "\"condition\":\"" + HttpUtility.JavaScriptStringEncode(condition) + "\"," + 
                "\"stacktrace\":\"" + HttpUtility.JavaScriptStringEncode(stacktrace) + "\"}";

            sw.WriteLine(msg);
            sw.Flush();
            sw.Close();

            fs.Close();
        }

        public void Dequeue()
        {
            List<string> log_list = new List<string>();

            if (File.Exists(Path.Combine(Application.persistentDataPath, fileName)))
            {
                FileStream fs = new FileStream(Path.Combine(Application.persistentDataPath, fileName), FileMode.Open, FileAccess.Read);

                StreamReader sr = new StreamReader(fs);

                string contents = string.Empty;

                while (true)
                {
                    contents = sr.ReadLine();

                    if (contents == null)
                        break;

                    log_list.Add(contents);
                }

                sr.Close();
                fs.Close();
            }

            // The offset counts lines already resent and survives restarts through PlayerPrefs.
            int seek = PlayerPrefs.GetInt(seekKey, 0);

            if (log_list.Count != 0)
            {
                for (int i = log_list.Count, j = seek; j < i; j++)
                {
                    var json = JSON.Parse(log_list[j]);

                    string strack = json["stacktrace"];

                    if (strack != null)
                        strack = strack.Replace("<br>", "\n");

                    Debug.Log("Type : " + json["type"]);
                    Debug.Log("condition : " + json["condition"]);
                    Debug.Log("stacktrace : " + strack);
                    
                    // An empty trace marks a record that was queued without one, so it is resent
                    // as a plain report with the condition as its body.
                    if (strack == string.Empty)
                    {
                        Debug.Log("stacktrace is empty");
                        LogNCrashManager.Instance.exceptionReport(json["type"], json["condition"]);
                    }
                    else
                        LogNCrashManager.Instance.exceptionReport(json["type"], json["condition"], json["condition"], strack);

                    seek++;

                    PlayerPrefs.SetInt(seekKey, seek);
                }
            }

            // Once the offset reaches the line count, the file is deleted and the offset reset; in
            // the example, 3 >= 3 clears both. A nonzero offset with no file also resets the
            // offset.
            if (seek >= log_list.Count && seek != 0)
            {
                File.Delete(Path.Combine(Application.persistentDataPath, fileName));

                seek = 0;
                PlayerPrefs.SetInt(seekKey, seek);
            }
        }
        /// <summary>
        /// Enqueue and Dequeue must use the same file name and key, or queued reports are not
        /// found.
        /// </summary>
        public string fileName = "exception.txt";
        public string seekKey = "LogNCrashFileSeek";
    }
}
