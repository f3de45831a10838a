/*
 * Avatar-change screen that talks over a WebSocket to the server entry typed "codes". Socket
 * callbacks only set fields (show_information, information, avatar_id, reconnect), and Update
 * applies them to the UI and restarts the connection. A click sends the user's data with the
 * chosen avatar index. A reply containing "get" replaces the global user and shows the matching
 * sprite. After a close, up to five reconnect attempts are made before the player is told to
 * restart.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using WebSocketSharp;
using UnityEngine.SceneManagement;

public class AvatarScript : MonoBehaviour
{
    public Image avatar;
    public GameObject InformPanel;
    public Text InformText;
    bool show_information = false;
    string information;
    WebSocket ws;
    bool reconnect;
    int retry;
    Sprite[] avatars_sprites;
    int avatar_id;
    public GameObject AdblockDetectorPanel;

    void Awake()
    {
        // The host comes from the first ServerList entry whose type matches "codes", ignoring
        // case.
        ws = new WebSocket("ws://" + GlobalControl.Instance.ServerList.Find(x => x.type.ToLower() == "codes").ip);
        ws.Origin = "http://bulletshot";
        ws.OnOpen += Ws_OnOpen;
        ws.OnMessage += Ws_OnMessage;
        ws.OnError += Ws_OnError;
        ws.OnClose += Ws_OnClose;
    }

    void Start()
    {
        Admob.HideBottomBanner();
        if (GlobalControl.Instance.banner_failed)
        {
            AdblockDetectorPanel.SetActive(true);
        }
        // avatar_id received from the server is used as an index into this array in Update.
        avatars_sprites = Resources.LoadAll<Sprite>("avatars");
        ws.Connect();
    }

    // Update is called once per frame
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

        // show_information stays true until InformButton, so the panel is refreshed every frame
        // while it is open.
        if (show_information)
        {
            avatar.sprite = avatars_sprites[avatar_id];
            InformText.text = information;
            InformPanel.SetActive(true);
        }

        // Clearing the flag here means one close event starts one coroutine.
        if (reconnect)
        {
            reconnect = false;
            if (!ws.IsAlive)
            {
                StartCoroutine(WsReconnect());
            }
        }
    }

    public void AvatarClick(int id)
    {
        Admob.ShowInterstitial();
        // Sends a copy of the global user with prefix change_avatar and the clicked index; while
        // reconnect is set, the message is dropped without notice.
        string message = JsonUtility.ToJson(new UserData(GlobalControl.Instance.User) { prefix = "change_avatar", click = id });
        if (!reconnect)
        {
            ws.Send(message);
        }
    }

    private void Ws_OnError(object sender, ErrorEventArgs e)
    {
        
    }

    private void Ws_OnClose(object sender, CloseEventArgs e)
    {
        reconnect = true;
    }

    /// <summary>
    /// retry carries over between runs and is reset only in Ws_OnOpen: starting from 0, five
    /// Connect calls are made 5 seconds apart, and then the failure text is shown.
    /// </summary>
    IEnumerator WsReconnect()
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
                information = "Failed to connect to server, please restart application";
                show_information = true;
                yield break;
            }
        }
        yield break;
    }

    private void Ws_OnMessage(object sender, MessageEventArgs e)
    {
        string message = e.Data;
        // Any reply containing "get" anywhere is parsed as UserData, whose click field carries the
        // new avatar index.
        if (message.Contains("get"))
        {
            UserData userdata = JsonUtility.FromJson<UserData>(message);
            avatar_id = userdata.click;
            SaveUser(userdata);
            information = "Successfully changed avatar";
            show_information = true;
        }
        else if (message == "failed")
        {
            information = "Something went wrong, try again.";
            show_information = true;
        }
        else
        {
            information = message;
            show_information = true;
        }
    }

    private void Ws_OnOpen(object sender, EventArgs e)
    {
        reconnect = false;
        retry = 0;
    }

    void SaveUser(UserData userdata)
    {
        GlobalControl.Instance.User = userdata;
    }

    public void InformButton()
    {
        show_information = false;
        InformPanel.SetActive(false);
    }

    void OnApplicationQuit()
    {
        if (ws != null && ws.IsAlive && ws.ReadyState == WebSocketState.Open)
        {
            ws.CloseAsync();
        }
    }
}
