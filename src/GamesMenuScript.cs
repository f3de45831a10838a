using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GamesMenuScript : MonoBehaviour
{
    public Text points;
    public GameObject GameBtn;

    private string placementId = "video";

    void Awake()
    {
        points.text = GlobalControl.Instance.User.points.ToString();
        // Counts visits to this menu in the shared counter.
        GlobalControl.Instance.counter++;
    }

    void Start()
    {
        List<ServerData> ServerList = GlobalControl.Instance.ServerList;

        foreach (ServerData s in ServerList)
        {
            if (s.type.ToLower() == "shop" || s.type.ToLower() == "free" || s.type.ToLower() == "codes" || s.type.ToLower() == "reflinks" || s.type.ToLower() == "inventory")
            {
                continue;
            }
            GameObject newbtn = Instantiate(GameBtn);

            newbtn.SetActive(true);
            GameButton b = newbtn.GetComponent<GameButton>();
            b.SetData(s.name, s.type, s.ip);
            newbtn.transform.SetParent(GameBtn.transform.parent, false);
        }
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            SceneManager.LoadScene("MenuScene");
        }
    }

    public void ButtonClicked(string type, string ip)
    {
        SaveUser(ip);
        SceneManager.LoadScene(type + "Scene");
    }
    private void SaveUser(string ip)
    {
        GlobalControl.Instance.current_server_ip = "ws://" + ip;
    }
    public void ProfilClick()
    {
        SceneManager.LoadScene("ProfileScene");
    }
}
