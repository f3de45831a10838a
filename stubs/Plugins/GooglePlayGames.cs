// Stand-in for the Google Play Games plugin (sign-in). It signs in the device account given by
// the environment variables PLAY_GAMES_ID, PLAY_GAMES_NAME, PLAY_GAMES_EMAIL and
// PLAY_GAMES_AVATAR_URL; with no PLAY_GAMES_ID, Authenticate reports failure.
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
    public class PlayGamesLocalUser : ILocalUser
    {
        public bool authenticated { get; internal set; }
        public string id { get; internal set; } = "";
        public string userName { get; internal set; } = "";
        public string Email { get; internal set; } = "";
        public string AvatarURL { get; internal set; } = "";
    }

    public class PlayGamesPlatform : ISocialPlatform
    {
        public static PlayGamesPlatform Instance { get; } = new PlayGamesPlatform();
        readonly PlayGamesLocalUser user = new PlayGamesLocalUser();
        public ILocalUser localUser { get { return user; } }

        public static PlayGamesPlatform Activate()
        {
            Social.Active = Instance;
            return Instance;
        }

        /// <summary>
        /// No Google Play sign-in flow runs, unlike the plugin; a user signed in earlier stays
        /// authenticated if the variable is later empty.
        /// </summary>
        public void Authenticate(Action<bool> callback)
        {
            var id = Environment.GetEnvironmentVariable("PLAY_GAMES_ID");
            if (!string.IsNullOrEmpty(id))
            {
                user.id = id;
                user.userName = Environment.GetEnvironmentVariable("PLAY_GAMES_NAME") ?? "";
                user.Email = Environment.GetEnvironmentVariable("PLAY_GAMES_EMAIL") ?? "";
                user.AvatarURL = Environment.GetEnvironmentVariable("PLAY_GAMES_AVATAR_URL") ?? "";
                user.authenticated = true;
            }
            callback(user.authenticated);
        }

        public void SignOut()
        {
            user.authenticated = false;
            user.id = user.userName = user.Email = user.AvatarURL = "";
        }
    }
}
