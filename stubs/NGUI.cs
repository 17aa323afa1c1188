// Stand-in for the NGUI widgets the scripts use: a plain stand-in that keeps a label's text and colour.
using UnityEngine;

public class UILabel : MonoBehaviour
{
    public string text = "";
    public Color color = Color.white;
}

public class UIAnchor : MonoBehaviour { }

public class UIImageButton : MonoBehaviour { }

public class UIPanel : MonoBehaviour { }
