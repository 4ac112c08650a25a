using Match3Engine.Models;
using services;
using TMPro;
using UnityEngine;

namespace view.tournaments
{
    public class PopupTournamentEnd : PopupRewardsMessage
    {
        private void Awake()
        {
            Setup(AppPlace.PopupTournamentEnd);
        }

        public void Init(PendingTournamentEndMessage message)
        {
            content.Find("RankText").GetComponent<TMP_Text>().text = RankText(message.rank);
            foreach (Transform trophy in content.Find("Trophies"))
            {
                trophy.gameObject.SetActive(trophy.name == message.tier.ToString());
            }
            ShowRewards(message, message.rewards);
        }

        private static string RankText(int rank)
        {
            switch (rank)
            {
                case 1: return "Tournament champion!";
                case 2: return "Finalist!";
                default: return $"You reached place {rank}";
            }
        }
    }
}
