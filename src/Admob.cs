/*
 * Static helpers over AdsManager.instance for banner and interstitial ads: an interstitial is
 * shown only when one is reported ready, and once SubscribeEvents has run, each closed
 * interstitial triggers another readiness check.
 */
using TalroDor.Ads;
using UnityEngine;

class Admob
{
    public static void SubscribeEvents()
    {
        AdsManager.OnInterstitialClosed += AdsManager_OnInterstitialClosed;
    }

    private static void AdsManager_OnInterstitialClosed()
    {
        AdsManager.instance.IsReadyInterstitial();
    }

    public static void HideBottomBanner()
    {
        AdsManager.instance.HideBanner();
    }

    public static void ShowInterstitial()
    {
        if (AdsManager.instance.IsReadyInterstitial())
        {
            AdsManager.instance.ShowInterstitial();
        }
    }

    public static void ShowBottomBanner()
    {
        AdsManager.instance.ShowBanner();
    }
}
