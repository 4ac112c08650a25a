using TMPro;
using UnityEngine;

/// <summary>
/// Text label of the menus (sets the text of the TextMeshPro component on the same object)
/// </summary>
public class MMText : MonoBehaviour
{
    private TextMeshProUGUI label;

    public string text
    {
        get { return Label.text; }
        set { Label.text = value; }
    }

    public float preferredHeight
    {
        get { return Label.preferredHeight; }
    }

    private TextMeshProUGUI Label
    {
        get
        {
            if (label == null)
            {
                label = GetComponent<TextMeshProUGUI>();
            }
            return label;
        }
    }
}
