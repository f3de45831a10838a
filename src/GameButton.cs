/*
 * A games menu entry. SetData shows the name and keeps the type and address, which a click passes
 * to GamesMenuScript.ButtonClicked.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameButton : MonoBehaviour
{

    private string type;
    private string ip;
    public Text ButtonText;
    public GamesMenuScript ScrollView;

    public void SetData(string name, string type, string ip)
    {
        ButtonText.text = name;
        this.type = type;
        this.ip = ip;
    }
    public void Button_Click()
    {
        ScrollView.ButtonClicked(type, ip);
    }
}
