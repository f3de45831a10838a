/*
 * Shows the player's inventory and lets them send a skin code with a trade link over a WebSocket
 * to the server whose list entry has type "inventory". WebSocket callbacks run off Unity's main
 * thread, so they only store data and set flags (update_inventory, update_user, automessage,
 * reconnect, show_information), which Update consumes each frame to change Unity objects. Once the
 * socket opens with a complete profile, AutoMessage requests the inventory, and the reply rebuilds
 * the item list from clones of the ShopBtn template. The trade link is kept in a JSON file and
 * reloaded on Start.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using WebSocketSharp;
using UnityEngine.Advertisements;

public class InventoryScript : MonoBehaviour {
	public Text points;
	public GameObject ShopBtn;
	public GameObject LoadingPanel;
	public GameObject InformPanel;
	public Text InformText;
	/// <summary>
	/// Set by socket callbacks or UI handlers; while true, Update re-applies information and
	/// information_color to the panel every frame until InformButton clears it.
	/// </summary>
	private bool show_information;
	private string information;
	private Color information_color = Color.white;
	private WebSocket ws;
	/// <summary>
	/// Set after the socket closes; Update consumes it to start WsReconnect, and the other methods
	/// skip sending or closing while it is set.
	/// </summary>
	private bool reconnect;
	/// <summary>
	/// Connection attempts made by WsReconnect since the last successful open; Ws_OnOpen resets it
	/// to 0.
	/// </summary>
	private int retry;
	private bool update_inventory;
	private List<InventoryItem> inventory_items;
	private bool update_user;
	private bool automessage;
	public GameObject tradelink;
	public GameObject skincode;
	public GameObject button;

	// Use this for initialization
	void Awake () {
		points.text = GlobalControl.Instance.User.points.ToString();
        ws = new WebSocket("ws://" + GlobalControl.Instance.ServerList.Find(x => x.type.ToLower() == "inventory").ip);
        ws.Origin = "http://ralranor";
        ws.OnOpen += Ws_OnOpen;
        ws.OnMessage += Ws_OnMessage;
        ws.OnError += Ws_OnError;
        ws.OnClose += Ws_OnClose;
	}

	// Use this for initialization
	void Start() {
		Admob.HideBottomBanner();
		Admob.ShowInterstitial();
		// Prefills the trade link field from the saved file; LoadTradelink returns null when there
		// is nothing usable.
		SteamTradelink steamTradelink = LoadTradelink();
		if(steamTradelink != null){
			tradelink.GetComponent<InputField>().text = steamTradelink.trade_url;
		}
		ws.Connect();
	}

	// Update is called once per frame
	void Update () {
		if(Input.GetKeyDown(KeyCode.Escape)){
			// Closing is skipped while a reconnect is pending.
			if(!reconnect) ws.CloseAsync();
			SceneManager.LoadScene("MenuScene");
		}
		if(update_inventory){
			// Removes every sibling of the template except the template itself. Destroy takes
			// effect at the end of the frame, so childCount and the GetChild indices stay stable
			// during this loop.
			for(int i = 0; i < ShopBtn.transform.parent.childCount; i++){
				if(ShopBtn.transform.parent.GetChild(i).gameObject != ShopBtn) Destroy(ShopBtn.transform.parent.GetChild(i).gameObject);
			}
			foreach(InventoryItem inv in inventory_items){
				// Each item gets its own activated clone of the template, filled through
				// InventoryButton.SetData and placed under the same parent; false keeps the
				// clone's local layout values rather than its world position.
				GameObject newContent = Instantiate(ShopBtn);
				newContent.SetActive(true);
				var inventorybtn = newContent.GetComponent<InventoryButton>();
				inventorybtn.SetData(inv.skin, inv.classid, inv.assetid, inv.time, inv.hashcode);
				newContent.transform.SetParent(ShopBtn.transform.parent, false);
			}
			// An empty list still hides the loading panel, but also opens the info panel with a
			// prompt.
			if(inventory_items.Count == 0){
				information = "No items in inventory, you need to buy something!";
				show_information = true;
			}
			LoadingPanel.SetActive(false);
			update_inventory = false;
		}
		if(automessage){
			automessage = false;
			StartCoroutine(AutoMessage());
		}
		if(update_user){
			points.text = GlobalControl.Instance.User.points.ToString();
			update_user = false;
		}
		// WsReconnect starts only if the socket is still down when Update sees the flag.
		if(reconnect){
			reconnect = false;
			if(!ws.IsAlive) StartCoroutine(WsReconnect());
		}
		if(show_information){
			InformText.text = information;
			InformText.color = information_color;
			InformPanel.SetActive(true);
		}
	}

    private void Ws_OnMessage(object sender, MessageEventArgs e)
    {
        string json = e.Data;
        // Messages are routed by plain substring. Anything containing "items" is parsed as an
        // inventory first; otherwise anything containing "get" is parsed as user data; otherwise
        // the raw text is shown. A message containing both words goes to the inventory branch.
        if (json.Contains("items")){
			InventoryItems new_items = JsonUtility.FromJson<InventoryItems>(json);
			inventory_items = new_items.items;
			update_inventory = true;
		}else if(json.Contains("get")){
			UserData data = JsonUtility.FromJson<UserData>(json);
			SaveUser(data);
			update_user = true;
		}else{
			information = json;
			information_color = Color.white;
			show_information = true;
		}
    }

    private void Ws_OnOpen(object sender, EventArgs e) {
        reconnect = false;
        retry = 0;
        // Requests the inventory only when a user exists and email, device id, google id, name and
        // avatar url are all non-empty.
        if(GlobalControl.Instance.User != null && !GlobalControl.Instance.User.email.IsNullOrEmpty() && !GlobalControl.Instance.User.device_id.IsNullOrEmpty() && !GlobalControl.Instance.User.google_id.IsNullOrEmpty() && !GlobalControl.Instance.User.name.IsNullOrEmpty() && !GlobalControl.Instance.User.avatar_url.IsNullOrEmpty()){
			automessage = true;
		}
    }

    private void Ws_OnClose(object sender, CloseEventArgs e){
        reconnect = true;
    }


    private IEnumerator WsReconnect() {
        while(!ws.IsAlive){
            // Allows up to five Connect attempts, each followed by a 5 second wait. Starting from
            // retry 0, the attempts run at retry 0 to 4; if the socket is still down on the next
            // pass, the error message is shown and the coroutine ends.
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

	private IEnumerator AutoMessage() {
        // Waits one second after open and repeats the profile check before sending. It then sends
        // the stored user serialized with prefix "get_inv", and only when no reconnect is pending.
        yield return new WaitForSeconds(1f);
		if(GlobalControl.Instance.User != null && !GlobalControl.Instance.User.email.IsNullOrEmpty() && !GlobalControl.Instance.User.device_id.IsNullOrEmpty() && !GlobalControl.Instance.User.google_id.IsNullOrEmpty() && !GlobalControl.Instance.User.name.IsNullOrEmpty() && !GlobalControl.Instance.User.avatar_url.IsNullOrEmpty()){
			UserData userdata = GlobalControl.Instance.User;
			userdata.prefix = "get_inv";
			string message = JsonUtility.ToJson(userdata);
			if(!reconnect)	ws.Send(message);
		}
    }

    private void Ws_OnError(object sender, WebSocketSharp.ErrorEventArgs e) {
        Debug.Log(e.Message);
    }

    public void ButtonClicked(string code){
    	Admob.ShowInterstitial();
    	// Puts the given code into the skin code field and shows it in yellow; the other info
    	// paths in Ws_OnMessage and SendClick set white.
    	information = code+"\nThe code has been copied into the textbox";
    	skincode.GetComponent<InputField>().text = code;
		information_color = Color.yellow;
		show_information = true;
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

    private void SaveTradelink(SteamTradelink tradelink) {
        File.WriteAllText(Application.persistentDataPath + "/tradelink.blt", JsonUtility.ToJson(tradelink));
    }
    private SteamTradelink LoadTradelink() {
        // Returns null when the file is missing, when JsonUtility throws ArgumentException on bad
        // JSON, or when the parsed object has no trade_url.
        if (File.Exists(Application.persistentDataPath + "/tradelink.blt")) {
            try {
                SteamTradelink tradelink = JsonUtility.FromJson<SteamTradelink>(File.ReadAllText(Application.persistentDataPath + "/tradelink.blt"));
                if (tradelink != null && tradelink.trade_url != null) {
                    return tradelink;
                }
            } catch (ArgumentException) {
                return null;
            }
        }
        return null;
    }

    public void SendClick(){
		// Both fields must be non-empty, and the link must contain "partner" and "token". A valid
		// link is saved to disk before the connection check, so it persists even if sending then
		// fails with "No connection.".
		if(!tradelink.GetComponent<InputField>().text.IsNullOrEmpty() && !skincode.GetComponent<InputField>().text.IsNullOrEmpty()){
			if(tradelink.GetComponent<InputField>().text.Contains("partner") && tradelink.GetComponent<InputField>().text.Contains("token")){
            SteamTradelink steamTradelink = new SteamTradelink();
            steamTradelink.trade_url = tradelink.GetComponent<InputField>().text;
            SaveTradelink(steamTradelink);
            }else{
				information = "Tradelink must contain partner&token";
				information_color = Color.white;
				show_information = true;
				return;
			}
		}else{
			information = "You need to fill tradelink and skincode";
			information_color = Color.white;
			show_information = true;
			return;
		}
        // Sends only when no reconnect is pending and the socket reports Open. The message is a
        // new UserData built from the stored user, with prefix "tradelink", the link and the code;
        // the send button is disabled before sending.
        if(!reconnect && ws.ReadyState == WebSocketState.Open){
            if(!tradelink.GetComponent<InputField>().text.IsNullOrEmpty() && !skincode.GetComponent<InputField>().text.IsNullOrEmpty()){
				button.GetComponent<Button>().interactable = false;
				UserData userdata = new UserData(GlobalControl.Instance.User);
				userdata.prefix = "tradelink";
				userdata.trade_url = tradelink.GetComponent<InputField>().text;
				userdata.code = skincode.GetComponent<InputField>().text;
				string message = JsonUtility.ToJson(userdata);
				ws.Send(message);
				Admob.ShowInterstitial();
			}else{
				information = "You need to fill tradelink and skincode";
				information_color = Color.white;
				show_information = true;
			}
        }else{
			information = "No connection.";
			information_color = Color.white;
			show_information = true;
		}
    }

    public void TutorialButton(){
		Application.OpenURL("http://ralranor.example/tutorial.png");
	}
}
