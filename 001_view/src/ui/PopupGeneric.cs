/*
 * Shows a generic modal with either a single OK button or a Yes/No pair. The choice is reported
 * through response as 0 for OK, 1 for Yes and -1 for No. Awake finds every child by path. ShowOK
 * or ShowYesNo activates one button group, sets the texts and reveals the content. Hide hides the
 * content and destroys the object 0.25s later.
 */
using UnityEngine;
using UnityEngine.UI;
using view.gameStandards;

namespace ui
{
	public class PopupGeneric : MonoBehaviour
	{

		float alpha = 0.4f;

		Transform content;
		Transform oneButton;
		Transform twoButtons;

		Text textTitle;
		Text textDescription;
		Match3UIButton buttonOk;
		Match3UIButton buttonYes;
		Match3UIButton buttonNo;

		/// <summary>
		/// This must be assigned before any button is clicked, because the listeners call it
		/// without a null check.
		/// </summary>
		public System.Action<int> response;

		void Awake()
		{
			content = transform.Find("Content");
			oneButton = content.Find("SingleButton");
			twoButtons = content.Find("TwoButtons");

			textTitle = content.Find("TextTitle").GetComponent<Text>();
			textDescription = content.Find("TextDescription").GetComponent<Text>();

			buttonOk = oneButton.Find("ButtonOk").GetComponent<Match3UIButton>();
			buttonYes = twoButtons.Find("ButtonYes").GetComponent<Match3UIButton>();
			buttonNo = twoButtons.Find("ButtonNo").GetComponent<Match3UIButton>();

			// The listeners read response when a click happens, so assigning response after Awake
			// still takes effect.
			buttonOk.GetComponent<Button>().onClick.AddListener(() => { response(0); });
			buttonYes.GetComponent<Button>().onClick.AddListener(() => { response(1); });
			buttonNo.GetComponent<Button>().onClick.AddListener(() => { response(-1); });
		}

		public void ShowOK(string title, string description, string textButton = "OK")
		{
			oneButton.gameObject.SetActive(true);
			twoButtons.gameObject.SetActive(false);

			buttonOk.GetComponentInChildren<Text>().text = textButton;

			textTitle.text = title;
			textDescription.text = description;
			content.gameObject.SetActive(true);
		}

		public void ShowYesNo(string title, string description, string textYes = "Yes", string textNo = "No")
		{
			oneButton.gameObject.SetActive(false);
			twoButtons.gameObject.SetActive(true);

			buttonYes.GetComponentInChildren<Text>().text = textYes;
			buttonNo.GetComponentInChildren<Text>().text = textNo;

			textTitle.text = title;
			textDescription.text = description;
			content.gameObject.SetActive(true);
		}

		public void Hide()
		{
			content.gameObject.SetActive(false);
			// The content disappears immediately, and the GameObject itself is destroyed 0.25s
			// later.
			Destroy(gameObject, 0.25f);
		}
	}
}
