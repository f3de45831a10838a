/*
 * Runs a skin shop screen backed by a WebSocket: Awake builds the socket for the listed shop
 * server, Start runs the ad checks and connects, and the message handler decodes item lists, user
 * data and purchase results. The socket handlers only store data and raise flags such as
 * update_shop, update_user, reconnect and show_information. Update runs every frame and turns
 * those flags into UI changes, clearing most of them. UI buttons call ButtonClicked to pick an
 * item and GetButton to check and send a purchase request. A closed socket sets reconnect, and
 * Update answers it with a bounded retry coroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Advertisements;
using WebSocketSharp;

public class ShopScript : MonoBehaviour {

    public GameObject loadingpanel;
    public Text points;
    public GameObject ShopBtn;
    public GameObject InformPanel;
    public Text InformText;
    /// <summary>
    /// While this is true, Update re-shows the information panel every frame, and only InformButton
    /// clears it.
    /// </summary>
    private bool show_information = false;
    private string information;

    private string placementId = "video";

    private WebSocket ws;
    private bool reconnect = false;
    private int retry;
    private bool update_shop = false;
    private List<Item> shop_items;
    private bool update_user = false;
    public Text counter;
    /// <summary>
    /// Update sets this only while the shop is open. Within a day of last_buy it holds the seconds
    /// of cooldown left; after that it holds the seconds elapsed. GetButton treats any value under
    /// 86400 as still cooling down.
    /// </summary>
    private int timer;
    private bool save_data = false;
    private Code lastcode;
    private Color information_color = Color.white;
    /// <summary>
    /// Shop state from the last item update. "closed" and "open" get their own display, and any
    /// other value is shown uppercased in yellow.
    /// </summary>
    private string status = "closed";
    /// <summary>
    /// Hours until the shop opens, as sent with the item list and shown in the closed-shop message.
    /// </summary>
    private int time_to_open = 10;
    public Text play_points;
    public GameObject AdblockDetectorPanel;

    public GameObject SkinPanel;
    public Image SkinImage;
    public Text PointsTextBox;
    public Text PlayPointsTextBox;
    /// <summary>
    /// ButtonClicked sets the selection and CloseRoom resets it to zero. A zero in either field
    /// makes GetButton do nothing.
    /// </summary>
    private long current_item;
    private int current_value;
    // Use this for initialization
    void Awake() {
        points.text = GlobalControl.Instance.User.points.ToString();
        play_points.text = GlobalControl.Instance.User.play_points.ToString();

        ws = new WebSocket("ws://" + GlobalControl.Instance.ServerList.Find(x => x.type.ToLower() == "shop").ip);
        ws.Origin = "http://game.example";
        ws.OnOpen += Ws_OnOpen;
        ws.OnMessage += Ws_OnMessage;
        ws.OnError += Ws_OnError;
        ws.OnClose += Ws_OnClose;
    }
    private void Start() {
        // The ad-block panel opens if the hosts file mentions admob or if a banner earlier failed
        // to load.
        if (adblockcheck()) {
            AdblockDetectorPanel.SetActive(true);
        }
        Admob.HideBottomBanner();
        Admob.ShowInterstitial();
        if (GlobalControl.Instance.banner_failed) {
            AdblockDetectorPanel.SetActive(true);
        }
        // Connects only after Awake has attached the handlers, so the open event and the first
        // messages reach them.
        ws.Connect();
    }
    // Update is called once per frame
    void Update() {
        if (status == "closed") {
            counter.text = "CLOSED";
            counter.color = Color.red;
        }
        else if (status == "open") {
            System.DateTime epochStart = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
            // Whole seconds since the Unix epoch, on the same scale as last_buy.
            int cur_time = (int)(System.DateTime.UtcNow - epochStart).TotalSeconds;
            timer = cur_time - GlobalControl.Instance.User.last_buy;
            if (timer < 86400) {
                // Example: a purchase 1000 s ago gives timer 85400, which is shown as 1423:20
                // (minutes:seconds).
                timer = 86400 - timer;
                int minutes = Mathf.FloorToInt(timer / 60F);
                int seconds = Mathf.FloorToInt(timer - minutes * 60);
                string niceTime = string.Format("{0:0}:{1:00}", minutes, seconds);

                counter.text = niceTime;
                counter.color = Color.green;
            } else {
                counter.text = "OPEN";
                counter.color = Color.green;
            }
        } else {
            counter.text = status.ToUpper();
            counter.color = Color.yellow;
        }

        // Escape returns to the menu, closing the socket first unless a reconnect is pending.
        if (Input.GetKeyDown(KeyCode.Escape)) {
            if (!reconnect) {
                ws.CloseAsync();
            }
            SceneManager.LoadScene("MenuScene");
        }
        if (update_shop) {
            // Destroys every sibling of the ShopBtn template, so each rebuild starts with only the
            // template left.
            for (int j = 0; j < ShopBtn.transform.parent.childCount; j++) {
                if (ShopBtn.transform.parent.GetChild(j).gameObject != ShopBtn) {
                    Destroy(ShopBtn.transform.parent.GetChild(j).gameObject);
                }
            }
            int i = 0;
            foreach (Item gun in shop_items) {
                // The check runs before each new button is created, so at most 101 buttons are
                // built.
                if (i > 100) {
                    break;
                }
                // Sold items are skipped and do not count toward the cap.
                if (!gun.sold) {
                    GameObject newbtn = Instantiate(ShopBtn);
                    newbtn.SetActive(true);
                    ShopButton shopButton = newbtn.GetComponent<ShopButton>();
                    shopButton.SetData(gun.skin, gun.classid, gun.assetid,gun.value);
                    newbtn.transform.SetParent(ShopBtn.transform.parent, false);
                    i++;
                }
            }
            // If no item is unsold, the out-of-stock notice is queued for display.
            if(i==0){
                information = "No items available.\n We know that everyone wants to win skin,\n but we don't have such amount of skins.\n Restock takes every day at 8pm(gmt+1)!\n Stay tuned!";
                show_information = true;
            }
            loadingpanel.SetActive(false);
            update_shop = false;
        }
        if (update_user) {
            points.text = GlobalControl.Instance.User.points.ToString();
            update_user = false;
        }
        if (save_data) {
            save_data = false;
            SaveCode(lastcode);
        }
        // The flag is cleared first, so one close starts the retry coroutine only once. Nothing
        // starts if the socket is already alive again.
        if (reconnect == true) {
            reconnect = false;
            if (!ws.IsAlive) {
                StartCoroutine(WsReconnect());
            }
        }
        if(show_information == true) {
            InformText.text = information;
            InformText.color = information_color;
            InformPanel.SetActive(true);
        }
    }
    /// <summary>
    /// Runs on the socket's event, so it only stores values and flags for Update to apply. Messages
    /// are matched by substring in this order and the first match wins: a payload containing
    /// "update_items" is handled as an item list even if it also contains "get".
    /// </summary>
    private void Ws_OnMessage(object sender, WebSocketSharp.MessageEventArgs e) {
        string data = e.Data;

        if (data.Contains("update_items")) {
            Items items = JsonUtility.FromJson<Items>(e.Data);
            shop_items = items.items;
            // Non-empty lists are sorted by ItemsComparer, which sets the order of the buttons.
            if (items.items.Count > 0) {
                shop_items.Sort(new ItemsComparer());
            }
            status = items.status;
            time_to_open = items.time_to_open;
            update_shop = true;
        } else if (data.Contains("get")) {
            UserData userData =
                JsonUtility.FromJson<UserData>(data);
            SaveUser(userData);
            update_user = true;
        }else if(data.Contains("successcode")){
            Admob.ShowInterstitial();
            information = "Successfully purchased item, check your e-mail for more details or get your skin from inventory";
            information_color = Color.green;
            show_information = true;
            // Stamps the purchase time on a copy of the user, so Update's countdown and
            // GetButton's 24-hour check both start from now.
            System.DateTime epochStart = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
            int cur_time = (int)(System.DateTime.UtcNow - epochStart).TotalSeconds;
            UserData userData = new UserData(GlobalControl.Instance.User);
            userData.last_buy = cur_time;
            SaveUser(userData);
        }else if(data == "failed"){
            information = "Something went wrong, please try again";
            information_color = Color.white;
            show_information = true;
        }else if(data=="sold"){
            information = "This item is sold.";
            information_color = Color.white;
            show_information = true;
        } else {
            // Any message not matched above is shown to the user word for word.
            information = data;
            information_color = Color.white;
            show_information = true;
        }
    }
    /// <summary>
    /// A successful open ends any pending reconnect and gives WsReconnect a fresh count of five
    /// attempts.
    /// </summary>
    private void Ws_OnOpen(object sender, EventArgs e) {
        reconnect = false;
        retry = 0;
    }
    private void Ws_OnClose(object sender, CloseEventArgs e) {
        reconnect = true;
    }
    /// <summary>
    /// Calls Connect up to five times, waiting 5 s after each attempt, and stops once the socket is
    /// alive. If five tries fail, it shows a restart notice and exits. retry is reset only in
    /// Ws_OnOpen, so a later run keeps counting from where the last one stopped.
    /// </summary>
    private IEnumerator WsReconnect() {
        while (!ws.IsAlive) {
            if (retry < 5) {
                ws.Connect();
                reconnect = false;
                retry++;
                yield return new WaitForSeconds(5.0f);
            } else {
                information = "Failed to connect to server, please restart application";
                show_information = true;
                yield break;
            }
        }
        yield break;
    }
    private void Ws_OnError(object sender, WebSocketSharp.ErrorEventArgs e) {
    }

    /// <summary>
    /// Stores the chosen asset and its value for GetButton and opens the detail panel with the
    /// skin's sprite. The same value is shown as both the points price and the play-points price.
    /// </summary>
    public void ButtonClicked(long assetid, Image image,int value) {
        current_item = assetid;
        current_value = value;
        SkinImage.sprite = image.sprite;
        PlayPointsTextBox.text = value.ToString();
        PointsTextBox.text = value.ToString();
        SkinPanel.SetActive(true);
    }
    /// <summary>
    /// Checks run in this order: an item must be selected, the shop must not be closed, play-points
    /// must cover the value, the 24-hour cooldown must be over, and points must cover the value.
    /// Example: value 10000 with 12000 play-points, 9000 points and no recent purchase passes every
    /// check until the last one, which reports not enough points.
    /// </summary>
    public void GetButton() {
        if (current_item != 0 && current_value != 0) {
            if(status=="closed"){
                information = "Shop is currently closed.\nShop is open everyday from 8pm to 10pm(GMT+1)\n~"+time_to_open+" hours left to open shop.\nMake sure that you have appropriate points and play-points.";
                show_information = true;
                return;
            }else if(GlobalControl.Instance.User.play_points < current_value){
                information = "Your play-points must be higher than skin value("+GlobalControl.Instance.User.play_points+"/"+current_value+")";
                information_color = Color.white;
                show_information = true;
                return;
            }else if (timer < 86400) {
                information = "You have to wait 24 hours to buy next item";
                information_color = Color.white;
                show_information = true;
                return;
            }
            if (GlobalControl.Instance.User.points >= current_value) {
                string userjson = JsonUtility.ToJson(
                                    new UserData(GlobalControl.Instance.User) { prefix = "buy_new", assetid = current_item });
                // Nothing is sent while a reconnect is pending.
                if (!reconnect) {
                    ws.Send(userjson);
                }
            } else {
                information = "You don't have enough points";
                information_color = Color.white;
                show_information = true;
            }
        }
    }
    private void SaveUser(UserData userdata) {
        GlobalControl.Instance.User = userdata;
    }
    /// <summary>
    /// Serializes code with BinaryFormatter into code.blt under persistent storage, replacing any
    /// existing file.
    /// </summary>
    private void SaveCode(Code code) {
        BinaryFormatter bf = new BinaryFormatter();
        FileStream file = File.Create(Application.persistentDataPath + "/code.blt");
        bf.Serialize(file, code);
        file.Close();
    }
    /// <summary>
    /// Clears the flag as well as hiding the panel, because Update would reopen the panel on the
    /// next frame while the flag stays true.
    /// </summary>
    public void InformButton() {
        show_information = false;
        InformPanel.SetActive(false);
    }
    void OnApplicationQuit() {
        // On quit, closes the socket only if it is alive and open.
        if (ws != null && ws.IsAlive && ws.ReadyState == WebSocketState.Open) {
            ws.CloseAsync();
        }
    }
    /// <summary>
    /// Closes the socket unless a reconnect is pending, then opens the profile scene.
    /// </summary>
    public void ProfilClick() {
        if (!reconnect) {
            ws.CloseAsync();
        }
        SceneManager.LoadScene("ProfileScene");
    }
    public void TutorialClick() {
        information = "To buy skins you need points and play-points.\n After each purchase your play-points are reset.\nFor example: You need 10k points and 10k play-points to buy skin that costs 10k.";
        show_information = true;
    }
    /// <summary>
    /// Zeroing the selection makes GetButton ignore presses until ButtonClicked runs again.
    /// </summary>
    public void CloseRoom() {
        SkinPanel.SetActive(false);
        current_item = 0;
        current_value= 0;
    }
    /// <summary>
    /// Returns true only if /etc/hosts can be read and contains "admob" in any letter case. An
    /// empty file or a read failure returns false.
    /// </summary>
    private bool adblockcheck() {
        try {
            string hosts = File.ReadAllText("/etc/hosts");
            Debug.Log(hosts);
            if (hosts != null) {
                if (!hosts.IsNullOrEmpty()) {
                    if (hosts.ToLower().Contains("admob")) {
                        return true;
                    }
                }
            }
        } catch {
            return false;
        }
        return false;
    }
}
