// Stand-in for the TalkingData game analytics SDK (TalkingDataGA): every call is recorded, nothing
// is sent.
public static class TalkingDataGA
{
	public static void OnRegister(string accountId)
	{
		SdkCalls.Record("TalkingDataGA.OnRegister(" + accountId + ")");
	}

	public static void OnCreateRole(string accountId)
	{
		SdkCalls.Record("TalkingDataGA.OnCreateRole(" + accountId + ")");
	}

	public static void OnLogin(string accountId)
	{
		SdkCalls.Record("TalkingDataGA.OnLogin(" + accountId + ")");
	}
}
