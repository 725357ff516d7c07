// Stand-in for UnityEngine.Social and UnityEngine.SocialPlatforms: a plain local player that signs in, keeps reported
// scores and achievement progress in memory, and has no UI to show.
using System;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
    /// <summary>
    /// Only sign-in is declared here; Unity's ILocalUser also extends IUserProfile and has friends,
    /// underage and LoadFriends.
    /// </summary>
    public interface ILocalUser
    {
        void Authenticate(Action<bool> callback);
        bool authenticated { get; }
    }

    /// <summary>
    /// Unity's ISocialPlatform also loads scores, achievements and users and creates leaderboards
    /// and achievements; this one only reports and shows.
    /// </summary>
    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
        void ReportScore(long score, string board, Action<bool> callback);
        void ReportProgress(string achievementID, double progress, Action<bool> callback);
        void ShowAchievementsUI();
        void ShowLeaderboardUI();
    }

    public class LocalUser : ILocalUser
    {
        public bool authenticated { get; private set; }
        public void Authenticate(Action<bool> callback)
        {
            authenticated = true;
            callback?.Invoke(true);
        }
    }

    // The local platform: best score per leaderboard and progress per achievement, kept while the program runs.
    public class Local : ISocialPlatform
    {
        readonly LocalUser user = new LocalUser();
        public readonly Dictionary<string, long> Scores = new Dictionary<string, long>();
        public readonly Dictionary<string, double> Progress = new Dictionary<string, double>();

        public ILocalUser localUser => user;

        public void ReportScore(long score, string board, Action<bool> callback)
        {
            if (user.authenticated && (!Scores.TryGetValue(board, out long best) || best < score)) Scores[board] = score;
            callback?.Invoke(user.authenticated);
        }

        public void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            if (user.authenticated && (!Progress.TryGetValue(achievementID, out double done) || done < progress)) Progress[achievementID] = progress;
            callback?.Invoke(user.authenticated);
        }

        public void ShowAchievementsUI() => Debug.Log("Social: no achievements UI on this device");
        public void ShowLeaderboardUI() => Debug.Log("Social: no leaderboard UI on this device");
    }
}

namespace UnityEngine
{
    public static class Social
    {
        public static ISocialPlatform Active { get; set; } = new Local();
        public static ILocalUser localUser => Active.localUser;
        public static void ReportScore(long score, string board, Action<bool> callback) => Active.ReportScore(score, board, callback);
        public static void ReportProgress(string achievementID, double progress, Action<bool> callback) => Active.ReportProgress(achievementID, progress, callback);
        public static void ShowAchievementsUI() => Active.ShowAchievementsUI();
        public static void ShowLeaderboardUI() => Active.ShowLeaderboardUI();
    }
}
