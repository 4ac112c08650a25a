/*
 * Shows an update notice whose single button, set up by Init, either opens the store page for the
 * current platform when the update is forced or just closes the popup. Links passed to Init
 * override the configured ones.
 */
using controls;
using ui.screens;
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class NewVersionPopup : MenuItem
{
    private string androidUpdateLink;
    private string iosUpdateLink;

    private void Awake()
    {
    }

    /// <summary>
    /// Takes the first Button under this object. A forced update keeps the popup open, and each
    /// press opens the link again; otherwise OK destroys the whole popup.
    /// </summary>
    public void Init(bool forceUpdate, string androidUpdateLink = null, string iosUpdateLink = null)
    {
        this.androidUpdateLink = androidUpdateLink;
        this.iosUpdateLink = iosUpdateLink;
        var updateButton = this.GetComponentInChildren<Button>();
        if (forceUpdate)
        {
            updateButton.GetComponentInChildren<TMPro.TMP_Text>().text = "UPDATE";
            updateButton.onClick.AddListener(FollowUpdateLink);
        }
        else
        {
            updateButton.GetComponentInChildren<TMPro.TMP_Text>().text = "OK";
            updateButton.onClick.AddListener(() =>
            {
                Destroy(gameObject);
            });
        }
    }

    /// <summary>
    /// An empty or null link falls back to the configured one. On platforms other than Android and
    /// iPhone nothing opens.
    /// </summary>
    private void FollowUpdateLink()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            Application.OpenURL(string.IsNullOrEmpty(androidUpdateLink)? Configurations.general.androidUpdateLink : androidUpdateLink);
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            Application.OpenURL(string.IsNullOrEmpty(iosUpdateLink) ? Configurations.general.iosUpdateLink : iosUpdateLink);
        }
    }
}
