/*
 * Checks the login screen end to end. Each test builds a Session with its own account id and data
 * folder, starts the player at LoginScene and drives it with Execute commands, then reads the
 * scripts' fields and the user held by GlobalControl. The cases are sign-in through the Play Games
 * values taken from the environment, sign-in from a saved data.blt, a refused sign-in, a missing
 * email, and escape. Disposing the session closes leftover sockets and deletes the folder.
 */
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using Xunit;
using static Tests.Session;

namespace Tests
{
    public class LoginTests
    {
        [Fact]
        public void SignInLogsInSavesTheAccountAndShowsItsPoints()
        {
            // LoggedIn already waits up to 12 seconds for MenuScene, so by here the account file
            // is expected on disk and the menu is filled with the 10000 points a fresh account
            // shows.
            using (var s = new Session().LoggedIn())
            {
                Assert.True(File.Exists(Path.Combine(s.Data, "data.blt")));
                Assert.Equal(s.Id, User.google_id);
                Assert.Equal("10000", Script<MenuScript>().points.text);
            }
        }

        [Fact]
        public void SavedDataLogsInWithoutSigningIn()
        {
            // signedIn: false leaves PLAY_GAMES_ID unset, so the file written below, before Start,
            // is the only source of a user.
            using (var s = new Session(signedIn: false))
            {
                Directory.CreateDirectory(s.Data);
                // The file has to exist before Start and the click, and its google_id is the
                // session's own id.
                using (var file = File.Create(Path.Combine(s.Data, "data.blt")))
                    new BinaryFormatter().Serialize(file, new UserData { google_id = s.Id, name = "Saved", email = "saved@example.com", device_id = "d", avatar_url = "a=s96" });
                s.Start().Run("call ButtonClick");
                // This is checked straight after the click, without waiting, so it shows that the
                // button hides at once while the saved login goes on.
                Assert.False(Script<LoginScript>().loginbutton.activeSelf);
                s.Until(() => EngineLoop.ActiveScene == "MenuScene", 12);
                Assert.Equal("Saved", User.name);
            }
        }

        [Fact]
        public void RefusedSignInAndMissingEmailAreReported()
        {
            // With no Play Games id the first click fails; the second half then supplies an id but
            // an empty email to reach the other refusal.
            using (var s = new Session(signedIn: false).Start())
            {
                var login = Script<LoginScript>();
                s.Run("call ButtonClick");
                s.Until(() => login.informpanel.activeSelf);
                Assert.Equal("Unable to get user data, try again", login.informtext.text);
                // The panel is closed first, so the later Until sees it open again instead of
                // finding the first message still shown.
                s.Run("call InformButtonClick");
                s.Game.Wait(0.1);
                Assert.False(login.informpanel.activeSelf);

                System.Environment.SetEnvironmentVariable("PLAY_GAMES_ID", s.Id);
                System.Environment.SetEnvironmentVariable("PLAY_GAMES_EMAIL", "");
                s.Run("call ButtonClick");
                s.Until(() => login.informpanel.activeSelf, 8);
                Assert.Equal("You must set email.", login.informtext.text);
                // A missing email stops the login and leaves the player on the login screen.
                Assert.Equal("LoginScene", EngineLoop.ActiveScene);
            }
        }

        [Fact]
        public void EscapeOnTheLoginScreenEndsThePlayer()
        {
            using (var s = new Session().Start())
            {
                // On the login screen, escape asks the engine to quit instead of changing scene.
                s.Run("escape");
                Assert.True(EngineLoop.QuitRequested);
            }
        }
    }
}
