using System;
using Firebase.Database;
using network;
using TMPro;
using UnityEngine;

namespace view.teams
{
    public class InfoMessage : TeamMessage
    {
        protected MMText contentText;
        protected TextMeshProUGUI timeText;
        private string content;

        protected virtual void Awake()
        {
            contentText = transform.Find("Content").GetComponent<MMText>();
            timeText = transform.Find("Time").GetComponent<TextMeshProUGUI>();
        }

        public override void SetData(DataSnapshot snapshot)
        {
            base.SetData(snapshot);
            if (snapshot.HasChild("content"))
            {
                content = snapshot.Child("content").Value.ToString();
            }
            SetView();
        }

        public virtual void SetView()
        {
            contentText.text = content;
            timeText.text = TimeAgo(MetaGameServerManager.Instance.EstimatedServerTime - timestamp);
            SetHeight();
        }

        public virtual void SetHeight()
        {
            var rectTransform = GetComponent<RectTransform>();
            float diff = contentText.preferredHeight - contentText.GetComponent<RectTransform>().sizeDelta.y;
            if (diff > 0)
            {
                rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, rectTransform.sizeDelta.y + diff);
            }
        }

        private static string TimeAgo(int seconds)
        {
            TimeSpan span = TimeSpan.FromSeconds(Math.Max(0, seconds));
            if (span.TotalDays >= 1) return $"{(int)span.TotalDays}d ago";
            if (span.TotalHours >= 1) return $"{(int)span.TotalHours}h ago";
            if (span.TotalMinutes >= 1) return $"{(int)span.TotalMinutes}m ago";
            return "now";
        }
    }
}
