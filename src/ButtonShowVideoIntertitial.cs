/*
 * Labels its button "Show Video Interstitial", and each click asks the shared AdsManager to show
 * video ads.
 */
using UnityEngine;
using TalroDor.Ads;

public class ButtonShowVideoIntertitial : ButtonBase {

    // Use this for initialization
    private void Start () {
        SetText("Show Video Interstitial");
    }

    public override void OnClicked()
    {
        AdsManager.instance.ShowVideoAds();
    }
}
