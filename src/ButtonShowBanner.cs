/*
 * Labels its button "Show Banner", and each click asks the shared AdsManager to show the banner.
 */
using UnityEngine;
using TalroDor.Ads;

public class ButtonShowBanner : ButtonBase {

    // Use this for initialization
    private void Start () {
        SetText("Show Banner");
    }

    public override void OnClicked()
    {
        AdsManager.instance.ShowBanner();
    }
}
