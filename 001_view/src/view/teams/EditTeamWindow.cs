using System;
using controls;
using Match3Engine.Models;
using network;
using services;
using TMPro;
using ui.notifications;
using UnityEngine;
using UnityEngine.UI;

namespace view.teams
{
    public class EditTeamWindow : MonoBehaviour
    {
        public static readonly Color ERROR_COLOR = new Color(1f, 0.3f, 0.3f);

        private const int TROPHIES_STEP = 100;
        private const int MIN_NAME_LENGTH = 3;

        public Action onSaved;

        private TMP_InputField nameInput;
        private TMP_InputField descriptionInput;
        private TMP_InputField passwordInput;
        private Image iconImage;
        private ArrowsInputField trophiesField;
        private ArrowsInputField typeField;
        private Button saveButton;

        private TeamModel team;
        private string icon;
        private int trophiesRequired;
        private bool isOpen;

        private void Awake()
        {
            nameInput = transform.Find("Name/Input").GetComponent<TMP_InputField>();
            descriptionInput = transform.Find("Description/Input").GetComponent<TMP_InputField>();
            passwordInput = transform.Find("Password/Input").GetComponent<TMP_InputField>();
            iconImage = transform.Find("Icon/IconImage").GetComponent<Image>();
            trophiesField = transform.Find("RequiredTrophies").GetComponent<ArrowsInputField>();
            typeField = transform.Find("TeamType").GetComponent<ArrowsInputField>();
            saveButton = transform.Find("SaveButton").GetComponent<Button>();

            transform.Find("Icon").GetComponent<Button>().onClick.AddListener(() =>
            {
                AppManager.Flow.GoToPlace(AppPlace.PopupPickTeamIcon).GetComponent<PopupPickTeamIcon>().onPick = SetIcon;
            });
            trophiesField.LeftButtonClicked += () => SetTrophies(trophiesRequired - TROPHIES_STEP);
            trophiesField.RightButtonClicked += () => SetTrophies(trophiesRequired + TROPHIES_STEP);
            typeField.LeftButtonClicked += () => SetOpen(!isOpen);
            typeField.RightButtonClicked += () => SetOpen(!isOpen);
            saveButton.onClick.AddListener(Save);
        }

        public void Init(TeamModel p_team)
        {
            team = p_team;
            nameInput.text = team != null ? team.name : string.Empty;
            descriptionInput.text = team != null ? team.description : string.Empty;
            passwordInput.text = string.Empty;
            SetIcon(team != null ? team.icon : System.Linq.Enumerable.First(SharedSpritesMap.teamIconNames));
            SetTrophies(team != null ? team.trophiesRequired : 0);
            SetOpen(team == null || team.isOpen);
            saveButton.GetComponentInChildren<TMP_Text>().text = team == null ? "Create" : "Save";
        }

        private void SetIcon(string iconName)
        {
            icon = iconName;
            iconImage.sprite = SharedSpritesMap.GetTeamIconSprite(icon);
        }

        private void SetTrophies(int value)
        {
            trophiesRequired = Mathf.Max(0, value);
            trophiesField.SetValue(trophiesRequired.ToString());
        }

        private void SetOpen(bool value)
        {
            isOpen = value;
            typeField.SetValue(isOpen ? "Open" : "Closed");
            passwordInput.transform.parent.gameObject.SetActive(!isOpen);
        }

        private void Save()
        {
            var nameLabel = nameInput.transform.parent.Find("Label").GetComponent<TMP_Text>();
            nameLabel.color = Color.white;
            if (nameInput.text.Trim().Length < MIN_NAME_LENGTH)
            {
                nameLabel.color = ERROR_COLOR;
                NotificationsManager.Instance.EnqueueInfoMessage("Name too short", $"Use at least {MIN_NAME_LENGTH} letters");
                return;
            }

            saveButton.interactable = false;
            string password = isOpen ? null : passwordInput.text;
            Action<MetaGameNetworkResponse> callback = r =>
            {
                saveButton.interactable = true;
                if (r.isSuccessful)
                {
                    if (team == null)
                    {
                        TeamsScreen.Instance.SetDefaultTab();
                    }
                    onSaved?.Invoke();
                }
                else
                {
                    NotificationsManager.Instance.EnqueueInfoMessage("Can't save team", r.failureReason);
                }
            };

            if (team == null)
            {
                MetaGameServerManager.Instance.CreateTeam(nameInput.text.Trim(), descriptionInput.text, icon, trophiesRequired, isOpen, password, callback);
            }
            else
            {
                MetaGameServerManager.Instance.AlterTeamAttrs(nameInput.text.Trim(), descriptionInput.text, icon, trophiesRequired, isOpen, password, callback);
            }
        }
    }
}
