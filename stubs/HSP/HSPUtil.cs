// Stand-in for the sign-in platform's (HSP) utilities, web UI launcher and game log: country and
// carrier of the device (none here unless set), the terms dialog (answered as agreed: there is no
// dialog to show), web pages (recorded, nothing shown), and game log data (recorded).
using System.Collections.Generic;

public static class HSPUtil
{
	public interface HSPAlertViewWithToastTermsCB
	{
		void onCheckResult(bool agreeTrueFalse);
	}

	public interface HSPAlertViewWithAgeRequirementCB
	{
	}

	public interface HSPJogaWebViewCB
	{
	}

	public interface HSPAddressBookInfoCB
	{
	}

	public enum HSPAgeRequirement
	{
	}

	public enum HSPJogaResult
	{
	}

	/// <summary>The device's country code; empty (unknown) unless a host or test sets it.</summary>
	public static string CountryCode = string.Empty;
	/// <summary>The device's carrier name; empty (no carrier) unless a host or test sets it.</summary>
	public static string CarrierName = string.Empty;

	public static string GetCountryCode()
	{
		return CountryCode;
	}

	public static string GetCarrierName()
	{
		return CarrierName;
	}

	public static void AlertViewWithToastTerms(HSPAlertViewWithToastTermsCB callback)
	{
		SdkCalls.Record("HSPUtil.AlertViewWithToastTerms()");
		SdkCalls.Answer(delegate() { callback.onCheckResult(true); });
	}
}

public class HSPUiUri
{
	public readonly string Name;
	public readonly Dictionary<string, string> Parameters = new Dictionary<string, string>();

	public HSPUiUri(string name)
	{
		Name = name;
	}

	public void SetParameter(string key, string value)
	{
		Parameters[key] = value;
	}
}

public static class HSPUiFactory
{
	public static HSPUiUri GetUiUri(string name)
	{
		return new HSPUiUri(name);
	}
}

public class HSPUiLauncher
{
	public interface HSPUiEventListener
	{
	}

	static readonly HSPUiLauncher _instance = new HSPUiLauncher();

	public readonly List<HSPUiEventListener> Listeners = new List<HSPUiEventListener>();

	public static HSPUiLauncher GetInstance()
	{
		return _instance;
	}

	public void AddUiEventListener(HSPUiEventListener listener)
	{
		Listeners.Add(listener);
	}

	/// <summary>Records the page asked for; no page is shown here, so it answers false.</summary>
	public bool Launch(HSPUiUri uri)
	{
		string parameters = string.Empty;
		foreach (KeyValuePair<string, string> p in uri.Parameters)
			parameters += ", " + p.Key + "=" + p.Value;
		SdkCalls.Record("HSPUiLauncher.Launch(" + uri.Name + parameters + ")");
		return false;
	}
}

public static class HSPBip
{
	public static void ReportGameLogData(string logType, Dictionary<string, string> data)
	{
		string fields = string.Empty;
		foreach (KeyValuePair<string, string> p in data)
			fields += ", " + p.Key + "=" + p.Value;
		SdkCalls.Record("HSPBip.ReportGameLogData(" + logType + fields + ")");
	}
}
