/*
 * Labels its button and, on click, asks AdsManager for a rewarded video, then logs the success
 * flag passed to the callback.
 */
using UnityEngine;
using TalroDor.Ads;

public class ButtonShowRewardedVideo : ButtonBase {

    // Use this for initialization
    private void Start () {
        SetText("Show Rewarded Video");
    }

    public override void OnClicked()
    {
        AdsManager.instance.ShowRewardedVideo((b) => { print("rewarded video success ? ===> " + b); });
    }
}
