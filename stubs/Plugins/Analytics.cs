// Stand-in for the analytics service: each hit is logged, nothing is sent.
using UnityEngine;

public class Analytics : Singleton<Analytics>
{
	public void SendEvent(string category, string action, string label, long value = 0)
	{
		Debug.Log(string.Format("Analytics: event {0}/{1}/{2}/{3}", category, action, label, value));
	}

	public void SendScreen(string screen)
	{
		Debug.Log("Analytics: screen " + screen);
	}

	public void Disconnect()
	{
		Debug.Log("Analytics: disconnect");
	}
}
