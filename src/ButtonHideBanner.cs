/*
 * Labels its button "Hide Banner", and each click asks the shared AdsManager to hide the banner.
 */
using UnityEngine;
using TalroDor.Ads;

public class ButtonHideBanner : ButtonBase {

    // Use this for initialization
    private void Start () {
        SetText("Hide Banner");
    }

    public override void OnClicked()
    {
        AdsManager.instance.HideBanner();
    }
}
