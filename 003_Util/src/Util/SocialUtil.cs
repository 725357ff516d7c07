/*
 * Thin wrappers over Unity's Social API backed by Google Play Games. Authentication must run
 * first: it builds a default client configuration, initializes and activates PlayGamesPlatform as
 * the Social platform, then authenticates the local user and reports success to onComplete; the
 * other methods show leaderboard or achievement UI or report scores and progress through Social.
 */
using System;
using UnityEngine;

namespace Util {
    public static class SocialUtil {
        public static void Authentication(Action<bool> onComplete = null) {
            var config = new GooglePlayGames.BasicApi.PlayGamesClientConfiguration.Builder().Build();
            GooglePlayGames.PlayGamesPlatform.InitializeInstance(config);
            GooglePlayGames.PlayGamesPlatform.Activate();
            Social.localUser.Authenticate(onComplete);
        }

        public static void ShowLeaderboad() {
            Social.ShowLeaderboardUI();
        }

        public static void SendScore(string leaderboardID, long score, Action<bool> onComplete = null) {
            Social.ReportScore(score, leaderboardID, onComplete);
        }

        public static void ShowAchievement() {
            Social.ShowAchievementsUI();
        }

        /// <summary>
        /// score is passed as ReportProgress's progress value, converted implicitly from long to
        /// double.
        /// </summary>
        public static void SendAchievement(string achievementID, long score, Action<bool> onComplete = null) {
            Social.ReportProgress(achievementID, score, onComplete);
        }
    }
}
