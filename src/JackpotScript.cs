/*
 * Runs the jackpot round screen over a WebSocket to GlobalControl's current server address.
 * Ws_OnMessage reads rounds, bet confirmations and user data by their prefix, storing them and
 * setting flags. Update runs on the main thread and applies those flags to the pot, your bet, win
 * chance, player count, countdown bar and bet button. An "end" message starts the winner
 * animation: CreateAvatars fills panelavatars with 60 avatar images, and Update slides that strip
 * to win_number_position before showing the winner, the ticket and the round hash.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.SceneManagement;
using WebSocketSharp;

public class JackpotScript : MonoBehaviour {
	public Transform LoadingBar; //animacja kula-loader
	public Text TextPoints; // panel-kula pula punktow
	public Text points; //gora gry dostepne punkty
	public GameObject panelcircle;
	public GameObject textboxpoints;
	public Text inputyourbet; //pole-kula twoj zaklad
    public Text inputchance; //pole-kula szansa na zwyciestwo
	public Text inputplayers; //pole-kula ilu graczy
	public GameObject panelwinner; // panel powrot do kuli
	public GameObject panelavatars; //zwyciezca panel ze avatarami
	public Text inputwinner;
	public Text inputticket; //pelny ticket w formie tekstu
	private bool start_animation;
	private bool restart;

	//variables
	public GameObject InformPanel;
	public Text InformText;
	private bool show_information;
	private string information;
	/// <summary>
	/// Fill of the countdown bar in percent, from 0 to 100; Update divides it by 100 for
	/// Image.fillAmount.
	/// </summary>
	private float currentAmount;
	/// <summary>
	/// Seconds left in the current round, counted down in Update; timeMax is the round's full
	/// length as sent by the server.
	/// </summary>
	private float timeRemaining;
	private float timeMax;
	private WebSocket ws;
	private bool reconnect;
	private int retry;
	private bool update_user;
	private bool update_round;
	private Round round;
	public GameObject betbtn;
	/// <summary>
	/// Sum of this player's confirmed bet points in the current round; reset to 0 when the winner
	/// animation finishes.
	/// </summary>
	private int yourbet;
	private bool disable_buttons;
	private bool enable_buttons;
	public Text HashText;
	public GameObject AdblockDetectorPanel;
	/// <summary>
	/// Local position the avatar strip slides to; each animation starts the strip at x 1820.
	/// </summary>
	private Vector2 win_number_position = new Vector2(-790, 0F); 
	/// <summary>
	/// Strip speed in units per second, reset to 1600 at the start of each animation.
	/// </summary>
	private float speed = 1600f;
	private Sprite[] avatars_sprites; 
	/// <summary>
	/// Lookup keys compared against avatar urls with "=s96" removed. A match at index i uses
	/// avatars_sprites[i], so the two arrays must be in matching order.
	/// </summary>
	private string[] avatars_names = { "1igbE5ZPJNdkMKURM8dAPmKwiZY4ukOPSg4viDCQZKirHlo0IeSBpeRXvDhcB7phGoo", "3NjXZV4b4ls0is6MQKk4Bokpofws1PhFCWQrlk_HJGR8SMg1T3JF1-Sro-BvE5Qz09QtpQ", "4xKyR2m7cv2i3eMq-4B8tZpud0785b5jyHmQE7zLYE84ifQsAwWLyb6BWD_0OaA0Kow", "5sKNBO62RREO3T5ZMc0JuP0EVj7eL24X_LMaQgMznTj6NEG2fvKm8eSE-i-bq2cHqyM", "5UFIty4MDtZvr1TvEJ3l4ikh5kpTSnuNwYOoC2bye6ybxqMAdOa7i_kS3hq5lZdn-yg", "63DeYxR8bq_gycRthNjXINo3viD3hvcTxVRTADk3itX7-tNsX1Zicw_nJ24y5ZiBr5A", "7I3nsBwpQRWYPeKGICCee3jn99jy_YMFumnRUnbQIPfkp7wT72G1gFqU6uGrIiQbMy8","7jq3Ph22bICUGsQn_M9AmSprl0hvLXKjsE6_Xehpo5coZ-dIYkMzzmz9w_e9z_YGCekP9w","7LMytAwYiCR3WkBCJ0ndMRSFmDkC6X22IY6uN4kr8fwFAJags3sVC5nvWBxtugvpwwF2","aXMhiihL6APfs6-R_1qPXljKRk9-7EhZER4xqLQlhm4gSouV2vRrEvbo2UPbE9pB7wo","AyPiUG319eZ-sC7H59wqPL-z9UHfZ5SzEdsWCJSbL4rteBYnZRo6Ad8tT2gMBS_LBa1X","BDYz2mEEqtB9JGCH_uR0rE6lIIJOnoRhAzdla91I-sFg-cdl1NUi79AYciv5iujzL7711Q","cRsHHCBc32h7DrsAhPAfOzb6duHcUGfSO6zRpfAjkn2C2PF25bMTdc8V7hZKYSC2N4um","cShOhrPhqSPCO7z3yyuEOxkD9Deq0tUP3mTjnTeGm6gU7ThBa28JHDxciZOsgA4R0WCH","D38QLkZr1eEE1v7lrzUQxSJjAN2uhCoFeE4K-IVoZ8UjIaYknbilorEwKfqcoaiIgXOC","dMI6qLoLXh9OD8heJly23vdqRJ25sToSfT04-j5LsxJUz2fSIDjiwlt-j07NVSB5uqs","i61MD5dO61eeNnQAXRMqASmwJXiRmQ0_dpJe38wQ1JhjV2FtTdhBpZoM6F7mSOGrd-IMqw","iHjqbKwh3ZQyDlqZpaEZdNr6gsfc0pS_QOh9LtQ1Q1cVb4jn3y7YXVQbOo8xs35cZyU","JuBxIlxgGFKxGgaPfGOG9-SE0G6vB82G7nK_LL4pS4eqPzabCjry-b5UzpHfl-KIsTjwKw","JxZ96dQscedKCuZpCIG0jIlRzyW07vjrwlSdZ1_wrhgVHoofsVInRcDUd2_AodZRpvc","kFNyY-tHFLJsDMYSbK0bqPLXSePk5ExR2jdCCQXpzF8egcgyfce3MAAvksiKyfjtIVur","MHEv4AJrWEsEfB3Ont4tcv8BokNtVSJNR-hw9WT4na1o22ZyEYUChxl5DGgYrF57DTr2","mVGjeQUdZJI0CXJHbz2yO0_gnxQiQu6Bo-KAtqQ5bHUXbZ2UrSdHBd0vmb2Qw2Vnn714","n2E1SEZhkLSgYX0vzRtXvUrc5D4DtNZKj4EFMX_Bk_-yY5Da9HKb4L2iG7tjajZY8RVr","natAaTJqH8o8n952ui0MAyA6SfZCN5izU4l9iLvC7pvaE6ysFmDepyq7RP7OyPm8Fnk","nKDUvCrPnYqQrN2EfKrGNOjxpQD0SVWtdaLGSNhH9iqQu02X-PT16NRq-jXqXOxdgNfjCw","oAFG8zGwzdySbb7Z3sWNHv9Sel3L5JrX8-zNOQlxylLvL6ezr0o3eECaRcc5rmfzz_c","OLwbCZCCDJLhDxaxLnxCYQBfXzsm8tBknB7NftwoInh8WkHhfTTQ0GWP6cqlyAMjrmrL","oSr9gh739dEkrcraGq9qXOOEbfNCznrRfKqeibAHEyIdCLHB-EQFDot-00Z4TsMAjRE","oX1IqLRZT_hUKBoGRBQdgSifTNXq2C8D088WX-sadJnW5oGyUTW8cqB37OFdKT-ZWg32zQ","r6xqj2d6DbmthPOYOnf0zy-tx2rAmGfQKnzpQYtAdmroWLoN_fjhvqL-CjTad1Oyi-dFdg","t0kFqc801aR_uP8J7JAqRlN2PAhouSkYwWSORsIM4JI3IgIfb4bE3R31LaLIux9sPpVr","TLYh2dKsySycir7dbpOz4rnM6kKvMIapi3nW25k2_UYkmoMSsOqnWmjEUhgNL1g9Pb8","tQh13vhR8Ll6dFcjCzc_hsniMR9z9ez5e3RM2uEriqbn0WdXl65zbi28g5zXhVD5RsJU","WCH2rV2GnLbum4sEIuGFeI8Q-ZpA1jHil6rgXPjqf2tl9uiHDiC0KUPCaY-MyR0UnmMm","xFIMthae1b7I5wcxWI6_8JQvBivrZqm038xazvQ3y9KN_crHQ69FkaufBpwB88lN3JL6Tg","XGMGc4QzvOYO06MXEh2VhtLMWSN3tCgjHmJw3hAokHawdxMfjzghnUIbp0Feq4YPsy7m","xRULGNBlh7Ep3oy5OSOkxAODZFYnE8M5BdEpOOIeSpGkzVxicDxRtHb0SmQ-kqUi9TM","xxmRatYZEZK_oMeoRY7neeZfp22e96x8GhyAKlMv1OUA-chYm44LacMwF8g4K_45DrzC","Xxy9_NiWFu_ww6Fy4fFrmc3CzJDUrgeOOZQpEVE2S2uOeMHhoWLOD5t0-SLocnm--Mvo" };

	// Use this for initialization
	void Awake () {
		points.text = GlobalControl.Instance.User.points.ToString();
		timeRemaining = 0f;
		timeMax = 0f;
		currentAmount = 100f;
		yourbet = 0;
		TextPoints.text = "0";
		inputyourbet.text = "0";
		inputchance.text = "0%";
		inputplayers.text = "0";
        ws = new WebSocket(GlobalControl.Instance.current_server_ip);
        ws.Origin = "http://ralranor";
        ws.OnOpen += Ws_OnOpen;
        ws.OnMessage += Ws_OnMessage;
        ws.OnError += Ws_OnError;
        ws.OnClose += Ws_OnClose;
	}

    // Use this for initialization
    void Start() {
		// Sprites under Resources/avatars, indexed in parallel with avatars_names.
		avatars_sprites = Resources.LoadAll<Sprite>("avatars");
        Admob.ShowInterstitial();
        // Shows the panel when GlobalControl reports that a banner failed.
        if (GlobalControl.Instance.banner_failed){
            AdblockDetectorPanel.SetActive(true);
        }
        ws.Connect();
	}

	// Update is called once per frame
	void Update () {
		if(Input.GetKeyDown(KeyCode.Escape)){
			if(!reconnect) ws.CloseAsync();
			SceneManager.LoadScene("GamesMenuScene");
		}
		if(round != null){
			if(update_round){
				panelcircle.SetActive(true);
				panelwinner.SetActive(false);
				TextPoints.text = round.points.ToString();
				inputyourbet.text = yourbet.ToString();
				if(yourbet > 0){
					// The win chance is this player's share of the pot: yourbet 50 with
					// round.points 200 gives 25.00%. While yourbet is 0, the chance text is left
					// unchanged.
					double win_perc = (yourbet * 100.0) / round.points;
					inputchance.text = win_perc.ToString("0.00") + "%";
				}
				inputplayers.text = round.players.ToString();
				update_round = false;
			}
			// The animation runs only while the held round has a winner name and avatars and
			// start_animation is set. The restart block runs once per end message to reset the
			// strip and rebuild its avatars.
			if(!round.winner_name.IsNullOrEmpty() && round.avatars != null && start_animation){
				disable_buttons = true;
				if(restart){
					inputwinner.text = string.Empty;
					inputticket.text = string.Empty;
					panelavatars.transform.localPosition = new Vector2(1820, 0f);
					speed = 1600F;
					CreateAvatars(round.avatars);
					restart = false;
				}
				panelcircle.SetActive(false);
				panelwinner.SetActive(true);
				// The distance is taken before moving, and the square root of its square is just
				// its absolute value. Between 50 and 1600 the speed equals the distance, so the
				// strip eases in: at x 210 the distance is 1000 and the speed becomes 1000 per
				// second. Above 1600 the strip keeps its current speed, and at 50 or below it
				// keeps the last eased value.
				double distance = panelavatars.transform.localPosition.x - win_number_position.x;
				distance = System.Math.Sqrt(System.Math.Pow(distance, 2.0));
				if(distance < 1600 && distance > 50){
					speed = System.Convert.ToSingle(distance);
				}
				panelavatars.transform.localPosition = Vector2.MoveTowards(panelavatars.transform.localPosition, win_number_position, speed * Time.deltaTime);
				// MoveTowards never overshoots, so the strip lands exactly on the target. The next
				// frame then sees distance 0, which resets the round display and shows the
				// results.
				if(distance == 0){
					yourbet = 0;
					TextPoints.text = "0";
					inputyourbet.text = "0";
					inputchance.text = "0%";
					inputplayers.text = "0";
					inputwinner.text = "✪ "+round.winner_name+" ✪";
					// Shows the ticket with its share of the pot: ticket 30 with points 200 shows
					// 15%.
					inputticket.text = "Ticket: "+System.Math.Round(round.ticket,2)+"("+System.Math.Round((round.ticket * 100 / round.points),2)+"%)";
					update_user = true;
					start_animation = false;
					disable_buttons = false;
					enable_buttons = true;
					HashText.text = round.hash;
				}
			}
		}
		if(update_user){
			points.text = GlobalControl.Instance.User.points.ToString();
			update_user = false;
		}
		// disable_buttons and enable_buttons are one-shot requests; if both are set in the same
		// frame, enable wins because it runs second.
		if(disable_buttons){
			betbtn.GetComponent<Button>().interactable = false;
			disable_buttons = false;
		}
		if(enable_buttons){
			betbtn.GetComponent<Button>().interactable = true;
			enable_buttons = false;
		}
		if(reconnect){
			reconnect = false;
			if(!ws.IsAlive) StartCoroutine(WsReconnect());
		}
		if(show_information){
			InformText.text = information;
			InformPanel.SetActive(true);
		}
		// The bar refills at 100/timeMax percent per second; with timeMax 60 it gains about 1.67
		// per second while time remains.
		if(timeRemaining > 0){
			timeRemaining -= Time.deltaTime;
			if(currentAmount < 100){
				currentAmount += (100f/timeMax) * Time.deltaTime;
			}
		}
		LoadingBar.GetComponent<Image>().fillAmount = currentAmount / 100;
	}

	public void Button_click(){
		// DelayButton disables the bet button for two seconds on every click.
		StartCoroutine(DelayButton());
		int points = 0;
		if(!textboxpoints.GetComponent<InputField>().text.IsNullOrEmpty()){
			// Text that is not a whole number leaves points at 0, and a bet of 0 or less is
			// ignored without a message.
			int.TryParse(textboxpoints.GetComponent<InputField>().text, out points);
		}
		if(points > 0){
            // The same not-enough-points message also appears while the winner animation is
            // running, even with enough points. The bet is a copy of the stored user with prefix
            // "bet" and the entered points.
            if(points <= GlobalControl.Instance.User.points && !start_animation){
                string message = JsonUtility.ToJson(new UserData(GlobalControl.Instance.User){ prefix = "bet", points = points });
                if(!reconnect) ws.Send(message);
            }else{
                information = "You don't have enough points!";
                show_information = true;
            }
		}
	}

	private void Ws_OnError(object sender, ErrorEventArgs e) {
	}

	private void Ws_OnClose(object sender, CloseEventArgs e){
        reconnect = true;
	}

    private IEnumerator WsReconnect() {
        while(!ws.IsAlive){
            if(retry < 5) { 
                ws.Connect();
                reconnect = false;
                retry++;
                yield return new WaitForSeconds(5f);
            }else{
                information = "Failed to connect to server, please restart application";
                show_information = true;
                yield break;
            }
        }
    }

	private void Ws_OnMessage(object sender, MessageEventArgs e) {
        string json = e.Data;

        // Prefixes are matched as exact substrings of the raw JSON, so the server must write
        // "prefix":"value" with no spaces.
        if(json.Contains("\"prefix\":\"get\"")){
			UserData data = JsonUtility.FromJson<UserData>(json);
			SaveUser(data);
			update_user = true;
		}else if (json.Contains("\"prefix\":\"confirm\"")){
			Confirm confirm = JsonUtility.FromJson<Confirm>(json);
			// Confirmations add up, so several bets in one round raise yourbet.
			yourbet+=confirm.points;
			update_round = true;
		}else if(json.Contains("\"prefix\":\"start\"")){
			round = JsonUtility.FromJson<Round>(json);
			timeRemaining = round.seconds;
			timeMax = round.max_seconds;
			currentAmount = 0;
			// Starts the bar at the elapsed share: 45 seconds left of 60 gives 25% filled. If the
			// remaining time is not below the maximum, the bar starts empty.
			if(timeRemaining < timeMax) currentAmount = 100-100*timeRemaining/timeMax;
			enable_buttons = true;
			update_round = true;
		}else if(json.Contains("\"prefix\":\"end\"")){
			timeRemaining = 0f;
			currentAmount = 100f;
			round = JsonUtility.FromJson<Round>(json);
			// The winner is recognised by matching both device id and name against the stored
			// user; the pot is then added to the local point total.
			if(round.winner_device_id == GlobalControl.Instance.User.device_id && round.winner_name == GlobalControl.Instance.User.name){
				UserData current = GlobalControl.Instance.User;
				current.points += round.points;
				SaveUser(current);
			}
			disable_buttons = true;
			// restart makes Update rebuild and reset the strip once, while start_animation keeps
			// the strip moving until it arrives.
			restart = true;
			start_animation = true;
		}else if(json.Contains("\"prefix\":\"update\"")){
			round = JsonUtility.FromJson<Round>(json);
			update_round = true;
		}else if(json == "failed"){
			information = "Something went wrong, try again.";
			show_information = true;
		}else{
			information = json;
			show_information = true;
		}
    }

	private void CreateAvatars(List<Avatar> avatars){
		int local_nums = 0;
		int local_index = 0;
		// Old avatars are destroyed first; Unity removes them at the end of the frame, so indexing
		// by childCount stays valid in this loop.
		for(int i=0; i < panelavatars.transform.childCount; i++){
			Object.DestroyObject(panelavatars.transform.GetChild(i).gameObject);
		}
		// Each entry fills avatar.nums consecutive slots before the next entry is used. The index
		// wraps to 0 when it reaches Count - 1, so the last entry is skipped in the cycle. Slot 46
		// always shows that last entry and does not advance the counters. For example, with A
		// (nums 2), B (nums 1) and C, the slots run A, A, B, A, A, B, and slot 46 is C.
		for(int i = 0; i < 60; i++){
			if(local_index == (avatars.Count - 1)){
				local_nums = 0;
				local_index = 0;
			}
			var avatar = avatars[local_index];
			GameObject newObject = new GameObject();
			var image = newObject.AddComponent<Image>();
			if(i == 46){
				// Known avatars use a bundled sprite; the others are downloaded, with the "=s96"
				// size part of the url changed to "=s60".
				if(System.Array.IndexOf(avatars_names, avatars[avatars.Count - 1].url.Replace("=s96", string.Empty)) != -1){						
					image.sprite = avatars_sprites[System.Array.IndexOf(avatars_names, avatars[avatars.Count - 1].url.Replace("=s96", string.Empty))];
				}else{
					StartCoroutine(LoadImage(image, "http://lh3.googleusercontent.com/"+avatars[avatars.Count - 1].url.Replace("=s96", "=s60")));
				}
			}else{
				if(System.Array.IndexOf(avatars_names, avatar.url.Replace("=s96", string.Empty)) != -1){
					image.sprite = avatars_sprites[System.Array.IndexOf(avatars_names, avatar.url.Replace("=s96", string.Empty))];	
				}else{		
					StartCoroutine(LoadImage(image, "http://lh3.googleusercontent.com/"+avatar.url.Replace("=s96", "=s60")));
				}
				local_nums++;
				if(avatar.nums == local_nums){
					local_index++;
					local_nums = 0;
				}
			}		
			newObject.GetComponent<RectTransform>().SetParent(panelavatars.transform, false);
		}
	}

	private IEnumerator LoadImage(Image img, string url)
	{   
		 // Waits for the download, then builds a sprite covering the whole texture with its pivot
		 // at the bottom-left corner.
		 WWW www = new WWW(url);
	     yield return www;
	     Texture2D texture = www.texture;
	     img.sprite = Sprite.Create(texture, new Rect(0F, 0F, texture.width, texture.height), Vector2.zero);
	}

	private void Ws_OnOpen(object sender, System.EventArgs e) {
		reconnect = false;
        // A successful open restarts the reconnect budget of five attempts.
        retry = 0;
	}

	private void SaveUser(UserData userdata){
		GlobalControl.Instance.User = userdata;
	}

	public void InformButton(){
		show_information = false;
		InformPanel.SetActive(false);
	}

	void OnApplicationQuit(){
        // Closes only a socket that exists and is open.
        if(ws != null && ws.IsAlive && ws.ReadyState == WebSocketState.Open){
            ws.CloseAsync();
        }
    }

    public void ProfilClick(){
		if(!reconnect) ws.CloseAsync();
		SceneManager.LoadScene("ProfileScene");
	}
	private IEnumerator DelayButton() {
		betbtn.GetComponent<Button>().interactable = false;
		yield return new WaitForSeconds(2f);
		betbtn.GetComponent<Button>().interactable = true;
	}
}
