/*
 * Coin-flip betting screen: the player picks the "ct" or "tt" side, enters points and sends a bet
 * over a WebSocket to current_server_ip. An "end" reply carries the round result. Ws_OnMessage
 * stores the winner text, color, hash and winning side, credits the points locally when the winner
 * name matches, and starts the spin. Update spins the coin for at least two seconds until it
 * reaches the angle window of the winning face, then shows the result and unlocks betting. Socket
 * callbacks only set fields that Update applies, including up to five reconnect attempts after a
 * close.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using WebSocketSharp;
using UnityEngine.SceneManagement;

public class CoinflipScript : MonoBehaviour
{
    public Text points;
    public GameObject textboxpoints;
    public GameObject InformPanel;
    public Text InformText;
    bool show_information = false;
    string information;
    bool update_user;

    /// <summary>
    /// start_animation, win, text, color and hash are written by Ws_OnMessage and read by Update
    /// when the spin stops.
    /// </summary>
    bool start_animation;
    /// <summary>
    /// Degrees per second for both coin faces.
    /// </summary>
    int speed = 300;
    public Image CT_image, TT_image;
    float timer = 0;
    int win = 0;
    bool ct = true;
    WebSocket ws;
    bool reconnect;
    int retry;
    public GameObject CT_Button, TT_Button;
    public Text WinnerText;
    Color color = Color.green;
    string text;
    public GameObject betbtn;
    bool disable_button;
    public Text HashText;
    string hash;
    /// <summary>
    /// Finished rounds since the last interstitial; every fifth one shows an ad.
    /// </summary>
    int counter = 0;
    public GameObject AdblockDetectorPanel;

    void Awake()
    {
        CT_Button.GetComponent<Button>().image.color = Color.green;
        points.text = GlobalControl.Instance.User.points.ToString();
        ws = new WebSocket(GlobalControl.Instance.current_server_ip);
        ws.Origin = "http://bulletshot";
        ws.OnOpen += Ws_OnOpen;
        ws.OnMessage += Ws_OnMessage;
        ws.OnError += Ws_OnError;
        ws.OnClose += Ws_OnClose;
    }

    void Start()
    {
        Admob.ShowInterstitial();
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
            SceneManager.LoadScene("GamesMenuScene");
        }

        if (start_animation)
        {
            float y = SpinCoin();

            timer += Time.deltaTime;
            // Stopping is allowed only after 2 seconds of spinning, and only inside a 10-degree
            // window: (170,180) shows CT and (350,360) shows TT. At 300 degrees per second a
            // window lasts about 1/30 s, so a longer frame can skip it, and the coin then turns
            // once more (about 1.2 s) before stopping.
            if (timer > 2)
            {
                if (win == 0)
                {
                    if ((y > 170) && (y < 180))
                    {
                        disable_button = false;
                        start_animation = false;
                        timer = 0;
                        update_user = true;
                        WinnerText.text = text;
                        WinnerText.color = color;
                        HashText.text = hash;
                        counter++;
                        if(counter == 5)
                        {
                            Admob.ShowInterstitial();
                            counter = 0;
                        }
                    }
                }
                else if (win == 1)
                {
                    if ((y > 350) && (y < 360))
                    {
                        disable_button = false;
                        start_animation = false;
                        timer = 0;
                        update_user = true;
                        WinnerText.text = text;
                        WinnerText.color = color;
                        HashText.text = hash;
                        counter++;
                        if (counter == 5)
                        {
                            Admob.ShowInterstitial();
                            counter = 0;
                        }
                    }
                }
            }
        }

        // interactable is rewritten every frame from disable_button, so betting stays locked from
        // an end reply until the spin stops.
        if (disable_button)
        {
            betbtn.GetComponent<Button>().interactable = false;
        }
        else
        {
            betbtn.GetComponent<Button>().interactable = true;
        }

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
        // Prefixes are matched as JSON text; only an exact "failed" and unmatched messages go to
        // the inform panel.
        if (message.Contains("\"prefix\":\"get\""))
        {
            UserData userdata = JsonUtility.FromJson<UserData>(message);
            SaveUser(userdata);
            update_user = true;
        }
        else if (message.Contains("\"prefix\":\"end\""))
        {
            // Locks betting at once; Update unlocks it when the spin settles.
            disable_button = true;
            Round round = JsonUtility.FromJson<Round>(message);
            // A win is decided by comparing winner_name with the local user name, and round.points
            // is added to the cached user without waiting for a get reply.
            if(round.winner_name == GlobalControl.Instance.User.name)
            {
                UserData userdata = GlobalControl.Instance.User;
                userdata.points += round.points;
                SaveUser(userdata);
                color = Color.green;
                text = "You won!";
            }
            else
            {
                color = Color.red;
                text = "You lost!";
            }
            // Any other win_color leaves win at its previous value, so the coin stops on the last
            // winning face.
            if(round.win_color == "ct")
            {
                win = 0; // 0 = CT
            }
            else if(round.win_color == "tt")
            {
                win = 1; // 1 = TT
            }
            hash = round.hash;
            start_animation = true;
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

    public void CT_Button_Click()
    {
        CT_Button.GetComponent<Button>().image.color = Color.green;
        TT_Button.GetComponent<Button>().image.color = Color.white;
        ct = true;
    }

    public void TT_Button_Click()
    {
        TT_Button.GetComponent<Button>().image.color = Color.green;
        CT_Button.GetComponent<Button>().image.color = Color.white;
        ct = false;
    }

    bool block = false;
    /// <summary>
    /// block rejects clicks for 3 seconds via DelayButton. It is set before validation, so even a
    /// rejected bet starts the delay.
    /// </summary>
    public void PlayButton_Click()
    {
        if (block)
        {
            return;
        }

        block = true;
        StartCoroutine(DelayButton());

        int betpoints = 0;
        if (textboxpoints.GetComponent<InputField>().text.IsNullOrEmpty() != true)
        {
            // A failed parse leaves betpoints at 0, so input like "abc" sends nothing and shows no
            // message.
            int.TryParse(textboxpoints.GetComponent<InputField>().text, out betpoints);
        }
        // Example: 15000 shows the max-bet text; 500 with 300 points shows the not-enough text;
        // 500 with 800 points is sent.
        if (betpoints > 10000)
        {
	    information = "Max bet is 10000";
	    show_information = true;
	    return;
        }

        if (betpoints > 0 && !start_animation)
        {
            if(betpoints <= GlobalControl.Instance.User.points )
            {
                WinnerText.text = string.Empty;
                // The bet is a copy of the global user, with points replaced by the stake and
                // color set from the selected side.
                UserData user = new UserData(GlobalControl.Instance.User);
                user.prefix = "bet";
                user.points = betpoints;
                if (ct)
                {
                    user.color = "ct";
                }
                else
                {
                    user.color = "tt";
                }
                if (!reconnect)
                {
                    string message = JsonUtility.ToJson(user);
                    if (!reconnect)
                    {
                        ws.Send(message);
                    }
                }
            }
            else
            {
                information = "You don't have enough points!";
                show_information = true;
            }
        }
    }

    /// <summary>
    /// Rotates both faces by speed times frame time and returns CT_image's y angle in [0,360).
    /// Above 270 TT is visible, above 90 up to 270 CT is visible, and at 90 or below the faces keep
    /// their last state, so TT shows through the wrap from 270 to 90.
    /// </summary>
    float SpinCoin()
    {
        CT_image.transform.Rotate(Vector3.up, speed * Time.deltaTime);
        TT_image.transform.Rotate(Vector3.up, speed * Time.deltaTime);
        if (CT_image.transform.localEulerAngles.y > 90)
        {
            if (CT_image.transform.localEulerAngles.y > 270)
            {
                CT_image.enabled = false;
                TT_image.enabled = true;
            }
            else
            {
                CT_image.enabled = true;
                TT_image.enabled = false;
            }
        }
        return CT_image.transform.localEulerAngles.y;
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

    public void ProfilClick()
    {
        if (!reconnect)
        {
            ws.CloseAsync();
        }
        SceneManager.LoadScene("ProfileScene");
    }

    IEnumerator DelayButton()
    {
        // Update rewrites interactable on the next frame, so the 3-second guard rests on block
        // rather than on the button state.
        betbtn.GetComponent<Button>().interactable = false;
        yield return new WaitForSeconds(3);
        if (!disable_button)
        {
            betbtn.GetComponent<Button>().interactable = true;
        }
        block = false;
    }
}
