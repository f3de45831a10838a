// Stand-in for the TalroDor.Ads ad mediation plugin. No ad network is reachable here, so no ad is
// ever ready: IsReadyInterstitial and IsReadyRewardedVideo answer false, ShowRewardedVideo calls
// back with false, and the banner, interstitial and video calls print what they were asked.
using System;
using UnityEngine;

namespace TalroDor.Ads
{
    /// <summary>The ad unit ids; this stand-in holds none.</summary>
    [Serializable]
    public class ADIDS { }

    /// <summary>Finds the T in the scene, or makes one that is kept across scenes.</summary>
    public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        static T current;
        public static T instance
        {
            get
            {
                if (current == null) current = FindObjectOfType<T>();
                if (current == null)
                {
                    var go = new GameObject(typeof(T).Name);
                    current = (T)go.AddComponent(typeof(T));
                    DontDestroyOnLoad(go);
                }
                return current;
            }
        }
    }

    public class AdsManager : Singleton<AdsManager>
    {
        public ADIDS adIds = new ADIDS();
        public static event Action OnInterstitialClosed;
        public static event Action OnVideoInterstitialClosed;

        static void Say(string what) { Debug.Log("[ads] " + what); }

        public bool IsReadyInterstitial() { Say("IsReadyInterstitial: False"); return false; }
        public bool IsReadyRewardedVideo() { Say("IsReadyRewardedVideo: False"); return false; }
        public void ShowBanner() { Say("ShowBanner"); }
        public void HideBanner() { Say("HideBanner"); }
        public void DestroyBanner() { Say("DestroyBanner"); }
        public void ShowInterstitial() { Say("ShowInterstitial: none ready"); }
        public void ShowVideoAds() { Say("ShowVideoAds: none ready"); }
        public void ShowRewardedVideo(Action<bool> callback) { Say("ShowRewardedVideo: none ready"); callback(false); }
    }
}
