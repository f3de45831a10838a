/*
 * Lets the player create a referral code, use someone else's code and collect points earned from
 * their own code. It does this over a WebSocket to the server whose type is "reflinks". Start
 * connects. The open callback flags a delayed "getinfo" request, and server replies are sorted by
 * their JSON prefix into flags. Because WebSocketSharp callbacks run off the main thread, Update
 * is the only place that changes the UI. It refreshes points, hides panels, shows messages, and
 * starts the retry and auto-message coroutines. The buttons build a UserData message with a prefix
 * and send it only while the socket is not flagged closed.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine.SceneManagement;
using System.Collections.Generic;
using WebSocketSharp;

public class ReflinksScript : MonoBehaviour
{
    public Text points;
    public GameObject textboxuse;
    public GameObject textboxcreate;
    public GameObject InformPanel;
    public Text InformText;
    bool show_information = false;
    
    string information;

    /// <summary>
    /// Set by socket callbacks and consumed once by Update, which clears them after applying the
    /// change.
    /// </summary>
    bool update_user = false;
    bool update_ref = false;

    WebSocket ws;
    /// <summary>
    /// reconnect is set on close and cleared on open. retry counts connection attempts since the
    /// last successful open. automessage asks Update to start AutoMessage.
    /// </summary>
    bool reconnect = false;
    int retry = 0;
    bool automessage = false;

    public GameObject LoadingPanel;
    public GameObject UsePanel;
    public GameObject CreatePanel;
    /// <summary>
    /// Stays null until the first "inforef" reply arrives, so UseButton_Click checks for null
    /// before comparing codes.
    /// </summary>
    Reflink reflink;    
    public Text refcodetext;
    public Text refpointstext;
    public Text usedrefcodetext;
    public GameObject CollectButton;

    public GameObject AdblockDetectorPanel;

    // Use this for initialization
    void Awake()
    {
        points.text = GlobalControl.Instance.User.points.ToString();
        // Find returns null if no server has type "reflinks" in any letter case, and reading .ip
        // would then throw.
        ws = new WebSocket("ws://" + GlobalControl.Instance.ServerList.Find(x => x.type.ToLower() == "reflinks").ip);
        ws.Origin = "http://game.example";
        ws.OnOpen += Ws_OnOpen;
        ws.OnMessage += Ws_OnMessage;
        ws.OnError += Ws_OnError;
        ws.OnClose += Ws_OnClose;
    }

    void Start()
    {
        // In WebSocketSharp, Connect blocks until the handshake finishes or fails. A success
        // raises OnOpen, which starts the getinfo exchange.
        ws.Connect();

        //show abblock detector panel
        if (GlobalControl.Instance.banner_failed == true)
        {
            AdblockDetectorPanel.SetActive(true);
        }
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

        if(update_user)
        {
            points.text = GlobalControl.Instance.User.points.ToString();
            // A stored refcode means the player has already used someone's code, so the use panel
            // is hidden and that code is shown instead.
            if (!string.IsNullOrEmpty(GlobalControl.Instance.User.refcode))
            {
                UsePanel.SetActive(false);
                usedrefcodetext.text = GlobalControl.Instance.User.refcode;
            }
            LoadingPanel.SetActive(false);
            update_user = false;
        }

        //display information panel
        if (show_information)
        {
            InformText.text = information;
            InformPanel.SetActive(true);
        }

        if (reconnect)
        {
            // The flag is cleared before checking IsAlive, so one close event starts at most one
            // WsReconnect from this frame.
            reconnect = false;

            if (!ws.IsAlive)
            {
                StartCoroutine(WsReconnect());
            }
        }

        if (automessage)
        {
            automessage = false;
            StartCoroutine(AutoMessage());
        }

        if(update_ref)
        {
            CreatePanel.SetActive(false);
            
            refcodetext.text = reflink.refcode;
            refpointstext.text = reflink.points.ToString();

            // Collect is only enabled for a positive balance. For example, a reflink with 0 points
            // leaves it disabled, and one with 3 enables it.
            if(reflink.points>0)
            {
                CollectButton.GetComponent<Button>().interactable = true;
            }
            else
            {
               CollectButton.GetComponent<Button>().interactable = false;
            }
            update_ref = false;

        }

    }

    IEnumerator AutoMessage()
    {
        // The one-second pause delays the getinfo request after the socket opens, and the request
        // is only sent if the socket is not flagged closed by then.
        yield return new WaitForSeconds(1f);

        if (GlobalControl.Instance.User != null)
        {
            // All five identity fields must be non-empty. This repeats the check in Ws_OnOpen
            // because the user may have changed during the wait.
            if (!string.IsNullOrEmpty(GlobalControl.Instance.User.email) && !string.IsNullOrEmpty(GlobalControl.Instance.User.device_id) && !string.IsNullOrEmpty(GlobalControl.Instance.User.google_id) && !string.IsNullOrEmpty(GlobalControl.Instance.User.name) && !string.IsNullOrEmpty(GlobalControl.Instance.User.avatar_url))
            {
                UserData userdata = GlobalControl.Instance.User;
                userdata.prefix = "getinfo";

                string message = JsonUtility.ToJson(userdata);

                if (!reconnect)
                {
                    ws.Send(message);
                }
            }
        }
    }

    private void Ws_OnError(object sender, WebSocketSharp.ErrorEventArgs e)
    {
        
    }

    private void Ws_OnClose(object sender, CloseEventArgs e)
    {
        reconnect = true;
    }    

    IEnumerator WsReconnect()
    {
        // retry goes from 0 to 4 over five Connect calls spaced five seconds apart. If the socket
        // is still dead on the sixth pass, the failure message is shown and the coroutine stops.
        // Only OnOpen resets retry.
        while (ws.IsAlive == false)
        {
            if (retry < 5)
            {
                ws.Connect();
                reconnect = false;
                retry++;
                yield return new WaitForSeconds(5f);
            }
            else
            {

                information = "Failed to connect to server, please restart application";
                show_information = true;
                yield break;
            }

        }
    }

    private void Ws_OnMessage(object sender, MessageEventArgs e)
    {
        string msg = e.Data;

        // The match needs the exact compact form that JsonUtility writes, with no spaces. A
        // "getinfo" prefix does not match, because the closing quote must follow "get".
        if(msg.Contains("\"prefix\":\"get\""))
        {
            UserData userdata = JsonUtility.FromJson<UserData>(msg);
            SaveUser(userdata);
            update_user = true;

        }
        else if(msg.Contains("\"prefix\":\"inforef\""))
        {
            // Caches the player's own referral data for UseButton_Click and for the display that
            // Update refreshes.
            reflink = JsonUtility.FromJson<Reflink>(msg);
            update_ref = true;
        }
        else if (msg == "failed")
        {
            information = "Something went wrong, try again.";
            show_information = true;
        }
        else
        {
            information = msg;
            show_information = true;
        }

    }

    private void Ws_OnOpen(object sender, System.EventArgs e)
    {
        reconnect = false;
        // A successful open resets the attempt counter, so a later disconnect gets five fresh
        // tries.
        retry = 0;

        if (GlobalControl.Instance.User != null)
        {
            if (!string.IsNullOrEmpty(GlobalControl.Instance.User.email) && !string.IsNullOrEmpty(GlobalControl.Instance.User.device_id) && !string.IsNullOrEmpty(GlobalControl.Instance.User.google_id) && !string.IsNullOrEmpty(GlobalControl.Instance.User.name) && !string.IsNullOrEmpty(GlobalControl.Instance.User.avatar_url))
            {
                automessage = true;
            }
        }
    }

    public void UseButton_Click()
    {
        string code = string.Empty;

        if(!string.IsNullOrEmpty(textboxuse.GetComponent<InputField>().text))
        {
            code = textboxuse.GetComponent<InputField>().text;
        }

        if(!string.IsNullOrEmpty(code))
        {

            if(reflink!=null)
            {
                // Rejects the player's own code before any ad or message. The check is only
                // possible once an inforef reply has filled reflink.
                if (code == reflink.refcode)
                {
                    information = "You can't use your code";
                    show_information = true;
                    return;
                }
            }

            Admob.ShowInterstitial();

            // A new UserData copy carries the prefix and code, so the shared GlobalControl user is
            // not given "usecode".
            UserData userdata = new UserData(GlobalControl.Instance.User);
            userdata.prefix = "usecode";
            userdata.refcode = code;

            string message = JsonUtility.ToJson(userdata);

            if (!reconnect)
            {
                ws.Send(message);
            }
        }
    }

    public void CreateButton_Click()
    {        

        string code = string.Empty;

        if (!string.IsNullOrEmpty(textboxcreate.GetComponent<InputField>().text))
        {
            code = textboxcreate.GetComponent<InputField>().text;
        }

        if (!string.IsNullOrEmpty(code))
        {

            // Accepts lengths of 4 through 8 only. For example, "abc" (3) is rejected and
            // "abcdefgh" (8) is sent.
            if (code.Length > 3 && code.Length < 9)
            {
                Admob.ShowInterstitial();

                UserData userdata = new UserData(GlobalControl.Instance.User);
                userdata.prefix = "createref";
                userdata.refcode = code;

                string message = JsonUtility.ToJson(userdata);

                if (!reconnect)
                {
                    ws.Send(message);
                }
            }
            else
            {
                information = "Your code needs to be a length of 4-8";
                show_information = true;
            }
        }

    }

    public void CollectButton_Click()
    {
        // Reads the balance that Update last displayed from an inforef reply rather than a stored
        // number, so the label must hold digits for int.Parse to succeed.
        int pts = int.Parse(refpointstext.text);

        if(pts>0)
        {
            Admob.ShowInterstitial();

            UserData userdata = new UserData(GlobalControl.Instance.User);
            userdata.prefix = "collect";

            string message = JsonUtility.ToJson(userdata);

            if (!reconnect)
            {
                ws.Send(message);
            }
        }
        else
        {
            information = "No points";
            show_information = true;
            // Disabling the button here matches the rule Update applies when it receives a zero
            // balance.
            CollectButton.GetComponent<Button>().interactable = false;
        }

    }

    void SaveUser(UserData userdata)
    {
        // Replaces the shared user with the server's version, which Update then reads for points
        // and refcode.
        GlobalControl.Instance.User = userdata;        
    }

    public void InformButton()
    {
        show_information = false;        
        InformPanel.SetActive(false);
    }

    void OnApplicationQuit()
    {
        if (ws != null)
        {
            if (ws.IsAlive)
            {
                if (ws.ReadyState == WebSocketState.Open)
                {
                    ws.CloseAsync();
                }
            }
        }
    }

    public void ProfilClick()
    {
        // Like the Escape path, this closes only a socket that is not flagged closed before
        // loading the profile scene.
        if (!reconnect)
        {
            ws.CloseAsync();
        }
        SceneManager.LoadScene("ProfileScene");
    }

}
