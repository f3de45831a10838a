/*
 * Hooks the Button's click to the overridable OnClicked when enabled and lets subclasses set the
 * child label; disabling removes all click listeners.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonBase : MonoBehaviour
{
    Button b;
    Text t;

    void OnEnable()
    {
        this.b = this.GetComponent<Button>();
        this.b.onClick.AddListener(OnClicked);
        this.t = this.GetComponentInChildren<Text>();
    }

    void OnDisable()
    {
        this.b.onClick.RemoveAllListeners();
    }

    public virtual void OnClicked()
    {

    }

    public void SetText(string s)
    {
        this.t.text = s;
    }
}
