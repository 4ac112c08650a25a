/*
 * Gives each MoreButton in the panel a click that fades the button out and fades in its sibling
 * named More. transitionDuration is read by PopupOldUsersTransition as the scroll time to this
 * panel.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class PopupOldUsersPanel
    : MonoBehaviour
{
    public float transitionDuration = 0.3f;
    private void Awake()
    {
        var allButtons = GetComponentsInChildren<Button>();
        foreach (var button in allButtons)
        {
            if (button.name == "MoreButton")
            {
                // Each foreach iteration has its own button variable, so every listener acts on
                // the button it was added to.
                button.onClick.AddListener(() =>
                {
                    button.GetComponent<CanvasGroup>().DOFade(0, 0.3f);
                    var moreMini = button.transform.parent.Find("More");
                    moreMini.GetComponent<CanvasGroup>().DOFade(1, 0.4f);
                    moreMini.gameObject.SetActive(true);
                });
            }
        }
    }
}
