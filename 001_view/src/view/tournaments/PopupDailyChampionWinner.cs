using Match3Engine.Models;
using services;
using TMPro;

namespace view.tournaments
{
    public class PopupDailyChampionWinner : PopupRewardsMessage
    {
        private void Awake()
        {
            Setup(AppPlace.PopupDailyChampionWinner);
        }

        public void Init(PendingDailyChampionMessage message)
        {
            content.Find("WinsText").GetComponent<TMP_Text>().text = $"{message.wins} wins in day {message.daysSinceDailyTournamentsStart + 1}";
            ShowRewards(message, message.rewards);
        }
    }
}
