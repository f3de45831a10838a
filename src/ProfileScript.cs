/*
 * Shows the signed-in player's name, email, points and avatar from the shared GlobalControl user,
 * and prepares a WebSocket to the server whose type is "shop". Socket callbacks do not touch the
 * UI. They set plain fields, and Update copies those into the information panel each frame.
 * Escape, or the avatar button, leaves the scene, and the socket is closed on Escape or quit when
 * it is not flagged as closed. Small helpers read and write serialized files under the persistent
 * data path.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Runtime.Serialization.Formatters.Binary;
using System;
using System.IO;
using UnityEngine.SceneManagement;
using WebSocketSharp;


public class ProfileScript : MonoBehaviour
{

    public GameObject button;
    public Text username;
    public Text email;
    public Text points;
    public GameObject steamid;
    public GameObject token;
    public Text codetext;

    WebSocket ws;
    /// <summary>
    /// Set by the close callback and cleared by the open callback. Here it only decides whether
    /// Escape still needs to close the socket.
    /// </summary>
    bool reconnect = false;

    public GameObject InformPanel;
    public Text InformText;
    /// <summary>
    /// Written from the socket callback and read in Update, which keeps the panel filled and shown
    /// on every frame until InformButton clears the flag.
    /// </summary>
    bool show_information = false;
    string information;
    public GameObject avatar;
    public GameObject AdblockDetectorPanel;

    Sprite[] avatars_sprites;

    /// <summary>
    /// Each entry's position must match the position of the sprite with the same meaning in
    /// avatars_sprites, because Start uses one array's index to read the other.
    /// </summary>
    readonly string[] avatars_names = new[] { "1igbE5ZPJNdkMKURM8dAPmKwiZY4ukOPSg4viDCQZKirHlo0IeSBpeRXvDhcB7phGoo", "3NjXZV4b4ls0is6MQKk4Bokpofws1PhFCWQrlk_HJGR8SMg1T3JF1-Sro-BvE5Qz09QtpQ", "4xKyR2m7cv2i3eMq-4B8tZpud0785b5jyHmQE7zLYE84ifQsAwWLyb6BWD_0OaA0Kow", "5sKNBO62RREO3T5ZMc0JuP0EVj7eL24X_LMaQgMznTj6NEG2fvKm8eSE-i-bq2cHqyM", "5UFIty4MDtZvr1TvEJ3l4ikh5kpTSnuNwYOoC2bye6ybxqMAdOa7i_kS3hq5lZdn-yg", "63DeYxR8bq_gycRthNjXINo3viD3hvcTxVRTADk3itX7-tNsX1Zicw_nJ24y5ZiBr5A", "7I3nsBwpQRWYPeKGICCee3jn99jy_YMFumnRUnbQIPfkp7wT72G1gFqU6uGrIiQbMy8", "7jq3Ph22bICUGsQn_M9AmSprl0hvLXKjsE6_Xehpo5coZ-dIYkMzzmz9w_e9z_YGCekP9w", "7LMytAwYiCR3WkBCJ0ndMRSFmDkC6X22IY6uN4kr8fwFAJags3sVC5nvWBxtugvpwwF2", "aXMhiihL6APfs6-R_1qPXljKRk9-7EhZER4xqLQlhm4gSouV2vRrEvbo2UPbE9pB7wo", "AyPiUG319eZ-sC7H59wqPL-z9UHfZ5SzEdsWCJSbL4rteBYnZRo6Ad8tT2gMBS_LBa1X", "BDYz2mEEqtB9JGCH_uR0rE6lIIJOnoRhAzdla91I-sFg-cdl1NUi79AYciv5iujzL7711Q", "cRsHHCBc32h7DrsAhPAfOzb6duHcUGfSO6zRpfAjkn2C2PF25bMTdc8V7hZKYSC2N4um", "cShOhrPhqSPCO7z3yyuEOxkD9Deq0tUP3mTjnTeGm6gU7ThBa28JHDxciZOsgA4R0WCH", "D38QLkZr1eEE1v7lrzUQxSJjAN2uhCoFeE4K-IVoZ8UjIaYknbilorEwKfqcoaiIgXOC", "dMI6qLoLXh9OD8heJly23vdqRJ25sToSfT04-j5LsxJUz2fSIDjiwlt-j07NVSB5uqs", "i61MD5dO61eeNnQAXRMqASmwJXiRmQ0_dpJe38wQ1JhjV2FtTdhBpZoM6F7mSOGrd-IMqw", "iHjqbKwh3ZQyDlqZpaEZdNr6gsfc0pS_QOh9LtQ1Q1cVb4jn3y7YXVQbOo8xs35cZyU", "JuBxIlxgGFKxGgaPfGOG9-SE0G6vB82G7nK_LL4pS4eqPzabCjry-b5UzpHfl-KIsTjwKw", "JxZ96dQscedKCuZpCIG0jIlRzyW07vjrwlSdZ1_wrhgVHoofsVInRcDUd2_AodZRpvc", "kFNyY-tHFLJsDMYSbK0bqPLXSePk5ExR2jdCCQXpzF8egcgyfce3MAAvksiKyfjtIVur", "MHEv4AJrWEsEfB3Ont4tcv8BokNtVSJNR-hw9WT4na1o22ZyEYUChxl5DGgYrF57DTr2", "mVGjeQUdZJI0CXJHbz2yO0_gnxQiQu6Bo-KAtqQ5bHUXbZ2UrSdHBd0vmb2Qw2Vnn714", "n2E1SEZhkLSgYX0vzRtXvUrc5D4DtNZKj4EFMX_Bk_-yY5Da9HKb4L2iG7tjajZY8RVr", "natAaTJqH8o8n952ui0MAyA6SfZCN5izU4l9iLvC7pvaE6ysFmDepyq7RP7OyPm8Fnk", "nKDUvCrPnYqQrN2EfKrGNOjxpQD0SVWtdaLGSNhH9iqQu02X-PT16NRq-jXqXOxdgNfjCw", "oAFG8zGwzdySbb7Z3sWNHv9Sel3L5JrX8-zNOQlxylLvL6ezr0o3eECaRcc5rmfzz_c", "OLwbCZCCDJLhDxaxLnxCYQBfXzsm8tBknB7NftwoInh8WkHhfTTQ0GWP6cqlyAMjrmrL", "oSr9gh739dEkrcraGq9qXOOEbfNCznrRfKqeibAHEyIdCLHB-EQFDot-00Z4TsMAjRE", "oX1IqLRZT_hUKBoGRBQdgSifTNXq2C8D088WX-sadJnW5oGyUTW8cqB37OFdKT-ZWg32zQ", "r6xqj2d6DbmthPOYOnf0zy-tx2rAmGfQKnzpQYtAdmroWLoN_fjhvqL-CjTad1Oyi-dFdg", "t0kFqc801aR_uP8J7JAqRlN2PAhouSkYwWSORsIM4JI3IgIfb4bE3R31LaLIux9sPpVr", "TLYh2dKsySycir7dbpOz4rnM6kKvMIapi3nW25k2_UYkmoMSsOqnWmjEUhgNL1g9Pb8", "tQh13vhR8Ll6dFcjCzc_hsniMR9z9ez5e3RM2uEriqbn0WdXl65zbi28g5zXhVD5RsJU", "WCH2rV2GnLbum4sEIuGFeI8Q-ZpA1jHil6rgXPjqf2tl9uiHDiC0KUPCaY-MyR0UnmMm", "xFIMthae1b7I5wcxWI6_8JQvBivrZqm038xazvQ3y9KN_crHQ69FkaufBpwB88lN3JL6Tg", "XGMGc4QzvOYO06MXEh2VhtLMWSN3tCgjHmJw3hAokHawdxMfjzghnUIbp0Feq4YPsy7m", "xRULGNBlh7Ep3oy5OSOkxAODZFYnE8M5BdEpOOIeSpGkzVxicDxRtHb0SmQ-kqUi9TM", "xxmRatYZEZK_oMeoRY7neeZfp22e96x8GhyAKlMv1OUA-chYm44LacMwF8g4K_45DrzC", "Xxy9_NiWFu_ww6Fy4fFrmc3CzJDUrgeOOZQpEVE2S2uOeMHhoWLOD5t0-SLocnm--Mvo" };


	// Use this for initialization
	void Awake()
    {
        username.text = GlobalControl.Instance.User.name;
        email.text = GlobalControl.Instance.User.email;
        points.text = GlobalControl.Instance.User.points.ToString();

        GlobalControl.Instance.counter++;

        // Find returns the first server whose type is "shop" in any letter case. If there is none
        // it returns null, and reading .ip then throws.
        ws = new WebSocket("ws://" + GlobalControl.Instance.ServerList.Find(x => x.type.ToLower() == "shop").ip);
        ws.Origin = "http://game.example";
        ws.OnOpen += Ws_OnOpen;
        ws.OnMessage += Ws_OnMessage;
        ws.OnError += Ws_OnError;
        ws.OnClose += Ws_OnClose;
    }

    void Start()
    {
        avatars_sprites = Resources.LoadAll<Sprite>("avatars");

        // The "=s96" part is stripped from the stored avatar value before the lookup. A result of
        // -1 means the value is not in avatars_names, so the button keeps its current sprite.
        if (Array.IndexOf(avatars_names, GlobalControl.Instance.User.avatar_url.Replace("=s96",string.Empty)) != -1)
        {
            // The same index is reused on the sprites array, so this depends on Resources.LoadAll
            // returning sprites in the same order as avatars_names.
            avatar.GetComponent<Button>().image.sprite = avatars_sprites[Array.IndexOf(avatars_names, GlobalControl.Instance.User.avatar_url.Replace("=s96", string.Empty))];
        }

        //show abblock detector panel
        if(GlobalControl.Instance.banner_failed == true)
        {
            AdblockDetectorPanel.SetActive(true);
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // When the close callback has already set reconnect, the socket is treated as closed
            // and no second close is started before the scene changes.
            if (!reconnect)
            {
                ws.CloseAsync();                
            }

            SceneManager.LoadScene("MenuScene");
        } 
         

        //display information panel
        if (show_information)
        {
            InformText.text = information;
            InformPanel.SetActive(true);
        }

    }

    /// <summary>
    /// WebSocketSharp runs this on its own thread rather than Unity's main thread, so it only
    /// stores data for Update to apply.
    /// </summary>
    private void Ws_OnMessage(object sender, MessageEventArgs e)
    {

        string msg = e.Data;

        // The Contains checks run before the exact matches, so a reply such as "items failed" is
        // caught by the first branch. The matched kinds are swallowed, and only text matching none
        // of them reaches the panel.
        if (msg.Contains("items"))
        {
            
        }
        else if (msg.Contains("get"))
        {
           
        }
        else if (msg.Contains("successcode"))
        {
            
        }
        else if (msg == "failed")
        {
          
        }
        else if (msg == "sold")
        {
            
        }
        else
        {
            information = msg;
            show_information = true;
        }
    }

    private void Ws_OnOpen(object sender, EventArgs e)
    {
        reconnect = false;
    }

    private void Ws_OnClose(object sender, CloseEventArgs e)
    {
        reconnect = true;
    }

    private void Ws_OnError(object sender, WebSocketSharp.ErrorEventArgs e)
    {

    }

    public void InformButton()
    {
        // Clearing the flag first stops the next Update from reopening the panel.
        show_information = false;
        InformPanel.SetActive(false);
    }

    void SaveSteamInfo(SteamInfo steaminfo)
    {
        BinaryFormatter bf = new BinaryFormatter();
        // File.Create replaces any existing steaminfo.blt, so only the latest SteamInfo is kept.
        FileStream file = File.Create(Application.persistentDataPath + "/steaminfo.blt");
        bf.Serialize(file, steaminfo);
        file.Close();
    }

    SteamInfo LoadSteamInfo()
    {
        // Returns null when no file has been saved yet, so callers must handle that case.
        if (File.Exists(Application.persistentDataPath + "/steaminfo.blt"))
        {
            BinaryFormatter bf = new BinaryFormatter();
            using (FileStream file = File.Open(Application.persistentDataPath + "/steaminfo.blt", FileMode.Open))
            {
                return (SteamInfo)bf.Deserialize(file);
            }
        }

        return null;

    }

    Code LoadLastCode()
    {
        // Same pattern as LoadSteamInfo, but for code.blt, and it returns null when the file is
        // absent.
        if (File.Exists(Application.persistentDataPath + "/code.blt"))
        {
            BinaryFormatter bf = new BinaryFormatter();
            using (FileStream file = File.Open(Application.persistentDataPath + "/code.blt", FileMode.Open))
            {
                return (Code)bf.Deserialize(file);
            }
        }

        return null;
    }

    void OnApplicationQuit()
    {
        if (ws != null)
        {
            // The close is only started for a live socket in the Open state, so a socket that
            // never connected or is already closing is left alone.
            if (ws.IsAlive)
            {
                if (ws.ReadyState == WebSocketState.Open)
                {
                    ws.CloseAsync();
                }
            }
        }
    }

    public void InfoButton()
    {
        Application.OpenURL("http://game-site.example/tutorial.png");
    }

    /// <summary>
    /// The target scene name comes from the caller, such as a UI button's configured argument.
    /// </summary>
    public void AvatarClick(string scene)
    {
        SceneManager.LoadScene(scene);
    }
    
}
