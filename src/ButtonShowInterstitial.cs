/*
 * Labels its button "Show Interstitial", and each click asks the shared AdsManager to show an
 * interstitial ad.
 */
using UnityEngine;
using TalroDor.Ads;

public class ButtonShowInterstitial : ButtonBase {

    // Use this for initialization
    private void Start () {
        SetText("Show Interstitial");
    }

    public override void OnClicked()
    {
        AdsManager.instance.ShowInterstitial();
    }
}
