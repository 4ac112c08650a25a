/*
 * Handles devices listed as unsupported. IsDeviceNotSupported compares the exact device model
 * against the configured list and treats a missing list as supported. The contact button emails
 * support with the model.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace ui.screens
{
	public class PopupDeviceNotSupported : PopupItem
	{
		public PopupDeviceNotSupported()
		{
		}

		public static bool IsDeviceNotSupported()
		{
			return controls.Configurations.general.unsupportedDevices != null && controls.Configurations.general.unsupportedDevices.Contains(SystemInfo.deviceModel);
		}

		private void Awake()
		{
			content.Find("ContactButton").GetComponent<Button>().onClick.AddListener(ContactSupport);
			allowedPopupOnTop = new List<services.AppPlace>() { services.AppPlace.PopupCoinShop };
		}

		private void ContactSupport()
		{
			services.EMailWrapper.SendEmail("Device model: " + SystemInfo.deviceModel);
		}
	}
}
