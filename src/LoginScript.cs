/*
 * Drives the login screen: it restores a saved user from a local binary file or activates the Play
 * Games platform, connects a WebSocket to the Auth endpoint, sends a login request and, when the
 * server replies with user data, stores it, saves it to disk and loads the menu scene. Socket
 * callbacks and the sign-in callback mostly set boolean flags, and Update polls those flags each
 * frame to start coroutines, write the save file, switch scenes and show or hide the loading and
 * information panels. The user data lives in GlobalControl.Instance, which Start, the socket
 * handlers, the coroutines and ButtonClick all read or write. A close that is not part of leaving
 * for the menu sets reconnect, which Update turns into up to five reconnection attempts five
 * seconds apart.
 */
using UnityEngine;
using UnityEngine.UI;
using WebSocketSharp;
using GooglePlayGames;
using System;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using System.Collections;
using UnityEngine.SceneManagement;




public class LoginScript : MonoBehaviour
{
    public GameObject loadingpanel;
    public Transform loadingbar;
    public GameObject loginbutton;
    public GameObject informpanel;
    public Text informtext;

    /// <summary>
    /// While true, Update keeps the information panel active each frame; only InformButtonClick
    /// clears it.
    /// </summary>
    private bool show_information = false;
    private WebSocket ws;
    private bool change_scene;
    /// <summary>
    /// Set when the socket closes before a scene change; while it is true, login sends are skipped
    /// and Escape does not close the socket.
    /// </summary>
    private bool reconnect;
    private bool send_start_msg;
    private bool loading;
    /// <summary>
    /// Set by SaveUser and consumed by Update, which writes the file before change_scene is allowed
    /// to load the menu.
    /// </summary>
    private bool save_data;
    private int retry = 0;
    private string email;
    private string information;
    /// <summary>
    /// Set in Ws_OnOpen when the stored user has all five identity fields; Update starts
    /// AutoLoginMessage once and clears it.
    /// </summary>
    private bool autologin = false;
    [SerializeField]
    private string server_ip = "203.0.113.10";

    private void Awake()
    {
        // The connection is only built here; Connect is called later by ButtonClick or
        // WsReconnect.
        ws = new WebSocket("ws://" + server_ip + ":9999/Auth");

        ws.Origin = "http://bulletshot";
        ws.OnOpen += Ws_OnOpen;
        ws.OnMessage += Ws_OnMessage;
        ws.OnError += Ws_OnError;
        ws.OnClose += Ws_OnClose;

    }

    /// <summary>
    /// Each flag is cleared before its coroutine starts, so one request starts one coroutine even
    /// though Update runs every frame.
    /// </summary>
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (!reconnect)
            {
                ws.CloseAsync();
            }
            Application.Quit();
        }

        if (save_data)
        {
            // Clearing the flag first means the file is written once per SaveUser call, and the
            // check below sees it false in the same frame, so the scene loads right after the
            // write.
            save_data = false;
            SaveData(GlobalControl.Instance.User);
        }
        if (change_scene && !save_data)
        {
            SceneManager.LoadScene("MenuScene");
        }
        if (loading)
        {
            loadingpanel.SetActive(true);
            // Spins the loading icon at 200 degrees per second scaled by frame time, e.g. about
            // 3.3 degrees per frame at 60 frames per second.
            loadingbar.transform.Rotate(Vector3.forward, 200 * Time.deltaTime);
        }
        else
        {
            loadingpanel.SetActive(false);
        }
        if (reconnect)
        {
            reconnect = false;
            // The flag is cleared first so one close starts one reconnect coroutine, and none
            // starts if the socket is already alive.
            if (!ws.IsAlive)
            {
                StartCoroutine(WsReconnect());
            }
        }
        if (send_start_msg)
        {
            send_start_msg = false;
            StartCoroutine(StartMessage());
        }
        if (autologin)
        {
            autologin = false;
            StartCoroutine(AutoLoginMessage());
        }
        if (show_information)
        {
            // information is written by the socket handler; copying it here and nulling it shows
            // each message once while the panel stays open.
            if (information != null)
            {
                informtext.text = information;
                information = null;
            }
            informpanel.SetActive(true);
        }
        else
        {
            informpanel.SetActive(false);
        }


    }

    /// <summary>
    /// A device whose unique identifier matches either listed value only gets the incompatibility
    /// message here. Otherwise a saved user is put into GlobalControl, which also re-saves the file
    /// on the next frame, and without one the Play Games platform is activated so ButtonClick can
    /// sign in.
    /// </summary>
    void Start()
    {
        if (SystemInfo.deviceUniqueIdentifier.Equals("cd9e459ea708a948d5c2f5a6ca8838cf") || SystemInfo.deviceUniqueIdentifier.Equals("4e2b2db7ff3cc1b69833b287a54db043"))
        {

            informtext.text = "Sorry, your device isn't compatible.";
            show_information = true;
        }
        else
        {
            UserData userdata = LoadData();
            if (userdata != null)
            {
                SaveUser(userdata);
            }
            else
            {
                PlayGamesPlatform.Activate();
            }

        }
    }

    /// <summary>
    /// Replies are told apart by substring, checked in this order: text containing "get" is parsed
    /// as UserData, text containing "servers" as a ServerList, and only the exact text "failed"
    /// shows an error.
    /// </summary>
    private void Ws_OnMessage(object sender, MessageEventArgs e)
    {
        var msg = e.Data;
        if (msg.Contains("get"))
        {
            UserData userdata = JsonUtility.FromJson<UserData>(msg);
            SaveUser(userdata);
            if (!reconnect)
            {
                ws.CloseAsync();
            }
            // Setting change_scene also stops Ws_OnClose from requesting a reconnect when the
            // close above completes.
            change_scene = true;
        }
        else if (msg.Contains("servers"))
        {
            ServerList servers = JsonUtility.FromJson<ServerList>(msg);
            SaveServers(servers);

        }
        else if (msg == "failed")
        {
            information = "Something went wrong, try again.";
            loading = false;
            show_information = true;
        }
    }

    /// <summary>
    /// A successful open resets the retry count, so a later drop gets five fresh attempts, and
    /// re-enables the login button. The same five-field check used in AutoLoginMessage and
    /// ButtonClick decides whether a stored user logs in without Play Games sign-in.
    /// </summary>
    private void Ws_OnOpen(object sender, System.EventArgs e)
    {
        reconnect = false;
        loginbutton.GetComponent<Button>().interactable = true;
        retry = 0;
        if (GlobalControl.Instance.User != null && !String.IsNullOrEmpty(GlobalControl.Instance.User.email) && !String.IsNullOrEmpty(GlobalControl.Instance.User.device_id) && !String.IsNullOrEmpty(GlobalControl.Instance.User.google_id) && !String.IsNullOrEmpty(GlobalControl.Instance.User.name) && !String.IsNullOrEmpty(GlobalControl.Instance.User.avatar_url))
        {
            autologin = true;
        }
    }

    private void Ws_OnClose(object sender, CloseEventArgs e)
    {
        if (!change_scene)
        {
            reconnect = true;
        }
    }

    /// <summary>
    /// Each pass calls Connect, counts an attempt and waits five seconds; the loop ends once the
    /// socket is alive. When retry reaches 5 it shows the restart message and stops, and retry
    /// stays at 5 until a later open resets it.
    /// </summary>
    IEnumerator WsReconnect()
    {
        while (!ws.IsAlive)
        {
            if (retry < 5)
            {
                ws.Connect();
                reconnect = false;
                retry++;
                yield return new WaitForSeconds(5f);
            }
            else
            {
                informtext.text = "Failed to connect to server, please restart application";
                loading = false;
                show_information = true;
                yield break;
            }
        }
        
    }

    /// <summary>
    /// Waits five seconds, re-checks the stored user and sends it with prefix "login" unless a
    /// reconnect is pending; the reply arrives in Ws_OnMessage. userdata is the same object as
    /// GlobalControl.Instance.User, so setting prefix changes the stored user too.
    /// </summary>
    IEnumerator AutoLoginMessage()
    {
        yield return new WaitForSeconds(5f);
        if (GlobalControl.Instance.User != null && !String.IsNullOrEmpty(GlobalControl.Instance.User.email) && !String.IsNullOrEmpty(GlobalControl.Instance.User.device_id) && !String.IsNullOrEmpty(GlobalControl.Instance.User.google_id) && !String.IsNullOrEmpty(GlobalControl.Instance.User.name) && !String.IsNullOrEmpty(GlobalControl.Instance.User.avatar_url))
        {
            UserData userdata = GlobalControl.Instance.User;
            userdata.prefix = "login";
            string json = JsonUtility.ToJson(userdata);
            if (!reconnect)
            {
                ws.Send(json);
            }
        }

    }

    /// <summary>
    /// Five seconds after sign-in, builds a login request from the Play Games local user and this
    /// device's identifier. Without an email the user is signed out and told to set one, and the
    /// login button is re-enabled for another attempt.
    /// </summary>
    IEnumerator StartMessage()
    {
        yield return new WaitForSeconds(5f);
        email = ((PlayGamesLocalUser)Social.localUser).Email;
        if (!String.IsNullOrEmpty(email)) { 
            UserData userdata = new UserData()
            {
                prefix = "login",
                name = ((PlayGamesLocalUser)Social.localUser).userName,
                email = ((PlayGamesLocalUser)Social.localUser).Email,
                avatar_url = ((PlayGamesLocalUser)Social.localUser).AvatarURL.Replace("http://lh3.googleusercontent.com/",string.Empty),
                google_id = ((PlayGamesLocalUser)Social.localUser).id,
                device_id = SystemInfo.deviceUniqueIdentifier
            };
            string json = JsonUtility.ToJson(userdata);
            if (!reconnect)
            {
                ws.Send(json);
            }
        }
        else
        {
            loading = false;
            loginbutton.GetComponent<Button>().interactable = true;
            PlayGamesPlatform.Instance.SignOut();
            informtext.text = "You must set email.";
            show_information = true;

        }

    }

    private void Ws_OnError(object sender, WebSocketSharp.ErrorEventArgs e)
    {
    }

    /// <summary>
    /// Connects first; Ws_OnOpen then starts auto-login when a complete stored user exists, in
    /// which case the button is just hidden. Otherwise, if the player is not authenticated, Play
    /// Games sign-in runs and on success sets send_start_msg for Update to start StartMessage; an
    /// already authenticated player without a complete stored user only gets the connection and
    /// spinner here.
    /// </summary>
    public void ButtonClick()
    {
        ws.Connect();
        loading = true;
        if (GlobalControl.Instance.User != null && !String.IsNullOrEmpty(GlobalControl.Instance.User.email) && !String.IsNullOrEmpty(GlobalControl.Instance.User.device_id) && !String.IsNullOrEmpty(GlobalControl.Instance.User.google_id) && !String.IsNullOrEmpty(GlobalControl.Instance.User.name) && !String.IsNullOrEmpty(GlobalControl.Instance.User.avatar_url))
        {
            loginbutton.SetActive(false);
        }
        else
        {
            if (!PlayGamesPlatform.Instance.localUser.authenticated)
            {
                PlayGamesPlatform.Instance.Authenticate((bool success) =>
                {
                    if (success)
                    {
                        send_start_msg = true;
                        loginbutton.GetComponent<Button>().interactable = false;
                        email = ((PlayGamesLocalUser)Social.localUser).Email;
                    }
                    else
                    {
                        informtext.text = "Unable to get user data, try again";
                        show_information = true;
                        loading = false;
                    }
                });
            }

        }

    }

    public void InformButtonClick()
    {
        show_information = false;
    }

    /// <summary>
    /// Copies the server list, expected version and delay into GlobalControl, where the menu
    /// compares that version with the app version.
    /// </summary>
    void SaveServers(ServerList servers)
    {
        GlobalControl.Instance.ServerList = servers.servers;
        GlobalControl.Instance.version = servers.version;
        GlobalControl.Instance.delay = servers.delay;
    }

    /// <summary>
    /// The file is not written here; Update writes it on the next frame through save_data.
    /// </summary>
    void SaveUser(UserData userdata)
    {
        GlobalControl.Instance.User = userdata;
        save_data = true;
    }

    /// <summary>
    /// Overwrites data.blt under the persistent data path with the binary-serialized user, the same
    /// file LoadData reads.
    /// </summary>
    void SaveData(UserData userdata)
    {
        BinaryFormatter bf = new BinaryFormatter();
        FileStream file = File.Create(Application.persistentDataPath + "/data.blt");
        bf.Serialize(file, userdata);
        file.Close();
    }

    /// <summary>
    /// Returns null when the file is missing or cannot be deserialized, which makes Start fall back
    /// to Play Games activation.
    /// </summary>
    UserData LoadData()
    {
        if (File.Exists(Application.persistentDataPath + "/data.blt"))
        {
            BinaryFormatter bf = new BinaryFormatter();
            using (FileStream file = File.Open(Application.persistentDataPath + "/data.blt", FileMode.Open))
            {
                try
                {
                    return (UserData)bf.Deserialize(file);
                }
                catch (System.Runtime.Serialization.SerializationException)
                {
                    return null;
                }
            }
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Closes only a live socket in the Open state, so quitting skips connections that never
    /// opened.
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


}
