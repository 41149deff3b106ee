/*
 * Collects Unity log entries in one static StringBuilder and copies that text to files. CacheLog
 * drops entries the mask filters out. It appends each remaining entry as a block framed by a
 * separator chosen by type, with the type, a UTC timestamp, the message and the stack trace. Save
 * overwrites a file with the whole cache, Load appends an existing file's text to it, and Flush
 * empties it.
 */
using UnityEngine;
using System;
using System.IO;
using System.Text;

public static class LogWriter
{
	public static bool CacheChanged { get; private set; }

	public static void Flush()
	{
		// Setting Length to zero empties the builder without allocating a new one.
		_logs.Length = 0;
		CacheChanged = false;
	}

	const string _kTAG = "[ HKLog ] ";

	const string _kERROR_LINE = "!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!";
	const string _kWARNING_LINE = "===================================================================================";
	const string _kLOG_LINE = "------------------------------------------------------------------------------------";

	[Serializable]
	internal class LogMask {
		public bool EnableDebug;
		public bool EnableWarning;
		public bool EnableError;

		public LogMask() { }

		public LogMask(bool enableMessage, bool enableWarning, bool enableError) {
			EnableDebug = enableMessage;
			EnableWarning = enableWarning;
			EnableError = enableError;
		}

		/// <summary>
		/// Assert and Exception are grouped with Error; any other type always passes.
		/// </summary>
		public bool Filter(LogType type) {
			switch (type) {
			case LogType.Log: return EnableDebug;
			case LogType.Warning: return EnableWarning;
			case LogType.Error: 
			case LogType.Assert:
			case LogType.Exception: return EnableError;
			default:
				return true;
			}
		}
	}

	static LogMask _saveLogMask = new LogMask () { 
		EnableDebug = true,
		EnableWarning = true,
		EnableError = true,
	};

	static StringBuilder _logs = new StringBuilder();

	/// <summary>
	/// Only Error gets the error separator; Assert and Exception fall through to the plain log
	/// line.
	/// </summary>
	static string GetLine(LogType type) {
		switch (type) {
		case LogType.Error: return _kERROR_LINE;
		case LogType.Warning: return _kWARNING_LINE;
		default: return _kLOG_LINE;
		}
	}

	public static void CacheLog (string log, string stacktrace, LogType type)
	{
		if (!_saveLogMask.Filter(type)) {
			return;
		}
		// Leading and trailing newlines are removed so the fixed blank lines of the block are not
		// doubled.
		stacktrace = stacktrace.Trim('\n');

		_logs.Append(GetLine(type)).Append("\n")
			.Append(type).Append(" - ")
			.Append(DateTime.UtcNow).Append("\n\n")
			.Append(log).Append("\n\n")
			.Append(stacktrace).Append("\n")
			.Append(GetLine(type)).Append("\n\n")
			;
		CacheChanged = true;
	}



	public static void Save(string fileName)
	{
		// The file is replaced, not appended to, so it always equals the cache at that moment;
		// Load must run before the first Save of a day or earlier entries in the file are lost.
		File.WriteAllText(PathHelper.GetLogPath(fileName), _logs.ToString());
	}

	public static void Load(string fileName)
	{
		try {
			// A missing file leaves the cache unchanged; a read failure is reported with
			// Debug.LogError, which reaches CacheLog if it is registered.
			if (File.Exists(PathHelper.GetLogPath(fileName))) {
				string txt = File.ReadAllText(PathHelper.GetLogPath(fileName));
				_logs.Append(txt);
			}
		}
		catch (Exception e) {
			Debug.LogError(string.Format("{0}Fail to load.\n{1}", _kTAG, e));
		}
	}
}
