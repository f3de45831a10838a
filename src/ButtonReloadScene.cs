/*
 * Labels its button and, on click, starts reloading the active scene asynchronously in single
 * mode, then subscribes a do-nothing handler to AdsManager's static interstitial-closed event.
 */
using UnityEngine;
using TalroDor.Ads;
using UnityEngine.SceneManagement;

public class ButtonReloadScene : ButtonBase
{

    // Use this for initialization
    private void Start()
    {
        SetText("Reload Scene");
    }

    public override void OnClicked()
    {
        SceneManager.LoadSceneAsync(SceneManager.GetActiveScene ().name, LoadSceneMode.Single);
        AdsManager.OnVideoInterstitialClosed += OnVideoInterstitialClosed;
    }

    private void OnVideoInterstitialClosed()
    {

    }
}
