using System;
using System.Collections.Generic;
using System.Text;
using controls;
using network;
using UnityEngine;

namespace services
{
    /// <summary>
    /// Keeps the recent log so a user can send it to support (the mail to support names the log's id).
    /// A log that could not be sent is kept and sent again later.
    /// </summary>
    public class ErrorHandler
    {
        private const int MAX_LOG_LINES = 1000;
        private const string PENDING_LOG_KEY = "PendingCustomLog";

        private static ErrorHandler instance;
        public static ErrorHandler Instance => instance ?? (instance = new ErrorHandler());

        private readonly Queue<string> logLines = new Queue<string>();
        private bool initialized;

        public void Init()
        {
            if (initialized)
            {
                return;
            }
            initialized = true;
            Application.logMessageReceived += OnLogMessageReceived;
        }

        private void OnLogMessageReceived(string condition, string stackTrace, LogType type)
        {
            var line = string.Format("{0:HH:mm:ss} [{1}] {2}", DateTime.UtcNow, type, condition);
            if (type == LogType.Exception || type == LogType.Error)
            {
                line += "\n" + stackTrace;
            }
            logLines.Enqueue(line);
            while (logLines.Count > MAX_LOG_LINES)
            {
                logLines.Dequeue();
            }
        }

        /// <summary>Sends the recent log and returns its id.</summary>
        public string SendCustomLogToServer(string keyword = null)
        {
            var mailId = GameOps.GenerateRandomString(8, true);
            var log = Encoding.UTF8.GetBytes(string.Join("\n", logLines));
            Send(mailId, keyword, log);
            return mailId;
        }

        /// <summary>Sends again a log whose sending failed (at once with force, else only once the user is known).</summary>
        public void CheckResend(bool force)
        {
            if (!PlayerPrefs.HasKey(PENDING_LOG_KEY) || (!force && MainUser.Instance.GetUserState() == null))
            {
                return;
            }
            var pending = PlayerPrefs.GetString(PENDING_LOG_KEY).Split('|');
            Send(pending[0], pending[1].Length > 0 ? pending[1] : null, Convert.FromBase64String(pending[2]));
        }

        private void Send(string mailId, string keyword, byte[] log)
        {
            MetaGameServerManager.Instance.SendCustomLogToServer(mailId, keyword, log, null, response =>
            {
                if (response.isSuccessful)
                {
                    PlayerPrefs.DeleteKey(PENDING_LOG_KEY);
                }
                else
                {
                    PlayerPrefs.SetString(PENDING_LOG_KEY, string.Join("|", mailId, keyword ?? "", Convert.ToBase64String(log)));
                }
            });
        }
    }
}
