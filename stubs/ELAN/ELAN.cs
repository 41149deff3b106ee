// Stand-in for the ELAN local notification plugin (Android): sending and cancelling a
// notification are recorded with SdkCalls; nothing is scheduled on a device.
using UnityEngine;

public class ELANNotification : MonoBehaviour
{
	public string title;
	public string message;
	public int ID;
	public int delay;

	public void send()
	{
		SdkCalls.Record("ELANNotification.send(" + ID + ", " + title + ", " + message + ", " + delay + ")");
	}
}

public static class ELANManager
{
	public static void CancelLocalNotification(int id)
	{
		SdkCalls.Record("ELANManager.CancelLocalNotification(" + id + ")");
	}
}
