// Stand-in for the Google Play Games plug-in: PlayGamesPlatform (the local stand-in platform under the Play Games name)
// and the plug-in types the tree's own GooglePlayGames/ and Com/ files name, declarations only where nothing calls them.
using System;
using GooglePlayGames.BasicApi;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
    public class PlayGamesPlatform : Local
    {
        static PlayGamesPlatform instance;
        public static PlayGamesPlatform Instance => instance ??= new PlayGamesPlatform();

        public static void InitializeInstance(PlayGamesClientConfiguration configuration) => instance ??= new PlayGamesPlatform();

        public static PlayGamesPlatform Activate()
        {
            Social.Active = Instance;
            return Instance;
        }
    }
}

namespace GooglePlayGames.BasicApi
{
    public class PlayGamesClientConfiguration
    {
        public class Builder
        {
            public PlayGamesClientConfiguration Build() => new PlayGamesClientConfiguration();
        }
    }

    public enum CommonStatusCodes { Success, SignInRequired, NetworkError, InternalError }
    public enum ResponseStatus { Success, InternalError, Timeout }

    public class PlayerStats { }
}

namespace GooglePlayGames.BasicApi.Events
{
    public interface IEvent { }
}

namespace GooglePlayGames.BasicApi.Multiplayer
{
    public class Invitation { }
}

namespace GooglePlayGames.Native.PInvoke
{
    public class PlatformConfiguration { }
    public class TokenClient { }
}

namespace Google.Developers
{
    // Wraps a Java object of the device; there is no Java side here.
    public class JavaObjWrapper
    {
        protected JavaObjWrapper() { }
        public JavaObjWrapper(IntPtr rawObject) { }
        protected void CreateInstance(string className, params object[] args) { }
    }
}

namespace Com.Google.Android.Gms.Common.Api
{
    public class Status { }
    public class GoogleApiClient { }
    public class PendingResult<R> { }
}

namespace Com.Google.Android.Gms.Games.Stats
{
    public class PlayerStats { }
    public class Stats_LoadPlayerStatsResultObject { }
}
