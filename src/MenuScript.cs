/*
 * Runs the main menu: it shows the user's points, counts menu visits, sets up ad events once per
 * run, shows a banner and, after a failed video, an interstitial, and shows an update panel when
 * the app version differs from the one the server sent. Each frame it derives a ten-minute
 * cooldown for the free coins button from the user's last_time in Unix seconds. State shared
 * across scenes lives in GlobalControl.Instance, so its flags and counter persist between visits.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Advertisements;
using System;
using WebSocketSharp;
using GooglePlayGames;
using DG.Tweening;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

public class MenuScript : MonoBehaviour
{
    public Text points;
    public GameObject coins_button;
    public Text coins_button_text;
    public GameObject InformPanelUpdate;
    public GameObject InformPanel;
    public Text InformText;
    public GameObject AdblockDetectorPanel;

    private void Awake()
    {
        points.text = GlobalControl.Instance.User.points.ToString();
        // The counter grows by one per menu load, and Start resets it to zero once it reaches ten.
        GlobalControl.Instance.counter += 1;
    }

    private void Start()
    {

        // The flag lives in GlobalControl, so subscription happens once even though this menu
        // loads many times.
        if (!GlobalControl.Instance.events)
        {
            Admob.SubscribeEvents();
            GlobalControl.Instance.events = true;
        }
        if (adblockcheck())
        {
            AdblockDetectorPanel.SetActive(true);
        }
        Admob.ShowBottomBanner();
        if (GlobalControl.Instance.counter >= 10)
        {
            GlobalControl.Instance.counter = 0;
        }
        // When video_failed is set, an interstitial is shown on this menu visit and the flag is
        // cleared so it shows only once.
        if (GlobalControl.Instance.video_failed)
        {
            Admob.ShowInterstitial();
            GlobalControl.Instance.video_failed = false;
        }
        if (Application.version != GlobalControl.Instance.version)
        {
            InformPanelUpdate.SetActive(true);
        }   

    }

    void Update()
    {
        DateTime epochStart = new System.DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        // Seconds since the Unix epoch, truncated to int, in the same unit as last_time.
        int cur_time = (int)(System.DateTime.UtcNow - epochStart).TotalSeconds;

        int time = cur_time - GlobalControl.Instance.User.last_time;

        // A negative difference means the device clock is behind the saved last_time, so the
        // button is disabled and automatic time is requested.
        if (time < 0)
        {
            coins_button.GetComponent<Button>().interactable = false;
            coins_button_text.text = "Set auto time";
        }

        else if (time < 600)
        {
            // Remaining cooldown: e.g. 125 seconds elapsed leaves 475, shown as 7:55.
            time = 600 - time;
            int min = Mathf.FloorToInt(time / 60);
            int sec = Mathf.FloorToInt(time - min * 60);

            string formatTime = string.Format("{0:0}:{1:00}", min, sec);

            coins_button.GetComponent<Button>().interactable = false;
            coins_button_text.text = formatTime;
        }
        else
        {
            coins_button.GetComponent<Button>().interactable = true;
            coins_button_text.text = "Free coins";
        }

        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Application.Quit();
        }
    }

    public void InformButton()
    {
        InformPanel.SetActive(false);
    }


    public void ButtonClick(string scene)
    {
        SceneManager.LoadScene(scene);
    }

    public void ButtonUpdateClick()
    {
        Application.OpenURL("https://play.google.com/store/apps/details?id=com.zalsavo.Bulletshot");
        Application.Quit();
    }


    public void ButtonFacebookClick()
    {
        Application.OpenURL("https://www.facebook.com/bulletshotapp/");
    }

    public void ButtonTwitterClick()
    {
        Application.OpenURL("https://twitter.com/bulletshotapp");
    }

    /// <summary>
    /// Reports ad blocking when the hosts file mentions "admob" in any letter case; any read
    /// failure counts as no blocking.
    /// </summary>
    private bool adblockcheck()
    {
        try
        {
            string fileText = System.IO.File.ReadAllText("/etc/hosts");
            Debug.Log(fileText);
            if (fileText != null && !string.IsNullOrEmpty(fileText) && fileText.ToLower().Contains("admob"))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        catch
        {
            return false;
        }

    }

}
