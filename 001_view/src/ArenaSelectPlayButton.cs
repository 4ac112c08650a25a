/*
 * Base play button: Awake finds the OnFire child overlay and forwards clicks to onClickCallback,
 * which may stay null; SetOnFire toggles that overlay.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ArenaSelectPlayButton : MonoBehaviour {
    protected GameObject onFireOverlay;
    public    Action     onClickCallback;
    private   Button     button;

    protected virtual void Awake() {
        onFireOverlay = transform.Find("OnFire").gameObject;
        button        = GetComponent<Button>();
        button.onClick.AddListener(() => { onClickCallback?.Invoke(); });
    }

    public void SetOnFire(bool isActive) {
        onFireOverlay.SetActive(isActive);
    }
}
