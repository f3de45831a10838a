/*
 * Runs a networked roulette screen over a WebSocket, where the handlers only store parsed JSON and
 * raise flags, and Update applies those flags to the UI each frame. Bets are sent from ButtonClick
 * after local checks, and the per-color stakes grow only when the server confirms them. An end
 * message credits winnings locally and starts a spin that slides a strip of numbered squares,
 * built by CreateSquares, toward a random spot inside the winning number's slot. When the spin
 * stops, the bets are reset and the history is rebuilt. A closed socket starts up to five
 * reconnect attempts.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using WebSocketSharp;
using WebSocketSharp.Net.WebSockets;
using System;
using System.Linq;

public class RouletteScript : MonoBehaviour
{
    public Transform LoadingBar;

    public Text points;
    public Text YourBetRed;
    public Text YourBetGreen;
    public Text YourBetBlack;

    public Text TotalBetRed;
    public Text TotalBetGreen;
    public Text TotalBetBlack;

    public GameObject InformPanel;
    public Text InformText;
    /// <summary>
    /// Stays true until InformButton clears it, so Update writes information into the panel and
    /// shows it again on every frame until then.
    /// </summary>
    bool show_information = false;
    string information;

    public InputField textboxpoints;

    public GameObject[] circle_prefabs;
    public GameObject history_panel;

    public GameObject[] square_prefabs;
    public GameObject roulette_panel;
    public GameObject roulette_numbers_panel;

    /// <summary>
    /// Local x inside roulette_numbers_panel where the current spin stops, picked by
    /// GetNumberPosition.
    /// </summary>
    private Vector2 win_number_position;

    /// <summary>
    /// start_animation is true from an "end" message until the strip reaches its target, and
    /// restart marks the first frame of that spin. currentAmount is the loading bar fill in percent
    /// (0 to 100), and timeRemaining and timeMax are in seconds.
    /// </summary>
    private bool start_animation = false;
    private bool restart = false;
    private float currentAmount;
    private float timeRemaining;
    private float timeMax;

    private WebSocket ws;
    /// <summary>
    /// Set by Ws_OnClose, and while it is true, sends and scene-exit closes are skipped; Update
    /// clears it when it starts WsReconnect.
    /// </summary>
    bool reconnect = false;
    int retry = 0;
    /// <summary>
    /// Set when a new round starts before the previous spin finished, so Update snaps the strip to
    /// its target instead of animating.
    /// </summary>
    bool repair_round;

    /// <summary>
    /// Raised by the socket handlers and cleared in Update once applied, which keeps all UI changes
    /// inside Update.
    /// </summary>
    bool update_user;
    bool update_round;
    bool update_history;
    Round round;

    /// <summary>
    /// This player's stake per color in the current round, summed from "confirm" messages and
    /// zeroed when a spin ends or a new round interrupts one.
    /// </summary>
    int red_bet;
    int green_bet;
    int black_bet;
    public GameObject redbtn;
    public GameObject blackbtn;
    public GameObject greenbtn;

    /// <summary>
    /// Update applies disable before enable, so if both are raised in the same frame the buttons
    /// end up interactable.
    /// </summary>
    bool disable_buttons;
    bool enable_buttons;

    public Text HashText;

    public GameObject AdblockDetectorPanel;

    /// <summary>
    /// Slot range for each number in the fourth copy of the strip, filled by CreateSquares and
    /// searched by GetNumberPosition.
    /// </summary>
    List<Number> positions_numbers = new List<Number>();
    /// <summary>
    /// Order of the squares along the strip; each copy made by CreateSquares repeats these 15
    /// values.
    /// </summary>
    int[] numbers = { 1, 14, 2, 13, 3, 12, 4, 0, 11, 5, 10, 6, 9, 7, 8 };
    /// <summary>
    /// Strip movement in local units per second; reset to 1600 at each spin start and lowered near
    /// the target.
    /// </summary>
    float speed = 1600f;
    /// <summary>
    /// Last ten winning numbers, oldest first, drawn by CreateHistory.
    /// </summary>
    private List<int> history = new List<int>();
    /// <summary>
    /// Finished spins since the last interstitial, which is shown again every tenth spin.
    /// </summary>
    int counter = 0;

    void Awake()
    {
        points.text = GlobalControl.Instance.User.points.ToString();
        timeRemaining = 0;
        timeMax = 10f;
        currentAmount = 100f;
        red_bet = 0;
        green_bet = 0;
        black_bet = 0;
        

        TotalBetRed.text = "Total bet: 0";
        TotalBetGreen.text = "Total bet: 0";
        TotalBetBlack.text = "Total bet: 0";

        // The socket is only configured here; Start connects it after the strip exists.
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
        if (GlobalControl.Instance.banner_failed == true)
        {
            AdblockDetectorPanel.SetActive(true);
        }
        // Built before connecting so positions_numbers is filled before any "end" message needs a
        // target.
        CreateSquares(4);
        
        ws.Connect();
    }

    void Update()
    {
        // Escape leaves for the menu scene, and the socket is closed only when no reconnect is
        // pending.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (reconnect == false)
            {
                ws.CloseAsync();
            }
            SceneManager.LoadScene("GamesMenuScene");
        }
        if (round != null)
        {
            // The spin runs only after an "end" message has provided a winning color.
            if (start_animation == true && !round.win_color.IsNullOrEmpty())
            {
                // Emptying currentAmount clears the loading bar for the whole spin.
                disable_buttons = true;
                currentAmount = 0f;
                // Runs once per spin: records the winner, keeping at most ten entries by dropping
                // the oldest, picks the stop point and moves the strip back to its start.
                if (restart == true)
                {
                    if (history.Count >= 10)
                    {
                        history.RemoveAt(0);
                    }
                    history.Add(round.win_number);
                    win_number_position = GetNumberPosition(round.win_number);
                    roulette_numbers_panel.transform.localPosition = new Vector2(1820, 0);
                    speed = 1600f;
                    restart = false;                    
                }
                // The square root of the square is the absolute gap between the strip and its
                // target.
                double distance = roulette_numbers_panel.transform.localPosition.x - win_number_position.x;
                distance = Math.Sqrt(Math.Pow(distance, 2));
                // This eases the stop: at a gap of 2000 the speed stays 1600, at a gap of 800 it
                // becomes 800 per second, and below 30 it keeps the last value, so the strip still
                // arrives.
                if (distance < 1600 && distance > 30)
                {
                    speed = Convert.ToSingle(distance);
                }
                // MoveTowards never overshoots, so the gap eventually becomes exactly 0, which the
                // check below relies on.
                roulette_numbers_panel.transform.localPosition = Vector2.MoveTowards(roulette_numbers_panel.transform.localPosition, win_number_position, speed * Time.deltaTime);
                // The spin has finished, so this clears all stakes and totals, queues user, round
                // and history refreshes, and counts the spin toward the next interstitial.
                if (distance == 0)
                {
                    red_bet = 0;
                    green_bet = 0;
                    black_bet = 0;
                    round.points_red = 0;
                    round.points_green = 0;
                    round.points_black = 0;
                    update_user = true;
                    update_round = true;
                    update_history = true;
                    start_animation = false;
                    repair_round = false;
                    counter++;
                    if (counter >= 10)
                    {
                        Admob.ShowInterstitial();
                        counter = 0;
                    }
                }
            }
            // Shows the player's stakes, the server's per-color totals and the round hash.
            if (update_round == true)
            {
                YourBetRed.text = red_bet.ToString();
                YourBetGreen.text = green_bet.ToString();
                YourBetBlack.text = black_bet.ToString();
                if (round != null)
                {
                    TotalBetRed.text = "Total bet: " + round.points_red.ToString();
                    TotalBetGreen.text = "Total bet: " + round.points_green.ToString();
                    TotalBetBlack.text = "Total bet: " + round.points_black.ToString();
                    HashText.text = round.hash;
                }                
                update_round = false;
            }
        }
        if (update_user == true)
        {
            points.text = GlobalControl.Instance.User.points.ToString();
            update_user = false;
        }
        // Places the strip straight at the target and unlocks betting after an interrupted spin.
        if (repair_round == true)
        {
            roulette_numbers_panel.transform.localPosition = win_number_position;
            repair_round = false;
            enable_buttons = true;
        }
        // Destroy is deferred to the end of the frame, so the child count does not change while
        // this loop runs; the panel is hidden while the history is rebuilt.
        if (update_history == true)
        {
            history_panel.SetActive(false);
            //clear list
            for (int i = 0; i < history_panel.transform.childCount; i++)
            {
                Destroy(history_panel.transform.GetChild(i).gameObject);
            }
            CreateHistory();
            history_panel.SetActive(true);
            update_history = false;
        }
        if (show_information == true)
        {
            InformText.text = information;
            InformPanel.SetActive(true);
        }
        // Clearing the flag first means a coroutine starts once per close event, and only if the
        // socket is really down.
        if (reconnect == true)
        {
            reconnect = false;
            if (ws.IsAlive == false)
            {
                StartCoroutine(WsReconnect());
            }
        }
        if (disable_buttons == true)
        {
            redbtn.GetComponent<Button>().interactable = false;
            greenbtn.GetComponent<Button>().interactable = false;
            blackbtn.GetComponent<Button>().interactable = false;
            disable_buttons = false;
        }
        if (enable_buttons == true)
        {
            redbtn.GetComponent<Button>().interactable = true;
            greenbtn.GetComponent<Button>().interactable = true;
            blackbtn.GetComponent<Button>().interactable = true;
            enable_buttons = false;
        }
        //loading bar
        if (timeRemaining > 0)
        {
            timeRemaining -= Time.deltaTime;
            if (currentAmount > 0)
            {
                currentAmount -= (100 / timeMax) * Time.deltaTime;
            }
        }
        LoadingBar.GetComponent<Image>().fillAmount = currentAmount / 100; 
    }

    private void Ws_OnError(object sender, WebSocketSharp.ErrorEventArgs e)
    {
    }

    /// <summary>
    /// Only raises a flag, because the reconnect coroutine must be started from Update.
    /// </summary>
    private void Ws_OnClose(object sender, CloseEventArgs e)
    {
        reconnect = true;
    }

    /// <summary>
    /// Tries up to five connects, five seconds apart, and stops as soon as the socket is alive.
    /// retry is reset only by Ws_OnOpen, so attempts are counted across closes until a connection
    /// succeeds, and after five the player is told to restart.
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
    /// Messages are matched by substring in this order and the first match wins. Only the exact
    /// text "failed" gets the generic error, and any other unmatched text is shown to the player as
    /// it is.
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
        else if (message.Contains("confirm") == true)
        {
            // A confirmed bet adds to the matching color's stake; color case is ignored, and an
            // unknown color changes nothing.
            Confirm confirm = JsonUtility.FromJson<Confirm>(message);
            if (confirm.color.ToLower() == "red")
            {                
                red_bet += confirm.points;
            }
            else if (confirm.color.ToLower() == "green")
            {
                green_bet += confirm.points;
            }
            else if (confirm.color.ToLower() == "black")
            {
                black_bet += confirm.points;
            }
            update_round = true;
        }
        else if (message.Contains("start") == true)
        {
            // A new round resets the loading bar from the server's seconds: 6 of 10 remaining
            // gives 60 percent, and a value at or above the maximum gives a full bar.
            round = JsonUtility.FromJson<Round>(message);
            timeRemaining = round.seconds;
            timeMax = round.max_seconds;
            currentAmount = 100;
            if (timeRemaining < timeMax)
            {
                currentAmount = 100 * timeRemaining / timeMax;
            }            
            // The previous spin has not finished, so this clears its stakes and totals at once and
            // lets Update snap the strip to its target.
            if (start_animation == true)
            {
                //restart bets
                red_bet = 0;
                green_bet = 0;
                black_bet = 0;
                round.points_red = 0;
                round.points_green = 0;
                round.points_black = 0;
                update_user = true;
                update_history = true;
                start_animation = false;
                repair_round = true;
                disable_buttons = true;
            }
            enable_buttons = true;
            update_round = true;
        }
        else if (message.Contains("end") == true)
        {
            // Pays locally before the spin: red and black return twice the stake and green
            // fourteen times, so a 50 stake on a red win adds 100. Losing stakes change nothing
            // here.
            timeRemaining = 0;
            round = JsonUtility.FromJson<Round>(message);
            if (round.win_color != null)
            {
                if (round.win_color.ToLower() == "red")
                {
                    if (red_bet > 0)
                    {
                        UserData user = GlobalControl.Instance.User;
                        user.points += (red_bet * 2);
                        SaveUser(user);
                    }
                }
                else if (round.win_color.ToLower() == "green")
                {
                    if (green_bet > 0)
                    {
                        UserData user = GlobalControl.Instance.User;
                        user.points += (green_bet * 14);
                        SaveUser(user);
                    }
                }
                else if (round.win_color.ToLower() == "black")
                {
                    if (black_bet > 0)
                    {
                        UserData user = GlobalControl.Instance.User;
                        user.points += (black_bet * 2);
                        SaveUser(user);
                    }
                }
            }
            // Locks betting and starts the spin that Update runs.
            disable_buttons = true;
            restart = true;
            start_animation = true;
        }
        else if (message.Contains("update") == true)
        {
            // Replaces the round with fresh totals while betting is open.
            round = JsonUtility.FromJson<Round>(message);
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
    /// A successful connect resets the retry budget for WsReconnect.
    /// </summary>
    private void Ws_OnOpen(object sender, EventArgs e)
    {
        reconnect = false;
        retry = 0;
    }

    /// <summary>
    /// Builds count copies of the 15-number strip, choosing a prefab by value: 1-7 use index 0, 0
    /// uses index 1 and 8-14 use index 2.
    /// </summary>
    private void CreateSquares(int count)
    {
        for (int j = 0; j < count; j++)
        {
            for (int i = 0; i < numbers.Length; i++)
            {
                GameObject obj = null;
                // The single & in the 8-14 test still evaluates both sides, which gives the same
                // result here.
                if (numbers[i] > 0 && numbers[i] <= 7)
                {
                    obj = Instantiate(square_prefabs[0], new Vector2(0, 0), Quaternion.identity);
                }
                else if (numbers[i] > 7 & numbers[i] <= 14)
                {
                    obj = Instantiate(square_prefabs[2], new Vector2(0, 0), Quaternion.identity);
                }
                else if (numbers[i] == 0)
                {
                    obj = Instantiate(square_prefabs[1], new Vector2(0, 0), Quaternion.identity);
                }
                if (obj != null)
                {
                    obj.transform.SetParent(roulette_numbers_panel.transform, false);
                    obj.transform.localScale = new Vector2(1f, 1f);
                    obj.transform.localPosition = new Vector2(0f, 0f);
                    obj.transform.GetChild(0).gameObject.GetComponent<Text>().text = numbers[i].ToString();
                    // Only the fourth copy records slots, each 60 wide and stepping 60 to the
                    // left: number 1 at i 0 gets 140 to 200, and 0 at i 7 gets -280 to -220.
                    if (j == 3)
                    {
                        positions_numbers.Add(new Number(numbers[i], 140 - (60 * i), 200 - (60 * i)));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Adds one circle per history entry, oldest first, with prefabs chosen by the same value
    /// ranges as the strip squares.
    /// </summary>
    private void CreateHistory()
    {
        //fill history
        foreach (var item in history)
        {
            GameObject obj = null;
            if (item > 0 && item <= 7)
            {
                obj = Instantiate(circle_prefabs[0], new Vector2(0, 0), Quaternion.identity);
            }
            else if (item > 7 & item <= 14)
            {
                obj = Instantiate(circle_prefabs[2], new Vector2(0, 0), Quaternion.identity);
            }
            else if (item == 0)
            {
                obj = Instantiate(circle_prefabs[1], new Vector2(0, 0), Quaternion.identity);
            }
            if (obj != null)
            {
                obj.transform.SetParent(history_panel.transform, false);
                obj.transform.GetChild(0).gameObject.GetComponent<Text>().text = item.ToString();
            }
        }
    }

    /// <summary>
    /// Picks a random x inside the winning number's slot, kept 4 units from each edge; for 0 it
    /// falls between -276 and -224, so the stop point varies within the square.
    /// </summary>
    private Vector2 GetNumberPosition(int number)
    {
        var item = positions_numbers.Find(x => x.number == number);
        var position = UnityEngine.Random.Range(item.min_position + 4, item.max_position - 4);
        return new Vector2(position, 0);
    }

    /// <summary>
    /// Handles all betting panel buttons by type string, starting from the amount typed in the box.
    /// </summary>
    public void ButtonClick(string type)
    {
        int points = 0;
        if (!textboxpoints.text.IsNullOrEmpty())
        {
            // Text that is not a number, or is too large, counts as 0.
            int.TryParse(textboxpoints.text, out points);
        }

        if (type == "clear")
        {
            textboxpoints.text = string.Empty;
        }
        else if (type == "10")
        {
            textboxpoints.text = (points + 10).ToString();
        }
        else if (type == "100")
        {
            textboxpoints.text = (points + 100).ToString();
        }
        else if (type == "1/2")
        {
            // Integer division rounds down, so 15 becomes 7.
            textboxpoints.text = (points / 2).ToString();
        }
        else if (type == "x2")
        {
            textboxpoints.text = (points * 2).ToString();
        }
        else if (type == "max")
        {
            // Fills in the whole balance, but only while no spin is running.
            if (start_animation == false)
            {
                textboxpoints.text = GlobalControl.Instance.User.points.ToString();
            }            
        }
        else if (type == "redbet")
        {
            // A bet must be at most 100000, above 0, within the balance and placed while no spin
            // is running. The stake is counted only when the server confirms it.
            if (points <= 100000)
            {
                // The buttons lock for two seconds after any bet press within the limit, even one
                // that sends nothing.
                StartCoroutine(DelayButton());
                if (points > 0 && start_animation == false)
                {
                    if (points <= GlobalControl.Instance.User.points)
                    {
                        // The message is a copy of the current user with prefix "bet", the amount
                        // and the color.
                        var message = JsonUtility.ToJson(new UserData(GlobalControl.Instance.User) { prefix = "bet", points = points, color = "red" });
                        if (reconnect == false)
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
            }
            else
            {
                information = "Max bet is 100k";
                show_information = true;
            }            
        }
        else if (type == "greenbet")
        {
            if (points <= 100000)
            {
                StartCoroutine(DelayButton());
                if (points > 0 && start_animation == false)
                {
                    if (points <= GlobalControl.Instance.User.points)
                    {
                        var message = JsonUtility.ToJson(new UserData(GlobalControl.Instance.User) { prefix = "bet", points = points, color = "green" });
                        if (reconnect == false)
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
            }
            else
            {
                information = "Max bet is 100k";
                show_information = true;
            }  
        }
        else if (type == "blackbet")
        {
            if (points <= 100000)
            {
                StartCoroutine(DelayButton());
                if (points > 0 && start_animation == false)
                {
                    if (points <= GlobalControl.Instance.User.points)
                    {
                        var message = JsonUtility.ToJson(new UserData(GlobalControl.Instance.User) { prefix = "bet", points = points, color = "black" });
                        if (reconnect == false)
                        {
                            ws.Send(message);
                        }
                        StartCoroutine(DelayButton());
                    }
                    else
                    {
                        information = "You don't have enough points!";
                        show_information = true;
                    }
                }
            }
            else
            {
                information = "Max bet is 100k";
                show_information = true;
            }
        }
    }

    /// <summary>
    /// Replaces the shared user object, which the points label reads on the next update_user
    /// refresh.
    /// </summary>
    private void SaveUser(UserData userdata)
    {
        GlobalControl.Instance.User = userdata;
    }

    /// <summary>
    /// Called from the panel's button, and it stops Update from reopening the panel.
    /// </summary>
    public void InformButton()
    {
        show_information = false;
        InformPanel.SetActive(false);
    }

    /// <summary>
    /// Closes only a socket that is still open.
    /// </summary>
    void OnApplicationQuit()
    {
        if ((ws != null) && (ws.IsAlive == true && ws.ReadyState == WebSocketState.Open))
        {
            ws.CloseAsync();
        }
    }

    /// <summary>
    /// Leaves for the profile scene, closing the socket only when no reconnect is pending.
    /// </summary>
    public void ProfilClick()
    {
        if (reconnect == false)
        {
            ws.CloseAsync();
        }
        SceneManager.LoadScene("ProfileScene");
    }

    /// <summary>
    /// Locks the three bet buttons for two seconds directly, without the disable and enable flags.
    /// </summary>
    IEnumerator DelayButton()
    {
        redbtn.GetComponent<Button>().interactable = false;
        greenbtn.GetComponent<Button>().interactable = false;
        blackbtn.GetComponent<Button>().interactable = false;
        yield return new WaitForSeconds(2);
        redbtn.GetComponent<Button>().interactable = true;
        greenbtn.GetComponent<Button>().interactable = true;
        blackbtn.GetComponent<Button>().interactable = true;
    }
}
