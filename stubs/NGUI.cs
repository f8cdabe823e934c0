// Stand-in for NGUI, the game's UI kit: the widgets' called members only. A label prints its text
// when it changes; the host calls a listener's onClick for a click.
using UnityEngine;

public class UILabel : MonoBehaviour
{
    string labelText = string.Empty;

    public string text
    {
        get { return labelText; }
        set
        {
            if (labelText == value) return;
            labelText = value;
            Engine.Print(name + ": " + value);
        }
    }
}

public class UISprite : MonoBehaviour
{
    public float fillAmount;
    public Color color = new Color(1, 1, 1, 1);
}

public class UIEventListener : MonoBehaviour
{
    public delegate void VoidDelegate(GameObject go);
    public VoidDelegate onClick;

    public static UIEventListener Get(GameObject go)
    {
        return go.GetComponent<UIEventListener>() ?? go.AddComponent<UIEventListener>();
    }
}
