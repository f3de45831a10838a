/*
 * An inventory list entry. SetData shows the skin name, stores its ids, builds a 90x90 image
 * address from classid and keeps the code, which a click passes to InventoryScript.ButtonClicked.
 */
using UnityEngine;
using UnityEngine.UI;

public class InventoryButton : MonoBehaviour {

    private string skin;
    private string classid;
    private long assetid;
    private long time;
    private string url;
    private string code;
    public Text ButtonText;
    public InventoryScript ScrollView;

    public void SetData(string skin, string classid, long assetid, long time, string code)
    {
        ButtonText.text = skin;
        this.skin = skin;
        this.classid = classid;
        this.assetid = assetid;
        this.url = "https://steamcommunity-a.akamaihd.net/economy/image/class/730/" + classid + "/90x90";
        this.code = code;
    }
    public void Button_Click()
    {
        ScrollView.ButtonClicked(code);
    }
}
