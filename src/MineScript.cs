/*
 * Runs the client side of a 25-cell mine game in a Unity scene and talks to a game server over a
 * WebSocket. Player actions are serialized as UserData JSON with a prefix and sent on the socket:
 * choosing a mine count, starting a round with a stake, clicking a cell, and cashing out. The
 * socket callbacks only parse replies into the round and user fields and raise flags. Update
 * applies those flags to the UI once per frame, redrawing the board, resetting after a cashout,
 * refreshing points and showing messages. A closed socket sets reconnect, which Update turns into
 * a coroutine that retries the connection up to five times.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using System;
using WebSocketSharp;
using DG.Tweening;

/// <summary>
/// The 25 cell buttons are indexed 0 to 24, and the same index is used for the map and end_bombs
/// arrays of MineRound and for the click value sent to the server.
/// </summary>
public class MineScript : MonoBehaviour
{
    /// <summary>
    /// Shows the user's point balance, read from GlobalControl in Awake and again whenever
    /// update_user is raised.
    /// </summary>
    public Text points;
    /// <summary>
    /// While a round is live this shows the round's current points, for example "CASHOUT(250)", and
    /// it returns to plain "CASHOUT" when the round is lost or reset.
    /// </summary>
    public Text CashoutButtonText;
    /// <summary>
    /// Holds the InputField whose text PlayButtonClick parses as the stake.
    /// </summary>
    public GameObject textboxpoints;
	public GameObject InformPanel;
    public Text InformText;

    //Websocket message
    private bool show_information = false;
    /// <summary>
    /// Message text for InformPanel, written by the click handlers and socket callbacks and
    /// displayed by Update.
    /// </summary>
    private string information;
    /// <summary>
    /// Raised by Ws_OnMessage after new user data is saved; Update copies the new balance into
    /// points and then clears it.
    /// </summary>
    private bool update_user = false;
    /// <summary>
    /// Raised each time a round state arrives; Update redraws the board and buttons from round
    /// once, then clears it.
    /// </summary>
    private bool update_round = false;
    /// <summary>
    /// Raised when the server answers exactly "cashout"; Update clears the board, drops round and
    /// re-enables Play.
    /// </summary>
    private bool reset_round = false;

    //Websocket connect
    WebSocket ws;
    /// <summary>
    /// True from a socket close until the next reconnect attempt. While it is true, outgoing
    /// requests are skipped and leaving the scene does not call CloseAsync.
    /// </summary>
    private bool reconnect = false;
    /// <summary>
    /// Counts reconnect attempts since the last successful open; WsReconnect stops at five and
    /// Ws_OnOpen resets it to zero.
    /// </summary>
    private int retry = 0;

    /// <summary>
    /// Mine-count selectors, with the chosen one tinted green and the other three white.
    /// </summary>
    public GameObject Button1x;
    public GameObject Button3x;
    public GameObject Button5x;
    public GameObject Button24x;
    /// <summary>
    /// Mine count sent with the next create request; the handlers only ever set 1, 3, 5 or 24, and
    /// the default 1 matches the green 1x button set in Awake.
    /// </summary>
    private int bombs = 1;

    /// <summary>
    /// Board cells 0 to 24. Their image color also serves as state: green marks a cell whose map
    /// entry is 0, and MineButtonClick ignores clicks on green cells.
    /// </summary>
    public GameObject Button0;
    public GameObject Button1;
    public GameObject Button2;
    public GameObject Button3;
    public GameObject Button4;
    public GameObject Button5;
    public GameObject Button6;
    public GameObject Button7;
    public GameObject Button8;
    public GameObject Button9;
    public GameObject Button10;
    public GameObject Button11;
    public GameObject Button12;
    public GameObject Button13;
    public GameObject Button14;
    public GameObject Button15;
    public GameObject Button16;
    public GameObject Button17;
    public GameObject Button18;
    public GameObject Button19;
    public GameObject Button20;
    public GameObject Button21;
    public GameObject Button22;
    public GameObject Button23;
    public GameObject Button24;
    public GameObject PlayButton;
    public GameObject CashoutButton;
    /// <summary>
    /// Last round state received from the server. It is null before the first game and after a
    /// cashout, and each update or end message replaces it as a whole.
    /// </summary>
    private MineRound round;
    /// <summary>
    /// Receives round.hash on every round redraw.
    /// </summary>
    public Text HashText;

	/// <summary>
	/// Activated in Start when GlobalControl reports banner_failed.
	/// </summary>
	public GameObject AdblockDetectorPanel;

    /// <summary>
    /// Sets up the UI and attaches every socket handler before Start connects, so events raised
    /// during the first Connect are not missed.
    /// </summary>
    private void Awake()
    {
        // Tints the 1x selector to match the default of one mine.
        Button1x.GetComponent<Button>().image.color = Color.green;
        points.text = GlobalControl.Instance.User.points.ToString();
        // The board stays locked until PlayButtonClick unlocks it and sends a create request.
        DisableButtons();

        // The socket address comes from GlobalControl, and the Origin header is sent with the
        // handshake.
        ws = new WebSocket(GlobalControl.Instance.current_server_ip)
        {
            Origin = "http://ralranor"
        };
        ws.OnOpen += Ws_OnOpen;
        ws.OnMessage += Ws_OnMessage;
        ws.OnError += Ws_OnError;
        ws.OnClose += Ws_OnClose;
    }

    private void Start()
    {
		// An interstitial is requested each time the scene starts and again on every cashout
		// click.
		Admob.ShowInterstitial ();
        if (GlobalControl.Instance.banner_failed)
        {
		    AdblockDetectorPanel.SetActive(true);
        }
        ws.Connect();
    }

    /// <summary>
    /// All UI changes caused by socket traffic happen here, because the socket callbacks only set
    /// fields. Each flag is checked once per frame.
    /// </summary>
    private void Update()
    {
        // Escape returns to the games menu, and the socket is closed first only when it is not
        // already in the reconnecting state.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (!reconnect)
            {
                ws.CloseAsync();
            }
            SceneManager.LoadScene("GamesMenuScene");
        }

		if (update_round) {
            if (round != null)
            {
                // Live round: recolor cells from the map, show the round's points on Cashout, and
                // lock Play while Cashout is unlocked.
                if (!round.lost)
                {
                    CheckButtons();
                    CashoutButtonText.text = "CASHOUT(" + round.points + ")";
                    PlayButton.GetComponent<Button>().interactable = false;
                    CashoutButton.GetComponent<Button>().interactable = true;
                }
                else
                {
                    // The mine layout is applied only when end_bombs covers all 25 cells;
                    // otherwise only the Play and Cashout buttons change.
                    if (round.end_bombs.Length == 25)
                    {
                        CheckButtonsMines();
                    }
                    CashoutButtonText.text = "CASHOUT";
                    PlayButton.GetComponent<Button>().interactable = true;
                    CashoutButton.GetComponent<Button>().interactable = false;
                }
                
                // This runs after the lost/live branch, so a won round that is not lost first
                // takes the live branch (Cashout stays enabled) and then has each cell's
                // interactable state set from end_bombs.
                if (round.won && round.end_bombs.Length == 25)
                {
                    CheckButtonsMines();
                }

                HashText.text = round.hash;
            }
			// Cleared even when round is null, so a stale flag never triggers a second redraw.
			update_round = false;
		}

        if (reset_round)
        {
            // ResetAllButtons also disables every cell, and setting round to null means the next
            // click or cashout is no longer checked against the finished round.
            ResetAllButtons();
            round = null;
            CashoutButtonText.text = "CASHOUT";
            PlayButton.GetComponent<Button>().interactable = true;
            CashoutButton.GetComponent<Button>().interactable = false;
            reset_round = false;
        }

        if (update_user)
        {
            points.text = GlobalControl.Instance.User.points.ToString();
            update_user = false;
        }

        if (show_information)
        {
            // show_information is not cleared here, so the panel is re-shown every frame until
            // InformButton clears it; a newer message simply replaces the text.
            InformText.text = information;
            InformPanel.SetActive(true);
        }

        if (reconnect)
        {
            // The flag is cleared before the coroutine starts, so one close starts at most one
            // coroutine from this point, and none at all if the socket is already alive again.
            reconnect = false;
            if (!ws.IsAlive)
            {
                StartCoroutine(WsReconnect());
            }
        }
    }

    /// <summary>
    /// mine is the cell index 0 to 24, passed by each cell's click event. Clicks on green cells are
    /// dropped, a lost round produces a message instead, and any other click is sent to the server
    /// as a "click" request. Its result arrives later as an update or end message.
    /// </summary>
    public void MineButtonClick(int mine)
    {
        // For example, if cell 7 turned green in the last redraw, clicking it again returns here
        // without sending anything.
        if (mine == 0 && Button0.GetComponent<Button>().image.color == Color.green) return;
        if (mine == 1 && Button1.GetComponent<Button>().image.color == Color.green) return;
        if (mine == 2 && Button2.GetComponent<Button>().image.color == Color.green) return;
        if (mine == 3 && Button3.GetComponent<Button>().image.color == Color.green) return;
        if (mine == 4 && Button4.GetComponent<Button>().image.color == Color.green) return;
        if (mine == 5 && Button5.GetComponent<Button>().image.color == Color.green) return;
        if (mine == 6 && Button6.GetComponent<Button>().image.color == Color.green) return;
        if (mine == 7 && Button7.GetComponent<Button>().image.color == Color.green) return;
        if (mine == 8 && Button8.GetComponent<Button>().image.color == Color.green) return;
        if (mine == 9 && Button9.GetComponent<Button>().image.color == Color.green) return;
        if (mine == 10 && Button10.GetComponent<Button>().image.color == Color.green) return;
        if (mine == 11 && Button11.GetComponent<Button>().image.color == Color.green) return;
        if (mine == 12 && Button12.GetComponent<Button>().image.color == Color.green) return;
        if (mine == 13 && Button13.GetComponent<Button>().image.color == Color.green) return;
        if (mine == 14 && Button14.GetComponent<Button>().image.color == Color.green) return;
        if (mine == 15 && Button15.GetComponent<Button>().image.color == Color.green) return;
        if (mine == 16 && Button16.GetComponent<Button>().image.color == Color.green) return;
        if (mine == 17 && Button17.GetComponent<Button>().image.color == Color.green) return;
        if (mine == 18 && Button18.GetComponent<Button>().image.color == Color.green) return;
        if (mine == 19 && Button19.GetComponent<Button>().image.color == Color.green) return;
        if (mine == 20 && Button20.GetComponent<Button>().image.color == Color.green) return;
        if (mine == 21 && Button21.GetComponent<Button>().image.color == Color.green) return;
        if (mine == 22 && Button22.GetComponent<Button>().image.color == Color.green) return;
        if (mine == 23 && Button23.GetComponent<Button>().image.color == Color.green) return;
        if (mine == 24 && Button24.GetComponent<Button>().image.color == Color.green) return;

        // The check uses the last round received, and when round is null the click is still sent.
        if (round != null && round.lost)
        {
            information = "You lost, create new game!";
            show_information = true;
            return;
        }

        // The request is built from the stored user through the UserData constructor, with prefix
        // "click" and the cell index.
        UserData userData = new UserData(GlobalControl.Instance.User)
        {
            prefix = "click",
            click = mine
        };
        var data = JsonUtility.ToJson(userData);
        // While reconnecting, the request is dropped rather than queued.
        if (!reconnect)
        {
            ws.Send(data);
        }
    }

    /// <summary>
    /// Parses the stake, checks it against the 100-point minimum and the stored balance, unlocks
    /// the board and sends a "create" request carrying the stake and the chosen mine count.
    /// </summary>
    public void PlayButtonClick()
    {
		int value = 0;
		// Empty or unparsable text leaves value at 0, which then fails the minimum check. For
		// example, "abc" gives 0 and "250" gives 250.
		if (!textboxpoints.GetComponent <InputField> ().text.IsNullOrEmpty()) {
			int.TryParse (textboxpoints.GetComponent <InputField> ().text, out value);
		}
			
		
        // For example, a stake of 150 with a balance of 120 shows the not-enough message, while
        // 150 with a balance of 500 is sent.
        if (value >= 100)
        {
            // Play is locked for ten seconds for any stake of at least 100, even if the balance
            // check below then fails.
            StartCoroutine(DelayButton());

            if (value <= GlobalControl.Instance.User.points)
            {
                // Cells are unlocked before the server replies, and they stay unlocked even when
                // the send below is skipped during reconnecting.
                ActivateButtons();
                UserData userData = new UserData(GlobalControl.Instance.User)
                {
                    prefix = "create",
                    points = value,
                    bombs = bombs
                };
                var data = JsonUtility.ToJson(userData);
                if (!reconnect)
                {
                    ws.Send(data);
                }
                
            }
            else
            {
                information = "You don't have enough points!";
                show_information = true;
            }
        }
        else
        {
            information = "You must min. 100 points";
            show_information = true;
        }
    }

    /// <summary>
    /// After the interstitial request, a live round sends "cashout", and the server's exact
    /// "cashout" reply later resets the board through reset_round. With no round, nothing is sent.
    /// </summary>
    public void CashoutButtonClick()
    {
		Admob.ShowInterstitial ();
        if (round != null)
        {
            if(!round.lost)
            {
                // Locks Cashout at once, and DelayCashout re-enables Play eight seconds later.
                StartCoroutine(DelayCashout());
                UserData userData = new UserData(GlobalControl.Instance.User)
                {
                    prefix = "cashout"
                };
                var data = JsonUtility.ToJson(userData);
                if (!reconnect)
                {
                    ws.Send(data);
                }
            }
            else
            {
                information = "You lost this round.";
                show_information = true;
            }
        }
    }

    /// <summary>
    /// Socket errors are ignored here, and only a close drives reconnection.
    /// </summary>
    private void Ws_OnError(object sender, WebSocketSharp.ErrorEventArgs e)
    {

    }

    /// <summary>
    /// Only raises the flag, and Update decides whether to start WsReconnect.
    /// </summary>
    private void Ws_OnClose(object sender, CloseEventArgs e)
    {
        reconnect = true;
    }

    /// <summary>
    /// Loops until the socket is alive or five attempts are used. Each attempt calls Connect,
    /// clears reconnect, counts the try and waits five seconds. With the server down, attempts run
    /// at 0, 5, 10, 15 and 20 seconds, and the pass at about 25 seconds shows the restart message
    /// and ends. After a success, Ws_OnOpen resets retry and the next pass sees IsAlive and stops.
    /// </summary>
    IEnumerator WsReconnect()
    {
        while (true)
        {
            if (!ws.IsAlive)
            {
                if (retry < 5)
                {
                    ws.Connect();
                    // Cleared after every attempt, whether or not it succeeded, so sends are
                    // allowed again during the wait.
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
            else
            {
                yield break;
            }
        }
    }

    /// <summary>
    /// Messages are routed by substring tests in this order, so any text containing "get" is parsed
    /// as UserData before the "update" and "end" tests. "failed" and "cashout" must match exactly,
    /// and any other text is shown to the player verbatim.
    /// </summary>
    private void Ws_OnMessage(object sender, MessageEventArgs e)
    {
        string message = e.Data;

        if (message.Contains("get"))
        {
            UserData userData = JsonUtility.FromJson<UserData>(message);
            SaveUser(userData);
            update_user = true;
        }
        else if(message.Contains("update"))
        {
            // Update and end messages both become a MineRound, and Update tells them apart through
            // the round's lost and won fields.
            round = JsonUtility.FromJson<MineRound>(message);
            update_round = true;
        }
        else if (message.Contains("end"))
        {
            round = JsonUtility.FromJson<MineRound>(message);
            update_round = true;
        }
        else if (message == "failed")
        {
            information = "Something went wrong, try again.";
            show_information = true;
        }
        else if (message.Equals("cashout"))
        {
            reset_round = true;
        }
        else
        {
            information = message;
            show_information = true;
        }
    }

    private void Ws_OnOpen(object sender, EventArgs e)
    {
        // A successful open ends the reconnecting state and restores the full five attempts for
        // the next outage.
        reconnect = false;
        retry = 0;
    }

    /// <summary>
    /// Each mine-count handler greens its own button, whitens the other three and sets bombs. The
    /// choice affects only the next create request.
    /// </summary>
    public void Button1xClick()
    {
        Button1x.GetComponent<Button>().image.color = Color.green;
        Button3x.GetComponent<Button>().image.color = Color.white;
        Button5x.GetComponent<Button>().image.color = Color.white;
        Button24x.GetComponent<Button>().image.color = Color.white;
        bombs = 1;
    }

    public void Button3xClick()
    {
        Button1x.GetComponent<Button>().image.color = Color.white;
        Button3x.GetComponent<Button>().image.color = Color.green;
        Button5x.GetComponent<Button>().image.color = Color.white;
        Button24x.GetComponent<Button>().image.color = Color.white;
        bombs = 3;
    }

    public void Button5xClick()
    {
        Button1x.GetComponent<Button>().image.color = Color.white;
        Button3x.GetComponent<Button>().image.color = Color.white;
        Button5x.GetComponent<Button>().image.color = Color.green;
        Button24x.GetComponent<Button>().image.color = Color.white;
        bombs = 5;
    }

    public void Button24xClick()
    {
        Button1x.GetComponent<Button>().image.color = Color.white;
        Button3x.GetComponent<Button>().image.color = Color.white;
        Button5x.GetComponent<Button>().image.color = Color.white;
        Button24x.GetComponent<Button>().image.color = Color.green;
        bombs = 24;
    }

    /// <summary>
    /// For each cell, a map entry of 0 turns it green and any other value turns it white. It reads
    /// map indices 0 to 24, so map must hold at least 25 entries. It changes colors only, never
    /// interactable.
    /// </summary>
    private void CheckButtons()
    {
        if (round.map[0] == 0)
        {
            Button0.GetComponent<Button>().image.color = Color.green;
        }
        else
        {
            Button0.GetComponent<Button>().image.color = Color.white;
        }
        if (round.map[1] == 0)
        {
            Button1.GetComponent<Button>().image.color = Color.green;
        }
        else
        {
            Button1.GetComponent<Button>().image.color = Color.white;
        }
        if (round.map[2] == 0)
        {
            Button2.GetComponent<Button>().image.color = Color.green;
        }
        else
        {
            Button2.GetComponent<Button>().image.color = Color.white;
        }
        if (round.map[3] == 0)
        {
            Button3.GetComponent<Button>().image.color = Color.green;
        }
        else
        {
            Button3.GetComponent<Button>().image.color = Color.white;
        }
        if (round.map[4] == 0)
        {
            Button4.GetComponent<Button>().image.color = Color.green;
        }
        else
        {
            Button4.GetComponent<Button>().image.color = Color.white;
        }
        if (round.map[5] == 0)
        {
            Button5.GetComponent<Button>().image.color = Color.green;
        }
        else
        {
            Button5.GetComponent<Button>().image.color = Color.white;
        }
        if (round.map[6] == 0)
        {
            Button6.GetComponent<Button>().image.color = Color.green;
        }
        else
        {
            Button6.GetComponent<Button>().image.color = Color.white;
        }
        if (round.map[7] == 0)
        {
            Button7.GetComponent<Button>().image.color = Color.green;
        }
        else
        {
            Button7.GetComponent<Button>().image.color = Color.white;
        }
        if (round.map[8] == 0)
        {
            Button8.GetComponent<Button>().image.color = Color.green;
        }
        else
        {
            Button8.GetComponent<Button>().image.color = Color.white;
        }
        if (round.map[9] == 0)
        {
            Button9.GetComponent<Button>().image.color = Color.green;
        }
        else
        {
            Button9.GetComponent<Button>().image.color = Color.white;
        }
        if (round.map[10] == 0)
        {
            Button10.GetComponent<Button>().image.color = Color.green;
        }
        else
        {
            Button10.GetComponent<Button>().image.color = Color.white;
        }
        if (round.map[11] == 0)
        {
            Button11.GetComponent<Button>().image.color = Color.green;
        }
        else
        {
            Button11.GetComponent<Button>().image.color = Color.white;
        }
        if (round.map[12] == 0)
        {
            Button12.GetComponent<Button>().image.color = Color.green;
        }
        else
        {
            Button12.GetComponent<Button>().image.color = Color.white;
        }
        if (round.map[13] == 0)
        {
            Button13.GetComponent<Button>().image.color = Color.green;
        }
        else
        {
            Button13.GetComponent<Button>().image.color = Color.white;
        }
        if (round.map[14] == 0)
        {
            Button14.GetComponent<Button>().image.color = Color.green;
        }
        else
        {
            Button14.GetComponent<Button>().image.color = Color.white;
        }
        if (round.map[15] == 0)
        {
            Button15.GetComponent<Button>().image.color = Color.green;
        }
        else
        {
            Button15.GetComponent<Button>().image.color = Color.white;
        }
        if (round.map[16] == 0)
        {
            Button16.GetComponent<Button>().image.color = Color.green;
        }
        else
        {
            Button16.GetComponent<Button>().image.color = Color.white;
        }
        if (round.map[17] == 0)
        {
            Button17.GetComponent<Button>().image.color = Color.green;
        }
        else
        {
            Button17.GetComponent<Button>().image.color = Color.white;
        }
        if (round.map[18] == 0)
        {
            Button18.GetComponent<Button>().image.color = Color.green;
        }
        else
        {
            Button18.GetComponent<Button>().image.color = Color.white;
        }
        if (round.map[19] == 0)
        {
            Button19.GetComponent<Button>().image.color = Color.green;
        }
        else
        {
            Button19.GetComponent<Button>().image.color = Color.white;
        }
        if (round.map[20] == 0)
        {
            Button20.GetComponent<Button>().image.color = Color.green;
        }
        else
        {
            Button20.GetComponent<Button>().image.color = Color.white;
        }
        if (round.map[21] == 0)
        {
            Button21.GetComponent<Button>().image.color = Color.green;
        }
        else
        {
            Button21.GetComponent<Button>().image.color = Color.white;
        }
        if (round.map[22] == 0)
        {
            Button22.GetComponent<Button>().image.color = Color.green;
        }
        else
        {
            Button22.GetComponent<Button>().image.color = Color.white;
        }
        if (round.map[23] == 0)
        {
            Button23.GetComponent<Button>().image.color = Color.green;
        }
        else
        {
            Button23.GetComponent<Button>().image.color = Color.white;
        }
        if (round.map[24] == 0)
        {
            Button24.GetComponent<Button>().image.color = Color.green;
        }
        else
        {
            Button24.GetComponent<Button>().image.color = Color.white;
        }
    }

    /// <summary>
    /// For each cell, an end_bombs entry of 1 disables it and any other value enables it. Update
    /// calls this only after checking that end_bombs has exactly 25 entries.
    /// </summary>
    private void CheckButtonsMines()
    {
        if (round.end_bombs[0] == 1)
        {
            Button0.GetComponent<Button>().interactable = false;
        }
        else
        {
            Button0.GetComponent<Button>().interactable = true;
        }
        if (round.end_bombs[1] == 1)
        {
            Button1.GetComponent<Button>().interactable = false;
        }
        else
        {
            Button1.GetComponent<Button>().interactable = true;
        }
        if (round.end_bombs[2] == 1)
        {
            Button2.GetComponent<Button>().interactable = false;
        }
        else
        {
            Button2.GetComponent<Button>().interactable = true;
        }
        if (round.end_bombs[3] == 1)
        {
            Button3.GetComponent<Button>().interactable = false;
        }
        else
        {
            Button3.GetComponent<Button>().interactable = true;
        }
        if (round.end_bombs[4] == 1)
        {
            Button4.GetComponent<Button>().interactable = false;
        }
        else
        {
            Button4.GetComponent<Button>().interactable = true;
        }
        if (round.end_bombs[5] == 1)
        {
            Button5.GetComponent<Button>().interactable = false;
        }
        else
        {
            Button5.GetComponent<Button>().interactable = true;
        }
        if (round.end_bombs[6] == 1)
        {
            Button6.GetComponent<Button>().interactable = false;
        }
        else
        {
            Button6.GetComponent<Button>().interactable = true;
        }
        if (round.end_bombs[7] == 1)
        {
            Button7.GetComponent<Button>().interactable = false;
        }
        else
        {
            Button7.GetComponent<Button>().interactable = true;
        }
        if (round.end_bombs[8] == 1)
        {
            Button8.GetComponent<Button>().interactable = false;
        }
        else
        {
            Button8.GetComponent<Button>().interactable = true;
        }
        if (round.end_bombs[9] == 1)
        {
            Button9.GetComponent<Button>().interactable = false;
        }
        else
        {
            Button9.GetComponent<Button>().interactable = true;
        }
        if (round.end_bombs[10] == 1)
        {
            Button10.GetComponent<Button>().interactable = false;
        }
        else
        {
            Button10.GetComponent<Button>().interactable = true;
        }
        if (round.end_bombs[11] == 1)
        {
            Button11.GetComponent<Button>().interactable = false;
        }
        else
        {
            Button11.GetComponent<Button>().interactable = true;
        }
        if (round.end_bombs[12] == 1)
        {
            Button12.GetComponent<Button>().interactable = false;
        }
        else
        {
            Button12.GetComponent<Button>().interactable = true;
        }
        if (round.end_bombs[13] == 1)
        {
            Button13.GetComponent<Button>().interactable = false;
        }
        else
        {
            Button13.GetComponent<Button>().interactable = true;
        }
        if (round.end_bombs[14] == 1)
        {
            Button14.GetComponent<Button>().interactable = false;
        }
        else
        {
            Button14.GetComponent<Button>().interactable = true;
        }
        if (round.end_bombs[15] == 1)
        {
            Button15.GetComponent<Button>().interactable = false;
        }
        else
        {
            Button15.GetComponent<Button>().interactable = true;
        }
        if (round.end_bombs[16] == 1)
        {
            Button16.GetComponent<Button>().interactable = false;
        }
        else
        {
            Button16.GetComponent<Button>().interactable = true;
        }
        if (round.end_bombs[17] == 1)
        {
            Button17.GetComponent<Button>().interactable = false;
        }
        else
        {
            Button17.GetComponent<Button>().interactable = true;
        }
        if (round.end_bombs[18] == 1)
        {
            Button18.GetComponent<Button>().interactable = false;
        }
        else
        {
            Button18.GetComponent<Button>().interactable = true;
        }
        if (round.end_bombs[19] == 1)
        {
            Button19.GetComponent<Button>().interactable = false;
        }
        else
        {
            Button19.GetComponent<Button>().interactable = true;
        }
        if (round.end_bombs[20] == 1)
        {
            Button20.GetComponent<Button>().interactable = false;
        }
        else
        {
            Button20.GetComponent<Button>().interactable = true;
        }
        if (round.end_bombs[21] == 1)
        {
            Button21.GetComponent<Button>().interactable = false;
        }
        else
        {
            Button21.GetComponent<Button>().interactable = true;
        }
        if (round.end_bombs[22] == 1)
        {
            Button22.GetComponent<Button>().interactable = false;
        }
        else
        {
            Button22.GetComponent<Button>().interactable = true;
        }
        if (round.end_bombs[23] == 1)
        {
            Button23.GetComponent<Button>().interactable = false;
        }
        else
        {
            Button23.GetComponent<Button>().interactable = true;
        }
        if (round.end_bombs[24] == 1)
        {
            Button24.GetComponent<Button>().interactable = false;
        }
        else
        {
            Button24.GetComponent<Button>().interactable = true;
        }
    }

    /// <summary>
    /// Unlocks all 25 cells for a new round.
    /// </summary>
    private void ActivateButtons()
    {
        Button0.GetComponent<Button>().interactable = true;
        Button1.GetComponent<Button>().interactable = true;
        Button2.GetComponent<Button>().interactable = true;
        Button3.GetComponent<Button>().interactable = true;
        Button4.GetComponent<Button>().interactable = true;
        Button5.GetComponent<Button>().interactable = true;
        Button6.GetComponent<Button>().interactable = true;
        Button7.GetComponent<Button>().interactable = true;
        Button8.GetComponent<Button>().interactable = true;
        Button9.GetComponent<Button>().interactable = true;
        Button10.GetComponent<Button>().interactable = true;
        Button11.GetComponent<Button>().interactable = true;
        Button12.GetComponent<Button>().interactable = true;
        Button13.GetComponent<Button>().interactable = true;
        Button14.GetComponent<Button>().interactable = true;
        Button15.GetComponent<Button>().interactable = true;
        Button16.GetComponent<Button>().interactable = true;
        Button17.GetComponent<Button>().interactable = true;
        Button18.GetComponent<Button>().interactable = true;
        Button19.GetComponent<Button>().interactable = true;
        Button20.GetComponent<Button>().interactable = true;
        Button21.GetComponent<Button>().interactable = true;
        Button22.GetComponent<Button>().interactable = true;
        Button23.GetComponent<Button>().interactable = true;
        Button24.GetComponent<Button>().interactable = true;
    }

    /// <summary>
    /// Locks all 25 cells; used on scene start and by ResetAllButtons.
    /// </summary>
    private void DisableButtons()
    {
        Button0.GetComponent<Button>().interactable = false;
        Button1.GetComponent<Button>().interactable = false;
        Button2.GetComponent<Button>().interactable = false;
        Button3.GetComponent<Button>().interactable = false;
        Button4.GetComponent<Button>().interactable = false;
        Button5.GetComponent<Button>().interactable = false;
        Button6.GetComponent<Button>().interactable = false;
        Button7.GetComponent<Button>().interactable = false;
        Button8.GetComponent<Button>().interactable = false;
        Button9.GetComponent<Button>().interactable = false;
        Button10.GetComponent<Button>().interactable = false;
        Button11.GetComponent<Button>().interactable = false;
        Button12.GetComponent<Button>().interactable = false;
        Button13.GetComponent<Button>().interactable = false;
        Button14.GetComponent<Button>().interactable = false;
        Button15.GetComponent<Button>().interactable = false;
        Button16.GetComponent<Button>().interactable = false;
        Button17.GetComponent<Button>().interactable = false;
        Button18.GetComponent<Button>().interactable = false;
        Button19.GetComponent<Button>().interactable = false;
        Button20.GetComponent<Button>().interactable = false;
        Button21.GetComponent<Button>().interactable = false;
        Button22.GetComponent<Button>().interactable = false;
        Button23.GetComponent<Button>().interactable = false;
        Button24.GetComponent<Button>().interactable = false;
    }

    /// <summary>
    /// Whitens every cell so that no leftover green blocks clicks in the next round, then locks the
    /// board until the next create.
    /// </summary>
    private void ResetAllButtons()
    {
        Button0.GetComponent<Button>().image.color = Color.white;
        Button1.GetComponent<Button>().image.color = Color.white;
        Button2.GetComponent<Button>().image.color = Color.white;
        Button3.GetComponent<Button>().image.color = Color.white;
        Button4.GetComponent<Button>().image.color = Color.white;
        Button5.GetComponent<Button>().image.color = Color.white;
        Button6.GetComponent<Button>().image.color = Color.white;
        Button7.GetComponent<Button>().image.color = Color.white;
        Button8.GetComponent<Button>().image.color = Color.white;
        Button9.GetComponent<Button>().image.color = Color.white;
        Button10.GetComponent<Button>().image.color = Color.white;
        Button11.GetComponent<Button>().image.color = Color.white;
        Button12.GetComponent<Button>().image.color = Color.white;
        Button13.GetComponent<Button>().image.color = Color.white;
        Button14.GetComponent<Button>().image.color = Color.white;
        Button15.GetComponent<Button>().image.color = Color.white;
        Button16.GetComponent<Button>().image.color = Color.white;
        Button17.GetComponent<Button>().image.color = Color.white;
        Button18.GetComponent<Button>().image.color = Color.white;
        Button19.GetComponent<Button>().image.color = Color.white;
        Button20.GetComponent<Button>().image.color = Color.white;
        Button21.GetComponent<Button>().image.color = Color.white;
        Button22.GetComponent<Button>().image.color = Color.white;
        Button23.GetComponent<Button>().image.color = Color.white;
        Button24.GetComponent<Button>().image.color = Color.white;
        DisableButtons();
    }

    private void SaveUser(UserData userdata)
    {
        // Replaces the shared user record held by GlobalControl, which Update then reads to
        // refresh points.
        GlobalControl.Instance.User = userdata;
    }

    /// <summary>
    /// Bound to the panel's close button, and clearing the flag stops Update from re-showing the
    /// panel.
    /// </summary>
    public void InformButton()
    {
        show_information = false;
        InformPanel.SetActive(false);
    }

    void OnApplicationQuit()
    {
        if (ws != null)
        {
            // Closes only a socket that is alive and open, and does nothing if ws was never
            // created.
            if (ws.IsAlive && ws.ReadyState == WebSocketState.Open)
            {
                ws.CloseAsync();
            }
        }
    }

	/// <summary>
	/// Uses the same close-then-load steps as the Escape key, but goes to the profile scene.
	/// </summary>
	public void ProfilClick()
	{
        if (!reconnect)
        {
            ws.CloseAsync();
        }
        SceneManager.LoadScene("ProfileScene");
	}

    /// <summary>
    /// After ten seconds, Play is re-enabled only when there is no round or the round is lost. A
    /// live round keeps Play locked, and Update unlocks it when the round ends.
    /// </summary>
    IEnumerator DelayButton()
    {
        PlayButton.GetComponent<Button>().interactable = false;

        yield return new WaitForSeconds(10f);

        if (round != null)
        {
            if (round.lost)
            {                
                PlayButton.GetComponent<Button>().interactable = true;
            }
        }
        else
        {
            PlayButton.GetComponent<Button>().interactable = true;
        }
    }

    /// <summary>
    /// Locks Cashout and, after eight seconds, re-enables Play. Cashout is unlocked again only by a
    /// later live-round redraw in Update.
    /// </summary>
    IEnumerator DelayCashout()
    {
        CashoutButton.GetComponent<Button>().interactable = false;

        yield return new WaitForSeconds(8f);
        PlayButton.GetComponent<Button>().interactable = true;
    }
}
