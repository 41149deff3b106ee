/*
 * Singleton that writes Unity log output to one file per UTC day through LogWriter. Enabling
 * registers LogWriter.CacheLog as the log callback, then loads the current day's file into the
 * cache and writes it back. AdvancedTime must be called repeatedly; on every 3600th call it saves
 * the cache. If the UTC date has moved on, it saves under the previous day's name, clears the
 * cache and switches to the new date.
 */
using UnityEngine;
using System;
using System.Runtime.InteropServices;

public class LogController
{
	const int _kTICK = 60 * 60;
	int _tick;

	static LogController _inst;

	private LogController() {
	}

	public static LogController Inst {
		get {
			if (_inst == null) {
				_inst = new LogController();
			}

			return _inst;
		}
	}

	bool _enable;
	public bool Enable {
		get { return _enable; }
		set {
			_enable = value;
			if (_enable) {
				Application.RegisterLogCallback(LogWriter.CacheLog);
				LastLoadedDate = CurrentDate;
				LogWriter.Load(GetFileNameFromDate(LastLoadedDate));
				LogWriter.Save(GetFileNameFromDate(LastLoadedDate));
			}
		}
	}

	DateTime LastLoadedDate { get; set; }

	DateTime CurrentDate { get { return new DateTime(DateTime.UtcNow.Year, DateTime.UtcNow.Month, DateTime.UtcNow.Day, 0,0,0); } }

	public void AdvancedTime()
	{
		if (!Enable) {
			return;
		}
		// The pre-increment means the work runs on call 3600, 7200 and so on, never on the first
		// call.
		if ((++_tick) < _kTICK) {
			return;
		}

		_tick = 0;

		// Dates are midnight UTC values, so any later year, month or day means the day changed.
		if (CurrentDate.Year > LastLoadedDate.Year || 
		    CurrentDate.Month > LastLoadedDate.Month || 
		    CurrentDate.Day > LastLoadedDate.Day) {
			SaveAndFlush();
		}
		else {
			LogWriter.Save(GetFileNameFromDate(LastLoadedDate));
		}
	}

	void SaveAndFlush()
	{
		LogWriter.Save(GetFileNameFromDate(LastLoadedDate));
		LogWriter.Flush();
		LastLoadedDate = CurrentDate;
	}

	string GetFileNameFromDate(DateTime dt)
	{
		return string.Format("{0}_{1}_{2}.txt", dt.Year, dt.Month, dt.Day);
	}
}
