/*
 * Runs a dice game against a WebSocket server. The slider sets the win chance and payout
 * multiplier, and the bet button sends a JSON bet. A reply containing "end" carries the roll, the
 * win flag, points and a hash. The roll is split into four digits, and each frame Update slides
 * four digit reel panels toward their targets until all have stopped; it then shows the result and
 * re-enables betting. The socket callbacks only set fields such as reconnect, show_information,
 * update_user and start_animation, which Update reads and applies to the UI, because
 * WebSocketSharp raises its events outside Unity's main thread.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using WebSocketSharp;

public class DiceScript : MonoBehaviour
{
    public Text points;
    public GameObject InformPanel;
    public Text InformText;
    private bool show_information;
    private string information;
    public InputField textboxpoints;
    public GameObject dice_prefab, dice_first_numbers_panel, dice_second_numbers_panel, dice_third_numbers_panel, dice_fourth_numbers_panel;

    /// <summary>
    /// Digit labels for the reel squares. Index i holds digit i, which SpinNumber relies on when it
    /// indexes positions_numbers by a digit.
    /// </summary>
    private int[] numbers = { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9 };
    /// <summary>
    /// Target local y of a reel panel for each digit 0..9, spaced 30 units apart. SpinNumber uses
    /// positions_numbers[digit] as the stopping point.
    /// </summary>
    private int[] positions_numbers = { 55, 25, -5, -35, -65, -95, -125, -155, -185, -215 };

    /// <summary>
    /// Reel targets captured when a spin restarts, so later frames keep sliding toward the same
    /// point.
    /// </summary>
    private Vector2 win_firstnumber_position, win_secondnumber_position, win_thirdnumber_position, win_fourthnumber_position;

    /// <summary>
    /// start_animation keeps Update spinning the reels. global_restart makes the next spin frame
    /// jump every reel to its start height and record new targets.
    /// </summary>
    private bool start_animation;
    private bool global_restart;
    /// <summary>
    /// Digits of the current roll, filled by SplitWinNumber. Each is used as an index into
    /// positions_numbers.
    /// </summary>
    private int first, second, third, fourth;
    /// <summary>
    /// Set by SpinNumber when a reel reaches its target. The round ends only when all four are
    /// true.
    /// </summary>
    private bool first_rolled, second_rolled, third_rolled, fourth_rolled;

    /// <summary>
    /// Fixed roll used only by TestClick, which plays the animation without the server.
    /// </summary>
    private double win_number = 59.32;

    private WebSocket ws;
    /// <summary>
    /// Set by Ws_OnClose and consumed by Update. While it is true, sends and closes are skipped.
    /// </summary>
    private bool reconnect;
    /// <summary>
    /// Reconnect attempts so far. Only Ws_OnOpen resets it to 0.
    /// </summary>
    private int retry;

    private bool update_user;
    public Text ProfitText;
    public Text WinChanceText;
    public Text MultiplerText;
    public Slider Slider;
    public Text InfoRollText;
    public Text HashText;
    private string hash;

    /// <summary>
    /// These defaults agree with each other (1 / 0.50 = 2). SliderChange overwrites both from the
    /// slider.
    /// </summary>
    private double multipler = 2;
    private double chance = 50;
    /// <summary>
    /// True for roll-under bets and false for roll-over. The under and over buttons set it.
    /// </summary>
    private bool under = true;
    public GameObject under_button;
    public GameObject over_button;
    public Text Roll;
    private Color roll_color;
    /// <summary>
    /// Result of the latest round, held until the reels stop and Update prints it.
    /// </summary>
    private double roll;

    public GameObject betbtn;
    /// <summary>
    /// Finished rounds since the last interstitial ad. Every fifth one shows another ad.
    /// </summary>
    private int counter;
    /// <summary>
    /// True from an "end" message until the reels stop, keeping the bet button disabled.
    /// </summary>
    private bool disable_button;
    public GameObject AdblockDetectorPanel;
    /// <summary>
    /// True during the three-second cooldown started by a bet click. It blocks repeated bets and
    /// keeps Update from re-enabling the button.
    /// </summary>
    private bool block;

    void Awake()
    {
        points.text = GlobalControl.Instance.User.points.ToString();

        ws = new WebSocket(GlobalControl.Instance.current_server_ip);
        ws.Origin = "http://app.example";
        ws.OnOpen += Ws_OnOpen;
        ws.OnMessage += Ws_OnMessage;
        ws.OnError += Ws_OnError;
        ws.OnClose += Ws_OnClose;

    }
    void Start()
    {
        // An interstitial is shown each time the scene starts. The detector panel appears when the
        // global banner_failed flag is set.
        Admob.ShowInterstitial();
        if (GlobalControl.Instance.banner_failed)
        {
            AdblockDetectorPanel.SetActive(true);
        }

        Slider.onValueChanged.AddListener((a) => {SliderChange();});
        textboxpoints.onValueChanged.AddListener((a) => { TextBoxChange(); });
        // Under is the default bet side, so its button starts highlighted.
        under_button.GetComponent<Button>().image.color = Color.green;

        // Each reel panel receives 40 digit squares, made of four runs of 0..9.
        CreateSquares(4, dice_first_numbers_panel);
        CreateSquares(4, dice_second_numbers_panel);
        CreateSquares(4, dice_third_numbers_panel);
        CreateSquares(4, dice_fourth_numbers_panel);

        ws.Connect();
    }
    void Update()
    {
        // Escape closes the socket, unless a reconnect is pending, and returns to the games menu.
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
            // On the first frame of a round every reel jumps to its start height and takes a new
            // target. Later frames continue the slide.
            if (global_restart)
            {
                SpinNumber(1, true, dice_first_numbers_panel);
                SpinNumber(2, true, dice_second_numbers_panel);
                SpinNumber(3, true, dice_third_numbers_panel);
                SpinNumber(4, true, dice_fourth_numbers_panel);
            }
            else
            {
                SpinNumber(1, false, dice_first_numbers_panel);
                SpinNumber(2, false, dice_second_numbers_panel);
                SpinNumber(3, false, dice_third_numbers_panel);
                SpinNumber(4, false, dice_fourth_numbers_panel);
            }

            // Clearing the flag after the calls keeps the reels from snapping back to the start
            // height every frame.
            global_restart = false;
            // Once all reels stop, betting is re-enabled, the points are refreshed, and the stored
            // roll and hash are printed.
            if (first_rolled && second_rolled && third_rolled && fourth_rolled)
            {
                start_animation = false;
                //set disable off
                disable_button = false;
                update_user = true;

                //print end
                Roll.text = "You've rolled " + roll;
                Roll.color = roll_color;
                HashText.text = hash;


                // Counts finished rounds. On the fifth one an interstitial is shown and the count
                // restarts.
                counter++;

                if (counter == 5)
                {
                    Admob.ShowInterstitial();
                    counter = 0;
                }
            }

        }

        // The bet button state is rewritten every frame. It is disabled during a round and
        // re-enabled only when no cooldown is running.
        if (disable_button)
        {
            betbtn.GetComponent<Button>().interactable = false;
        }
        else if (!block)
        {
            betbtn.GetComponent<Button>().interactable = true;
        }

        if (update_user)
        {
            points.text = GlobalControl.Instance.User.points.ToString();
            update_user = false;
        }

        // The panel is re-activated every frame while the flag stays set. InformButton clears it.
        if (show_information)
        {
            InformText.text = information;
            InformPanel.SetActive(true);
        }

        // The flag is cleared at once, so only one reconnect coroutine starts per close. None
        // starts if the socket is already alive again.
        if (reconnect)
        {
            reconnect = false;
            if (!ws.IsAlive)
            {
                StartCoroutine(WsReconnect());
            }
        }
    }

    private void Ws_OnError(object sender, WebSocketSharp.ErrorEventArgs e)
    {
    }
    private void Ws_OnClose(object sender, CloseEventArgs e)
    {
        // Runs off the main thread, so it only flags the close for Update to handle.
        reconnect = true;
    }
    /// <summary>
    /// Tries up to five connections in total, five seconds apart, while the socket is not alive.
    /// retry resets only in Ws_OnOpen, so attempts add up across closes. After the fifth attempt it
    /// shows a restart message and stops.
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
                information = "Failed to connect to server, please restart application";
                show_information = true;
                break;
            }
        }
    }
    /// <summary>
    /// Messages are sorted by substring. Any text containing "get" is user data, then any
    /// containing "end" is a finished round, an exact "failed" is a generic error, and anything
    /// else is shown to the user as received.
    /// </summary>
    private void Ws_OnMessage(object sender, MessageEventArgs e)
    {
        string msg = e.Data;
        if (msg.Contains("get"))
        {
            UserData userdata = JsonUtility.FromJson<UserData>(msg);
            SaveUser(userdata);
            update_user = true;
        }
        else if (msg.Contains("end"))
        {
            // Blocks betting until the reels stop. Update re-enables the button afterwards.
            disable_button = true;
            Round round = JsonUtility.FromJson<Round>(msg);

            roll_color = Color.red;

            // Only a win changes the stored points here, by adding round.points to the global
            // user.
            if (round.won)
            {
                roll_color = Color.green;
                UserData userdata = GlobalControl.Instance.User;
                userdata.points = userdata.points + round.points;
                SaveUser(userdata);
            }

            hash = round.hash;
            // round.crash is both the printed roll and the source of the four reel digits.
            roll = round.crash;

            SplitWinNumber(round.crash);

            // Resetting the reel flags and raising global_restart and start_animation makes the
            // next Update begin a new spin.
            first_rolled = false;
            second_rolled = false;
            third_rolled = false;
            fourth_rolled = false;

            global_restart = true;
            start_animation = true;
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
    private void Ws_OnOpen(object sender, EventArgs e)
    {
        // A successful open ends the reconnect cycle and gives the next outage a fresh five
        // attempts.
        reconnect = false;
        retry = 0;
    }

    /// <summary>
    /// Recomputes only the profit preview from the typed bet and the slider, truncating toward
    /// zero. Example: a slider value of 0.25 gives multiplier 4.00, so a bet of 150 pays 600 and
    /// shows a profit of 450. Text that does not parse counts as a bet of 0.
    /// </summary>
    private void TextBoxChange()
    {
        double slider_multipler;
        double payout;
        double profit;
        int bet = 0;

        slider_multipler = Math.Round(1f / Slider.value, 2);

        if (!textboxpoints.text.IsNullOrEmpty())
        {
            int.TryParse(textboxpoints.text, out bet);
        }

        payout = (bet * slider_multipler);
        profit = (int)(payout - bet);

        ProfitText.text = profit.ToString();
    }
    /// <summary>
    /// Reads the slider as the win probability: 0.4 gives multiplier 1/0.4 = 2.50 and chance
    /// 40.00%. These fields are reused by ButtonClick's previews and sent with each bet. For an
    /// over bet the target is 100 minus chance, so 40.00% reads "Roll over 60.00 to win".
    /// </summary>
    private void SliderChange()
    {
        double payout;
        int bet = 0;

        multipler = Math.Round(1f / Slider.value, 2);
        chance = Math.Round(Slider.value * 100, 2);

        MultiplerText.text = multipler.ToString("0.00");
        WinChanceText.text = chance.ToString("0.00") + "%";

        if (!textboxpoints.text.IsNullOrEmpty())
        {
            int.TryParse(textboxpoints.text, out bet);
        }

        payout = bet * multipler;

        ProfitText.text = ((int)(payout - bet)).ToString();

        if (under)
        {
            InfoRollText.text = "Roll under " + chance.ToString("0.00") + " to win";
        }
        else
        {
            InfoRollText.text = "Roll over " + (100 - chance).ToString("0.00") + " to win";
        }
    }

    /// <summary>
    /// Handles every bet panel button by the command string it receives, keeping bets between 100
    /// and 10000 points. Each branch that changes the amount also rewrites the profit preview with
    /// the current multipler, truncated to an int.
    /// </summary>
    public void ButtonClick(string type)
    {
        int bet = 0;
        int max_bet = 10000;
        int min_bet = 100;


        if (!textboxpoints.text.IsNullOrEmpty())
        {
            int.TryParse(textboxpoints.text, out bet);
        }

        if (type == "1/2")
        {
            // Halving uses integer division and floors at the minimum. A bet of 150 halves to 75,
            // so the box shows 100; a bet of 300 gives 150.
            if (bet / 2 <= min_bet)
            {
                textboxpoints.text = min_bet.ToString();
                ProfitText.text = (int)(min_bet * multipler - min_bet) + "";
            }
            else
            {
                textboxpoints.text = (bet / 2).ToString();
                ProfitText.text = (int)(bet / 2 * multipler - bet / 2) + "";
            }
        }
        else if (type == "x2")
        {
            // Doubling caps at the maximum. A bet of 6000 would become 12000, so the box shows
            // 10000.
            if (bet * 2 > max_bet)
            {
                textboxpoints.text = max_bet.ToString();
                ProfitText.text = (int)(max_bet * multipler - max_bet) + "";
            }
            else
            {
                textboxpoints.text = (bet * 2).ToString();
                ProfitText.text = (int)(bet * 2 * multipler - bet * 2) + "";
            }
        }
        else if (type == "max")
        {
            // Max fills in the user's whole balance, capped at 10000. It acts only between rounds
            // and only when the balance reaches the minimum bet.
            if (!start_animation && GlobalControl.Instance.User.points >= min_bet)
            {
                if (GlobalControl.Instance.User.points > max_bet)
                {
                    textboxpoints.text = max_bet.ToString();
                    ProfitText.text = (int)(max_bet * multipler - max_bet) + "";
                }
                else
                {
                    textboxpoints.text = GlobalControl.Instance.User.points.ToString();
                    ProfitText.text = (int)(GlobalControl.Instance.User.points * multipler - GlobalControl.Instance.User.points) + "";
                }
            }
        }
        else if (type == "min")
        {
            if (GlobalControl.Instance.User.points >= min_bet)
            {
                textboxpoints.text = min_bet.ToString();
                ProfitText.text = (int)(min_bet * multipler - min_bet) + "";
            }
        }
        else if (type == "under")
        {
            // Switching side recolors both buttons and restates the target text.
            under_button.GetComponent<Button>().image.color = Color.green;
            over_button.GetComponent<Button>().image.color = Color.white;
            under = true;

            if (under)
            {
                InfoRollText.text = "Roll under " + chance.ToString("0.00") + " to win";
            }

            else
            {
                InfoRollText.text = "Roll over " + (100 - chance).ToString("0.00") + " to win";
            }
        }
        else if (type == "over")
        {
            under_button.GetComponent<Button>().image.color = Color.white;
            over_button.GetComponent<Button>().image.color = Color.green;
            under = false;

            if (under)
            {
                InfoRollText.text = "Roll under " + chance.ToString("0.00") + " to win";
            }
            else
            {
                InfoRollText.text = "Roll over " + (100 - chance).ToString("0.00") + " to win";
            }
        }
        else if (type == "bet")
        {
            // block rejects clicks during the cooldown. The cooldown starts before the amount
            // checks, so a rejected bet also locks the button for three seconds.
            if (block)
            {
                return;
            }

            block = true;
            StartCoroutine(DelayButton());

            if (bet > max_bet)
            {
                information = "Max bet is 10000";
                show_information = true;
                return;
            }

            if (bet < min_bet)
            {
                information = "Min bet is 100";
                show_information = true;
                return;
            }

            if (bet > 0 && !start_animation)
            {
                if (bet <= GlobalControl.Instance.User.points)
                {
                    // The outgoing message takes the user's fields and sets prefix "bet", the bet
                    // amount in points, the side in color and the chance percentage in multipler.
                    UserData userdata = new UserData(GlobalControl.Instance.User);
                    userdata.prefix = "bet";
                    userdata.points = bet;
                    if (under)
                    {
                        userdata.color = "under";
                    }
                    else
                    {
                        userdata.color = "over";
                    }
                    userdata.multipler = chance;

                    string msg = JsonUtility.ToJson(userdata);

                    // While a reconnect is pending, the bet is dropped without a message, but the
                    // cooldown still runs.
                    if (!reconnect)
                    {
                        ws.Send(msg);
                    }
                }
                else
                {
                    information = "You don't have enough points!";
                    show_information = true;
                    return;
                }
                
            }                  
        }
               
    }
    /// <summary>
    /// Moves one reel panel toward its digit's target for this frame. With restart, it records the
    /// target from positions_numbers and jumps the panel to y 685. Speed equals the remaining
    /// distance while that lies between 60 and 1600 units, so the reel slows as it nears the
    /// target, then drops to 59 units per second for the last stretch. Example: digit 3 targets
    /// -35, so the start distance is 720 and the first step moves at 720 units per second.
    /// </summary>
    private void SpinNumber(int index, bool restart, GameObject panel)
    {
        float speed = 59f;
        Vector2 winningnumber_position = new Vector2(panel.transform.localPosition.x, 0);

        if (restart)
        {
            if (index == 1)
            {
                win_firstnumber_position = new Vector2(panel.transform.localPosition.x, positions_numbers[first]);
            }
            else if (index == 2)
            {
                win_secondnumber_position = new Vector2(panel.transform.localPosition.x, positions_numbers[second]);
            }
            else if (index == 3)
            {
                win_thirdnumber_position = new Vector2(panel.transform.localPosition.x, positions_numbers[third]);
            }
            else if (index == 4)
            {
                win_fourthnumber_position = new Vector2(panel.transform.localPosition.x, positions_numbers[fourth]);
            }
            panel.transform.localPosition = new Vector2(panel.transform.localPosition.x, 685);
            speed = 1600;
        }

        if (index == 1)
        {
            winningnumber_position = win_firstnumber_position;
        }
        else if (index == 2)
        {
            winningnumber_position = win_secondnumber_position;
        }
        else if (index == 3)
        {
            winningnumber_position = win_thirdnumber_position;
        }
        else if (index == 4)
        {
            winningnumber_position = win_fourthnumber_position;
        }

        // Squaring and then taking the root gives the absolute gap. The gap is measured before the
        // move, so a reel is marked rolled one frame after it lands.
        double distance = panel.transform.localPosition.y - winningnumber_position.y;
        distance = Math.Sqrt(Math.Pow(distance, 2));

        if (distance < 1600 && distance > 60)
        {
            speed = Convert.ToSingle(distance);
        }

        panel.transform.localPosition = Vector2.MoveTowards(panel.transform.localPosition, winningnumber_position, speed * Time.deltaTime);

        if (distance == 0)
        {
            if (index == 1)
            {
                first_rolled = true;
            }
            else if (index == 2)
            {
                second_rolled = true;
            }
            else if (index == 3)
            {
                third_rolled = true;
            }
            else if (index == 4)
            {
                fourth_rolled = true;
            }

            global_restart = true;
        }
    }
    /// <summary>
    /// Fills a reel panel with count runs of the ten digits. Each square is parented without
    /// keeping its world position, reset to local origin and scale 1, and labeled through the Text
    /// on its first child.
    /// </summary>
    private void CreateSquares(int count, GameObject panel)
    {
        for (int j = 0; j < count; j++)
        {
            for (int i = 0; i < numbers.Length; i++)
            {
                GameObject sq = Instantiate(dice_prefab, new Vector2(0, 0), Quaternion.identity);

                if (sq != null)
                {
                    sq.transform.SetParent(panel.transform, false);
                    sq.transform.localScale = new Vector2(1, 1);
                    sq.transform.localPosition = new Vector2(0, 0);
                    sq.transform.GetChild(0).gameObject.GetComponent<Text>().text = numbers[i].ToString();
                }
            }
        }
    }
    /// <summary>
    /// Splits a roll into four digits through its two-decimal invariant-culture text, so the
    /// separator is always a dot. Example: 59.32 gives "59" and "32", so the digits are 5, 9, 3, 2;
    /// 7.05 gives 0, 7, 0, 5.
    /// </summary>
    private void SplitWinNumber(double number)
    {
        string number_string = number.ToString("0.00", CultureInfo.InvariantCulture);

        string[] parts = number_string.Split('.');

        int first_half = int.Parse(parts[0]);
        int second_half = int.Parse(parts[1]);
        first = first_half / 10;
        second = first_half % 10;
        third = second_half / 10;
        fourth = second_half % 10;
    }



    /// <summary>
    /// Starts the reel animation for the fixed win_number without sending a bet or changing roll,
    /// hash or points.
    /// </summary>
    public void TestClick()
    {
        SplitWinNumber(win_number);

        first_rolled = false;
        second_rolled = false;
        third_rolled = false;
        fourth_rolled = false;

        global_restart = true;
        start_animation = true;
    }

    /// <summary>
    /// Replaces the global user that other scenes read. Update shows the new points once
    /// update_user is set.
    /// </summary>
    private void SaveUser(UserData userdata)
    {
        GlobalControl.Instance.User = userdata;
    }
    /// <summary>
    /// Hides the message panel. Clearing the flag stops Update from reopening it.
    /// </summary>
    public void InformButton()
    {
        show_information = false;
        InformPanel.SetActive(false);
    }

    /// <summary>
    /// Closes the socket on quit only when it exists and is open.
    /// </summary>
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
    /// <summary>
    /// Leaves for the profile scene, closing the socket first unless a reconnect is pending.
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
    /// Three-second cooldown after a bet click. At its end the button is enabled again only if no
    /// round is in progress, and block is cleared so Update manages the button again.
    /// </summary>
    private IEnumerator DelayButton()
    {
        betbtn.GetComponent<Button>().interactable = false;
        yield return new WaitForSeconds(3);
        if (!disable_button)
        {
            betbtn.GetComponent<Button>().interactable = true;
        }
        block = false;
    }
}
