/*
 * Runs a crash-betting screen in which a WebSocket delivers round messages and a line graph
 * animates a rising multiplier until it reaches the round's crash value. Socket handlers only set
 * fields and boolean flags, and Update applies them to UI objects each frame and then clears most
 * of them. An "end" message resets the graph, stores crashAt and starts plotting. plotData then
 * adds one animated point per interval through animateAddPointFromEnd until value reaches crashAt,
 * and then shows the crash panel. The bet button checks its input and sends a "bet" UserData as
 * JSON, and the server's "confirm" reply fills in the displayed bet.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using WebSocketSharp;

public class CrashScript : MonoBehaviour {

    [SerializeField]
    private bool _plottingData = false;
    /// <summary>
    /// Fires plottingDataC only on a real change, so setting true twice does not start a second
    /// plotData coroutine; setting false lets the running loop exit on its next tick.
    /// </summary>
    private bool plottingData {
        get{
            return _plottingData;
        }
        set{
            if(_plottingData != value){
                _plottingData = value;
                plottingDataC.Changed();
            }
        }
    }

    public float plotIntervalSeconds;
    public float plotAnimationSeconds;
    public float xInterval;
    public bool moveXaxisMinimum;
    public Object indicatorPrefab;
    private Ease plotEaseType = DG.Tweening.Ease.OutQuad;

    private WMG_Axis_Graph graph;
    private WMG_Series series1;

    private List<WMG_Change_Obj> changeObjs = new List<WMG_Change_Obj>();
    private WMG_Change_Obj plottingDataC = new WMG_Change_Obj();

    private GameObject graphOverlay;
    private GameObject indicatorGO;

    private float addPointAnimTimeline;

    public GameObject graphGO;
    public Text points;
    public GameObject textboxpoints;
    public GameObject textboxmultipler;
    public GameObject InformPanel;
    public Text InformText;

    private bool show_information;
    private string information;

    private bool update_user;
    private bool update_round;

    private Round round;

    private WebSocket ws;
    private bool reconnect;
    private int retry;

    public GameObject CrashPanel;
    public Text CrashText;
    private string textcrash;
    private bool show_crash;
    private bool hide_crash;

    private bool start_animation;
    private bool reset_graph;
    private bool repair_round;

    public GameObject betbtn;
    public Text TextInfoTimer;

    private int yourbet;
    private double yourmultipler;
    private float timeRemaining;
    private float timeMax;
    public Text TextYourBet;
    public Text TextYourMultipler;
    public Text TextToWin;

    private bool disable_buttons;
    private bool enable_buttons;

    public Text HashText;

    public GameObject AdblockDetectorPanel;

    /// <summary>
    /// value is the multiplier currently plotted, starting at 1; speed sets how fast it grows;
    /// crashAt is the value where the curve stops.
    /// </summary>
    private float value = 1f;
    private float speed = 30f;
    private float crashAt = 10f;
    private Color color = Color.green;

    void Awake(){
        points.text = GlobalControl.Instance.User.points.ToString();
        
        // The socket is built and its handlers are attached here, before Start calls Connect, so
        // no event can arrive without a handler.
        ws = new WebSocket(GlobalControl.Instance.current_server_ip);
        ws.Origin = "http://game-origin.example";
        ws.OnOpen += Ws_OnOpen;
        ws.OnMessage += Ws_OnMessage;
        ws.OnError += Ws_OnError;
        ws.OnClose += Ws_OnClose;
    }

	// Use this for initialization
	void Start () {
        Admob.ShowInterstitial();
        if(GlobalControl.Instance.banner_failed)
            AdblockDetectorPanel.SetActive(true);
        ws.Connect();
        // The OnChange handler is attached only at the end of Start, after the graph and series
        // exist, because PlottingDataChanged starts a coroutine that draws on them.
        changeObjs.Add(plottingDataC);
		// Standard way to have graphs be either static or non static
		graphGO.transform.SetParent(transform, true);
        graph = graphGO.GetComponent<WMG_Axis_Graph>();

		// Don't show the legend
		graph.legend.hideLegend = true;

		// Make a game object to serve as the overall overlay for the graph
		graphOverlay = new GameObject();
		// The overlay gets a RectTransform so the indicator can be placed in the graph's UI
		// coordinates.
		graphOverlay.AddComponent<RectTransform>();
        graphOverlay.name = "Graph Overlay";
        graphOverlay.transform.SetParent(graphGO.transform, false);

        // Instantiate the indicator
	    indicatorGO = Instantiate(indicatorPrefab) as GameObject;
		indicatorGO.transform.SetParent(graphOverlay.transform, false);
		indicatorGO.SetActive(false);

        // Resizes the indicator whenever the graph background changes so it keeps spanning the
        // plot width.
        graph.GraphBackgroundChanged += UpdateIndicatorSize;

		// x-axis values aren't labeled.
		graph.xAxis.LabelType = WMG_Axis.labelTypes.ticks;
		graph.xAxis.SetLabelsUsingMaxMin = true;

		// We plot new points over time, so disable auto animations
		graph.autoAnimationsEnabled = false;
		graph.xAxis.hideLabels = true;
        graph.xAxis.hideTicks = true;
        graph.xAxis.hideGrid = true;

        graph.yAxis.AxisNumTicks = 5;
        graph.yAxis.hideTicks = true;
		graph.axisWidth = 1;
        graph.yAxis.MaxAutoGrow = true;
        graph.yAxis.MinAutoGrow = true;

        graph.resizeEnabled = true;
        series1 = graph.addSeries();
        series1.pointColor = Color.green;
        series1.lineColor = Color.green;
        series1.lineScale = 0.5f;
        series1.pointWidthHeight = 2;

        // The alpha of 0 makes the graph background fully transparent.
        graph.changeSpriteColor(graph.graphBackground, new Color32(54,59,69,0));

        graph.tooltipDisplaySeriesName = false;

        // Set labeler functions
		graph.yAxis.axisLabelLabeler = customYAxisLabelLabeler;
		series1.seriesDataLabeler = customSeriesDataLabeler;
        // Add our on change callback
        plottingDataC.OnChange += PlottingDataChanged;
	}

    void Update(){
        if(Input.GetKeyDown(KeyCode.Escape)){
            if(!reconnect)
                ws.CloseAsync();
            SceneManager.LoadScene("GamesMenuScene");
        }
        // The flags are handled in this order, so on a frame where an "end" arrives, the graph
        // reset runs before plotting restarts and the new curve begins empty at value 1.
        if(update_user){
            points.text = GlobalControl.Instance.User.points.ToString();            
            update_user = false;
        }
        if(update_round){
            TextYourBet.text = yourbet.ToString();
            TextYourMultipler.text = yourmultipler.ToString()+"x";
            TextToWin.text = ((int)(yourbet*yourmultipler)).ToString();
            HashText.text = round.hash;
            update_round = false;
        }
        // Set when a "start" arrives while a curve is still plotting; jumping value to crashAt
        // makes the next plotData tick finish that curve.
        if(repair_round){
            value = crashAt;
            repair_round = false;
        }
        if(reset_graph){
            ResetGraph();
            reset_graph = false;
        }
        if(hide_crash){
            CrashPanel.SetActive(false);
            hide_crash = false;
        }
        if(start_animation){
            plottingData = true;
            start_animation = false;
        }
        if(show_crash){
            CrashPanel.SetActive(true);
            CrashText.text = textcrash;
            CrashText.color = color;
            show_crash = false;
        }
        // While a confirmed bet is held, this flag is set again every frame; if enable_buttons is
        // also set, the button is enabled for that frame only and disabled again on the next.
        if(yourbet > 0)
            disable_buttons = true;
        if(disable_buttons){
            betbtn.GetComponent<Button>().interactable = false;
            disable_buttons = false;
        }
        if(enable_buttons){
            betbtn.GetComponent<Button>().interactable = true;
            enable_buttons = false;
        }
        // show_information is not cleared here, so the panel is reasserted every frame until
        // InformButton clears it.
        if(show_information){
            InformText.text = information;
            InformPanel.SetActive(true);
        }
        // Starts WsReconnect only if the socket is really down, since a close can be followed by a
        // successful reopen.
        if(reconnect){
            reconnect = false;
            if(!ws.IsAlive){
                StartCoroutine(WsReconnect());
            }
        }
        // The "0" format rounds, so 4.6 seconds left shows as "Next round in 5s".
        if(timeRemaining > 0){
            timeRemaining -= Time.deltaTime;
            TextInfoTimer.text = "Next round in " + timeRemaining.ToString("0") + "s";
        }else{
            TextInfoTimer.text = "Wait for next round";
        }
    }
    private void Ws_OnError(System.Object sender, WebSocketSharp.ErrorEventArgs e){
    }
    /// <summary>
    /// Only sets a flag; Update starts the reconnect loop because StartCoroutine must be called on
    /// a MonoBehaviour from Unity's side.
    /// </summary>
    private void Ws_OnClose(System.Object sender, WebSocketSharp.CloseEventArgs e){
        reconnect = true;
    }
    /// <summary>
    /// Tries to connect up to 5 times, 5 seconds apart. retry only goes back to 0 in Ws_OnOpen, so
    /// attempts add up across disconnects until a connection opens.
    /// </summary>
    private IEnumerator WsReconnect(){
        while(!ws.IsAlive){
            if(retry < 5){
                ws.Connect();
                reconnect = false;
                retry++;
                yield return new WaitForSeconds(5);
            }else{
                information = "Failed to connect to server, please restart application";
                show_information = true;
                yield break;
            }
        }
    }
    private void Ws_OnMessage(System.Object sender, WebSocketSharp.MessageEventArgs e){
        string message = e.Data;
        // The type is chosen by substring in this order, so any message containing "get" anywhere
        // is read as UserData before the other checks run. Text equal to "failed" gets a fixed
        // notice, and any other text is shown as is.
        if(message.Contains("get")){
            UserData user = JsonUtility.FromJson<UserData>(message);
            SaveUser(user);
            update_user = true;
        }else if(message.Contains("confirm")){
            Confirm confirm = JsonUtility.FromJson<Confirm>(message);
            yourbet = confirm.points;
            yourmultipler = confirm.multipler;
            update_round = true;
        }else if(message.Contains("start")){
            // A new round began while the old curve is still animating, so Update is told to force
            // that curve to its end.
            if(plottingData){
                repair_round = true;
            }
            round = JsonUtility.FromJson<Round>(message);
            timeRemaining = round.seconds;
            timeMax = round.max_seconds;
            // Betting is allowed again during the countdown that starts from round.seconds.
            enable_buttons = true;
            update_round = true;
        }else if(message.Contains("end")){
            hide_crash = true;
            reset_graph = true;
            timeRemaining = 0;
            round = JsonUtility.FromJson<Round>(message);
            // The curve and the crash text use the crash value as a float.
            crashAt = (float)round.crash;
            textcrash = "Crashed\n@ " + crashAt+"x";
            // Values below 2x are shown in red and those of 2x and up in green.
            if(crashAt < 2){
                color = Color.red;
            }else{
                color = Color.green;
            }
            // The payout is credited locally as soon as the end arrives. For example, a bet of 100
            // at 1.5x adds 150 when crash is 1.5 or more. With no bet, both values are 0, the
            // check passes and 0 is added. The shown balance refreshes only when plotData finishes
            // the curve.
            if(round.crash >= yourmultipler){
                UserData user = GlobalControl.Instance.User;
                user.points += (int)(yourbet*yourmultipler);
                SaveUser(user);
            }
            update_round = true;
            start_animation = true;
            // Bets are blocked while the curve for this round plays.
            disable_buttons = true;
        }else if(message == "failed"){
            information = "Something went wrong, try again.";
            show_information = true;
        }else{
            information = message;
            show_information = true;
        }
    }
    private void Ws_OnOpen(System.Object sender, System.EventArgs e){
        reconnect = false;
        retry = 0;
    }
    /// <summary>
    /// Starts a plotting loop only on the change to true; the change to false is left to plotData's
    /// own check.
    /// </summary>
    private void PlottingDataChanged()
	{
		if (plottingData)
		{
			StartCoroutine(plotData());
		}
	}

	public IEnumerator plotData()
	{
		while (true)
		{
			// Time.deltaTime read later in this loop is the last frame's duration, not
			// plotIntervalSeconds, so growth per tick follows the frame rate.
			yield return new WaitForSeconds(plotIntervalSeconds);
            if (!plottingData)
				yield break;

            // At crashAt the value is clamped and plotting stops, but the final point at crashAt
            // is still drawn below. Clearing yourbet also stops Update from forcing the bet button
            // off.
            if(value >= crashAt){
                value = crashAt;
                plottingData = false;
                yourbet = 0;
                yourmultipler = 0;
                show_crash = true;
                update_user = true;
            }
			// For "live" graphs - animation slides over old points and adds a new one
			animateAddPointFromEnd(new Vector2(series1.pointValues.Count == 0 ? 0 : series1.pointValues[series1.pointValues.Count - 1].x + xInterval, value), plotAnimationSeconds);
            if(plottingData){
                // For example, at value 1.5 speed is 30 + 15 = 45, and with a 0.016 s frame the
                // step is 0.01 * 45 * 0.016 = 0.0072. Higher bands multiply value by larger
                // factors, so the climb speeds up.
                value += 0.01f*(speed)*Time.deltaTime;
                if(value < 2){
                    speed = 30f + value*10f;
                }else if(value < 3){
                    speed = 30f + value*25f;
                }else if(value < 4){
                    speed = 30f + value*45f;
                }else if(value < 5){
                    speed = 30f + value*55f;
                }else if(value < 7){
                    speed = 30f + value*80f;
                }else if(value < 30){
                    speed = 30f + value*100f;
                }else{
                    speed = 30f + value*200f;
                }
            }
		}
	}

    /// <summary>
    /// The first point is added at once and shows the indicator. Later points duplicate the last
    /// point and tween that copy to pointVec. If the new x passes the axis maximum, a 0–1 timeline
    /// slides the curve end and the axis together.
    /// </summary>
    private void animateAddPointFromEnd(Vector2 pointVec, float animDuration)
	{
		if (series1.pointValues.Count == 0)
		{
			series1.pointValues.Add(pointVec);
			indicatorGO.SetActive(true);
            graph.Refresh();
			updateIndicator();
		}
		else
		{
			series1.pointValues.Add(series1.pointValues[series1.pointValues.Count - 1]);

			if (pointVec.x > graph.xAxis.AxisMaxValue)
			{
				addPointAnimTimeline = 0;
				var oldEnd = series1.pointValues[series1.pointValues.Count - 1];
				// newStart and oldStart are captured before the tween so that, when
				// moveXaxisMinimum is set, the first point can slide onto the second and be
				// removed when the tween completes, which keeps the point count steady.
				var newStart = series1.pointValues[1];
				var oldStart = series1.pointValues[0];

				WMG_Anim.animFloatCallbacks(
                    () => addPointAnimTimeline,
					x => addPointAnimTimeline = x,
					animDuration, 
					1f,
					() => onUpdateAnimateAddPoint(pointVec, oldEnd, newStart, oldStart),
					() => onCompleteAnimateAddPoint(),
					plotEaseType
				);
			}
			else
			{
				WMG_Anim.animVec2CallbackU(
					() => series1.pointValues[series1.pointValues.Count - 1],
					x => series1.pointValues[series1.pointValues.Count - 1] = x,
                    animDuration,
					pointVec,
					() => updateIndicator(),
					plotEaseType
				);
			}
		}
    }

    /// <summary>
    /// Locks the button for 3 seconds against double taps. Empty fields default to 0 points and 1x;
    /// text that is not a number counts as 0.
    /// </summary>
    public void BetButton_Click(){
        StartCoroutine(DelayButton());
        // These defaults apply when a field is empty, and TryParse also writes 0 when the text
        // cannot be parsed.
        int points = 0;
        double multipler = 1;
        if(!string.IsNullOrEmpty(textboxpoints.GetComponent<InputField>().text)){
            int.TryParse(textboxpoints.GetComponent<InputField>().text, out points);
        }
        if(!string.IsNullOrEmpty(textboxmultipler.GetComponent<InputField>().text)){
            double.TryParse(textboxmultipler.GetComponent<InputField>().text, out multipler);
        }
        if(multipler <= 1){
            information = "You must set more than 1.00";
            show_information = true;
            return;
        }
        if(points >= 10){
            // Bets are refused while a curve is running, and the stake cannot exceed the current
            // balance.
            if(points <= GlobalControl.Instance.User.points && !plottingData){
                // A copy is sent so that setting prefix, points and multipler does not change the
                // shared user held by GlobalControl.
                UserData user = new UserData(GlobalControl.Instance.User);
                user.prefix = "bet";
                user.points = points;
                user.multipler = multipler;
                string jsondata = JsonUtility.ToJson(user);
                // While a reconnect is pending, the bet is neither sent nor reported; the
                // DelayButton lock still runs.
                if(!reconnect){
                    disable_buttons = true;
                    ws.Send(jsondata);
                }
            }else{
                information = "You don't have enough points!";
                show_information = true;
            }
        }else{
            information = "You must set more than 10 points!";
            show_information = true;
        }
    }
    void SaveUser(UserData userdata){
        GlobalControl.Instance.User = userdata;
    }
    public void InformButton(){
        show_information = false;
        InformPanel.SetActive(false);
    }
    void OnApplicationQuit(){
        if(ws != null){
            // The socket is closed only if it is open, and no close is attempted on a socket that
            // never connected.
            if(ws.IsAlive && ws.ReadyState == WebSocketState.Open){
                ws.CloseAsync();
            }
        }
    }
    public void ProfilClick(){
        if(!reconnect){
            ws.CloseAsync();
        }
        SceneManager.LoadScene("ProfileScene");
    }
	/// <summary>
	/// Maps the timeline t from 0 to 1 onto the end point and the axis maximum; for example, at t =
	/// 0.5 with oldEnd.x 300 and newEnd.x 310, AxisMaxValue is 305.
	/// </summary>
	void onUpdateAnimateAddPoint(Vector2 newEnd, Vector2 oldEnd, Vector2 newStart, Vector2 oldStart)
	{
		series1.pointValues[series1.pointValues.Count - 1] = WMG_Util.RemapVec2(addPointAnimTimeline, 0, 1, oldEnd, newEnd);
		graph.xAxis.AxisMaxValue = WMG_Util.RemapFloat(addPointAnimTimeline, 0, 1, oldEnd.x, newEnd.x);
		updateIndicator();

		if (moveXaxisMinimum)
		{
			series1.pointValues[0] = WMG_Util.RemapVec2(addPointAnimTimeline, 0, 1, oldStart, newStart);
			graph.xAxis.AxisMinValue = WMG_Util.RemapFloat(addPointAnimTimeline, 0, 1, oldStart.x, newStart.x);
		}
	}

	void onCompleteAnimateAddPoint()
	{
		// Drops the point that has slid onto the old second point's position, so the series keeps
		// its length as the window moves.
		if (moveXaxisMinimum)
			series1.pointValues.RemoveAt(0);
	}

	string customYAxisLabelLabeler(WMG_Axis axis, int labelIndex)
	{
        // Spaces the labels evenly from min to max and needs at least two labels; with y from 1 to
        // 2 and five labels, index 2 gives 1 + 2 * 1 / 4 = 1.5, shown as "1.5x".
        return (axis.AxisMinValue + (labelIndex * (axis.AxisMaxValue - axis.AxisMinValue) / (axis.axisLabels.Count-1))).ToString("0.#x");
	}

	string customSeriesDataLabeler(WMG_Series series, float val, int labelIndex)
	{
		return val.ToString("0.#x");
	}
    void UpdateIndicatorSize(WMG_Axis_Graph aGraph){
        aGraph.changeSpritePositionTo(graphOverlay, aGraph.graphBackground.transform.parent.transform.localPosition);
		// The indicator spans the background width minus left and right padding, is 2 units high
		// and sits at the center of that width.
		float width = aGraph.getSpriteWidth(aGraph.graphBackground) - aGraph.paddingLeftRight[0] - aGraph.paddingLeftRight[1];
		aGraph.changeSpriteSize(indicatorGO, Mathf.RoundToInt(width), 2);
        aGraph.changeSpritePositionToX(indicatorGO, width / 2f);
	}
    /// <summary>
    /// Restores the starting multiplier and growth and the default x range of 0–300 and y range of
    /// 1–2; the y axis auto-grows from there as the curve climbs.
    /// </summary>
    void ResetGraph(){
        value = 1f;
        speed = 30f;
        series1.pointValues.Clear();
        indicatorGO.SetActive(false);
        graph.xAxis.AxisMinValue = 0f;
        graph.xAxis.AxisMaxValue = 300f;
        graph.yAxis.AxisMinValue = 1f;
        graph.yAxis.AxisMaxValue = 2f;
    }

	void updateIndicator()
	{
		// This checks the drawn nodes and not pointValues, since nodes exist only after the graph
		// refreshes.
		if (series1.getPoints().Count == 0)
			return;

		WMG_Node node = series1.getLastPoint().GetComponent<WMG_Node>();
		graph.changeSpritePositionToY(indicatorGO, node.transform.localPosition.y);

		Vector2 val = series1.getNodeValue(node);
		// Formats to at most two decimals, so 1.2345 shows as "1.23x".
		string indicatorText = val.y.ToString("0.##x");
		graph.changeLabelText(indicatorGO.transform.GetChild(0).GetChild(0).gameObject, indicatorText);
	}
    /// <summary>
    /// This runs apart from the disable and enable flags; after 3 seconds it re-enables the button,
    /// but Update disables it again on the next frame if a bet is held.
    /// </summary>
    IEnumerator DelayButton(){
        betbtn.GetComponent<Button>().interactable = false;
        yield return new WaitForSeconds(3);
        betbtn.GetComponent<Button>().interactable = true;
    }
}
