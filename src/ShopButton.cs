/*
 * Shows one shop item as a button with its name, value and an image downloaded for its class id.
 * SetData must be called first, because it fills the fields that Button_Click passes on to
 * ShopScript.ButtonClicked.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ShopButton : MonoBehaviour {
    private string skin;
    private string classid;
    private long assetid;
    private int value;
    private string url;
    public Text UpperButtonText;
    public Text DownButtonText;
    public Image ButtonImage;
    public ShopScript ScrollView;

    public void SetData(string skin, string classid, long assetid, int value)
    {
        UpperButtonText.text = skin;
        DownButtonText.text = value.ToString();
        this.skin = skin;
        this.classid = classid;
        this.assetid = assetid;
        this.value = value;
        this.url = "https://steamcommunity-a.akamaihd.net/economy/image/class/730/" + this.classid + "/90x90";
        StartCoroutine(LoadImage(this.url));
    }
    
    public void Button_Click()
    {
        ScrollView.ButtonClicked(assetid, ButtonImage, value);
    }

    /// <summary>
    /// Downloads the image, then creates a sprite covering the whole texture with its pivot at the
    /// bottom-left corner.
    /// </summary>
    IEnumerator LoadImage(string url)
    {
        WWW www = new WWW(url);
        yield return www;
        Texture2D texture = www.texture;
        ButtonImage.sprite = Sprite.Create(texture, new Rect(0.0f, 0.0f, texture.width, texture.height), new Vector2(0.0f, 0.0f));
    }
}
