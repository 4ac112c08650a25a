/*
 * Shows a placing title with an ordinal suffix and a shortened prize amount. SetText looks up both
 * text components on every call, since Awake is empty.
 */
using Match3Engine.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ui
{
    public class TextPrizeView : MonoBehaviour
    {

        private TMP_Text textTitle;
        private Text textAbbrieve;
        private TMP_Text textAmount;

        void Awake()
        {

        }

        public void SetText(string title, int amount)
        {
            this.textTitle = transform.Find("TextTitle").GetComponent<TMP_Text>();
            this.textAmount = transform.Find("TextAmount").GetComponent<TMP_Text>();

            var suffix = string.Empty;
            // Only one-character titles get a suffix: "1" becomes "1st" and "4" becomes "4th",
            // while "12" gets none. Any other single character, such as "A", gets "th".
            if (title.Length == 1)
            {
                switch (title)
                {
                    case "1":
                        suffix = "st";
                        break;
                    case "2":
                        suffix = "nd";
                        break;
                    case "3":
                        suffix = "rd";
                        break;
                    default:
                        suffix = "th";
                        break;
                }
            }

            // The suffix is wrapped in a size 30 rich-text tag and followed by a colon.
            this.textTitle.text = string.Format("{0}<size=30>{1}</size>:", title, suffix);
            this.textAmount.text = utils.Helpers.ShortenNumberToString(amount, 9_999, false);
        }

    }
}
