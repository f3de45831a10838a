/*
 * Runs a nine-cell scratch-card screen over a WebSocket. PlayButtonClick asks the server to create
 * a 500-point game, ButtonClick sends the clicked value, and each "update" or "end" reply replaces
 * the stored round. The socket handlers only store data and raise flags. Update applies them by
 * calling CheckButtons to reveal cells, showing the result and crediting a win once. Information
 * panel and reconnect handling follow the same flag pattern, with up to five reconnect attempts.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using WebSocketSharp;
using WebSocketSharp.Net.WebSockets;
using System;

public class ScratchScript : MonoBehaviour
{
    public Text points;
    public GameObject InformPanel;
    public Text InformText;
    bool show_information = false;
    string information;

    bool update_user;
    bool update_round;

    public Text won_text;

    private WebSocket ws;
    bool reconnect = false;
    int retry = 0;
    public Text HashText;
    ScratchRound round;
    /// <summary>
    /// Remembers whether the current round was already credited, so repeated won messages pay once.
    /// </summary>
    bool paid;
    /// <summary>
    /// Counts finished-round updates; the interstitial is shown on the fifth and the count starts
    /// over.
    /// </summary>
    int counter = 0;
    /// <summary>
    /// Cells are matched by index 0 to 8 across these three arrays and the round's maps.
    /// </summary>
    public Button[] buttons = new Button[9];
    public GameObject[] panels = new GameObject[9];
    public Text[] texts = new Text[9];

    private void Awake()
    {
        points.text = GlobalControl.Instance.User.points.ToString();
        ws = new WebSocket(GlobalControl.Instance.current_server_ip);
        ws.Origin = "http://bulletshot";
        ws.OnOpen += Ws_OnOpen;
        ws.OnMessage += Ws_OnMessage;
        ws.OnError += Ws_OnError;
        ws.OnClose += Ws_OnClose;
    }

    private void Start()
    {
        Admob.ShowInterstitial();
        ws.Connect();
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (reconnect == false)
            {
                ws.CloseAsync();
            }
            SceneManager.LoadScene("GamesMenuScene");
        }
        if (update_round == true)
        {
            if (round != null)
            {
                // Redraws every cell before the result text is set, because CheckButtons clears
                // that text while a round is in progress.
                CheckButtons();
                if (round.lost == true)
                {
                    counter++;
                    if (counter == 5)
                    {
                        Admob.ShowInterstitial();
                        counter = 0;
                    }
                    won_text.text = "You lost!";
                    won_text.color = Color.red;
                }
                // Credits won_points to the shared user only on the first won update for this
                // round.
                if(round.won == true && paid == false)
                {
                    counter++;
                    if (counter == 5)
                    {
                        Admob.ShowInterstitial();
                        counter = 0;
                    }
                    won_text.text = "You won!";
                    won_text.color = Color.yellow;
                    UserData user = GlobalControl.Instance.User;
                    user.points += round.won_points;
                    SaveUser(user);
                    update_user = true;
                }
                // A new round that arrives with won false clears this, so the next win is paid
                // again.
                paid = round.won;
                HashText.text = round.hash;
            }            
            update_round = false;
        }
        if(update_user == true)
        {
            points.text = GlobalControl.Instance.User.points.ToString();
            update_user = false;
        }
        if (show_information == true)
        {
            InformText.text = information;
            InformPanel.SetActive(true);
        }
        // Clears the flag and starts one reconnect coroutine only if the socket is really down.
        if (reconnect == true)
        {
            reconnect = false;
            if (ws.IsAlive == false)
            {
                StartCoroutine(WsReconnect());
            }
        }
    }

    /// <summary>
    /// Updates all nine cells from the round: show_map values above 0 become the cell text, and
    /// click_map 1 colors the panel green, otherwise red.
    /// </summary>
    public void CheckButtons()
    {
        if (round != null)
        {
            for (int i = 0; i < 9; i++)
            {
                if (round.show_map[i] > 0)
                {
                    texts[i].text = round.show_map[i].ToString();
                }
                // After a loss or a win, every cover image is made transparent, so the whole card
                // is revealed.
                if (round.lost == true || round.won == true)
                {
                    if (round.click_map[i] == 1)
                    {
                        panels[i].GetComponent<Image>().color = Color.green;
                        Image img = buttons[i].GetComponentInChildren<Image>();
                        Color temp = img.color;
                        temp.a = 0f;
                        img.color = temp;
                    }
                    else
                    {
                        panels[i].GetComponent<Image>().color = Color.red;
                        Image img = buttons[i].GetComponentInChildren<Image>();
                        Color temp = img.color;
                        temp.a = 0f;
                        img.color = temp;
                    }
                }
                else
                {
                    // During play, only clicked cells lose their cover and unclicked ones stay
                    // opaque.
                    if (round.click_map[i] == 1)
                    {
                        panels[i].GetComponent<Image>().color = Color.green;
                        Image img = buttons[i].GetComponentInChildren<Image>();
                        Color temp = img.color;
                        temp.a = 0f;
                        img.color = temp;
                    }
                    else
                    {
                        panels[i].GetComponent<Image>().color = Color.red;
                        Image img = buttons[i].GetComponentInChildren<Image>();
                        Color temp = img.color;
                        temp.a = 1f;
                        img.color = temp;
                    }
                    won_text.text = string.Empty;
                }
            }
        }
    }

    public void PlayButtonClick()
    {
        // Asks the server to create a game for 500 points; the balance is checked here, but
        // nothing is deducted locally.
        if (GlobalControl.Instance.User.points >= 500)
        {
            var message = JsonUtility.ToJson(new UserData(GlobalControl.Instance.User) { prefix = "create", points = 500 });
            if(reconnect == false)
            {
                ws.Send(message);
            }            
        }
        else
        {
            information = "You don't have enough points!";
            show_information = true;
        }
    }

    public void ButtonClick(int click)
    {
        // Clicks need a round that is not lost; a won round still sends clicks.
        if(round == null)
        {
            information = "You must buy ticket!";
            show_information = true;
            return;
        }
        if (round != null && round.lost == true)
        {
            information = "You lost, create new game!";
            show_information = true;
            return;
        }
        // The message is a copy of the current user with prefix "click" and the clicked value.
        var message = JsonUtility.ToJson(new UserData(GlobalControl.Instance.User) { prefix = "click", click = click });
        if(reconnect == false)
        {
            ws.Send(message);
        }
    }

    private void Ws_OnError(object sender, WebSocketSharp.ErrorEventArgs e)
    {
    }

    private void Ws_OnClose(object sender, CloseEventArgs e)
    {
        reconnect = true;
    }

    /// <summary>
    /// Makes up to five connect attempts, five seconds apart, until the socket is alive, then asks
    /// the player to restart. retry is reset only by Ws_OnOpen.
    /// </summary>
    IEnumerator WsReconnect()
    {
        while (ws.IsAlive == false)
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

    /// <summary>
    /// Messages are matched by substring in order. "update" and "end" are handled the same way, and
    /// unmatched text other than exactly "failed" is shown as it is.
    /// </summary>
    private void Ws_OnMessage(object sender, WebSocketSharp.MessageEventArgs e)
    {
        var message = e.Data;
        if (message.Contains("get") == true)
        {
            UserData userdata = JsonUtility.FromJson<UserData>(message);
            SaveUser(userdata);
            update_user = true;
        }
        else if (message.Contains("update") == true)
        {
            round = JsonUtility.FromJson<ScratchRound>(message);
            update_round = true;
        }        
        else if (message.Contains("end") == true)
        {
            round = JsonUtility.FromJson<ScratchRound>(message);
            update_round = true;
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

    /// <summary>
    /// A successful connect resets the retry budget.
    /// </summary>
    private void Ws_OnOpen(object sender, EventArgs e)
    {
        reconnect = false;
        retry = 0;
    }

    private void SaveUser(UserData userdata)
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
        if ((ws != null) && (ws.IsAlive == true && ws.ReadyState == WebSocketState.Open))
        {
            ws.CloseAsync();
        }
    }

    public void ProfilClick()
    {
        if (reconnect == false)
        {
            ws.CloseAsync();
        }
        SceneManager.LoadScene("ProfileScene");
    }
}
