/*
 * Button for one special ability in a popup list. Awake finds the child objects by name, so it
 * must run before Init, which fills count, title and icon from a SpecialAbilityModel and takes the
 * lock from the user's unlocked abilities. The Selected and IsLocked setters then drive the
 * highlight frame, scale tween, info button and the locked or unlocked containers. Breathing
 * tweens are keyed by ability type, so Type must not change between starting and stopping them.
 */
using controls;
using DG.Tweening;
using Match3Engine.Data;
using Match3Engine.Models;
using UnityEngine;
using UnityEngine.UI;
using utils;

namespace ui.abilities
{
    public class PopupAbilityItem : Button
    {
        private Transform amountContainer;
        private Transform unlimitedUsesText;
        private Transform lockedContainer;
        private Transform unlockedContainer;
        private TMPro.TextMeshProUGUI textPrice;
        private TMPro.TextMeshProUGUI textName;
        private Image itemImage;
        private GameObject selectedFrame;
        private GameObject selectedBackground;
        public Button plusSign;
        public Button infoButton;
        public SpecialAbilityModel model;
        private bool isDefaultItem;
        private AbilityImage abilityImage;

        private bool selected;
        public bool Selected
        {
            get { return selected;
            }
            set
            {
                // Locked items keep their old selection state, frame and scale.
                if (IsLocked) return;

                if (selectedFrame != null) selectedFrame.SetActive(value);
                // Selected items grow to 1.2 and deselected ones settle at 1.05, not 1, each over
                // 0.25 seconds with an overshoot.
                if (value) transform.DOScale(1.2f, 0.25f).SetEase(Ease.OutBack, 3f);
                else transform.DOScale(1.05f, 0.25f).SetEase(Ease.OutBack, 3f);
                selected = value;
                Debug.Log($"{gameObject},{value}");
                if (selected)
                {
                    // The info button appears only for an ability with uses left or for the
                    // default item.
                    infoButton.gameObject.SetActive(Amount > 0 || isDefaultItem);
                }
                else
                {
                    infoButton.gameObject.SetActive(false);
                }
            }
        }

        private bool isLocked;
        public SpecialAbilityType Type;
        public int Amount;

        public bool IsLocked
        {
            get
            {
                return isLocked;
            }
            set
            {
                isLocked = value;
                // Locking hides the unlocked content and disables clicks; unlocking enables clicks
                // again whatever the selection.
                if (isLocked)
                {
                    interactable = false;
                    unlockedContainer.gameObject.SetActive(false);
                    lockedContainer.gameObject.SetActive(true);
                }
                else
                {
                    interactable = true;
                    unlockedContainer.gameObject.SetActive(true);
                    lockedContainer.gameObject.SetActive(false);
                }
            }
        }

        private void Awake()
        {
            unlockedContainer = transform.Find("Unlocked");
            abilityImage = transform.Find("Image").GetComponent<AbilityImage>();
            amountContainer = unlockedContainer.Find("PriceContainer");
            unlimitedUsesText = unlockedContainer.Find("UnlimitedUses");
            textPrice = amountContainer.Find("Price").GetComponent<TMPro.TextMeshProUGUI>();
            textName = unlockedContainer.Find("Name").GetComponent<TMPro.TextMeshProUGUI>();
            selectedFrame = transform.Find("Selected").gameObject;
            selectedBackground = transform.Find("SelectedBack").gameObject;
            plusSign = unlockedContainer.Find("PlusSign").GetComponent<Button>();
            infoButton = unlockedContainer.Find("InfoButton").GetComponent<Button>();
            lockedContainer = transform.Find("Locked");
            itemImage = GetComponent<Image>();
            selectedFrame.SetActive(selected);
            // Type stays None until Init parses it from the model.
            Type = SpecialAbilityType.None;
        }

        public void Init(int amount, SpecialAbilityModel model, bool locked)
        {
            Amount = amount;
            // The IsLocked assignment at the end of Init replaces this interactable value.
            interactable = !locked && !selected;
            textPrice.text = amount.ToString();
            textName.text = model.title;
            Type = model.type.ParseSpecialAbilityType();
            lockedContainer.GetComponentInChildren<TMPro.TMP_Text>().text = string.Empty;
            this.model = model;
            // The locked argument only greys the image; the lock itself comes from the user state
            // below.
            itemImage.color = locked ? Color.grey : Color.white;
            textPrice.transform.parent.gameObject.SetActive(amount != 0);
            plusSign.gameObject.SetActive(false);

            abilityImage.SetAbility(Type);
            // The default ability shows the unlimited-uses text instead of a count.
            isDefaultItem = Type == Configurations.GetDefaultAbility();
            unlimitedUsesText.gameObject.SetActive(isDefaultItem);

            IsLocked = !MainUser.Instance.GetUserState().unlockedSpecialAbilities.Exists(ability => ability == Type);
            // For example, an unlocked non-default item with amount 3 shows its count, while a
            // default item with amount 5 hides it.
            amountContainer.gameObject.SetActive(!IsLocked && !isDefaultItem && amount > 0);
        }

        public void StartBreathingAnimation()
        {
            if (isLocked) return;
            // The id check stops repeated calls from stacking sequences; items that share a Type
            // share one id, so only the first of them breathes.
            if (!DOTween.IsTweening("breathing" + Type))
            {
                Sequence s = DOTween.Sequence().SetId("breathing" + Type).SetTarget(this);
                s.Insert(0f, transform.DOScaleX(1.15f, 0.7f).SetEase(Ease.InOutSine));
                s.Insert(0f, transform.DOScaleY(1.15f, 0.7f).SetEase(Ease.InOutSine));
                // Infinite yoyo loops pulse the scale between its current value and 1.15 every 0.7
                // seconds.
                s.SetLoops(-1, LoopType.Yoyo);
            }
        }

        public void StopBreathingAnimation()
        {
            // Kills by the same type-based id, whichever item started the sequence.
            DOTween.Kill("breathing" + Type, true);
        }
    }
}
