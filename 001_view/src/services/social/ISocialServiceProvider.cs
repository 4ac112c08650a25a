/*
 * Contract for a social service: sign-in state, callback-based login, score reporting, and showing
 * achievements and leaderboards.
 */
using System;

namespace services.social
{
    public interface ISocialServiceProvider
    {
        bool IsSignedIn { get; }

        void Login(Action<bool> callback);

        void ReportScore(int score);

        void CompleteAchievement(string ID);

        void ShowLeaderBoard();

        void ShowAchievements();
    }
}
