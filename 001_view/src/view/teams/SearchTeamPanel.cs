/*
 * Adds search to a team-joining panel: the input, button and no-results label are found by child
 * path, searches need at least three characters, Enter presses go through the button's click
 * handler, and the label appears when the base class reports no results.
 */
using services;
using ui.notifications;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using utils;

namespace view.teams
{
	public class SearchTeamPanel : JoinTeamPanel
    {
        private TMP_InputField searchInput;
        private Button searchButton;
        private GameObject noResultsText;

        private static TMP_InputField.OnValidateInput bws;

        private void Awake()
		{
            searchInput = transform.Find("Title/SearchInput").GetComponent<TMP_InputField>();
            searchInput.onValidateInput = Helpers.InputValidator;
            
            noResultsText = transform.Find("NoResultsText").gameObject;
            noResultsText.SetActive(false);

            searchButton = transform.Find("Title/SearchButton").GetComponent<Button>();
            searchButton.onClick.AddListener(() =>
            {
                // With fewer than three characters only a message is queued, no search runs and
                // the label keeps its current state.
                if (searchInput.text.Length < 3) NotificationsManager.Instance.EnqueueInfoMessage("Too short", "Enter at least 3 letters to search");
                else
                {
                    noResultsText.SetActive(false);
                    Search(searchInput.text);
                }
            });

            searchInput.onSubmit.AddListener((text) =>
            {
                // Outside iPhone, submit continues only if keys produced text this frame; on
                // iPhone the submitted field text decides.
                string realText = Input.inputString;

                if (Application.platform == RuntimePlatform.IPhonePlayer) realText = text;

                if (!string.IsNullOrEmpty(realText))
                {
                    // Invoking the button reuses its length check.
                    searchButton.onClick.Invoke();
                }
            });
        }

        public override void Enter()
        {
		}

        protected override void NoResultsFound()
        {
            noResultsText.SetActive(true);
        }
    }
}
