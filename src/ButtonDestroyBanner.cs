/*
 * Labels its button "Destroy Banner", and each click asks the shared AdsManager to destroy the
 * banner.
 */
using UnityEngine;
using TalroDor.Ads;

public class ButtonDestroyBanner : ButtonBase {

    // Use this for initialization
    private void Start () {
        SetText("Destroy Banner");
    }

    public override void OnClicked()
    {
        AdsManager.instance.DestroyBanner();
    }
}
