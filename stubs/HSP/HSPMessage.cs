// Stand-in for the sign-in platform's (HSP) messages and service properties: push notification
// and advertising push agreement settings are kept and answered back; the game server's address
// comes only from a setting (HSPServiceProperties.GameServerAddress), none by default.
using System;

public static class HSPMessage
{
	public interface HSPSetPushNotificationCB
	{
		void OnPushNotificationSet(HSPResult result);
	}

	public interface HSPSendPacketCB
	{
	}

	public static bool PushNotification;
	public static bool AdPushAgree;
	public static bool AdPushNight;

	public static void SetPushNotification(bool enable, HSPSetPushNotificationCB callback)
	{
		SdkCalls.Record("HSPMessage.SetPushNotification(" + enable + ")");
		PushNotification = enable;
		SdkCalls.Answer(delegate() { callback.OnPushNotificationSet(HSPResult.Success()); });
	}

	public static void SetAdPushAgreement(bool agree, bool night, bool showToast, Action<bool, bool, HSPResult> callback)
	{
		SdkCalls.Record("HSPMessage.SetAdPushAgreement(" + agree + ", " + night + ")");
		AdPushAgree = agree;
		AdPushNight = night;
		AnswerAdPush(callback);
	}

	public static void GetAdPushAgreement(Action<bool, bool, HSPResult> callback)
	{
		AnswerAdPush(callback);
	}

	/// <summary>The agreement dialog: none is shown here, so it answers the kept settings.</summary>
	public static void AlertAdPushAgreement(Action<bool, bool, HSPResult> callback)
	{
		SdkCalls.Record("HSPMessage.AlertAdPushAgreement()");
		AnswerAdPush(callback);
	}

	static void AnswerAdPush(Action<bool, bool, HSPResult> callback)
	{
		SdkCalls.Answer(delegate() { callback(AdPushAgree, AdPushNight, HSPResult.Success()); });
	}
}

public class HSPServiceProperties
{
	public interface HSPLoadServicePropertiesCB
	{
	}

	public enum HSPServerName
	{
		HSP_SERVERNAME_GAMESVR
	}

	/// <summary>The game server's address the platform hands out; set by a host or test, empty by default.</summary>
	public static string GameServerAddress = string.Empty;

	public string GetServerAddress(HSPServerName name)
	{
		return GameServerAddress;
	}
}
