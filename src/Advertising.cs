/*
 * Static wrappers around MoPub for a bottom banner, a centered rectangle and an interstitial ad.
 * Each banner-style ad is created on its first show call and only toggled with showBanner after
 * that. The interstitial flow starts with InitInterstitial, which requests an ad and subscribes
 * handlers. The loaded handler sets a flag that ShowInterstitial checks, and the dismissed and
 * expired handlers clear it and request the next ad.
 */
using UnityEngine;

public class Advertising
{
    /// <summary>
    /// Shared by the header and footer methods, which use the same banner id and position, so both
    /// control one banner.
    /// </summary>
    private static bool _InitAdBanner;

    private static bool _InitAdGenRect;

    /// <summary>
    /// -1 marks that no view has been set up yet.
    /// </summary>
    private static int IMobileViewId = -1;
    public static void ShowAdGenHeader()
    {
        if (_InitAdBanner)
        {
            MoPub.showBanner(Define.MOPUB_ID_BANNER, true);
        }
        else
        {
            _InitAdBanner = true;
            MoPub.createBanner(Define.MOPUB_ID_BANNER, MoPubAdPosition.BottomCenter);
        }
    }

    public static void HideAdGenHeader()
    {
        MoPub.showBanner(Define.MOPUB_ID_BANNER, false);

    }

    public static void ShowAdGenFooter()
    {
        if (_InitAdBanner)
        {
            MoPub.showBanner(Define.MOPUB_ID_BANNER, true);
        }
        else
        {
            _InitAdBanner = true;
            MoPub.createBanner(Define.MOPUB_ID_BANNER, MoPubAdPosition.BottomCenter);
        }
    }

    public static void HideAdGenFooter()
    {
        MoPub.showBanner(Define.MOPUB_ID_BANNER, false);
    }

    private static string ADGRectangleName = "ADGRectangle";

    public static void ShowAdGenRect()
    {
        if (_InitAdGenRect)
        {
            MoPub.showBanner(Define.MOPUB_ID_RECTANGLE, true);
        }
        else
        {
            _InitAdGenRect = true;
            MoPub.createBanner(Define.MOPUB_ID_RECTANGLE, MoPubAdPosition.Centered);
        }
    }

    /// <summary>
    /// The rectangle is hidden only if it was ever created, and the footer banner is then shown,
    /// which creates the banner if it doesn't exist yet.
    /// </summary>
    public static void HideAdGenRect()
    {
        if (_InitAdGenRect) MoPub.showBanner(Define.MOPUB_ID_RECTANGLE, false);

        ShowAdGenFooter();
    }

    public static void ChangePosAdGenRect(int y)
    {

    }

    private static int GetRectCenterX()
    {
        return (0);
    }

    private static RectangleWebView GetRectangleWebView()
    {
        // Returns null when no object has this name or it lacks a RectangleWebView component.
        GameObject webView = GameObject.Find(ADGRectangleName);
        if (webView)
        {
            RectangleWebView comp = webView.GetComponent<RectangleWebView>();
            if (comp) return (comp);
        }
        return (null);
    }

    private static int ScalingMarginX(int x)
    {
        // Multiplying before dividing means the ratio isn't truncated first when the values are
        // integers.
        return ((int)(x * Screen.width / Define.BASE_SCREEN_WIDTH));
    }

    private static int ScalingMargin(int y)
    {
        return ((int)(y * Screen.height / Define.BASE_SCREEN_HEIGHT));
    }

    public static void DestroyAdGen()
    {
    }

    public static void SetupIMobile()
    {
        if (IMobileViewId == -1)
        {
        }
    }

    public static void SetVisibleIMobile(bool visible)
    {
    }

    public static void ShowInterstitial()
    {
        // Without a loaded ad, the shown handler is called directly, which only logs, and no new
        // request is made here.
        if (_LoadedInterstitial)
        {
            MoPub.showInterstitialAd(Define.MOPUB_ID_INTERSTITIAL);
        }
        else
        {
            onInterstitialShownEvent(string.Empty);
        }
    }

    public static void InitInterstitial()
    {
        MoPub.requestInterstitialAd(Define.MOPUB_ID_INTERSTITIAL, string.Empty);

        // Each call adds these handlers again, so repeated calls make every event run its handler
        // more than once.
        MoPubManager.onInterstitialLoadedEvent += onInterstitialLoadedEvent;
        MoPubManager.onInterstitialShownEvent += onInterstitialShownEvent;
        MoPubManager.onInterstitialExpiredEvent += onInterstitialExpiredEvent;
        MoPubManager.onInterstitialDismissedEvent += onInterstitialDismissedEvent;
        MoPubManager.onInterstitialClickedEvent += onInterstitialClickedEvent;
    }

    /// <summary>
    /// Set only by the loaded event and cleared on dismissal or expiry.
    /// </summary>
    private static bool _LoadedInterstitial;

    private static void onInterstitialLoadedEvent(string str)
    {
        _LoadedInterstitial = true;
    }

    private static void onInterstitialShownEvent(string str)
    {
        Debug.Log("onInterstitialShownEvent");
    }

    private static void onInterstitialExpiredEvent(string str)
    {
        // An expired ad can't be shown, so a new one is requested.
        _LoadedInterstitial = false;
        MoPub.requestInterstitialAd(Define.MOPUB_ID_INTERSTITIAL, string.Empty);
        Debug.Log("onInterstitialExpiredEvent");
    }

    private static void onInterstitialDismissedEvent(string str)
    {
        // Clearing the flag and requesting again means a later ShowInterstitial call only shows
        // the newly loaded ad.
        _LoadedInterstitial = false;
        MoPub.requestInterstitialAd(Define.MOPUB_ID_INTERSTITIAL, string.Empty);
        Debug.Log("onInterstitialDismissedEvent");
    }

    private static void onInterstitialClickedEvent(string str)
    {
        Debug.Log("onInterstitialClickedEvent");
    }
}
