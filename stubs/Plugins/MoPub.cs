// Stand-in for the MoPub ad network's Unity plug-in: MoPub, MoPubManager and MoPubAdPosition.
// Nothing is shown; each call logs the ad and raises the events the game listens to.
using System;
using UnityEngine;

public enum MoPubAdPosition
{
	BottomCenter,
	Centered,
}

public class MoPub
{
	static bool _LoadedInterstitial;

	public static void createBanner(string adUnitId, MoPubAdPosition position)
	{
		Debug.Log("MoPub: banner " + adUnitId + " created at " + position + ", shown");
	}

	public static void showBanner(string adUnitId, bool shouldShow)
	{
		Debug.Log("MoPub: banner " + adUnitId + (shouldShow ? " shown" : " hidden"));
	}

	public static void requestInterstitialAd(string adUnitId, string keywords)
	{
		Debug.Log("MoPub: interstitial " + adUnitId + " requested");
		_LoadedInterstitial = true;
		MoPubManager.RaiseLoaded(adUnitId);
	}

	/// <summary>
	/// Shows the loaded interstitial; with none loaded (never, already shown or expired) nothing shows.
	/// </summary>
	public static void showInterstitialAd(string adUnitId)
	{
		if (!_LoadedInterstitial)
		{
			Debug.Log("MoPub: interstitial " + adUnitId + " not loaded");
			return;
		}
		_LoadedInterstitial = false;
		Debug.Log("MoPub: interstitial " + adUnitId + " shown");
		MoPubManager.RaiseShownAndDismissed(adUnitId);
	}

	/// <summary>
	/// The network lets the loaded interstitial expire, as it does after a while (a test's call).
	/// </summary>
	public static void ExpireInterstitialAd(string adUnitId)
	{
		_LoadedInterstitial = false;
		Debug.Log("MoPub: interstitial " + adUnitId + " expired");
		MoPubManager.RaiseExpired(adUnitId);
	}
}

public class MoPubManager
{
	static Action<string> _Loaded;
	static string _Pending;

	/// <summary>
	/// An ad that loaded before anyone listened is reported to the first listener.
	/// </summary>
	public static event Action<string> onInterstitialLoadedEvent
	{
		add
		{
			_Loaded += value;
			if (_Pending != null) RaiseLoaded(_Pending);
		}
		remove { _Loaded -= value; }
	}
	public static event Action<string> onInterstitialShownEvent;
	public static event Action<string> onInterstitialExpiredEvent;
	public static event Action<string> onInterstitialDismissedEvent;
	public static event Action<string> onInterstitialClickedEvent;

	internal static void RaiseLoaded(string adUnitId)
	{
		_Pending = _Loaded == null ? adUnitId : null;
		if (_Loaded != null) _Loaded(adUnitId);
	}

	internal static void RaiseExpired(string adUnitId)
	{
		if (onInterstitialExpiredEvent != null) onInterstitialExpiredEvent(adUnitId);
	}

	internal static void RaiseShownAndDismissed(string adUnitId)
	{
		if (onInterstitialShownEvent != null) onInterstitialShownEvent(adUnitId);
		if (onInterstitialDismissedEvent != null) onInterstitialDismissedEvent(adUnitId);
	}
}
