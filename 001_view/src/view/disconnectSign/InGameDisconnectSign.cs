namespace view.disconnectSign
{
	using System;
	using TMPro;
	using UnityEngine;

	/// <summary>
	/// The in-game sign of a lost connection: shown while this client is disconnected, or while the opponent is
	/// disconnected during the opponent's turn, with the opponent's remaining time bank counting down.
	/// </summary>
	public class InGameDisconnectSign : MonoBehaviour
	{
		public bool IsActive { get; private set; }

		private bool selfDisconnected;
		private bool opponentDisconnected;
		private double? timebankMs;
		private TMP_Text timerText;

		public void Initialize()
		{
			timerText = GetComponentInChildren<TMP_Text>(true);
			selfDisconnected = opponentDisconnected = false;
			timebankMs = null;
			Hide();
		}

		public void UpdateConnectivity(bool isOpponent, bool isConnected, double? remainingTimebank)
		{
			if (isOpponent)
			{
				opponentDisconnected = !isConnected;
				if (remainingTimebank != null)
				{
					timebankMs = remainingTimebank;
				}
			}
			else
			{
				selfDisconnected = !isConnected;
			}
		}

		public void UpdateVisibility(bool isCurrentPlayerLocal)
		{
			bool show = selfDisconnected || (opponentDisconnected && !isCurrentPlayerLocal);
			if (show && !IsActive)
			{
				IsActive = true;
				gameObject.SetActive(true);
			}
			else if (!show && IsActive)
			{
				Hide();
			}

			if (IsActive && timebankMs != null)
			{
				UpdateTimer(-Time.deltaTime * 1000f);
			}
		}

		/// <summary>Moves the shown time bank by deltaMs milliseconds.</summary>
		public void UpdateTimer(float deltaMs)
		{
			if (timebankMs == null)
			{
				return;
			}
			timebankMs = Math.Max(0, timebankMs.Value + deltaMs);
			timerText.text = Mathf.CeilToInt((float)timebankMs.Value / 1000f).ToString();
		}

		public void Hide()
		{
			IsActive = false;
			gameObject.SetActive(false);
		}
	}
}
