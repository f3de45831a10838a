/*
 * Claims a free reward. A rewarded video is shown on entry. Once the socket to the server of type
 * "free" opens and the video counts as watched, the user's data is sent with prefix "free". A
 * reply containing "get" saves the returned user, closes the socket and returns to the menu, while
 * "failed-time" opens a notice panel. Socket callbacks only set flags that Update acts on, because
 * events arrive outside Unity's main thread.
 */
using System.Collections;
using TalroDor.Ads;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using WebSocketSharp;

public class FreeScript : MonoBehaviour
{
    public GameObject InformPanel;
    public GameObject InformPanel2;
    private WebSocket ws;
    private bool reconnect;
    private int retry;
    private bool send_msg;
    private bool watched;

    [SerializeField]
    private string placementId = "rewardedVideo";
    public Transform loadingbar;
    private bool change_scene;
    private bool show_information;
    private bool show_information2;

    void Awake()
    {
        // The server is the first list entry whose type is "free", compared in lower case.
        ws = new WebSocket("ws://" + GlobalControl.Instance.ServerList.Find(x => x.type.ToLower() == "free").ip);
        ws.Origin = "http://app.example";
        ws.OnOpen += Ws_OnOpen;
        ws.OnMessage += Ws_OnMessage;
        ws.OnError += Ws_OnError;
        ws.OnClose += Ws_OnClose;

    }
    void Start()
    {
        // When no video is ready, video_failed is recorded and the reward is allowed anyway. A
        // ready video counts only if its callback reports success.
        if (AdsManager.instance.IsReadyRewardedVideo())
        {
            AdsManager.instance.ShowRewardedVideo(delegate (bool success)
            {
                if (success)
                {
                    Watched();
                }
            });
        }
        else
        {
            GlobalControl.Instance.video_failed = true;
            Watched();
        }
        ws.Connect();
    }
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (!reconnect)
            {
                ws.CloseAsync();
            }
            SceneManager.LoadScene("MenuScene");
        }
        // Each panel flag is cleared after one activation.
        if (show_information)
        {
            InformPanel.SetActive(true);
            show_information = false;
        }
        if (show_information2)
        {
            InformPanel2.SetActive(true);
            show_information2 = false;
        }

        // An open socket sets send_msg. The send then waits in FreeMessage until the video is
        // watched.
        if (send_msg)
        {
            send_msg = false;
            StartCoroutine(FreeMessage());
        }

        if (reconnect)
        {
            reconnect = false;
            if (!ws.IsAlive)
            {
                StartCoroutine(WsReconnect());
            }
        }

        // Set after the reward reply or by ButtonClick, so the menu loads on the next frame.
        if (change_scene)
        {
            SceneManager.LoadScene("MenuScene");
        }

        // Spins the loading indicator at 200 degrees per second.
        loadingbar.transform.Rotate(Vector3.forward * 200 * Time.deltaTime);
    }
    /// <summary>
    /// Polls once per frame until watched, then waits one more second. It sends only if the user
    /// has email, device_id, google_id, name and avatar_url values; if a reconnect is pending it
    /// shows the second panel instead.
    /// </summary>
    private IEnumerator FreeMessage()
    {
        while (!watched)
        {
            yield return null;
        }

        yield return new WaitForSeconds(1);

        if (GlobalControl.Instance.User != null && !GlobalControl.Instance.User.email.IsNullOrEmpty() && !GlobalControl.Instance.User.device_id.IsNullOrEmpty() &&
            !GlobalControl.Instance.User.google_id.IsNullOrEmpty() && !GlobalControl.Instance.User.name.IsNullOrEmpty() && !GlobalControl.Instance.User.avatar_url.IsNullOrEmpty())
        {
            // prefix is set on the shared global user object itself before it is serialized.
            UserData userdata = GlobalControl.Instance.User;
            userdata.prefix = "free";
            string msg = JsonUtility.ToJson(userdata);
            if (!reconnect)
            {
                ws.Send(msg);
            }
            else
            {
                show_information2 = true;
            }
        }
    }
    /// <summary>
    /// Retries up to five times, five seconds apart, then gives up without any message.
    /// </summary>
    private IEnumerator WsReconnect()
    {
        while (!ws.IsAlive)
        {
            if (retry < 5)
            {
                ws.Connect();
                reconnect = false;
                retry++;
                yield return new WaitForSeconds(5);
            }
            else
            {
                break;
            }
        }
    }
    private void Ws_OnMessage(object sender, MessageEventArgs e)
    {
        string msg = e.Data;
        // Any message containing "get" is the rewarded user, which is saved before the scene is
        // left.
        if (msg.Contains("get"))
        {
            UserData userdata = JsonUtility.FromJson<UserData>(msg);
            SaveUser(userdata);
            ws.CloseAsync();
            change_scene = true;
        }
        else if (msg.Equals("failed-time"))
        {
            show_information = true;
        }
    }
    private void Ws_OnOpen(object sender, System.EventArgs e)
    {
        // Opening the socket triggers the claim through Update, and a successful open resets the
        // retry budget.
        send_msg = true;
        reconnect = false;
        retry = 0;
    }
    private void Ws_OnClose(object sender, CloseEventArgs e)
    {
        // A close while leaving the scene is expected, so it does not start reconnecting.
        if (!change_scene)
        {
            reconnect = true;
        }
    }
    private void Ws_OnError(object sender, WebSocketSharp.ErrorEventArgs e)
    {
    }

    private void Watched()
    {
        watched = true;
    }
    private void SaveUser(UserData userdata)
    {
        GlobalControl.Instance.User = userdata;
    }
    /// <summary>
    /// The menu loads on the next Update. The socket is closed unless a reconnect is pending.
    /// </summary>
    public void ButtonClick()
    {
        change_scene = true;
        if (!reconnect)
        {
            ws.CloseAsync();
        }
    }
}
