/*
 * Keeps one persistent holder for state shared across scenes: the user, the server list, the
 * selected server address and ad status flags.
 */
using System.Collections.Generic;
using UnityEngine;

public class GlobalControl : MonoBehaviour
{
    public static GlobalControl Instance;
    public UserData User;
    public string current_server_ip;
    public List<ServerData> ServerList = new List<ServerData>();
    public int counter;
    public string version = "1.0";
    public int delay = 2;
    public bool video_failed;
    public bool unity_failed;
    public bool adcolony_failed;
    public bool vungle_failed;
    public bool chartboost_failed;
    public bool applovin_failed;
    public bool banner_failed;
    public bool interstitial_failed;
    public bool banner_first;
    public bool events;

    /// <summary>
    /// The first instance survives scene loads and becomes Instance. Any later copy destroys
    /// itself, so every scene reads the same object.
    /// </summary>
    void Awake()
    {
        if (Instance == null)
        {
            DontDestroyOnLoad(gameObject);
            Instance = this;
        }
        else if (Instance != this)
        {
            Destroy(gameObject);
        }
    }
}
