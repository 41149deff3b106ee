// Stand-in for the Perftest performance-test service's client: the start call (app key, user,
// game id and version) is recorded, nothing is sent.
public static class PerftestManager
{
	public static void J(string appKey, string userId, string gameId, string gameVersion)
	{
		SdkCalls.Record("PerftestManager.J(" + appKey + ", " + userId + ", " + gameId + ", " + gameVersion + ")");
	}
}
