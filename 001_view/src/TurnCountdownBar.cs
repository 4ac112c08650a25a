/*
 * Fades a turn timer panel in and out, showing the blue fill and clock for the left side or the
 * red ones for the right. Awake caches the child images and the particle system and makes the
 * panel fully transparent. Show and Hide then drive a CanvasGroup fade, switch the GameObject and
 * start or stop the particles, and Show raises the static OnShow event after its flags are reset.
 */
using DarkTonic.MasterAudio;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using services;

public class TurnCountdownBar : MonoBehaviour {
    public static System.Action OnShow;
    public bool isVisible = false;

    UnityEngine.UI.Image blueFill;
    UnityEngine.UI.Image redFill;

    UnityEngine.UI.Image blueClock;
    UnityEngine.UI.Image redClock;

    UnityEngine.UI.Image currentFill;
    ParticleSystem ps;
    RectTransform sparks;
    float totalTime;
    bool timerSoundPlayed;
    CanvasGroup canvasGroup;

    void Awake () {
        GetComponent<CanvasGroup>().alpha = 0f;

        blueFill = transform.Find("MeterContainer/BlueFill").GetComponent<UnityEngine.UI.Image>();
        redFill = transform.Find("MeterContainer/RedFill").GetComponent<UnityEngine.UI.Image>();

        blueClock = transform.Find("BlueClock").GetComponent<UnityEngine.UI.Image>();
        redClock = transform.Find("RedClock").GetComponent<UnityEngine.UI.Image>();

        sparks = transform.Find("MeterContainer/Sparks").GetComponent<RectTransform>();
        ps = GetComponentInChildren<ParticleSystem>();
        canvasGroup = GetComponent<CanvasGroup>();
    }
    
    
    public void Show(bool isLeft) {
        blueFill.gameObject.SetActive(isLeft);
        redFill.gameObject.SetActive(!isLeft);

        blueClock.gameObject.SetActive(isLeft);
        redClock.gameObject.SetActive(!isLeft);

        currentFill = isLeft ? blueFill : redFill;

        Debug.Log("Show timer");

        // Killing with completion first lets a pending Hide fade finish and deactivate the object
        // now, so the new fade's OnStart reactivates it afterwards instead of being undone later.
        DOTween.Kill(canvasGroup, true);
        canvasGroup.DOFade(1f, 0.4f).OnStart(delegate {
            gameObject.SetActive(true);
            ps.Play();
        });
        isVisible = true;
        timerSoundPlayed = false;
        if (OnShow != null)
            OnShow();
    }

    /// <summary>
    /// With isImmidiate the object is switched off at once and alpha is left as it was; otherwise
    /// it fades out over 0.4 seconds first.
    /// </summary>
    public void Hide (bool isImmidiate = false) {
        MasterAudio.StopAllOfSound("timer");
        isVisible = false;

        Debug.Log("Hide timer");

        if (isImmidiate)
        {
            gameObject.SetActive (false);
        }
        else 
        {
            canvasGroup.DOFade (0f, 0.4f).OnComplete (delegate {
                gameObject.SetActive (false);
            });
        }

        ps.Stop();
    }
}
