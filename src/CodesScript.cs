/*
 * Code-redemption screen: the player enters a code, which is sent with their user data over a
 * WebSocket to the server entry typed "codes". Replies containing "get" replace the global user,
 * and Update then refreshes the points label; other replies appear in the inform panel. Socket
 * callbacks only set flags, and Update turns these into UI changes and, after a close, into up to
 * five reconnect attempts. Leaving by Escape or the profile button closes the socket first, unless
 * a reconnect is pending.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using WebSocketSharp;
using UnityEngine.SceneManagement;
using DG.Tweening;

public class CodesScript : MonoBehaviour
{
    public Text points;
    public GameObject textboxpoints;
    public GameObject InformPanel;
    public Text InformText;
    bool show_information = false;
    string information;
    bool update_user;
    WebSocket ws;
    bool reconnect;
    int retry;
    public GameObject AdblockDetectorPanel;

    void Awake()
    {
        // The label is filled from the cached user before any server reply arrives.
        points.text = GlobalControl.Instance.User.points.ToString();
        ws = new WebSocket("ws://" + GlobalControl.Instance.ServerList.Find(x => x.type.ToLower() == "codes").ip);
        ws.Origin = "http://bulletshot";
        ws.OnOpen += Ws_OnOpen;
        ws.OnMessage += Ws_OnMessage;
        ws.OnError += Ws_OnError;
        ws.OnClose += Ws_OnClose;
    }

    void Start()
    {
        if (GlobalControl.Instance.banner_failed)
        {
            AdblockDetectorPanel.SetActive(true);
        }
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

        // update_user is set by Ws_OnMessage; the label is rewritten once and the flag is cleared.
        if (update_user)
        {
            points.text = GlobalControl.Instance.User.points.ToString();
            update_user = false;
        }

        if (show_information)
        {
            InformText.text = information;
            InformPanel.SetActive(true);
        }

        // The flag is cleared before the check, so a single close starts one WsReconnect
        // coroutine.
        if (reconnect)
        {
            reconnect = false;
            if (!ws.IsAlive)
            {
                StartCoroutine(WsReconnect());
            }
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
    /// retry persists between runs and is reset only by Ws_OnOpen, so five attempts 5 seconds apart
    /// are the total until a connection opens.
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
        if (message.Contains("get"))
        {
            UserData userdata = JsonUtility.FromJson<UserData>(message);
            SaveUser(userdata);
            update_user = true;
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

    public void CodeButton_Click()
    {
        string code = string.Empty;
        // An empty field leaves code empty, so nothing is sent and no interstitial is shown.
        if (textboxpoints.GetComponent<InputField>().text.IsNullOrEmpty() != true)
        {
            code = textboxpoints.GetComponent<InputField>().text;
        }
        if (code.IsNullOrEmpty() != true)
        {
            Admob.ShowInterstitial();
            // The request is a copy of the global user with prefix bltcode and the entered code;
            // it is dropped while reconnect is set.
            string message = JsonUtility.ToJson(new UserData(GlobalControl.Instance.User)
            {
                prefix = "bltcode",
                bltcode = code
            });
            if (!reconnect)
            {
                ws.Send(message);
            }
        }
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

    /// <summary>
    /// Like Escape, this skips CloseAsync while a reconnect is pending, then loads the profile
    /// scene.
    /// </summary>
    public void ProfilClick()
    {
        if (!reconnect)
        {
            ws.CloseAsync();
        }
        SceneManager.LoadScene("ProfileScene");
    }
}
