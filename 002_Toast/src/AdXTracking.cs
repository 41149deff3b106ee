/// <summary>
/// Static entry points for reporting app opens and tracking events. Every method body is empty, so
/// calls have no effect.
/// </summary>
public class AdXTracking 
{
public static void reportAppOpen(string AppKey, string clientID, string iTunesID)
	{
	}
public static void SendAdXEvent(string AppKey, string clientID, string eventname, string valuestr, string currency, string custom_data)
	{

	}
public static void  SendAdXEvent(string AppKey, string clientID, string eventname, string valuestr, string currency)
    {
    }
};
