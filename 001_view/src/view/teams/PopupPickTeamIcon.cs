/*
 * Builds a scrollable grid of team icons, one cell per name in SharedSpritesMap.teamIconNames, and
 * lets the user choose one and confirm it. Awake reuses the scroll view's existing children as
 * cells and clones the first child for any extra names. It attaches a PickableTeamIcon to each
 * cell and indexes it by icon name. Clicking a cell goes through SetSelected, which moves the
 * selection frame. The pick button hands the chosen name to onPick and then closes the popup. A
 * caller can preselect an icon with SetSelected once Awake has filled the dictionary.
 */
using ui.screens;
using UnityEngine;
using utils;
using services;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

namespace view.teams
{
    public class PopupPickTeamIcon : PopupItem
    {
        /// <summary>
        /// Invoked with the chosen icon name before the popup closes, and only when the pick button
        /// is pressed with a selection.
        /// </summary>
        public Action<string> onPick;

        private ScrollRect scrollRect;
        private Dictionary<string, PickableTeamIcon> iconsDict;
        private PickableTeamIcon selectedIcon;

        private void Awake()
        {
            appPlace = AppPlace.PopupPickTeamIcon;

            scrollRect = content.Find("ScrollView").GetComponent<ScrollRect>();
            iconsDict = new Dictionary<string, PickableTeamIcon>();

            content.Find("PickButton").GetComponent<Button>().onClick.AddListener(() =>
            {
                if (selectedIcon == null)
                {
                    return;
                }

                onPick?.Invoke(selectedIcon.iconName);

                BackClicked();
            });

            var iconCount = 0;

            // OrderBy on a bool puts names without "country" first and names containing it last;
            // the sort is stable, so each group keeps its original order.
            var teamIconNames = SharedSpritesMap.teamIconNames.OrderBy(icon => icon.Contains("country")).ToList();

            foreach (var iconName in teamIconNames)
            {
                Transform scrollViewChild;
                if (iconCount < scrollRect.content.childCount)
                {
                    scrollViewChild = scrollRect.content.GetChild(iconCount);
                }
                else
                {
                    // Extra cells are cloned from the first child, so the scroll content must hold
                    // at least one template child.
                    scrollViewChild = Instantiate(scrollRect.content.GetChild(0), scrollRect.content);
                }

                var pickableIcon = scrollViewChild.gameObject.GetComponent<PickableTeamIcon>();

                if (pickableIcon == null)
                {
                    pickableIcon = scrollViewChild.gameObject.AddComponent<PickableTeamIcon>();
                }

                pickableIcon.SetIcon(iconName);
                pickableIcon.Deselect();

                pickableIcon.onClick = () =>
                {
                    SetSelected(iconName);
                };

                // Dictionary.Add throws on a repeated name, so the icon name list must not contain
                // duplicates.
                iconsDict.Add(iconName, pickableIcon);
                
                iconCount++;
            }
        }

        public void SetSelected(string selectedIconName = null)
        {
            if (selectedIcon != null)
            {
                selectedIcon.Deselect();
            }

            // A null, empty or unknown name clears the selection instead of failing.
            if (!string.IsNullOrEmpty(selectedIconName) && iconsDict.ContainsKey(selectedIconName))
            {
                selectedIcon = iconsDict[selectedIconName];
                selectedIcon.Select();
            }
            else
            {
                selectedIcon = null;
            }
        }
    }

    public class PickableTeamIcon : MonoBehaviour
    {
        public System.Action onClick;
        public string iconName { get; private set; }

        private Image iconImage;
        private GameObject frame;
        private GameObject frameSelecte;

        void Awake()
        {
            iconImage = transform.Find("Mask/IconImage").GetComponent<Image>();
            frame = transform.Find("Frame").gameObject;
            frameSelecte = transform.Find("FrameSelected").gameObject;

            iconImage.GetComponent<Button>().onClick.AddListener(() =>
            {
                onClick?.Invoke();
            });
        }

        public void SetIcon(string p_iconName)
        {
            iconName = p_iconName;
            iconImage.sprite = SharedSpritesMap.GetTeamIconSprite(iconName);
        }

        public void Select()
        {
            frameSelecte.SetActive(true);
        }

        public void Deselect()
        {
            frameSelecte.SetActive(false);
        }
    }
}
