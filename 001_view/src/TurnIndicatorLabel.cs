/*
 * Crossfades between an active and an inactive copy of the same label text over 0.3 seconds.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class TurnIndicatorLabel : MonoBehaviour {
    Text activeLabel;
    Text inactiveLabel;

    void Awake () {
    }

    /// <summary>
    /// Must run before ToggleLabelState, since it is what finds both child labels.
    /// </summary>
    public void Init(string labelText) {
        inactiveLabel = transform.Find ("InactiveLabel").GetComponent<Text> ();
        activeLabel= transform.Find ("ActiveLabel").GetComponent<Text> ();
        inactiveLabel.text = activeLabel.text = labelText;
    }
    
    
    public void ToggleLabelState(bool isActive) {
        Debug.Log(isActive);

        inactiveLabel.DOFade (isActive ? 0 : 1, 0.3f);

        activeLabel.GetComponent <CanvasGroup> ().DOFade (isActive ? 1 : 0, 0.3f);


    }
}
