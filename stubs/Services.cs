// Stand-in for the ad, recording, sign-in, time and country services: a plain stand-in. Ads log
// what would show (nothing was bought here, so ads show); nothing records; nobody is signed in; the
// time server's time is this machine's clock; the country is this machine's region.
using System;
using System.Globalization;
using UnityEngine;

namespace GoogleMobileAds.Api
{
    public enum AdPosition { Top, Bottom }
}

public static class AdManager
{
    public static bool IsBannerAdAvailable(GoogleMobileAds.Api.AdPosition position) { return true; }
    public static bool ShouldShowAds() { return true; }
    public static void ShowBannerAd(GoogleMobileAds.Api.AdPosition position) { Debug.Log("Ad: banner at " + position); }
    public static void DestroyBannerAd() { Debug.Log("Ad: banner removed"); }
    public static void ShowGameExitAd() { Debug.Log("Ad: game exit ad"); }
}

public static class Everyplay
{
    public static bool IsRecording() { return false; }
}

public class EveryplayManager : MonoBehaviour
{
    public static bool EnableEveryplay;
    public static EveryplayManager Instance;
    public static void StopRecord() { }
}

public static class GoogleAvatar
{
    public static Texture2D image = null;
    public static bool imageIsDefault = true;
}

// The time server: this machine's clock, in ms since 1970 (UTC).
public static class TimeServer
{
    public static long GetTime() { return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(); }
}

// The country lookup: this machine's region as a two-letter code, none for the invariant region ("IV").
public static class CountryService
{
    public static string GetCountry()
    {
        string region = RegionInfo.CurrentRegion.TwoLetterISORegionName;
        return region == "IV" ? null : region.ToLowerInvariant();
    }
}
